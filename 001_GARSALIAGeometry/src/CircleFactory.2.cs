/*
 * Builds a Circle from three points, from a probe sphere cut by a plane, or from a plane, cylinder
 * or cone, and each overload returns false with resultingCircle null when it cannot. The
 * three-point case meets two in-plane perpendicular bisectors. The plane cases meet an axis line
 * with the plane through PointFactory and keep the plane's orientation. The two cone cases fit a
 * plane through PlaneFactory, cut an ellipse through EllipseFactory, and reduce that ellipse to
 * one radius.
 */
using GARSALIA.Core;

namespace GARSALIA.Geometry
{
    using System;

    public static class CircleFactory
    {
        public static bool MakeCircle(NVector3 p1, NVector3 p2, NVector3 p3, out Circle resultingCircle, out string resultStr)
        {
            var d1 = (p2 - p1).Normalize();
            var d2 = (p3 - p2).Normalize();
            // A |dot| above 0.999999 means the two chords are within about 0.08 degrees of
            // parallel or antiparallel, where the two bisectors would be close to parallel and
            // their meeting point unstable.
            if (Math.Abs(d1.Dot(d2)) > 0.999999)
            {
                resultingCircle = null;
                resultStr = "Points are colinear";
                return false;
            }

            // the perpendicular bisectors of p1-p2 and p2-p3, in the plane of the points, meet at the centre
            var r = p3.DistanceAlongAxisToPointGivenStartAndDirection(p1, d1);
            // pd runs from p3 to the point at distance r along the p1-p2 line from p1. With r
            // placing the foot of p3 there, pd is perpendicular to d1 in the points' plane, and
            // from mp1 it traces the bisector of p1-p2.
            var pd = d1 * r + p1 - p3;
            var mp1 = (p1 + p2) / 2;

            // Same construction for the chord p2-p3, with p1 as the point off that chord.
            r = p1.DistanceAlongAxisToPointGivenStartAndDirection(p2, d2);
            var pd2 = d2 * r + p2 - p1;
            var mp2 = (p2 + p3) / 2;

            var ray1 = new Ray(mp1, pd.Normalize(), null);
            var ray2 = new Ray(mp2, pd2.Normalize(), null);
            // Both rays lie in the points' plane, so the point RayCompare returns is taken as the
            // centre.
            Ray.RayCompare(ray1, ray2, out NVector3 resultPoint, out bool resultIsFromMinDist);

            resultingCircle = new Circle();
            // pd and pd2 both lie in the points' plane, so their cross product is its normal; its
            // sign follows the order of the three points.
            resultingCircle.Frame.SetOriginAndZAxis(resultPoint, pd.Cross(pd2).Normalize());
            resultingCircle.Radius = resultPoint.Distance(p1);
            resultStr = "";
            return true;
        }


        public static bool MakeCircle(Plane plane, NVector3 point, double probeRadius, out Circle resultingCircle, out string resultStr)
        {
            NVector3 projectedPoint = plane.ProjectPointToPlane(point);
            double distToModelPoint = projectedPoint.Distance(ref point);
            resultStr = "";
            resultingCircle = null;
            // Only a sphere of probeRadius about point that the plane cuts strictly inside gives a
            // circle. At a distance equal to or beyond the radius the call fails, and resultStr
            // stays empty.
            if (distToModelPoint < 0 || distToModelPoint >= probeRadius)
                return false;
            resultingCircle = new Circle();
            resultingCircle.Frame.SetOriginAndZAxis(projectedPoint, plane.GetAxis());
            // Example: probeRadius 5 with the point 3 from the plane gives 25 - 9 = 16, so the
            // radius is 4.
            double radiusSquared = probeRadius * probeRadius - distToModelPoint * distToModelPoint;
            resultingCircle.Radius = radiusSquared.SafeSqrt();
            return true;
        }

        public static bool MakeCircle(Plane plane, Cylinder cylinder, out Circle resultingCircle, out string resultStr)
        {
            resultingCircle = null;
            Line line = cylinder.ToLine();
            // The cylinder axis is met as an infinite line. A failure (for example an axis
            // parallel to the plane) passes PointFactory's message out through resultStr.
            if (!PointFactory.TryToMakePoint(line, plane, out NVector3 pt,out resultStr,out _))
                return false;
            resultingCircle = new Circle
            {
                Frame = plane.Frame.MakeCopy()
            };
            // The circle keeps the plane's orientation, moves its origin to where the axis meets
            // the plane, and takes the cylinder radius unchanged.
            resultingCircle.Frame.SetTranslation(ref pt);
            resultingCircle.Radius = cylinder.Radius;
            return true;
        }

        public static bool MakeCircle(Plane plane, Cone cone, out Circle resultingCircle, out string resultStr)
        {
            resultingCircle = null;
            Line line = new Line(cone.GetRay());
            if (!PointFactory.TryToMakePoint(line, plane, out NVector3 pt, out resultStr, out _))
                return false;

            NVector3 center = cone.GetOrigin();
            // The distance from the cone origin to the crossing point is what is passed as the
            // distance from the vertex.
            double distToCenter = pt.Distance(ref center);
            double radiusAtThatPlane = cone.GetRadiusAtDistanceFromVertex(distToCenter);
            resultingCircle = new Circle
            {
                Frame = plane.Frame.MakeCopy()
            };
            resultingCircle.Frame.SetTranslation(ref pt);
            resultingCircle.Radius = radiusAtThatPlane;
            return true;
        }

        public static bool MakeCircle(Cone cone, Cylinder cylinder, out Circle resultingCircle, out string resultStr)
        {
            resultingCircle = null;
            resultStr = null;
            // The plane comes from 16 cone points hit on the cylinder. Its message is dropped, so
            // resultStr stays null if this step fails.
            if (!PlaneFactory.MakePlane(cone, cylinder, out BoundedPlane plane, out string resultingStr))
                return false;
            if (!EllipseFactory.MakeEllipse(cylinder, plane, out Ellipse ellipse, out resultStr))
                return false;

            resultingCircle = new Circle
            {
                Transform = ellipse.Transform.MakeCopy(),
                Radius = (ellipse.MajorAxis * ellipse.MajorAxis).Abs().SafeSqrt()
            };
            return true;
        }

        public static bool MakeCircle(Cone cone1, Cone cone2, out Circle resultingCircle, out string resultStr)
        {
            resultingCircle = null;
            if (!PlaneFactory.MakePlane(cone1, cone2, out BoundedPlane plane, out resultStr))
                return false;
            if (!EllipseFactory.MakeEllipse(cone1, plane.GetPlane(), out Ellipse ellipse, out resultStr))
                return false;

            resultingCircle = new Circle
            {
                Transform = ellipse.Transform,
                Radius = Math.Sqrt(Math.Abs(ellipse.MajorAxis * ellipse.MinorAxis))
            };
            return true;
        }

    }
}
