using System;
using System.Collections.Generic;
using System.Linq;

namespace GARSALIA.Core
{
	public partial class PointAnalyzerOriginal
	{
		private IList<NVector3> Polygon { get; set; }
		private List<NVector3> PolygonEdgeSlopes { get; set; }
		private BoundingBox PolygonBoundingRect { get; set; }

		public PointAnalyzerOriginal()
		{
			Polygon = new List<NVector3>();
			PolygonEdgeSlopes = new List<NVector3>();
		}

		public PointAnalyzerOriginal(IList<NVector3> polygonNVectors)
		{
			UpdatePolygon(polygonNVectors);
		}

		public void UpdatePolygon(IList<NVector3> polygonNVectors)
		{
			this.Polygon = polygonNVectors;
			PolygonEdgeSlopes = new List<NVector3>();
			PrepareAreaForQueries();
		}

		public bool IsPointInPolygon(NVector3 pt)
		{
			// This algorithm is from CodeProject.com, based on Jordan's Theorem

			if (PolygonBoundingRect != null && !PolygonBoundingRect.IsPointInXYBox(pt))
				return false;

			int intersections = 0;
			NVector3 prevPt = Polygon.Last();
			int n = 0;

			foreach (var P in Polygon)
			{
				// ray A
				NVector3 rayA = new NVector3(prevPt.x - pt.x, 0, 0);
				// ray B
				NVector3 rayB = new NVector3(P.x - pt.x, 0, 0);

				bool intersectionPossible = true;
				if (rayA.x < 0 && rayB.x < 0)
				{
					// both on negative part of x axis
					intersectionPossible = false;
				}
				else
				{
					rayA = rayA.SetComponent(NVector3.Component.y, prevPt.y - pt.y);
					rayB = rayB.SetComponent(NVector3.Component.y, P.y - pt.y);

					if ((rayA.y > 0) == (rayB.y > 0))
					{
						// both on same side of x axis (a point on it counts as below, so an outline
						// passing through a vertex on it crosses once)
						intersectionPossible = false;
					}
					else
					{
						// calculate intersection
						var edgeSlopeVect = PolygonEdgeSlopes[n];
						if (Math.Abs(edgeSlopeVect.y) < 1e-7)
						{
							// this segment of the polygon is parallel to the query ray
							intersectionPossible = false;
						}
						else
						{
							double intersectPtX = rayA.x - edgeSlopeVect.x / edgeSlopeVect.y * rayA.y;
							if (intersectPtX < 0)
							{
								// intersection was behind
								intersectionPossible = false;
							}
						}
					}
				}

				if (intersectionPossible)
				{
					// intersected
					intersections += 1;
				}
				prevPt = P;
				n += 1;
			}
			if (intersections < 1)
				return false; // outside
			else if (intersections % 2 > 0)
				return true; // inside
			else
				return false; // outside
		}
	}
}
