using System;
using System.Collections.Generic;
using System.Linq;
using GARSALIA.Core;
using GARSALIA.Optimization;

namespace GARSALIA.Geometry
{
    /// <summary>
    /// A type of <see cref="GeometryBase"/>, the <see cref="Line"/> is defined by its
    /// <see cref="GeometryBase.Frame"/>.The <see cref="GeometryBase"/>'s in-frame axis maps
    /// to the line of the geometry, the origin maps to the start of the line,
    /// the direction maps to the <see cref="NTransform.GetZAxis"/> and the <see cref="Length"/> to the end.
    /// The geometry uses it's <see cref="Length"/>.
    /// </summary>
    [Serializable]
    public class Line : GeometryBase, IDirection, IRay, IProjectionTarget, ILength
    {
        /// <summary>
        /// The length of the line.
        /// </summary>
        public double Length { get; set; }

        /// <summary>
        /// Creates a new instance of <see cref="Line"/>.
        /// </summary>
        public Line()
        {
            Length = 1.0;
        }

        /// <summary>
        /// Creates a new instance of <see cref="Line"/> with a deep copy of <paramref name="source"/>.
        /// </summary>
        /// <param name="source">The value to be copied.</param>
        public Line(Line source)
        {
            Set(source);
        }

        /// <summary>
        /// Creates a new instance of <see cref="Line"/> from a <see cref="Ray"/>, using the <see cref="Ray"/>'s
        /// <see cref="GeometryBase.GARSALIA.Core.Ray.startPoint"/> and <see cref="GeometryBase.GARSALIA.Core.Ray.normal"/> to define the <see cref="GeometryBase.Frame"/>'s
        /// origin and direction.
        /// 
        /// Update's the <see cref="Length"/> to the <paramref name="source"/>'s <see cref="GeometryBase.GARSALIA.Core.Ray.Length"/>.
        /// </summary>
        /// <param name="source">The value to be copied.</param>
        public Line(Ray source)
        {
            Set(source);
        }

        /// <summary>
        /// Creates a new instance of <see cref="Line"/> with an end point and direction defined by <paramref name="ptA"/>
        /// and <paramref name="ptB"/>.
        /// </summary>
        /// <param name="ptA">The start of the line.</param>
        /// <param name="ptB">The end of the line.</param>
        public Line(NVector ptA, NVector ptB)
        {
            Set(ptA, ptB);
        }

        /// <summary>
        /// Quantizes all size fields to the nearest value.
        /// </summary>
        /// <param name="nearestValue">Rounds all fields to the nearest value.</param>
        public override void Quantize(double nearestValue)
        {
            base.Quantize(nearestValue);
            Length = Length.Quantize(nearestValue);
        }

        /// <summary>
        /// Returns the length of the line.
        /// </summary>
        public override double? GetSize()
        {
            return Length;
        }

        /// <summary>
        /// Returns 10 evenly spaced representative points from the start to the end of the line.
        /// </summary>
        public override IList<NVector> GetRepresentativePoints()
        {
            List<NVector> points = new List<NVector>();
            double deltaLength = Length / 9.0;

            double height = 0;
            for (int i = 0; i < 10; i++)
            {
                if (i == 9)
                    height = Length;
                NVector vect = new NVector(0, 0, height);
                points.Add(Frame * vect);
                height += deltaLength;
            }
            return points;
        }

        public override double GetDifferenceScore(GeometryBase other)
        {
            Line o = other as Line;

            if (o == null)
                return double.MaxValue;

            List<double> errors = new List<double>();
            Ray otherRay = o.GetRay();
            NVector myCenter = GetMidPoint();
            double errOrthog = otherRay.DistanceFromRayToPoint(myCenter);
            errors.Add(errOrthog);

            double errAlong = otherRay.DistanceAlongRayBeyondBounds(myCenter) ?? 0;
            errors.Add(errAlong);

            double errAngle = GetAxis().AngleBetweenIgnoreSign(o.GetAxis());
            errors.Add(WeightingTools.GetAngularErrorAsDistance(errAngle, GetSize() ?? 1.0));

            return errors.MaxAbs();
        }


        /// <summary>
        /// Deep copies the values of source to this instance.
        /// </summary>
        /// <param name="source">The instance to copy.</param>
        public void Set(Line source)
        {
            Frame = source.Frame.MakeCopy();
            Length = source.Length;
        }

