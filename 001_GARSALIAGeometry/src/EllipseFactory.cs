using System;
using GARSALIA.Core;

namespace GARSALIA.Geometry
{
    public static class EllipseFactory
    {
        public static bool MakeEllipse(Cylinder cylinder, Plane plane, out Ellipse ellipse, out string resultStr)
        {
            ellipse = null;
            resultStr = null;
            var ptC = plane.GetOrigin();
            var nmlC = plane.GetDirection();

            var ptCyl = cylinder.GetOrigin();
            var nmlCyl = cylinder.GetDirection();

            double abCosNormal = nmlC.Dot(nmlCyl);

            if (abCosNormal.Abs() > 1)
            {
                abCosNormal = abCosNormal < 0 ? -1 : 1;
            }

            double abAngle = 90 - ((Math.Acos(abCosNormal.Abs()) / (Math.PI / 180)));

            if (abCosNormal.Abs() < .0017)
            {
                return false;
            }

            double distToOrigin = nmlC.Dot(ptC - ptCyl) / abCosNormal;
            var majorAxis = nmlC.Cross(nmlCyl);
            if (majorAxis.Length() < 1e-9)
                majorAxis = plane.Frame.GetYAxis(); // plane across the axis: a circle, any axis in the plane will do
            majorAxis = majorAxis.Normalize();
            var minorAxis = majorAxis.Cross(nmlC).Normalize();

            var frame = new NTransform();
            frame.SetTranslation(ptCyl + (nmlCyl * distToOrigin));
            frame.SetAxes(minorAxis, majorAxis, nmlC);

            ellipse = new Ellipse
            {
                Transform = frame,
                MinorAxis = cylinder.Radius,
                MajorAxis = (cylinder.Radius / Math.Sin(abAngle * (Math.PI / 180))).Abs()
            };

            return true;
        }

        /// <summary>
        /// The ellipse where the plane cuts the cone (vertex at the cone origin, half angle IncludedAngle / 2).
        /// X runs along the major axis, Z is the plane normal.
        /// </summary>
        public static bool MakeEllipse(Cone cone, Plane plane, out Ellipse ellipse, out string resultStr)
        {
            ellipse = null;
            resultStr = null;
            var nmlC = plane.GetDirection();
            var axis = cone.GetDirection();
            if (nmlC.Dot(axis) < 0)
                axis = axis.Reverse();
            double cosTheta = nmlC.Dot(axis);
            double theta = Math.Acos(Math.Min(1, cosTheta));
            double alpha = cone.IncludedAngle / 2 * (Math.PI / 180);
            if (Math.Cos(theta + alpha) < .0017)
            {
                resultStr = "The plane does not cut the cone in an ellipse.";
                return false;
            }

            // where the cone axis meets the plane, measured from the vertex
            double distToPlane = nmlC.Dot(plane.GetOrigin() - cone.GetOrigin()) / cosTheta;
            var majorDir = axis - nmlC * cosTheta;
            majorDir = majorDir.Length() < 1e-9 ? plane.Frame.GetXAxis() : majorDir.Normalize();

            // the ends of the major axis lie on the two generators in the plane of the axis and the normal
            double s1 = distToPlane * Math.Sin(alpha) / Math.Cos(theta + alpha);
            double s2 = -distToPlane * Math.Sin(alpha) / Math.Cos(theta - alpha);
            double sCenter = (s1 + s2) / 2;
            double zCenter = distToPlane + sCenter * Math.Sin(theta);
            double xCenter = sCenter * Math.Cos(theta);
            double minor = ((zCenter * Math.Tan(alpha)).Square() - xCenter.Square()).SafeSqrt();

            var frame = new NTransform();
            frame.SetTranslation(cone.GetOrigin() + axis * distToPlane + majorDir * sCenter);
            frame.SetAxes(majorDir, nmlC.Cross(majorDir).Normalize(), nmlC);

            ellipse = new Ellipse
            {
                Transform = frame,
                MajorAxis = Math.Abs(s1 - s2) / 2,
                MinorAxis = minor
            };
            return true;
        }
    }
}
