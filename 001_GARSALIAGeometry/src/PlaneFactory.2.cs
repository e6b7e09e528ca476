    using GARSALIA.Core;
    using GARSALIA.Logging;

namespace GARSALIA.Geometry
{
    using System.Collections.Generic;

    public static class PlaneFactory
    {
        #region Statics
        private static readonly ILogIt logger = LogItFactory.Instance.GetLogger(nameof(PlaneFactory));
        #endregion

        /// <summary>
        /// Makes a plane through the point whose normal is the direction of the line.
        /// </summary>
        public static bool MakePlane(Line line, NVector3 point, out BoundedPlane resultingPlane, out string resultStr)
        {
            resultStr = "";
            Ray newRay = line.GetRay();
            NTransform trans = new NTransform();
            trans.SetOriginAndZAxis(point, newRay.normal);
            resultingPlane = new BoundedPlane();
            resultingPlane.Frame.Set(trans);
            return true;
        }

        // It is ... tough - to make a plane from a cone and a cylinder.   The issue is that these primitives
        // have infinite length.  Imagine a cone that big starts small near the XY plane, and gets big VERY
        // close to the XY plane (circa a z = 0.0000000001).  Since the extreme plane intersections of both of
        // these objects have the exact same radii in both cases, it matters not at all to the host object
        // what the actual z value is.  If it is too close to zero, then we will be unable to find perpendicular
        // lines from the (0,0,0) origin of the cylinder and the plane of the cone.  To get around this, we can change the
        // origin of the axis, but move to a point where the radius of both cylinder and cone is large.

        // This method works best on features that live near the gage home.  As you get towards the end of their definition,
        // perpendiculars become more tenuous, based upon where we select the test planes location

        public static bool MakePlane(Cone cone, Cylinder cylinder, out BoundedPlane resultingPlane, out string resultStr)
        {
            resultingPlane = null;
            resultStr = null;
            List<NVector3> pts = GetConeEdgePoints(cone);
            List<NVector3> projectedPoints = new List<NVector3>();
            foreach (NVector3 pt in pts)
            {
                Line tempLine = new Line(cone.GetOrigin(), pt);
                if (!PointFactory.TryToMakePoint(tempLine, cylinder, out NVector3 resultingPoint, out _))
                    return false;
                projectedPoints.Add(resultingPoint);
            }
            if (!PlaneFactory.MakePlane(projectedPoints, out _, out BoundedPlane planePossibility, out _))
                return false;


            resultingPlane = planePossibility;
            return true;
        }

        public static bool MakePlane(Cone cone1, Cone cone2, out BoundedPlane resultingPlane, out string resultStr)
        {
            resultingPlane = null;
            resultStr = string.Empty;
            List<NVector3> pts = GetConeEdgePoints(cone1);
            List<NVector3> projectedPoints = new List<NVector3>();
            foreach (NVector3 pt in pts)
            {
                Line tempLine = new Line(cone1.GetOrigin(), pt);
                if (!PointFactory.TryToMakePoint(tempLine, cone2, out NVector3 resultingPoint, out _))
                    return false;
                projectedPoints.Add(resultingPoint);
            }
            if (!PlaneFactory.MakePlane(projectedPoints, out _, out BoundedPlane planePossibility, out _))
                return false;


            resultingPlane = planePossibility;
            return true;
        }

         static List<NVector3> GetConeEdgePoints(Cone cone)
        {
            Circle circle = new Circle
            {
                Radius = cone.GetRadiusAtDistanceFromVertex(10),
                Transform = cone.Transform.MakeCopy()
            };
            circle.Transform.ShiftTranslationAlongZAxis(10);
            return circle.GetPointsAroundCircle(16);
        }
    }
}
