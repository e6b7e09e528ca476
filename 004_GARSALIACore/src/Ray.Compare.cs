using System;

namespace GARSALIA.Core
{
	public partial class Ray
	{
		/// <summary>
		/// The closest points of the two rays' lines (unbounded): ptA on rayA, ptB on rayB; returns
		/// their distance. For parallel rays ptA is rayA's start, or, when both rays have a Length
		/// and overlap along the line, the middle of the overlap.
		/// </summary>
		public static double RayCompare(Ray rayA, Ray rayB, out NVector3 ptA, out NVector3 ptB, out bool isParallel)
		{
			var u = rayA.normal;
			var v = rayB.normal;
			var w0 = rayA.startPoint - rayB.startPoint;
			double a = u.Dot(u), b = u.Dot(v), c = v.Dot(v), d = u.Dot(w0), e = v.Dot(w0);
			double denom = a * c - b * b;
			isParallel = Math.Abs(denom) < 1e-14;
			double sA;
			if (!isParallel)
				sA = (b * e - c * d) / denom;
			else
			{
				sA = 0;
				if (rayA.HasLength() && rayB.HasLength())
				{
					// rayB's ends measured along rayA
					var b0 = rayA.DistanceAlongRayToPoint(rayB.startPoint);
					var b1 = rayA.DistanceAlongRayToPoint(rayB.startPoint + rayB.normal * rayB.Length.Value);
					var from = Math.Max(0, Math.Min(b0, b1));
					var to = Math.Min(rayA.Length.Value, Math.Max(b0, b1));
					if (from <= to)
						sA = (from + to) / 2 / Math.Sqrt(a);
				}
			}
			ptA = rayA.startPoint + u * sA;
			// the point of rayB's line nearest to ptA
			ptB = rayB.startPoint + v * (v.Dot(ptA - rayB.startPoint) / c);
			return ptA.Distance(ptB);
		}

		/// <summary>
		/// The midpoint of the two closest points found by RayCompare; returns their distance.
		/// </summary>
		public static double RayCompare(Ray rayA, Ray rayB, out NVector3 midPoint, out bool isParallel)
		{
			var distance = RayCompare(rayA, rayB, out NVector3 ptA, out NVector3 ptB, out isParallel);
			midPoint = (ptA + ptB) * 0.5;
			return distance;
		}

		/// <summary>
		/// Multiplies the start point and the length by the factor; the direction stays.
		/// </summary>
		public void Scale(double factor)
		{
			startPoint = startPoint * factor;
			if (Length != null)
				Length *= factor;
		}
	}
}
