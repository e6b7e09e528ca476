/*
 * Base for the solvers. Solve records an optional cancellation source, then runs the subclass's
 * SolveInternal, which updates the protected iteration, evaluation and objective fields exposed
 * through the read-only properties. Any exception thrown inside, including a cancellation, becomes
 * a false result instead of propagating.
 */
using System;
using System.Threading;

namespace GARSALIA.Optimization {
	public abstract class SystemSolverBase
	{
		#region Fields


		protected int iterationCount;
		protected int evaluationCount;
		protected double finalObjective;
		protected readonly ISolveable problem;

		#endregion


		#region constructor, destructor

		/// <summary>
		/// Base abstract contructor
		/// </summary>
		/// <param name="problemIn">the system being being solved</param>
		public SystemSolverBase(ISolveable problemIn) {
			problem = problemIn;
			EnableDebugTraces = false;
		}
		#endregion
		#region public properties
		/// <summary>
		/// Anyone can set this, but only subclasses can read it, to decide whether to write trace
		/// logs.
		/// </summary>
		public bool EnableDebugTraces  { protected get; set; }

		public int IterationCount => iterationCount;

		public int EvaluationCount => evaluationCount;

		public double FinalObjective => finalObjective;

		#endregion
		#region private, protected methods
		protected abstract bool SolveInternal();
		#endregion
		#region public methods

		/// <summary>
		/// Null when no source is passed. Subclasses reach it with ?. so cancellation checks are
		/// skipped then.
		/// </summary>
		protected CancellationTokenSource cancelToken;
		/// <summary>
		/// The token is stored before SolveInternal runs, so the subclass sees the token for this
		/// call.
		/// </summary>
		public bool Solve(CancellationTokenSource cancelTokenIn = null) {
			this.cancelToken = cancelTokenIn;
			bool solved = true;
			// The counters and FinalObjective keep whatever values they had when an exception
			// stopped the run.
			try {
				solved = this.SolveInternal();
			}
			catch( OperationCanceledException ) {
				solved = false;

			}
			catch( Exception ) {
				solved = false;
			}

			return solved;
		}
		#endregion
	}
}
