using GARSALIA.Core;
using System.Collections.Generic;
using System.Linq;

namespace GARSALIA.Geometry
{
	public static class IProjectionTargetExtensions
	{
		public static PointAndNormal ProjectPointUsingMultiple(this IProjectionTarget batchTgt, NVector measuredPt)
		{
			var batch = batchTgt;
			var ptList = new List<NVector>();
			ptList.Add(measuredPt);
			var projectionResults = batch.ProjectPoints(ptList);
			return projectionResults?[0];
		}

		public static IList<PointAndNormal> ProjectPointsUsingSingle(this IProjectionTarget tgt, IEnumerable<NVector> measuredPts, System.Threading.CancellationTokenSource cancelToken = null)
		{
			var projectResults = measuredPts.Select(pt => tgt.ProjectPoint(pt)).ToList();
			return projectResults;
		}
	}
}
