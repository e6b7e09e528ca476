using System;

namespace GARSALIA.Core
{
    /// <summary>
    /// Cylindrical coordinates: radius r from the Z axis, angle theta in degrees from +X towards
    /// +Y, and height z. (2, 90, 5) is the point (0, 2, 5).
    /// </summary>
    public class NVectorCylindric
    {
        public double r, theta, z;

        public NVectorCylindric(double r, double thetaDeg, double z)
        {
            this.r = r;
            theta = thetaDeg;
            this.z = z;
        }

        public NVectorCylindric(NVector3 cartesian)
        {
            r = Math.Sqrt(cartesian.x * cartesian.x + cartesian.y * cartesian.y);
            theta = Math.Atan2(cartesian.y, cartesian.x) / MathUtils.Deg2Rad;
            z = cartesian.z;
        }

        public NVector3 GetCartesian() => new NVector3(r * Math.Cos(theta * MathUtils.Deg2Rad), r * Math.Sin(theta * MathUtils.Deg2Rad), z);
    }
}
