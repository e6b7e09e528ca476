/*
 * Models a plane with a polygon boundary stored as XY points in the plane's own frame; the
 * inherited Frame places that polygon in the world. A boundary comes from a default square, a copy
 * of another bounded plane, or world points that are downsampled, projected into the plane,
 * deduplicated and optionally reduced to a convex hull. Work done in the plane frame is mapped
 * back to the world with Frame, so any change to Frame moves the boundary along with it.
 * Re-centring, normal reversal and scaling edit the stored points in step with the frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARSALIA.Core;

namespace GARSALIA.Geometry
{
    [Serializable]
    public class BoundedPlane : Plane
    {
        /// <summary>
        /// Polygon vertices in plane-frame coordinates, with z expected to be 0; null means
        /// unbounded, and ProjectPointBounded then falls back to plain projection.
        /// </summary>
        private List<NVector> boundingXyPointsInPlaneFrame;
        /// <summary>
        /// Half-width of the default square, so the default boundary spans 10 × 10 units.
        /// </summary>
        private const double defaultPlaneSize = 5.0;

        /// <summary>
        /// The default boundary is a square with corners at (±5, ±5, 0).
        /// </summary>
        public BoundedPlane()
        {
            SetBoundingPoints(defaultPlaneSize, defaultPlaneSize);
        }
        public BoundedPlane(BoundedPlane source)
            : base(source)
        {
            Set(source);
        }
        /// <summary>
        /// Copies the plane data and then installs the default square, because a plain Plane has no
        /// boundary to copy.
        /// </summary>
        public BoundedPlane(Plane source)
            : base(source)
        {
            Set(source);
            SetBoundingPoints(defaultPlaneSize, defaultPlaneSize);
        }
        public override IList<NVector> GetRepresentativePoints()
        {
            return GetBoundingPointsInWorld();
        }
        public override Plane GetPlane()
        {
            return new BoundedPlane(this);
        }
        public void Set(BoundedPlane source)
        {
            base.Set(source);
            // Deep-copies the list so the two planes never share NVector objects; a null source or
            // null list leaves this plane unbounded.
            BoundingXYPointsInPlaneFrame = source?.BoundingXYPointsInPlaneFrame?.DeepCopy() as List<NVector>;
        }
        /// <summary>
        /// Replaces the boundary with a rectangle of half-extents xDist and yDist, centred on the
        /// frame origin. The corners are listed in the order (+,+), (+,−), (−,−), (−,+).
        /// </summary>
        public void SetBoundingPoints(double xDist, double yDist)
        {
            BoundingXYPointsInPlaneFrame = new List<NVector>
            {
                new NVector(xDist, yDist, 0),
                new NVector(xDist, -yDist, 0),
                new NVector(-xDist ,-yDist, 0),
                new NVector(-xDist, yDist, 0)
            };
        }
        public List<NVector> BoundingXYPointsInPlaneFrame
        {
            get { return boundingXyPointsInPlaneFrame; }
            set { boundingXyPointsInPlaneFrame = value; }
        }
        /// <summary>
        /// Moves the frame origin to the polygon's area centroid and shifts each stored point by
        /// the same offset, so world positions stay unchanged. Example: for a square (0,0)–(2,2)
        /// the centroid is (1,1); the origin moves to Frame*(1,1,0) and the corners become (±1,
        /// ±1). Returns false if there are no points or the centroid is degenerate.
        /// </summary>
        public bool CenterPlaneWithinBoundingPoints()
        {
            if (BoundingXYPointsInPlaneFrame == null || BoundingXYPointsInPlaneFrame.Count < 1)
                return false;
            NVector midPointInPlane = ComputeBoundingPolygonCentroid();
            if (midPointInPlane == null)
                return false;
            midPointInPlane.z = 0;
            NVector newT = this.Frame * midPointInPlane;
            this.Frame.SetTranslation(newT);
            foreach (NVector p in BoundingXYPointsInPlaneFrame)
                p.Subtract(midPointInPlane);
            return true;
        }
        /// <summary>
        /// Size is the distance between the pair returned by Find2FarthestPoints; for the default
        /// square that is the diagonal, √200 ≈ 14.14. Returns null when there is no boundary or no
        /// pair is found.
        /// </summary>
        public override double? GetSize()
        {
            var extremePoints = BoundingXYPointsInPlaneFrame?.Find2FarthestPoints();
            if ((extremePoints?.Count ?? 0) != 2) return null;
            return extremePoints[0].Distance(extremePoints[1]);
        }
        /// <summary>
        /// Mirrors each point across the plane-frame x axis by negating y. Reversing the list keeps
        /// the winding direction consistent, because a mirror reverses orientation.
        /// </summary>
        public override void ReverseNormalDirection()
        {
            base.ReverseNormalDirection();
            if(BoundingXYPointsInPlaneFrame!=null)
            {
                BoundingXYPointsInPlaneFrame.Reverse();
                foreach (NVector v in BoundingXYPointsInPlaneFrame)
                    v.y *= -1;
            }
        }
        /// <summary>
        /// Scales the boundary points along with the base geometry so the polygon keeps its place
        /// relative to the scaled plane.
        /// </summary>
        public override void ScaleLength(double s)
        {
            base.ScaleLength(s);
            if (BoundingXYPointsInPlaneFrame != null)
            {
                foreach (NVector v in BoundingXYPointsInPlaneFrame)
                    v.Scale(s);
            }
        }
        /// <summary>
        /// Returns null when the point's plane-frame position lies outside the polygon. Otherwise
        /// it drops the point onto the plane and returns the plane axis as the normal. The
        /// containment test runs before z is cleared.
        /// </summary>
        public override PointAndNormal ProjectPointBounded(NVector measuredPt)
        {
            if (BoundingXYPointsInPlaneFrame == null || !BoundingXYPointsInPlaneFrame.Any())
                return ProjectPoint(measuredPt);
            var measuredPtInPlaneFrame = !Frame * measuredPt;
            var analyzer = new PointAnalyzer(BoundingXYPointsInPlaneFrame);
            if (!analyzer.IsPointInPolygon(measuredPtInPlaneFrame))
                return null;

            measuredPtInPlaneFrame.z = 0;
            var pointInWorld = Frame * measuredPtInPlaneFrame;
            return new PointAndNormal {point = pointInWorld, normal = GetAxis()};
        }
        /// <summary>
        /// On failure this stores null, which discards the previous boundary and leaves the plane
        /// unbounded. The call returns true only if at least one point was produced.
        /// </summary>
        public bool SetBoundingPoints(IEnumerable<NVector> worldPoints, bool convexHull)
        {
            List<NVector> pointsInPlane = ComputeBoundingPoints(worldPoints, convexHull);
            BoundingXYPointsInPlaneFrame = pointsInPlane;
            return pointsInPlane != null && pointsInPlane.Count > 0;
        }
        public List<NVector> GetBoundingPointsInWorld()
        {
            var boundingXYPointsInPlaneFrame = BoundingXYPointsInPlaneFrame;
            if (boundingXYPointsInPlaneFrame == null)
                return null;
            return boundingXYPointsInPlaneFrame
                .Select(nVector => Frame * nVector)
                .ToList();
        }
        /// <summary>
        /// Computes the area centroid by fanning triangles from the origin over each edge. Each
        /// triangle contributes its centroid weighted by its signed area. Example: square
        /// (0,0),(2,0),(2,2),(0,2) gives areas 0, 2, 2, 0 and centroids (4/3,2/3) and (2/3,4/3);
        /// (4,4)/4 = (1,1). Either winding works because the signs cancel in the division.
        /// </summary>
        private NVector ComputeBoundingPolygonCentroid()
        {
            if (BoundingXYPointsInPlaneFrame == null || BoundingXYPointsInPlaneFrame.Count < 2)
                return null;
            var pt0 = new NVector();
            var pts = BoundingXYPointsInPlaneFrame.Select(v => new NVector(v.x, v.y, 0)).ToList();
            // Appending the first point again closes the polygon, so the last edge back to the
            // start is included.
            pts.Add(BoundingXYPointsInPlaneFrame.First());
            var segments = new List<Tuple<double, NVector>>();
            for (int i = 1; i < pts.Count; i++)
            {
                NVector pt1 = pts[i - 1];
                NVector pt2 = pts[i];
                double s = ((pt1.x - pt0.x) * (pt2.y - pt0.y) - (pt1.y - pt0.y) * (pt2.x - pt0.x)) / 2.0; // signed area of the fan triangle
                NVector sum = (pt1 + pt2 + pt0) / 3;
                segments.Add(new Tuple<double, NVector>(s, sum));
            }
            double totalArea = segments.Sum(tuple => tuple.Item1);
            // A near-zero total area (collinear or too few distinct points) would blow up the
            // division, so null is returned instead.
            if (Math.Abs(totalArea) < 0.0001)
                return null;
            List<NVector> weightedAveList = segments.Select(tuple => tuple.Item2 * tuple.Item1).ToList();
            var ptSumVector = new NVector();
            foreach (NVector p in weightedAveList)
                ptSumVector = ptSumVector + p;
            return ptSumVector / totalArea;
        }
        /// <summary>
        /// Returns null for fewer than 3 input points. Without the hull option the projected,
        /// deduplicated points are returned as they are, and after deduplication that can be fewer
        /// than 3.
        /// </summary>
        private List<NVector> ComputeBoundingPoints(IEnumerable<NVector> worldPointsIn, bool convexHull)
        {
            var worldPoints = worldPointsIn?.ToList();
            if ((worldPoints?.Count ?? 0) < 3) return null;
            var worldPointsSimplified = new List<NVector>();
            NTransform planeInWorld = !this.Frame;

            // Large inputs are thinned by a fixed integer stride: 5000 points give stride 5 and
            // keep 1000, and 2001 points give stride 2 and keep 1001. At 2000 points or fewer
            // every point is kept.
            var factor = worldPoints.Count > 2000 ? worldPoints.Count/1000 : 1;
            for (int i = 0; i < worldPoints.Count; i += factor)
            {
                var worldPoint = worldPoints[i];
                NVector p = planeInWorld * worldPoint;
                p.z = 0;
                worldPointsSimplified.Add(p);
            }
            //remove duplicate points
            for (int i=0; i<worldPointsSimplified.Count; i++)
            {
                NVector p0 = worldPointsSimplified[i];
                for (int j=i+1; j < worldPointsSimplified.Count; j++)
                {
                    // Decrementing j after RemoveAt rechecks the index that the next point has
                    // just shifted into.
                    if (p0.Distance(worldPointsSimplified[j]) < 1e-12)
                        worldPointsSimplified.RemoveAt(j--);
                }
            }
            if (!convexHull) return worldPointsSimplified;
            List<int> edgePointIndices = new List<int>();
            MakeConvexRepresentation(worldPointsSimplified, edgePointIndices);

            //fallback for a accurate facet
            if (edgePointIndices.Count < 3)
            {
                //revert
                edgePointIndices.Clear();
                // If the hull gives fewer than 3 vertices, a triangle from Find3FarthestPoints is
                // used instead. If that also fails, the result is null.
                if (worldPointsSimplified.Find3FarthestPoints(out int p1Index, out int p2Index, out int p3Index))
                {
                    edgePointIndices.Add(p1Index);
                    edgePointIndices.Add(p2Index);
                    edgePointIndices.Add(p3Index);
                }
            }
            List<NVector> boundingPoints = null;
            if (worldPointsSimplified.Count >= 3 && edgePointIndices.Count >= 3)
            {
                boundingPoints = edgePointIndices.Select(edgeIndex => new NVector(worldPointsSimplified[edgeIndex])).ToList();
            }
            return boundingPoints;
        }
        /// <summary>
        /// Returns plane-frame indices of hull vertices in edgeIndices, starting at the lowest
        /// point. Remaining points are ordered by decreasing angle from that point and then
        /// filtered with a turn test like a Graham scan. Callers check edgeIndices.Count rather
        /// than the bool.
        /// </summary>
        private static bool MakeConvexRepresentation(List<NVector> ptsOnPlane, List<int> edgeIndices)
        {
            if (ptsOnPlane.Count < 3)
                return false;

            //locate the lowest point- definitely on the convex hull!
            int lowestIndex = 0;
            double lowestY = 1.0e+6, highestX = -1.0e+6;
            for (int i = 0; i < ptsOnPlane.Count; i++)
            {
                NVector p1 = ptsOnPlane[i];
                // Picks the lowest y and breaks ties by the largest x. The i == 0 branch makes the
                // ±1e6 initial values irrelevant.
                if (i == 0 || p1.y < lowestY)
                {
                    lowestY = p1.y;
                    highestX = p1.x;
                    lowestIndex = i;
                }
                if (i > 0 && p1.y == lowestY && p1.x > highestX)
                {
                    highestX = p1.x;
                    lowestIndex = i;
                }
            }
            edgeIndices.Add(lowestIndex);
            NVector startPoint = ptsOnPlane[lowestIndex];

            //perform a jarvis march
            List<int> convexHullIndices = new List<int>();
            List<int> leftOverIndices = new List<int>();
            for (int i = 0; i < ptsOnPlane.Count; i++)
            {
                if (i != lowestIndex)
                    leftOverIndices.Add(i);
            }
            // Each pass takes the leftover point with the smallest cosine against +x, which is the
            // largest angle in [0, π], since every point lies on or above the start. Points at the
            // same angle within 1e-8 are dropped, except for the farthest.
            while (leftOverIndices.Count > 0)
            {
                var minAngle = 1.0e+6;
                double maxPointDist = 0;
                int maxAngleIndex = 0;
                List<int> equalAngleIndices = new List<int>();
                for (int j = 0; j < leftOverIndices.Count; j++)
                {
                    //find the smallest angle between one of the leftover points and the positive x axis
                    NVector vFromStart = ptsOnPlane[leftOverIndices[j]] - startPoint;
                    double pToStartPointDist = vFromStart.Length();
                    // A point equal to the start has zero length, so its raw x of 0 is used as the
                    // cosine to avoid dividing by zero.
                    double cos = pToStartPointDist == 0 ? vFromStart.x : vFromStart.x / pToStartPointDist;
                    if (Math.Abs(cos - minAngle) < 1.0e-8)
                    {
                        //get the farthest possiblity
                        if (pToStartPointDist > maxPointDist)
                        {
                            equalAngleIndices.Add(maxAngleIndex);
                            maxAngleIndex = j;
                            maxPointDist = pToStartPointDist;
                        }
                        else
                        {
                            equalAngleIndices.Add(j);
                        }
                    }
                    else if (cos < minAngle)
                    {
                        minAngle = cos;
                        maxAngleIndex = j;
                        maxPointDist = pToStartPointDist;
                    }
                }

                convexHullIndices.Add(leftOverIndices[maxAngleIndex]);
                leftOverIndices.RemoveAt(maxAngleIndex);
                // Removing maxAngleIndex shifts every later index down by one, so the tie indices
                // are adjusted before they are removed.
                for (int i = 0; i < equalAngleIndices.Count; i++)
                    if (maxAngleIndex < equalAngleIndices[i])
                        equalAngleIndices[i] = equalAngleIndices[i] - 1;
                // Removes the tied points one at a time and decrements the larger remaining tie
                // indices after each removal, so each one still names the right element.
                while (equalAngleIndices.Count > 0) { leftOverIndices.RemoveAt(equalAngleIndices[0]); for (int k = 1; k < equalAngleIndices.Count; k++) if (equalAngleIndices[0] < equalAngleIndices[k]) equalAngleIndices[k] = equalAngleIndices[k] - 1; equalAngleIndices.RemoveAt(0); }
            }

            // The ordering runs from the left side over the top to the right, which is clockwise
            // with y up. A left turn means the last kept vertex is concave.
            edgeIndices.Add(convexHullIndices[0]);
            for (int j = 1; j < convexHullIndices.Count; j++)
            {
                NVector p1 = ptsOnPlane[edgeIndices[edgeIndices.Count - 2]];
                NVector p2 = ptsOnPlane[edgeIndices.Last()];
                NVector p3 = ptsOnPlane[convexHullIndices[j]];
                NVector v1 = p2 - p1;
                NVector v2 = p3 - p1;
                double crossProductZ = (v1.x * v2.y) - (v1.y * v2.x);
                // Zero or negative cross product (a right turn or collinear) keeps the point. A
                // positive one pops the previous vertex and retries the same point against the
                // shorter chain.
                if (!(crossProductZ > 0))
                {
                    edgeIndices.Add(convexHullIndices[j]);
                }
                else
                {
                    edgeIndices.RemoveAt(edgeIndices.Count - 1);
                    j--;
                    // Popping back to only the start point means no hull could be formed.
                    if (edgeIndices.Count == 1)
                        return false; //no edge points were found
                }
            }
            return true;
        }
    }
}
