using System;

namespace GARSALIA.Core
{
    /// <summary>
    /// Spherical coordinates: radius r, azimuth theta in degrees from +X towards +Y, and polar angle
    /// phi in degrees from +Z. (5, 0, 90) is the point (5, 0, 0); phi 0 is the +Z pole.
    /// </summary>
    public class NVectorSpheric
    {
        public double r, theta, phi;

        public NVectorSpheric(double r, double thetaDeg, double phiDeg)
        {
            this.r = r;
            theta = thetaDeg;
            phi = phiDeg;
        }

        public NVector3 GetCartesian()
        {
            double t = theta * MathUtils.Deg2Rad, p = phi * MathUtils.Deg2Rad;
            return new NVector3(r * Math.Sin(p) * Math.Cos(t), r * Math.Sin(p) * Math.Sin(t), r * Math.Cos(p));
        }
    }
}
