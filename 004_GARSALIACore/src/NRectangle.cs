using System;
using System.Collections.Generic;
using System.Linq;

namespace GARSALIA.Core
{
	[Blur("NRectangle")]
	public class NRectangle : IBlurSerializable
	{
		public void Serialize(BlurSerializer s)
		{
			s.Write(topLeft);
			s.Write(size);
		}
		#region Public Enums

		//Note that these side definitions are for a flat rectangle in 2-space where the x and y coordinates are used.
		public enum Side
		{
			None,
			Top,
			Right,
			Bottom,
			Left
		}

		#endregion

		#region Private Fields

		NVector2D topLeft = new NVector2D();
		NFreeVector2D size = new NFreeVector2D();

		#endregion

		#region Constructors

		// deserial constructors
		protected NRectangle(BlurSerializer s)
		{
			topLeft = (NVector2D) s.ReadObject();
			size = (NFreeVector2D) s.ReadObject();
		}

		#endregion

		#region Public Constructors

		public NRectangle()
		{
		}

		public NRectangle(NRectangle source)
		{
			Set(source);
		}

		public NRectangle(NVector2D topLeftCorner, NFreeVector2D rectSize)
		{
			SetTopLeftAndSize(topLeftCorner, rectSize);
		}

		#endregion

		#region Public Methods

		public void Set(NRectangle source)
		{
			topLeft = source.topLeft.MakeCopy();
			size = source.size.MakeCopy();
		}

		public void SetTopLeftAndSize(NVector2D topLeftCorner, NFreeVector2D rectSize)
		{
			TopLeft = topLeftCorner;
			Size = rectSize;
		}

		public void SetCorners(NVector2D topLeftCorner, NVector2D bottomRightCorner)
		{
			TopLeft = topLeftCorner;
			Size = (bottomRightCorner - topLeftCorner).ToFreeVector();
		}
		public void SetCenterAndSize(NVector2D center, NFreeVector2D size)
		{
			var halfSize = (NVector2D) size / 2.0;
			TopLeft = center - halfSize;
			Size = size;
		}

		public void AddMargin(double amount)
		{
			topLeft.x -= amount;
			topLeft.y -= amount;

			size.x += amount * 2;
			size.y += amount * 2;
		}

		//Fix the rect so it is usable (e.g. if the BR corner is on the wrong side of the TL corner) 
		//If changed, returns true.
		public bool NormalizeRect()
		{
			bool changed = false;
			//fix size if it is flipped
			if (size.x < 0.0)
			{
				//flip x size
				size.x = -size.x;
				//recalc tl.x
				topLeft.x -= size.x;
				changed = true;
			}
			if (size.y < 0.0)
			{
				//flip y size
				size.y = -size.y;
				//recalc tl.y
				topLeft.y -= size.y;
				changed = true;
			}
			return changed;
		}

		#endregion

		#region Public Properties

		public NVector2D TopLeft
		{
			get => topLeft;
			set => topLeft = value.MakeCopy();
		}
		public NFreeVector2D Size
		{
			get => size;
			set
			{
				size = value.MakeCopy();
				NormalizeRect();
			}
		}

		public NVector2D BottomRight
		{
			get => topLeft + size;
			set
			{
				topLeft.x = value.x - size.x;
				topLeft.y = value.y - size.y;
			}
		}

		public NVector2D BottomLeft
		{
			get => new NVector2D(topLeft.x, topLeft.y + size.y);
			set
			{
				topLeft.x = value.x;
				topLeft.y = value.y - size.y;
			}
		}

		public NVector2D TopRight
		{
			get => new NVector2D(topLeft.x + size.x, topLeft.y);
			set
			{
				topLeft.x = value.x - size.x;
				topLeft.y = value.y;
			}
		}

		public double LargestDimension => Math.Max(size.x, size.y);

		public double SmallestDimension => Math.Min(size.x, size.y);

		public NVector2D Center
		{
			get => (TopLeft + BottomRight) / 2.0;
			set => topLeft = value - size / 2.0;
		}

