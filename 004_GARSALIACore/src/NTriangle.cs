/*
 * Holds a triangle as three 2D corner points, writes and reads them through the Blur serializer in
 * the fixed order a, b, c, and computes its area from the three side lengths.
 */
namespace GARSALIA.Core
{
    [Blur("NTriangle", 0)]
    public class NTriangle : IBlurSerializable
    {
        public void Serialize(BlurSerializer s)
        {
            // The write order must match the read order in the deserializing constructor, or
            // corners come back swapped.
            s.Write(a);
            s.Write(b);
            s.Write(c);
        }
        NVector2D a = new NVector2D();
        NVector2D b = new NVector2D();
        NVector2D c = new NVector2D();

        protected NTriangle(BlurSerializer s)
        {
            a = (NVector2D)s.ReadObject();
            b = (NVector2D)s.ReadObject();
            c = (NVector2D)s.ReadObject();
        }

        public NTriangle()
        {
        }

        public NTriangle(NTriangle source)
        {
            Set(source);
        }

        /// <summary>
        /// Keeps the given point objects themselves, whereas Set stores the results of MakeCopy.
        /// </summary>
        public NTriangle(NVector2D ptA, NVector2D ptB, NVector2D ptC)
        {
            A = ptA;
            B = ptB;
            C = ptC;
        }

        public void Set(NTriangle source)
        {
            A = source.A.MakeCopy();
            B = source.B.MakeCopy();
            C = source.C.MakeCopy();
        }

        public NVector2D A { get { return (a); } set { a = value; } }
        public NVector2D B { get { return (b); } set { b = value; } }
        public NVector2D C { get { return (c); } set { c = value; } }

        public double ComputeArea()
        {
            double side1 = a.Distance(b);
            double side2 = b.Distance(c);
            double side3 = c.Distance(a);

            // Heron's formula, with s as half the perimeter: for sides 3, 4 and 5, s is 6, the
            // product 6*3*2*1 is 36, and the area is 6.
            double s = (side1 + side2 + side3) / 2.0;
            return (DoubleExtensionMethods.SafeSqrt(s * (s - side1) * (s - side2) * (s - side3)));
        }
    }
}
