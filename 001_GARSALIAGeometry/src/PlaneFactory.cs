/*
 * Builds BoundedPlane objects: a plane between two planes, a plane normal to a line through a
 * point, a least-squares plane through points, and a plane through a cone–cylinder intersection.
 * The cone–cylinder case samples points with PointFactory and hands them to the point-fit
 * overload, which uses a singular value decomposition. The two-plane case gets the intersection
 * line from LineFactory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARSALIA.Core;
using GARSALIA.Optimization;
using GARSALIA.Logging;

namespace GARSALIA.Geometry
{
    public static class PlaneFactory
    {
        private static readonly ILogIt logger = LogItFactory.Instance.GetLogger("PlaneFactory");

        public static bool MakePlane(Plane plane1, Plane plane2, bool perpendicularPlane, out BoundedPlane resultingPlane, out string resultStr)
        {
            resultStr = "";
            resultingPlane = null;
            var z1 = plane1.GetDirection();
            var b1 = plane1.GetOrigin();
            var z2 = plane2.GetDirection();
            var b2 = plane2.GetOrigin();

            var likeWaysZ = (NVector)z1 + (NVector)z2;
            likeWaysZ /= 2;
            likeWaysZ.Normalize();

            var trans = new NTransform();

            if (!LineFactory.MakeLine(plane1, plane2, out var perpLine, out var strResult))
            {
                // For parallel planes the result is the mid-plane, centred halfway between b1 and
                // its projection on plane2 and using plane1's normal; true is still returned.
                var b2Prj = plane2.ProjectPointToPlane(b1);

                var avgCenter = (b1 + b2Prj) / 2;


                trans.SetOriginAndZAxis(avgCenter, z1);
                logger.Error("PlaneFactory.MakePlane:  Parallel Planes.");
                resultStr = "Parallel Planes: mid-plane returned";
            }
            else
            {
                var ptCenter = perpLine.GetMidPoint();
                var zNormal = perpLine.GetDirection();

                var yNormal = new NUnitVector((NVector)zNormal * likeWaysZ);
                var xNormal = new NUnitVector(zNormal);
                var vecThird = new NUnitVector(yNormal * zNormal);

                // The frame has X along the intersection line, Z from the product of that line's
                // direction with the averaged normal, and Y from the remaining product. It is
                // centred on the line's midpoint.
                trans.SetAxes(xNormal, vecThird, yNormal);
                trans.SetTranslation(ptCenter);

                var transR = !trans; //reverse transform

                var b1Rot = transR * b1;
                var b2Rot = transR * b2;

                // In this frame, plane origins on opposite sides of the XY plane (local z of, say,
                // -2 and 3) mean the candidate plane lies between the inputs. A perpendicular
                // request inverts this test, and a false result turns the frame 90° about X.
                var expectPlanesPointInXPositive = ((b1Rot.z < 0) && (b2Rot.z > 0)) || ((b1Rot.z > 0) && (b2Rot.z < 0));

                if (perpendicularPlane)
                {
                    expectPlanesPointInXPositive = !expectPlanesPointInXPositive;
                }

                if (expectPlanesPointInXPositive == false)
                {
                    //if not, we need to flip the transform
                    trans.Flip90DegAboutX();
                }

                // The mean of the two origins is taken into the frame and its local z is dropped
                // to put it on the plane. It is then brought back to world as the new centre.
                var centerPt = !trans * ((b1 + b2) / 2);
                centerPt.z = 0;

                centerPt = trans * centerPt;
                trans.SetTranslation(centerPt);

                //and we make sure our axes are properly handed
                if (((NVector)z1).Dot(trans.GetZAxis()) < 0)
                {
                    trans.FlipZAxisWhilePreservingXAxis();
                }
                resultStr = "Non-Parallel planes.  Bisecting plane returned";
            }

            resultingPlane = new BoundedPlane();
            resultingPlane.Frame.Set(trans);

            //Bounding points
            var boundPts = new List<NVector>();
            var plane1Pts = (plane1 as BoundedPlane)?.GetBoundingPointsInWorld();
            if (plane1Pts != null) { boundPts.AddRange(plane1Pts); }
            var plane2Pts = (plane2 as BoundedPlane)?.GetBoundingPointsInWorld();
            if (plane2Pts != null) { boundPts.AddRange(plane2Pts); }

            resultingPlane.SetBoundingPoints(boundPts, true);

            return true;
        }

        public static bool MakePlane(Line line, NVector point, out BoundedPlane resultingPlane, out string resultStr)
        {
            resultStr = "";

            var ray = line.GetRay();
            var newTrans = new NTransform();
            newTrans.SetOriginAndZAxis(point, ray.normal);

            resultingPlane = new BoundedPlane();
            resultingPlane.Frame.Set(newTrans);

            return true;
        }

        /// <summary>
        /// Makes a plane using circles running through a Cone and a Cylinder. Point surface finding
        /// is used to find the points on the curves. MakePlane(IList positions, out double maxFitError, out BoundedPlane resultingPlane, out string resultStr) is
        /// used to create the plane.
        /// </summary>
        public static bool MakePlane(Cone cone, Cylinder cylinder, out BoundedPlane resultingPlane, out string resultStr)
        {

            resultingPlane = null;
            resultStr = null;
            const int NUM_POINTS = 16;

            // create a circle a some distance up the cone revolution axis
            const double DISTANCE_ALONG_AXIS = 10;
            // Places 16 points on the cone's circle 10 units up the axis from the vertex. Each
            // line from the vertex through one of them is then intersected with the cylinder.
            var circle = new Circle { Radius = cone.GetRadiusAtDistanceFromVertex(DISTANCE_ALONG_AXIS), Transform = cone.Transform.MakeCopy() };
            circle.Transform.ShiftTranslationAlongZAxis(DISTANCE_ALONG_AXIS);
            var pts = circle.GetPointsAroundCircle(NUM_POINTS);

            var ptsOnIntersection = new List<NVector>();
            foreach (var point in pts)
            {
                // Any line that misses the cylinder makes the whole call fail, and the fitted
                // plane's error is not passed on.
                if (!PointFactory.MakePoint(new Line(cone.GetOrigin(), point), cylinder, out var resultPoint, out var resultStr2))
                {
                    return false;
                }

                ptsOnIntersection.Add(resultPoint);
            }

            if (!MakePlane(ptsOnIntersection, out var fitErr, out var plane, out var resultStr3))
            {
                return false;
            }

            resultingPlane = plane;
            return true;
        }

        public static bool MakePlane(IList<NVector> points, out double maxFitError, out BoundedPlane resultingPlane, out string resultStr)
        {
            maxFitError = 0;
            resultingPlane = null;
            resultStr = null;
            if (points.Count < 3)
            {
                return false;
            }

            //determine where the data are centered
            var ptCenter = points.Avg();

            // Each row holds a point minus the centroid, so the fitted plane passes through the
            // centroid and the SVD sees only the spread.
            var pointMatrix = new double[points.Count, 3];

            for (var ix = 0; ix < points.Count; ix++)
            {
                var delX = points[ix] - ptCenter;
                pointMatrix[ix, 0] = delX.x;
                pointMatrix[ix, 1] = delX.y;
                pointMatrix[ix, 2] = delX.z;
            }

            var svd = GarsaliaOptimizationMathProviderFactoryInstance.Instance.GetSingularValueDecompositionInstance();

            svd.SetAMatrixAndDecompose(pointMatrix);

            var sVals = svd.GetSingularValues();
            var minIdx = 0;

            // The right singular vector with the smallest singular value is the direction of least
            // spread, and it is used as the normal. For example, the corners of a unit square in z
            // = 0 give an all-zero third column, a singular value of 0 and a normal of ±(0,0,1).
            for (var ix = 1; ix < sVals.Length; ix++)
            {
                if (sVals[ix] < sVals[minIdx])
                {
                    minIdx = ix;
                }
            }

            var vMatrix = svd.GetVMatrix();

            var zDir = new NUnitVector(vMatrix[0, minIdx], vMatrix[1, minIdx], vMatrix[2, minIdx]);

            var trans = new NTransform(ptCenter, zDir);

            var plane = new BoundedPlane { Transform = trans };
            //gather the max fit error to plane
            var fitErr = points.Select(pt => plane.EvaluatePoint(pt)).ToList();

            maxFitError = fitErr.MaxAbs();

            resultingPlane = plane;

            return true;
        }
    }
}