		public double Area => size.x * size.y;

		#endregion

		#region Public Methods

		public NPolygon ToPolygon()
		{
			return new NPolygon(new List<NVector2D> { TopLeft, TopRight, BottomRight, BottomLeft });
		}

		public NVector2D FindClosestVertex(NVector2D point, bool includeMidPoints = true,
			bool includeCornerPoints = true)
		{
			if (!includeCornerPoints && !includeMidPoints)
				return null; //cannot compute

			List<NVector2D> pts = GetVertices(includeMidPoints, includeCornerPoints);
			NVector2D retVal = null;
			double sqDist = double.MaxValue;
			foreach (var pt in pts)
			{
				var dist = point.SquaredDistance(pt);
				if (dist < sqDist)
				{
					sqDist = dist;
					retVal = pt;
				}
			}

			return retVal;
		}

		public (Side side, NVector2D point) IntersectInternalRayWithPerimeter(Ray2D internalRay)
		{//side is None if the ray does not intersect with a side (cannot rule out some internally small rounding error)
			var sides = GetSides();
			foreach (var side in sides)
			{
				var pt = internalRay.IntersectWithBoundedRay(side.Item2);
				if (pt != null)
					return (side.Item1, pt);
			}
			return (Side.None, null);
		}

		//note:: assume the bounded ray does not start inside of the rectangle! not tested
		//return null if bounded ray is not mathematically computable as being close or inside the rectangle.
		public Ray2D IntersectBoundedRayWithRectangleArea(Ray2D boundedRay)
		{
			if (!boundedRay.GetEndPoints(out var rayStart, out var rayEnd))
				return null;

			NVector2D possibleOtherIntersectionPt = null;

			var isRayStartInside = IsPointInside(rayStart);
			var isRayEndInside = IsPointInside(rayEnd);

			if (isRayStartInside && isRayEndInside)
				return boundedRay.MakeCopy(); //entire ray inside (and on the boundaries) of the rectangle
			if (isRayStartInside == isRayEndInside)
			{ //don't intersect in any way
			}
			else
			{
				//exactly one is inside. Save the inside point for later.
				possibleOtherIntersectionPt = isRayStartInside ? rayStart : rayEnd;
			}
			var rects = GetSidesRayOnly();
			var intersections = new List<NVector2D>();
			foreach (var rect in rects)
			{
				var intersection = boundedRay.BoundedIntersection(rect);
				if (intersection != null)
					intersections.Add(intersection);
			}
			if (intersections.Count < 2)
			{
				if (possibleOtherIntersectionPt != null)
					intersections.Add(possibleOtherIntersectionPt);
			}


			if (intersections.Count >= 2)
				return new Ray2D(intersections[0], intersections[1]);
			else
				return null; //if it isn't completely computable, it isn't almost completely computable :)
		}

		public List<Tuple<Side, Ray2D>> GetSides()
		{
			var top00 = TopLeft;
			var bottom11 = BottomRight;
			var top10 = TopRight;
			var bottom01 = BottomLeft;

			return new List<Tuple<Side, Ray2D>>{
				new Tuple<Side, Ray2D>(Side.Top, new Ray2D(top00, top10)),
				new Tuple<Side, Ray2D>(Side.Right, new Ray2D(top10, bottom11)),
				new Tuple<Side, Ray2D>(Side.Bottom, new Ray2D(bottom11, bottom01)),
				new Tuple<Side, Ray2D>(Side.Left, new Ray2D(bottom01, top00)),
			};
		}
		public List<Ray2D> GetSidesRayOnly()
		{
			var top00 = TopLeft;
			var bottom11 = BottomRight;
			var top10 = TopRight;
			var bottom01 = BottomLeft;

			return new List<Ray2D>{
				new Ray2D(top00, top10),
				new Ray2D(top10, bottom11),
				new Ray2D(bottom11, bottom01),
				new Ray2D(bottom01, top00),
			};
		}