        /// <summary>
        /// Sets the <paramref name="origin"/> and <paramref name="direction"/> to the <see cref="GeometryBase.Frame"/>.
        /// </summary>
        /// <param name="origin">The origin of the axis.</param>
        /// <param name="direction">The direction of the axis.</param>
        public void Set(NVector origin, NUnitVector direction)
        {
            Frame.SetOriginAndZAxis(origin, direction);
            Length = 1.0;
        }

        /// <summary>
        /// Use's the <paramref name="ray"/>'s <see cref="GeometryBase.GARSALIA.Core.Ray.startPoint"/> and
        /// <see cref="GeometryBase.GARSALIA.Core.Ray.normal"/> to define the <see cref="GeometryBase.Frame"/>'s
        /// origin and direction.
        /// 
        /// Update's the <see cref="Length"/> to the <paramref name="ray"/>'s <see cref="GeometryBase.GARSALIA.Core.Ray.Length"/>.
        /// </summary>
        /// <param name="ray"></param>
        public void Set(Ray ray)
        {
            Set(ray.startPoint, ray.normal);
            if (ray.Length != null)
                Length = ray.Length.Value;
        }

        /// <summary>
        /// Sets the origin, direction and length to make a line starting and ending at <paramref name="ptA"/>
        /// and <paramref name="ptB"/>respectively.
        /// </summary>
        /// <param name="ptA">The start of the line.</param>
        /// <param name="ptB">The end of the line.</param>
        public void Set(NVector ptA, NVector ptB)
        {
            Set(ptA, new NUnitVector(ptB - ptA));
            Length = ptA.Distance(ptB);
        }

        public NUnitVector GetDirection()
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

        /// <summary>
        /// Changes the start end points.
        /// </summary>
        public void Reverse()
        {
            NVector start, end;
            GetEndPoints(out start, out end);
            Set(end, start);
        }

        public void GetEndPoints(out NVector ptA, out NVector ptB)
        {
            ptA = new NVector(Frame.GetTranslation());
            ptB = ptA + (NVector)Frame.GetZAxis() * Length;
        }

        /// <summary>
        /// Returns a line representation as a <see cref="NFreeVector"/> that has a direction and length.
        /// </summary>
        public NFreeVector GetFreeVector()
        {
            return ((NVector)Frame.GetZAxis() * Length).ToFreeVector();
        }

        public NVector GetMidPoint()
        {
            NVector start, end;
            GetEndPoints(out start, out end);
            return (start + end) / 2.0;
        }


        /// <summary>
        /// Projects the given <paramref name="pt"/> onto the <see cref="Line"/>. The line is treated as
        /// extending infinitely at either end.
        /// </summary>
        /// <param name="pt">The point to be projected.</param>
        /// <returns>The projected point</returns>
        public NVector ProjectPointToLine(NVector pt)
        {
            double distAlong = pt.DistanceAlongAxisToPoint(GetOrigin(), GetAxis());
            return GetOrigin() + (NVector)GetAxis() * distAlong;
        }

        /// <summary>
        /// For a <paramref name="pt"/> returns a single <see cref="double"/> value that represents the
        /// distance along the line to the point <paramref name="pt"/>. The distance returned can be negative.
        /// </summary>
        /// <param name="pt">The point at which the distance is being checked.</param>
        public double GetDistanceAlongLine(NVector pt)
        {
            return pt.DistanceAlongAxisToPoint(GetOrigin(), GetAxis());
        }

        public override PointAndNormal ProjectPoint(NVector measuredPt)
        {
            PointAndNormal pn = new PointAndNormal();
            pn.point = ProjectPointToLine(measuredPt);
            pn.normal = null;
            return pn;
        }

        /// <summary>
        /// Projects the point onto the line only if the given <paramref name="measuredPt"/> resides
        /// between the extents of the line.
        /// </summary>
        /// <param name="measuredPt">The measurement to be projected onto the line.</param>
        public override PointAndNormal ProjectPointBounded(NVector measuredPt)
        {
            var locMeasPt = !Frame * measuredPt;

            if (locMeasPt.z < 0 || locMeasPt.z > Length)
            {
                return null;
            }

            return ProjectPoint(measuredPt);
        }

