using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GARSALIA.Core
{
	public static class GarsaliaParallelProcessing
	{
		public static int GetNumComputationThreads() => Environment.ProcessorCount;

		// work should be a function that take a start index, an end index, and returns a result for that work (i.e. index based array splitting... )
		public static TResultType[] SubdivideListIntoChunks<TListType, TResultType>(this IList<TListType> list, Func<int, int, TResultType> perChunkWork)
		{
			int numCores = Environment.ProcessorCount;
			var subsetLength = list.Count / numCores;

			var results = new TResultType[numCores];
			Parallel.For(0, numCores, (core) =>
			{
				var start = core * subsetLength;
				var end = (core == (numCores - 1)) ? list.Count : (start + subsetLength);
				results[core] = perChunkWork(start, end);
			});

			return results;
		}

		public static List<TOut> ParallelizeOperation<TIn, TOut>(this IList<TIn> list, Func<TIn, TOut> operation)
		{
			var res = new TOut[list.Count];

			Parallel.For (0, list.Count, (i) =>
			{
				res[i] = operation(list[i]);
			});

			return res.ToList();
		}
	}


}