		public Side FindClosestSides(NRectangle other)
		{
			//just take a[1]...
			//that is left, center, or right space -> left and right
			//that is middle space -> top and bottom

			List<Tuple<Side, Ray2D>> thisSides = GetSides();
			List<Tuple<Side, Ray2D>> otherSides = other.GetSides();

			var dist = double.MaxValue;
			Side retSide = Side.None;

			for (int i = 0; i < thisSides.Count; i++)
			{
				var thisSide = thisSides[i];
				var otherSideToTest = otherSides[1];
				var currDist = thisSide.Item2.DistanceFromRayToPoint(otherSideToTest.Item2.startPoint);
				if (currDist < dist)
				{
					dist = currDist;
					retSide = thisSide.Item1;
				}
			}
			return retSide;
		}

		public List<NVector2D> GetVertices(bool includeMidPoints = true, bool includeCornerPoints = true)
		{
			List<NVector2D> retVal = new List<NVector2D>();

			if (includeCornerPoints)
			{
				retVal.Add(TopLeft);
				retVal.Add(TopRight);
				retVal.Add(BottomRight);
				retVal.Add(BottomLeft);
			}

			if (includeMidPoints)
			{
				retVal.Add((TopLeft + TopRight) / 2.0);
				retVal.Add((TopRight + BottomRight) / 2.0);
				retVal.Add((BottomRight + BottomLeft) / 2.0);
				retVal.Add((BottomLeft + TopLeft) / 2.0);
			}

			return retVal;
		}

		public bool IsPointInside(NVector2D pt)
		{
			return TopLeft.x <= pt.x && pt.x <= BottomRight.x && TopLeft.y <= pt.y && pt.y <= BottomRight.y;
		}

		public bool IsPointOutside(NVector2D pt)
		{
			return (pt.x < TopLeft.x || pt.x > BottomRight.x || pt.y < TopLeft.y || pt.y > BottomRight.y);
		}

		public bool TestOverlap (NRectangle other)
		{//if one of the other's verteces is inside this.
			var pts = other.GetVertices(/*include mid point*/false, /*include corners*/true);

			foreach (var pt in pts)
			{
				if (IsPointInside(pt))
					return true;
			}

			//else
			pts = GetVertices(/*include mid point*/false, /*include corners*/true);
			foreach (var pt in pts)
			{
				if (other.IsPointInside(pt))
					return true;
			}

			return false;
		}

		public bool TestOutside(NRectangle mightBeOut)
		{
			var pts = mightBeOut.GetVertices(/*include mid point*/false, /*include corners*/true);

			foreach (var pt in pts)
			{
				if (IsPointOutside(pt))
					return true;
			}
			return false;
		}

		public double? GetIntersectingArea(NRectangle other)
		{
			//ref https://stackoverflow.com/questions/9324339/how-much-do-two-rectangles-overlap
			//Area of Overlap =  (min(Ax2, Bx2) - max(Ax1, Bx1)) * (min(Ay2, By2) - max(Ay1, By1))
			if (!TestOverlap(other))
				return null;

			return (Math.Min(BottomRight.x, other.BottomRight.x) - Math.Max(TopLeft.x, other.TopLeft.x)) * (Math.Min(BottomRight.y, other.BottomRight.y) - Math.Max(TopLeft.y, other.TopLeft.y));
		}

		public double? GetOutsideArea(NRectangle outsideRect)
		{
			if (!TestOutside(outsideRect))
				return null;

			var intersectingArea = GetIntersectingArea(outsideRect);
			var other = intersectingArea ?? 0.0;

			var ret = outsideRect.Area - other;

			return ret;
		}

        public bool IsEqualWithinTolerance(NRectangle other, double tolerance = 1e-14)
        {
            if (!TopLeft.IsEqualWithinTolerance(other.TopLeft, tolerance))
                return false;
            if(!Size.IsEqualWithinTolerance(other.Size, tolerance))
                return false;
            return true;
        }
		#endregion

	}
}
