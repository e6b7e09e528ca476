/*
 * The class-based vector of files saved before the vectors became the NVector3 struct. It is kept
 * only so that those files still load: the Blur key finds this class, the protected constructor
 * reads the three doubles, and the loading code turns the result into an NVector3 (see
 * NVector3.ReadLegacyVector). A null reference stands for an unset vector.
 */
namespace GARSALIA.Core
{
    [Blur("NVector")]
    public class NVector : IBlurSerializable
    {
        public double x, y, z;

        protected NVector(BlurSerializer s)
        {
            x = s.ReadDouble();
            y = s.ReadDouble();
            z = s.ReadDouble();
        }

        public void Serialize(BlurSerializer s)
        {
            s.Write(x);
            s.Write(y);
            s.Write(z);
        }
    }
}
