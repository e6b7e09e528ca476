/*
 * Three Euler angles in degrees, rX, rY and rZ, as NTransform sets and decodes them. Unlike the
 * NVector3 struct this is a mutable class: NTransform.GetRotation fills an instance the caller
 * passes in, and Scale, Quantize, SetComponent and SetRandom change the instance in place.
 * NProjectedAngles derives from it.
 */
using System;

namespace GARSALIA.Core
{
    [Blur("NAngleVector")]
    public class NAngleVector : IBlurSerializable
    {
        public double rX, rY, rZ;

        public enum Component { rX, rY, rZ }

        public NAngleVector() { }

        public NAngleVector(double rX, double rY, double rZ)
        {
            this.rX = rX;
            this.rY = rY;
            this.rZ = rZ;
        }

        protected NAngleVector(BlurSerializer s)
        {
            rX = s.ReadDouble();
            rY = s.ReadDouble();
            rZ = s.ReadDouble();
        }

        public void Serialize(BlurSerializer s)
        {
            s.Write(rX);
            s.Write(rY);
            s.Write(rZ);
        }

        public bool IsZero() => rX == 0 && rY == 0 && rZ == 0;

        public void Scale(double factor)
        {
            rX *= factor;
            rY *= factor;
            rZ *= factor;
        }

        public void Quantize(double nearestValue)
        {
            rX = rX.Quantize(nearestValue);
            rY = rY.Quantize(nearestValue);
            rZ = rZ.Quantize(nearestValue);
        }

        public void SetComponent(Component component, double value)
        {
            switch (component)
            {
                case Component.rX: rX = value; break;
                case Component.rY: rY = value; break;
                case Component.rZ: rZ = value; break;
                default: throw new InvalidOperationException();
            }
        }

        /// <summary>
        /// Each angle lies within plus or minus deg.
        /// </summary>
        public void SetRandom(double deg)
        {
            (rX, rY, rZ) = Globals.Rand.Get3Doubles(deg, deg, deg);
        }

        public override string ToString() => $"{rX}, {rY}, {rZ} deg.";
    }
}
