/*
 * Holds three projected angles, each the orientation of a direction inside one coordinate plane:
 * rX in the YZ plane from +Y, rY in the XZ plane from +Z, rZ in the XY plane from +X. A single
 * direction becomes angles through a per-plane TolerancedAtan2, scaled by MathUtils.Deg2Rad and
 * then unwrapped. A pair of normalized directions becomes the signed angle between their
 * projections in each plane. The Set methods and constructors all end by copying rX, rY and rZ.
 */
using System;

namespace GARSALIA.Core
{
    [Blur("NProjectedAngles")]
    public class NProjectedAngles : NAngleVector
    {
        public NProjectedAngles() { }
        
        protected NProjectedAngles(BlurSerializer s) : base(s) { }

        public NProjectedAngles(NAngleVector source)
        {
            rX = source.rX;
            rY = source.rY;
            rZ = source.rZ;
        }

        public NProjectedAngles(NProjectedAngles source)
        {
            Set(source);
        }

        public NProjectedAngles(NVector3 direction, bool angleRepresentation360 = false)
        {
            Set(direction, angleRepresentation360);
        }

        public NProjectedAngles(NVector3 startDir, NVector3 stopDir)
        {
            Set(GetProjectedAnglesInDeg(startDir, stopDir));
        }

        public void Set(NVector3 direction, bool angleRepresentation360 = false)
        {
            Set(GetProjectedAnglesInDeg(direction, angleRepresentation360));
        }

        public void Set(NProjectedAngles projAng)
        {
            rX = projAng.rX;
            rY = projAng.rY;
            rZ = projAng.rZ;
        }

        /// <summary>
        /// Each component is unwrapped on its own through UnwrapAngle, using the same flag.
        /// </summary>
        public void UnwrapAngles(bool angleRepresentation360 = false)
        {
            rX = rX.UnwrapAngle(angleRepresentation360);
            rY = rY.UnwrapAngle(angleRepresentation360);
            rZ = rZ.UnwrapAngle(angleRepresentation360);
        }

        /// <summary>
        /// Fills the three axis labels; ToString uses the brief form.
        /// </summary>
        public static void GetComponentDescriptions (bool brief, out string xTxt, out string yTxt, out string zTxt)
        {
			if (brief)
			{
				xTxt = "Rx from Y";
				yTxt = "Ry from Z";
				zTxt = "Rz from X";
			}
			else
			{
				xTxt = "Angle about +X from +Y in YZ plane";
				yTxt = "Angle about +Y from +Z in XZ plane";
				zTxt = "Angle about +Z from +X in XY plane";
			}
		}

        public override string ToString()
        {
            string xTxt, yTxt, zTxt;
            GetComponentDescriptions(/*brief*/true, out xTxt, out yTxt, out zTxt);
            return string.Format("{0}: {1}, {2}: {3}, {4}: {5} deg.", xTxt, rX, yTxt, rY, zTxt, rZ);
        }

        static NProjectedAngles GetProjectedAnglesInDeg(NVector3 dir, bool angleRepresentation360 = false)
        {
            // Each component is the raw atan2 result divided by MathUtils.Deg2Rad; for dir
            // (0,1,0), rZ = atan2(0,1) = 0, while rY hits the zero-zero case and gets π before
            // scaling.
            NProjectedAngles ang = new NProjectedAngles
            {
                rX = TolerancedAtan2(dir.z, dir.y, 1e-8) / MathUtils.Deg2Rad,
                rY = TolerancedAtan2(dir.x, dir.z, 1e-8) / MathUtils.Deg2Rad,
                rZ = TolerancedAtan2(dir.y, dir.x, 1e-8) / MathUtils.Deg2Rad
            };

            // Unwrapping runs after scaling, so the representation flag acts on the scaled values.
            ang.UnwrapAngles(angleRepresentation360);
            return ang;
        }

        static NProjectedAngles GetProjectedAnglesInDeg(NVector3 start, NVector3 stop)
        {
            start.VerifyNormalized();
            stop.VerifyNormalized();

            NProjectedAngles projAng = new NProjectedAngles();

            // Projections shorter than 0.01 give no usable direction, so that plane's angle is
            // forced to 0; e.g. start (1,0,0) projects to (0,0,0) in YZ and rX becomes 0.
            const double pointSize = 0.01; //cm
            //theta = Rx
            NVector3 vec2DStart = new NVector3(0.0, start.y, start.z);
            NVector3 vec2DStop = new NVector3(0.0, stop.y, stop.z);

            if (vec2DStart.Length() < pointSize || vec2DStop.Length() < pointSize)
            {
                projAng.rX = 0.0;
            }
            else
            {
                // AngleBetween also returns a rotation axis; the angle is negated when that axis
                // points against +X, which gives the rotation a sign. The Y and Z blocks below
                // repeat this with +Y and +Z.
                projAng.rX = vec2DStart.AngleBetween(vec2DStop, out var axis);
                NVector3 expectedAxis = new NVector3(1.0, 0.0, 0.0);
                if (axis.Dot(expectedAxis) < 0.0)
                    projAng.rX = -projAng.rX;
            }

            //psi = Ry
            NVector3 vec2DxzStart = new NVector3(start.x, 0.0, start.z);
            NVector3 vec2DxzStop = new NVector3(stop.x, 0.0, stop.z);

            if (vec2DxzStart.Length() < pointSize || vec2DxzStop.Length() < pointSize)
            {
                projAng.rY = 0.0;
            }
            else
            {
                projAng.rY = vec2DxzStart.AngleBetween(vec2DxzStop, out var axis);
                NVector3 expectedAxis = new NVector3(0.0, 1.0, 0.0);
                if (axis.Dot(expectedAxis) < 0.0)
                    projAng.rY = -projAng.rY;
            }

            //phi = Rz
            NVector3 vec2DxyStart = new NVector3(start.x, start.y, 0.0);
            NVector3 vec2DxyStop = new NVector3(stop.x, stop.y, 0.0);

            if (vec2DxyStart.Length() < pointSize || vec2DxyStop.Length() < pointSize)
            {
                projAng.rZ = 0.0;
            }
            else
            {
                projAng.rZ = vec2DxyStart.AngleBetween(vec2DxyStop, out var axis);
                NVector3 expectedAxis = new NVector3(0.0, 0.0, 1.0);
                if (axis.Dot(expectedAxis) < 0.0)
                    projAng.rZ = -projAng.rZ;
            }

            return projAng;
        }

        //converting a 3D direction in 3D space to 3 angles for a spherical vector;
        //theta = Rx, psi = Ry, phi (referred to as gamma in the title) = Rz
        //ref: http://commons.wikimedia.org/wiki/File:3D_Spherical.svg
        static double TolerancedAtan2(double y, double x, double tolerance = 1e-14)
        {
            // With |y| under the tolerance, x in [0, tolerance) returns π and negative x returns
            // -π, where Math.Atan2 would give 0 for (0,0) and π for (0,-1). In every other case,
            // including x at or above the tolerance, Math.Atan2 decides.
            bool yTooSmall = Math.Abs(y) < tolerance;

            if (yTooSmall)
            {
                if (x < tolerance && x >= 0)
                {
                    return Math.PI;
                }

                if (x < 0)
                {
                    return -Math.PI;
                }
            }

            return Math.Atan2(y, x);
        }
    }
}
