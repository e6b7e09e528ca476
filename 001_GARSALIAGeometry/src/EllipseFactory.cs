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
            var majorAxis = nmlC * nmlCyl;
            var minorAxis = majorAxis * nmlC;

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
    }
}
