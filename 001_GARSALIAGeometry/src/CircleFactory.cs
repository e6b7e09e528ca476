/*
 * Builds circles from other geometry; each overload returns true with the circle in an out
 * parameter, or false on failure. Three points give the circle through them, centred where two
 * chord bisector rays meet. A plane and a probe sphere give the circle the sphere cuts from the
 * plane. A plane across a cylinder or cone gives a circle centred where the solid's axis meets the
 * plane. A cone with a cylinder goes through PlaneFactory and EllipseFactory, and intersections
 * are handed to PointFactory and Ray.
 */
using System;
using GARSALIA.Core;

namespace GARSALIA.Geometry
{
    public static class CircleFactory
    {
        public static bool MakeCircle(NVector p1, NVector p2, NVector p3, out Circle resultingCircle, out string resultStr)
        {

            var d1 = new NUnitVector(p2 - p1);
            var d2 = new NUnitVector(p3 - p2);
            // Unit chord directions with a dot product near ±1 mean the three points lie on one
            // line, so no single circle passes through them. For example, (1,0,0), (0,1,0) and
            // (-1,0,0) give a dot of 0 and end with centre (0,0,0) and radius 1.
            if (Math.Abs(d1.Dot(d2)) > 0.999999)
            {
                resultingCircle = null;
                resultStr = "Points are colinear";
                return false;
            }

            var r = p3.DistanceAlongAxisToPoint(p1, p2);
            // d1 * r + p1 is the point r along the first chord from p1, and subtracting p3 gives
            // pd. pd is the direction of a ray from that chord's midpoint, and pd2 does the same
            // for the second chord, so the two rays act as the chords' bisectors.
            var pd = d1 * r + p1 - p3;

            var mp1 = (p1 + p2) / 2;

            r = p1.DistanceAlongAxisToPoint(p2, p3);
            var pd2 = d2 * r + p2 - p1;

            var mp2 = (p2 + p3) / 2;

            var ray1 = new Ray(mp1, new NUnitVector(pd), null);
            var ray2 = new Ray(mp2, new NUnitVector(pd2), null);

            // The point RayCompare returns from the two bisector rays becomes the centre. The
            // normal comes from pd and pd2, which both lie in the points' plane, and the radius is
            // the centre's distance to p1.
            Ray.RayCompare(ray1, ray2, out var resultPoint, out var resultIsFromMinDist);

            resultingCircle = new Circle();
            resultingCircle.Frame.SetOriginAndZAxis(resultPoint, new NUnitVector(pd * pd2));

            resultingCircle.Radius = resultPoint.Distance(p1);

            resultStr = "";
            return true;
        }

        public static bool MakeCircle(Plane plane, NVector point, double probeRadius, out Circle resultingCircle, out string resultStr)
        {
            // project the point to the plane
            var projectedPoint = plane.ProjectPointToPlane(point);

            // find the distance between the projected point and the measured point
            var dist = projectedPoint.Distance(point);

            resultStr = "";
            resultingCircle = new Circle();

            // The probe sphere of radius probeRadius around point cuts the plane only when the
            // point's distance from the plane is strictly between 0 and that radius. For example,
            // radius 5 at distance 3 gives a circle of radius √(25−9) = 4 around the projected
            // point.
            if (dist <= 0 || dist >= probeRadius)
            {
                return false;
            }

            resultingCircle.Frame.SetOriginAndZAxis(projectedPoint, plane.GetAxis());

            // compute the radius of the circle using pythagoras

            var radiusSquared = (probeRadius * probeRadius) - (dist * dist);
            resultingCircle.Radius = radiusSquared.SafeSqrt();

            return true;
        }

        public static bool MakeCircle(Plane plane, Cylinder cylinder, out Circle resultingCircle, out string resultStr)
        {
            resultStr = "";
            resultingCircle = new Circle { Frame = plane.Frame.MakeCopy() };

            if (!PointFactory.MakePoint(cylinder.ToLine(), plane, out var resultPoint, out resultStr))
            {
                return false;
            }

            resultingCircle.Frame.SetTranslation(resultPoint);
            resultingCircle.Radius = cylinder.Radius;
            return true;
        }

        public static bool MakeCircle(Plane plane, Cone cone, out Circle resultingCircle, out string resultStr)
        {
            resultStr = "";
            resultingCircle = new Circle { Frame = plane.Frame.MakeCopy() };

            if (!PointFactory.MakePoint(new Line(cone.GetRay()), plane, out var resultPoint, out resultStr))
            {
                return false;
            }

            // measure that to distance from the cone origin
            var dist = resultPoint.Distance(cone.GetOrigin());

            // get the cone radius at that distance
            var rad = cone.GetRadiusAtDistanceFromVertex(dist);

            resultingCircle.Frame.SetTranslation(resultPoint);
            resultingCircle.Radius = rad;
            return true;
        }

        public static bool MakeCircle(Cone cone, Cylinder cylinder, out Circle resultingCircle, out string resultStr)
        {
            resultingCircle = null;
            resultStr = null;

            if (!PlaneFactory.MakePlane(cone, cylinder, out var plane, out var planeResult))
            {
                return false;
            }

            if (!EllipseFactory.MakeEllipse(cylinder, plane, out var ellipse, out var ellipseResult))
            {
                return false;
            }

            resultingCircle = new Circle
            {
                Transform = ellipse.Transform.MakeCopy(),
                Radius = (ellipse.MajorAxis * ellipse.MajorAxis).Abs().SafeSqrt()
            };

            return true;
        }
    }
}
