using System.Collections.Generic;

namespace GARSALIA.Core
{
	[Blur("Ray2D", 0)]
	public class Ray2D: IBlurSerializable
	{
		public void Serialize(BlurSerializer s)
		{
			s.Write(startPoint);
			s.Write(normal);
			s.Write(length);
		}

		public NVector2D startPoint = new NVector2D();
		public NUnitVector2D normal = new NUnitVector2D();
		public double? length = null;

		#region =============== Blur ==============

		protected Ray2D(BlurSerializer s)
		{
			startPoint = (NVector2D)s.ReadObject();
			normal = (NUnitVector2D)s.ReadObject();
			length = s.ReadNullable<double>();
		}

		#endregion ============ Blur ==============

		public Ray2D()
		{
		}

		public Ray2D(Ray2D source)
		{
			startPoint = source.startPoint.MakeCopy();
			normal = source.normal.MakeCopy();
			length = source.length;
		}

		public Ray2D(NVector2D point, NUnitVector2D normal)
		{
			startPoint = point;
			this.normal = normal;
		}

		public Ray2D(NVector2D start, NVector2D end) => Set(start, end);

		public void Set(NVector2D startPoint, NVector2D endPoint)
		{
			this.startPoint = startPoint;
			NVector2D endMinusStart = endPoint - startPoint;
			normal = endMinusStart.ToUnitVector();                       // non-constructive version requires assignment
			length = endMinusStart.Length();
		}

		// Returns if ray is bounded (has length)
		public bool GetEndPoints(out NVector2D ptA, out NVector2D ptB)
		{
			ptA = null;
			ptB = null;
			if (length == null)
				return false;
			ptA = startPoint.MakeCopy();
			ptB = ptA + (NVector2D)normal * length.Value;
			return true;
		}

		public NVector2D GetMidPoint()
		{
			if (!GetEndPoints(out NVector2D pt1, out NVector2D pt2))
				return null;
			return (pt1 + pt2) / 2.0;
		}

		public NVector2D BoundedIntersection(Ray2D other)
		{
			if (length == null || other.length == null)
				return null;
			NVector2D ptIntersect = IntersectWithBoundedRay(other);
			if (ptIntersect == null)
				return null;

			// make sure the ray crosses the other ray within its range
			double myIntersectDistance = DistanceAlongRayToPoint(ptIntersect);
			if (myIntersectDistance < 0 || myIntersectDistance > length.GetValueOrDefault() && length != null)
				return null;

			return ptIntersect;
		}

		// has odd wording, it assumes its own ray is unbounded if it has no length.
		// it is technically using it as a bounded ray, calculating intersection, then checking if it crosses in range of the other, but
		// it doesn't check its own bounds because it doesn't have a length by definition.
		// added case for parallel rays (no intersection).
		public NVector2D IntersectWithBoundedRay(Ray2D otherRay)
		{
			// good reference - http://en.wikipedia.org/wiki/Line-line_intersection

			double x1 = this.startPoint.x;
			double y1 = this.startPoint.y;

			double x2 = this.normal.x;
			double y2 = this.normal.y;

			if (!otherRay.GetEndPoints(out var ptC, out var ptD))
				return null;

			double x3 = ptC.x;
			double y3 = ptC.y;

			double x4 = ptD.x;
			double y4 = ptD.y;

			// check for parallel rays, which do not intersect
			if (y2 / x2 == (y4 - y3) / (x4 - x3))
				return null;

			var denominator = x2 * (y4 - y3) - y2 * (x4 - x3);
			if (denominator == 0)
				return null;

			var uAxisA = ((y1 - y3) * (x4 - x3) - (x1 - x3) * (y4 - y3)) / denominator;

			var uAxisB = ((y1 - y3) * x2 - (x1 - x3) * y2) / denominator;
			if (uAxisA < 0 || uAxisB < 0 || uAxisB > 1)
				return null;

			return new NVector2D(x1 + (uAxisA * x2), y1 + (uAxisA * y2));
		}

		public double DistanceAlongRayToPoint(NVector2D v)
			=> v.DistanceAlongAxisToPoint(startPoint, normal);

		public double DistanceFromRayToPoint(NVector2D v)
			=> v.DistanceFromAxisToPoint(startPoint, normal);


		public bool IsEqualWithinTolerance(Ray2D other, double tol = 1e-14)
		{
			if (!this.startPoint.IsEqualWithinTolerance(other.startPoint, tol))
				return false;
			if (!this.normal.IsEqualWithinTolerance(other.normal, tol))
				return false;
			if (this.length != null)
			{
				if (other.length == null)
					return false;
				if (!this.length.IsEqualWithinTolerance(other.length, tol))
					return false;
			}
			if (other.length != null)
			{
				if (this.length == null)
					return false;
				if (!other.length.IsEqualWithinTolerance(this.length, tol))
					return false;
			}
			return true;
		}
	}
}
