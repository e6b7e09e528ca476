/*
 * Adapts between single-point and batch projection. One path wraps a point in a one-item list; the
 * other maps each point through ProjectPoint.
 */
using GARSALIA.Core;
using System.Collections.Generic;
using System.Linq;

namespace GARSALIA.Geometry
{
	public static class IProjectionTargetExtensions
	{
		public static PointAndNormal ProjectPointUsingMultiple(this IProjectionTarget batchTgt, NVector3 measuredPt)
		{
			var ptList = new List<NVector3>();
			ptList.Add(measuredPt);
			var projectionResults = batchTgt.ProjectPoints(ptList, null);
			// If the batch call returns null, the result is null instead of an indexing error.
			return projectionResults?[0];
		}

		public static IList<PointAndNormal> ProjectPointsUsingSingle(this IProjectionTarget tgt, IEnumerable<NVector3> measuredPts, System.Threading.CancellationToken cancelToken = default)
		{
			return measuredPts.Select(pt => tgt.ProjectPoint(pt, NVector3f.Invalid)).ToList();
		}
	}
}
