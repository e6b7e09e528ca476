/*
 * Tests whether a point lies inside a polygon by even-odd ray casting in the XY plane, with z
 * ignored.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARSALIA.Core
{
	public class PointAnalyzer
	{
		private List<NVector3> Polygon;
		private BoundingBox PolygonBoundingRect;

		public PointAnalyzer()
		{
			Polygon = new List<NVector3>();
		}

		public PointAnalyzer(IEnumerable<NVector3> polygonNVectors)
		{
			UpdatePolygon(polygonNVectors);
		}

		public bool IsPointInPolygon(NVector3 testPt)
		{
			if (Polygon.Count < 3)
				return false;

			if (PolygonBoundingRect != null && !PolygonBoundingRect.IsPointInXYBox(testPt))
				return false;

			int i, j;
			bool c = false;

			for (i = 0, j = Polygon.Count - 1; i < Polygon.Count; j = i++)
			{
				// Toggles for each edge that straddles the horizontal line through the point and
				// crosses it to the right of the point; the straddle test also keeps the divisor
				// nonzero. Unit square, point (0.5, 0.5): only the edge at x = 1 crosses, so one
				// toggle means inside.
				if (((Polygon[i].y > testPt.y) != (Polygon[j].y > testPt.y)) &&
					(testPt.x < (Polygon[j].x - Polygon[i].x) * (testPt.y - Polygon[i].y) / (Polygon[j].y - Polygon[i].y) + Polygon[i].x))
					c = !c;
			}

			return c;
		}

		public void UpdatePolygon(IEnumerable<NVector3> polygonNVectors)
		{
			this.Polygon = polygonNVectors.ToList();
			PrepareAreaForQueries();
		}

		private void PrepareAreaForQueries()
		{
			Polygon.GetMinMaxComponents(out var min, out var max);
			PolygonBoundingRect = new BoundingBox(min, max);
		}
	}
}
