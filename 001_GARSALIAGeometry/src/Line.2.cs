/*
 * Models a finite line segment as a frame plus a length. The frame's translation is the start
 * point, its Z axis is the unit direction, and the end lies Length units along that axis. Reverse,
 * Merge and both AdjustEndsToMatchExtrema overloads rebuild the segment through SetFromEndpoints,
 * so the frame and Length change together. Projections treat the segment either as an infinite
 * line or as bounded by local z in [0, Length]. Equality and merging test only whether two
 * segments share a carrier line.
 */
using GARSALIA.Core;
using GARSALIA.Optimization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GARSALIA.Geometry
{
    [Blur("Line", 0)]
    public partial class Line : GeometryBase, IDirection, IRay, ILength, GARSALIA.Core.INominalLengthProvider, GARSALIA.Core.Interfaces.ISimulateMeasurements, IIntersectionFinder, 
        IFindLineIntersection
    {
        /// <summary>
        /// Distance from the start (frame origin) to the end along the frame Z axis; it is
        /// serialized after the base data and multiplied by ScaleLength.
        /// </summary>
        public double Length { get; set; }

        #region Asterisk serialization

        public override void Serialize(BlurSerializer s)
        {
            base.Serialize(s);
            s.Write(Length);
        }

        /// <summary>
        /// Reads in the same order Serialize writes: base fields first, then Length.
        /// </summary>
        protected Line(BlurSerializer s) : base(s)
		{
			Length = s.ReadDouble();
        }

        #endregion

        public Line()
		{
			// The default segment has length 10 along whatever frame the base class provides.
			Length = 10.0;
		}

        public Line(Line source) => Set(source);

        public Line(Ray source) => Set(source);

        public Line(NVector3 ptA, NVector3 ptB) => SetFromEndpoints(ptA, ptB);

        public override double? GetSize() => Length;

        /// <summary>
        /// Samples ten points from start to end at spacing Length/9; for example, Length 9 gives
        /// local z = 0, 1, ..., 9. The last sample is forced to exactly Length so rounding in the
        /// repeated additions cannot leave it short of the end. Points are built in the local frame
        /// and then mapped to world by Frame.
        /// </summary>
        public override IList<NVector3> GetRepresentativePoints()
        {
            List<NVector3> ret = new List<NVector3>();
            double dist = Length / 9.0;
            var zDist = 0.0;
            for(var i = 0; i < 10; i++, zDist += dist)
            {
                if (i == 9) zDist = Length;
                var pt = new NVector3(0.0, 0.0, zDist);
                ret.Add(Frame * pt);
            }
            return ret;
        }


        /// <summary>
        /// Takes the largest of three distances. The first is the perpendicular gap from other's
        /// ray to this midpoint. The second is how far that midpoint lies past other's ray ends,
        /// with null treated as 0. The third is the axis mismatch, ignoring sign, turned into a
        /// distance over this line's size. A non-Line gets double.MaxValue.
        /// </summary>
        public override double GetDifferenceScore(GeometryBase other)
		{
			if (other is not Line otherLine) return double.MaxValue;
			var list = new List<double>();
			var otherRay = otherLine.GetRay();
            var midPoint = GetMidPoint();
			var error = otherRay.DistanceFromRayToPoint(midPoint);
			list.Add(error);
			error = otherRay.DistanceAlongRayBeyondBounds(midPoint).GetValueOrDefault();
			list.Add(error);
            var angErr = GetAxis().AngleBetweenIgnoreSign(otherLine.GetAxis());
			list.Add(WeightingTools.GetAngularErrorAsDistance(angErr, GetSize().GetValueOrDefault(1.0)));
			return list.MaxAbs();
		}

        public void Set(Line source)
		{
			Frame = source.Frame.MakeCopy();
			Length = source.Length;
		}

        public void Set(NVector3 origin, NVector3 direction)
		{
			// Points the frame Z axis along direction from origin and resets Length to 1, so
			// callers wanting another length must assign it afterwards.
			Frame.SetOriginAndZAxis(origin, direction);
			Length = 1.0;
		}

        public void Set(Ray ray)
		{
			Set(ray.startPoint, ray.normal);
			// A ray without a length leaves the line at the unit length set by the two-argument
			// Set.
			if (ray.Length.HasValue)
				Length = ray.Length.Value;
		}

        /// <summary>
        /// Start at ptA, end at ptB; when the two coincide the line keeps its axis and gets length 0.
        /// </summary>
        public void SetFromEndpoints(NVector3 ptA, NVector3 ptB)
        {
            var direction = (ptB - ptA).Normalize();
            // The fallback axis is read here, before Set rewrites the frame, so coincident
            // endpoints reuse the previous direction.
            Set(ptA, direction.IsValid() ? direction : GetAxis());
            // Set has just reset Length to 1; this overwrites it with the true endpoint distance.
            Length = ptA.Distance(ptB);
        }

        public void GetEndPoints(out NVector3 ptA, out NVector3 ptB)
        {
            ptA = Frame.GetTranslation();
            ptB = ptA + Frame.GetZAxis() * Length;
        }

        public NVector3 GetMidPoint()
        {
            GetEndPoints(out var start, out var end);
            return (start + end) / 2.0;
        }

        /// <summary>
        /// Projects the given point onto the line, treated as extending infinitely at either end.
        /// </summary>
        public NVector3 ProjectPointToLine(NVector3 pt)
        {
            return GetOrigin() + GetAxis() * GetDistanceAlongLine(pt);
        }

        /// <summary>
        /// The signed distance along the line from its start to the foot of the point; can be negative.
        /// </summary>
        public double GetDistanceAlongLine(NVector3 pt)
        {
            return pt.DistanceAlongAxisToPointGivenStartAndDirection(GetOrigin(), GetAxis());
        }

        /// <summary>
        /// Returns the foot of the perpendicular on the infinite line through origin along axis,
        /// paired with an invalid normal; both ProjectPoint and ProjectPoints route through here.
        /// </summary>
        private static PointAndNormal ProjectPointInternal(NVector3 origin, NVector3 axis, NVector3 measuredPt, NVector3f measuredDirPartToInst)
        {
            var distAlong = measuredPt.DistanceAlongAxisToPointGivenStartAndDirection(origin, axis);
            return new PointAndNormal(origin + axis * distAlong, NVector3.Invalid);
        }

        public override bool Merge(GeometryBase other,
                                   double linearEqualityTolerance,
                                   double angleEqualityTolerance)
        {
            // Colinearity is tested with opposite directions accepted, so antiparallel segments on
            // one line can merge.
            if (false == IsEqualWithinTolerance(other, linearEqualityTolerance, angleEqualityTolerance, true)) return false;
            //we've determined that they are two segments along a common line (or a common line segment). Two common cases:
            // 1. Segment A is contained within segment B. In that case we simply keep B and be done.
            // 2. Partial overlap, where the segments overlap with one segments end past another's. In that case we'll be keeping 1 whose length is the combined length of Segments A and B

            var segmB = (Line)other;

            segmB.GetEndPoints(out var otherA, out var otherB);
            // Both segments are compared in this line's local frame, where position along the
            // shared line is simply the z coordinate.
            var invFrame = !Frame;

            var frameAOtherA = invFrame * otherA;
            var frameAOtherB = invFrame * otherB;
            // otherBeg holds the other endpoint with the larger local z and otherEnd the smaller
            // one, whatever the other line's direction.
            var otherBeg = frameAOtherA.z > frameAOtherB.z ? frameAOtherA : frameAOtherB;
            var otherEnd = frameAOtherA.z < frameAOtherB.z ? frameAOtherA : frameAOtherB;

            GetEndPoints(out var thisBeg, out var thisEnd);
            thisBeg = invFrame * thisBeg;
            thisEnd = invFrame * thisEnd;

            bool changesMade = false;
            // Extends only outward. For example, if this spans z 0..5 and other spans 3..8, only
            // the second test fires, the end moves to z 8 and the length becomes 8. If other spans
            // 1..4, nothing changes.
            if (otherEnd.z < thisBeg.z)
            {
                thisBeg = otherEnd;
                changesMade = true;
            }
            if (otherBeg.z > thisEnd.z)
            {
                thisEnd = otherBeg;
                changesMade = true;
            }
            if (changesMade)
            {
                // Other's endpoints are used as mapped, including any off-axis offset within
                // tolerance, and are converted back to world before rebuilding. The start stays on
                // the lower-z side, so this line keeps its direction.
                thisBeg = Frame * thisBeg;
                thisEnd = Frame * thisEnd;
                SetFromEndpoints(thisBeg, thisEnd);
            }

            // Returns true whenever the tolerance test passed, whether or not any extension was
            // made.
            return true;
        }

        #region ILine implementation

        public NVector3 GetDirection()
        {
            return GetAxis();
        }

        public void ReverseDirection()
        {
            Reverse();
        }

        public Ray GetRay()
        {
            return new Ray(GetOrigin(), GetAxis(), Length);
        }

        #endregion ILine implementation

        public void Reverse()
        {
            // Swapping the endpoints makes the old end the new origin and flips the axis, while
            // Length is unchanged.
            GetEndPoints(out NVector3 end0, out NVector3 end1);
            SetFromEndpoints(end1, end0);
        }

        public override PointAndNormal ProjectPoint(NVector3 measuredPt, NVector3f measuredDirPartToInst)
        {
            var origin = GetOrigin();
            var axis = GetAxis();
            return ProjectPointInternal(origin, axis, measuredPt, measuredDirPartToInst);
        }

        public override IList<PointAndNormal> ProjectPoints(
            List<NVector3> measuredPts,
            List<NVector3f> measuredDirsPartToInst,
            System.Threading.CancellationToken cancelToken = default)
        {
            // Each iteration writes only its own array slot, so the parallel fill needs no
            // locking; origin and axis are read once before the loop.
            var ret = new PointAndNormal[measuredPts.Count];

            var origin = GetOrigin();
            var axis = GetAxis();
            Parallel.For(0, measuredPts.Count, i => ret[i] = ProjectPointInternal(origin, axis, measuredPts[i], NVector3f.Invalid));
            return ret;
        }

        public override PointAndNormal ProjectPointBounded(NVector3 measuredPt)
        {
            var ptHere = measuredPt.MapPointFromWorld(Frame);
            // Only the position along the axis is bounded: local z outside [0, Length] yields
            // null, and lateral distance is not limited.
            if (ptHere.z < 0.0 || ptHere.z > Length)
                return null;
            return ProjectPoint(measuredPt, NVector3f.Invalid);
        }

        public void AdjustEndsToMatchExtrema(IList<NVector3> pts, bool reverseForMeasOrder = true)
        {
            // Resizes the segment to span the points' extremes along the current axis. When
            // requested, it then reverses the line if the farthest point came earlier in the list
            // than the nearest, so the line runs in measurement order. For example, local z values
            // 7, 1 give maxIdx 0 < minIdx 1, so the 1..7 segment is reversed to start at 7. If the
            // extrema call fails, nothing changes.
            if(pts.GetExtremaAlongZAxis(Frame, out double minVal, out double maxVal, out var minIdx, out var maxIdx))
            {
                AdjustEndsToMatchExtrema(minVal, maxVal);
                if(reverseForMeasOrder)
                    if (maxIdx < minIdx)
                        Reverse();
            }
        }

        /// <summary>
        /// Projects the measured point onto the line, snapping the result to an end point when it exceeds the extents
        /// of the line.
        /// </summary>
        public PointAndNormal ProjectPointBoundedSnapToEnds(NVector3 measuredPt)
        {
            GetEndPoints(out var lineStart, out var lineEnd);
            var av = lineEnd - lineStart;
            // t is the fractional position of the foot from start to end; t < 0 snaps to the start
            // and t > 1 to the end. For example, start (0,0,0), end (0,0,10) and point (1,0,4)
            // give t 0.4 and foot (0,0,4); a point at z 12 gives t 1.2 and snaps to the end.
            double t = (measuredPt - lineStart).Dot(av) / av.Dot(av);
            var point = t < 0 ? lineStart : t > 1 ? lineEnd : lineStart + av * t;
            return new PointAndNormal(point, NVector3.Invalid);
        }

        /// <summary>
        /// Sets the start and end of the line to the given distances from the origin along the current axis.
        /// </summary>
        public void AdjustEndsToMatchExtrema(double minPt, double maxPt)
        {
            // Both distances are measured from the current origin. For example, minPt -2 and maxPt
            // 5 move the start 2 units back and give length 7. If minPt exceeds maxPt, the axis
            // flips.
            var ptA = GetOrigin() + GetAxis() * minPt;
            var ptB = GetOrigin() + GetAxis() * maxPt;
            SetFromEndpoints(ptA, ptB);
        }

        public override bool IsEqualWithinTolerance(GeometryBase geom,
                                                    double linearTolerance = 1e-14,
                                                    double angleToleranceDeg = 1e-14,
                                                    bool treatOppositeDirectionAsEqual = false)
        {
            if (geom is not Line otherLine) return false;
            //just check that the lines share the same ray
            if (false == GetAxis().IsEqualWithinToleranceDegrees(otherLine.GetAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual)) return false;
            // Equal means the axes agree within the angle tolerance and this origin lies on the
            // other's infinite axis within the linear tolerance. Lengths and endpoints are not
            // compared, so disjoint segments on one line count as equal.
            var thisOrig = GetOrigin();
            var otherOrig = otherLine.GetOrigin();
            var otherAx = otherLine.GetAxis();
            var errorDist = thisOrig.DistanceFromAxisToPointGivenStartAndDirection(otherOrig, otherAx);
            if (false == errorDist.IsZeroWithinTolerance(linearTolerance)) return false;
            //otherwise they're equal
            return true;
        }

        /// <summary>
        /// Only Length is scaled; the frame is left as it is.
        /// </summary>
        public override void ScaleLength(double s) { Length *= s; }

        public override void ScaleAngle(double s) { }

        public override void SetWithRandomData()
        {
            base.SetWithRandomData();
            // Picks a random length between 2 and 10 on top of the base class's random setup.
            Length = Globals.Rand.GetDouble(2.0, 10.0);
        }

        public override string ToString() => base.ToString() + $", Length: {Length}";

        public (List<NVector3> pts, List<NVector3> dirs) SimulateMeasurements(
            double measurementSpacing,
            double noiseMagnitude,
            double planarOffset,
            double radialOffset)
        {
            var dirWorld = new NVector3(1.0, 0.0, 0.0).MapDirectionToWorld(Frame).Normalize();
            // Points run from the start every measurementSpacing, with cnt = floor(Length /
            // spacing) + 1. For example, Length 10 and spacing 3 give z 0, 3, 6, 9, so the end is
            // hit only when spacing divides Length evenly. Every direction is the frame X axis in
            // world coordinates, and the lists are pre-sized so the parallel loop can assign by
            // index.
            var cnt = (int)(Length / measurementSpacing) + 1;
            var simPts = GARSALIA.Core.ExtensionMethods.ListExtensions.CreateListWithSize<NVector3>(cnt);
            var simDirs = GARSALIA.Core.ExtensionMethods.ListExtensions.CreateListWithSize<NVector3>(cnt);
            Parallel.For(0, cnt, i =>
            {
                simPts[i] = Frame * new NVector3(0.0, 0.0, i * measurementSpacing);
                simDirs[i] = dirWorld;
            });
            return (simPts, simDirs);
        }

        public bool TryGetLineThatIntersectsWithinGeom(Line extensionLine, out Line lineThroughGeom)
        {
            // Succeeds only when both endpoints of extensionLine lie within 1e-6 of this line's
            // infinite axis; the out value is then this same instance, otherwise null.
            GetEndPoints(out var thisStartPoint, out var thisEndPoint);
            extensionLine.GetEndPoints(out var extensionPoint, out var otherEndPoint);
            lineThroughGeom = null;
            if (AreLinesCoincidentOrColinear(thisStartPoint, thisEndPoint, extensionPoint, otherEndPoint))
            {
                lineThroughGeom = this;
                return true;
            }
            return false;
        }

        private static bool AreLinesCoincidentOrColinear(NVector3 startA, NVector3 endA, NVector3 startB, NVector3 endB)
        {
            // The reference axis comes from A's endpoints alone, so only B's endpoints are
            // measured against it.
            var dirA = (endA - startA).Normalize();
            return startB.DistanceFromAxisToPointGivenStartAndDirection(startA, dirA).IsZeroWithinTolerance(1e-6) &&
                endB.DistanceFromAxisToPointGivenStartAndDirection(startA, dirA).IsZeroWithinTolerance(1e-6);
        }
    }
}
