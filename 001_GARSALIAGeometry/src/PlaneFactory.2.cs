    using GARSALIA.Core;
    using GARSALIA.Logging;
    using GARSALIA.Optimization;

namespace GARSALIA.Geometry
{
    using System.Collections.Generic;
    using System.Linq;

    public static class PlaneFactory
    {
        #region Statics
        private static readonly ILogIt logger = LogItFactory.Instance.GetLogger(nameof(PlaneFactory));
        #endregion

        /// <summary>
        /// The plane that bisects the two planes (the mid-plane when they are parallel); with perpendicularPlane, the
        /// other bisector.
        /// </summary>
        public static bool MakePlane(Plane plane1, Plane plane2, bool perpendicularPlane, out BoundedPlane resultingPlane, out string resultStr)
        {
            resultStr = "";
            resultingPlane = null;
            NVector3 z1 = plane1.GetDirection();
            NVector3 b1 = plane1.GetOrigin();
            NVector3 z2 = plane2.GetDirection();
            NVector3 b2 = plane2.GetOrigin();

            NVector3 likeWaysZ = ((z1 + z2) / 2).Normalize();

            NTransform trans = new NTransform();

            if (!LineFactory.MakeLine(plane1, plane2, out Line perpLine, out _))
            {
                NVector3 b2Prj = plane2.ProjectPointToPlane(b1);
                NVector3 avgCenter = (b1 + b2Prj) / 2;
                trans.SetOriginAndZAxis(avgCenter, z1);
                logger.Error("PlaneFactory.MakePlane:  Parallel Planes.");
                resultStr = "Parallel Planes: mid-plane returned";
            }
            else
            {
                NVector3 ptCenter = perpLine.GetMidPoint();
                NVector3 zNormal = perpLine.GetDirection();

                NVector3 yNormal = zNormal.Cross(likeWaysZ).Normalize();
                NVector3 xNormal = zNormal;
                NVector3 vecThird = yNormal.Cross(zNormal).Normalize();

                trans.SetAxes(xNormal, vecThird, yNormal);
                trans.SetTranslation(ptCenter);

                NTransform transR = !trans; //reverse transform

                NVector3 b1Rot = transR * b1;
                NVector3 b2Rot = transR * b2;

                bool expectPlanesPointInXPositive = ((b1Rot.z < 0) && (b2Rot.z > 0)) || ((b1Rot.z > 0) && (b2Rot.z < 0));

                if (perpendicularPlane)
                {
                    expectPlanesPointInXPositive = !expectPlanesPointInXPositive;
                }

                if (expectPlanesPointInXPositive == false)
                {
                    //if not, we need to flip the transform
                    trans.Flip90DegAboutX();
                }

                NVector3 centerPt = (!trans * ((b1 + b2) / 2)).ZeroZComponent();
                centerPt = trans * centerPt;
                trans.SetTranslation(centerPt);

                //and we make sure our axes are properly handed
                if (z1.Dot(trans.GetZAxis()) < 0)
                {
                    trans.FlipZAxisWhilePreservingXAxis();
                }
                resultStr = "Non-Parallel planes.  Bisecting plane returned";
            }

            resultingPlane = new BoundedPlane();
            resultingPlane.Frame.Set(trans);

            //Bounding points
            List<NVector3> boundPts = new List<NVector3>();
            List<NVector3> plane1Pts = (plane1 as BoundedPlane)?.GetBoundingPointsInWorld();
            if (plane1Pts != null) { boundPts.AddRange(plane1Pts); }
            List<NVector3> plane2Pts = (plane2 as BoundedPlane)?.GetBoundingPointsInWorld();
            if (plane2Pts != null) { boundPts.AddRange(plane2Pts); }

            resultingPlane.SetBoundingPoints(boundPts, true);

            return true;
        }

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

        /// <summary>
        /// Least-squares plane through the points (the singular vector of the centred points with the smallest
        /// singular value), bounded by their convex hull; maxFitError is the largest distance of a point from it.
        /// </summary>
        public static bool MakePlane(IList<NVector3> points, out double maxFitError, out BoundedPlane resultingPlane, out string resultStr)
        {
            maxFitError = 0;
            resultingPlane = null;
            resultStr = null;
            if (points.Count < 3)
            {
                return false;
            }

            //determine where the data are centered
            NVector3 ptCenter = points.Avg();

            double[,] pointMatrix = new double[points.Count, 3];

            for (int ix = 0; ix < points.Count; ix++)
            {
                NVector3 delX = points[ix] - ptCenter;
                pointMatrix[ix, 0] = delX.x;
                pointMatrix[ix, 1] = delX.y;
                pointMatrix[ix, 2] = delX.z;
            }

            ISingularValueDecompositionProvider svd = GarsaliaOptimizationMathProviderFactoryInstance.Instance.GetSingularValueDecompositionInstance();

            svd.SetAMatrixAndDecompose(pointMatrix);

            double[] sVals = svd.GetSingularValues();
            int minIdx = 0;

            for (int ix = 1; ix < sVals.Length; ix++)
            {
                if (sVals[ix] < sVals[minIdx])
                {
                    minIdx = ix;
                }
            }

            double[,] vMatrix = svd.GetVMatrix();

            NVector3 zDir = new NVector3(vMatrix[0, minIdx], vMatrix[1, minIdx], vMatrix[2, minIdx]).Normalize();

            NTransform trans = new NTransform(ptCenter, zDir);

            BoundedPlane plane = new BoundedPlane { Transform = trans };
            plane.SetBoundingPoints(points, true);
            //gather the max fit error to plane
            List<double> fitErr = points.Select(pt => plane.EvaluatePoint(pt)).ToList();

            maxFitError = fitErr.MaxAbs();

            resultingPlane = plane;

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
