/*
 * Holds a total and a count completed so far, set only by the constructors; the second constructor
 * copies both from another update.
 */
namespace GARSALIA.Core
{
	public class ProgressUpdate
	{
		public ProgressUpdate(int total, int completedSoFar)
		{
			Total = total;
			CompletedSoFar = completedSoFar;
		}

		public ProgressUpdate(ProgressUpdate other)
		{
			Total = other.Total;
			CompletedSoFar = other.CompletedSoFar;
		}

		public int Total { get; private set; }

		public int CompletedSoFar { get; private set; }

	}
}