        /// <summary>
        /// Projects the measured point onto the line, snapping the result to an end point when it exceeds the extents
        /// of the line.
        /// </summary>
        /// <param name="measuredPt">The measurement to be projected onto the line.</param>
        public PointAndNormal ProjectPointBoundedSnapToEnds(NVector measuredPt)
        {
            NVector point = null;

            NVector A = measuredPt;
            NVector lineStart = Frame.GetTranslation();
            NVector lineEnd = new NVector(Frame.GetZAxis());
            lineEnd.Scale(Length);
            lineEnd = lineStart + lineEnd;

            NVector AB = A - lineStart;
            NVector AV = lineEnd - lineStart;

            double lengthSquared = AV.LengthSquared();

            double t = AB.Dot(AV) / lengthSquared;

            //Check if the measured point projection lies beyond the ends of the line defined by the geometry
            //Correct result to be the nearest endpoint if this is the case.
            if (t < 0)
            {
                point = lineStart;
            }
            else if (t > 1)
            {
                point = lineEnd;
            }
            else
            {
                NVector addPart = new NVector(AV);
                addPart.Scale(t);
                addPart = lineStart + addPart;
                point = addPart;

            }

            var result = new PointAndNormal
            {
                point = point,
                normal = null
            };
            return result;
        }

        /// <summary>
        /// Adjusts the length and center point of the line, such that the length is the extent of the
        /// supplied points (along the current line)
        /// </summary>
        /// <param name="pts">the geometry points of interest</param>
        /// <param name="reverseForMeasOrder">True to reverse the line when the last extreme point precedes the first.</param>
        public void AdjustEndsToMatchExtrema(IEnumerable<INVector> pts, bool reverseForMeasOrder = true)
        {
            double minZ;
            double maxZ;
            int minIdxZ;
            int maxIdxZ;
            if (pts.GetExtremaAlongZAxis(Frame, out minZ, out maxZ, out minIdxZ, out maxIdxZ))
            {
                AdjustEndsToMatchExtrema(minZ, maxZ);
                if (reverseForMeasOrder && maxIdxZ < minIdxZ)
                    Reverse();
            }
        }

        /// <summary>
        /// Sets the start and end of the line to the given distances from the origin along the current axis.
        /// </summary>
        /// <param name="minPt">Distance along the axis of the new start.</param>
        /// <param name="maxPt">Distance along the axis of the new end.</param>
        public void AdjustEndsToMatchExtrema(double minPt, double maxPt)
        {

            NVector ptA = GetOrigin() + (NVector)GetAxis() * minPt;
            NVector ptB = GetOrigin() + (NVector)GetAxis() * maxPt;
            Set(ptA, ptB);
        }

        /// <summary>
        /// Compares this instance's data to the <see cref="GeometryBase"/> <paramref name="geom"/>
        /// and determines if they are close enough to be considered equal.
        /// </summary>
        /// <param name="geom">The source to compare to this instance's data.</param>
        /// <param name="linearTolerance">The tolerance to use during the comparison.</param>
        /// <param name="angleToleranceDeg">The tolerance to use during the comparison.</param>
        /// <param name="treatOppositeDirectionAsEqual">True to treat opposite directions as equal.</param>
        /// <returns>True if the specified source is equal to the current instance.</returns>
        public override bool IsEqualWithinTolerance(GeometryBase geom, double linearTolerance = 1e-14, double angleToleranceDeg = 1e-14, bool treatOppositeDirectionAsEqual = false)
        {
            Line source = geom as Line;
            if (source == null)
                return false;

            if (!GetAxis().IsEqualWithinToleranceDegrees(source.GetAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual))
                return false;

            if (!GetOrigin().DistanceFromAxisToPoint(source.GetOrigin(), source.GetAxis()).IsZeroWithinTolerance(linearTolerance))
                return false;

            return true;
        }

        /// <summary>
        /// Scales the <see cref="Length"/>.
        /// </summary>
        public override void ScaleLength(double s)
        {
            Length *= s;
        }

        public override void ScaleAngle(double s)
        {
        }

        public override void SetWithRandomData()
        {
            base.SetWithRandomData();
            Length = Globals.Rand.GetDouble(2.0, 10.0);
        }

        public override string ToString()
        {
            return base.ToString() + String.Format(", Length: {0}", Length);
        }
    }
}
