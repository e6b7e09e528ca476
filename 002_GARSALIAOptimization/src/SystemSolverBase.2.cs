/*
 * Shared driver for the solvers. Solve stores the cancellation token that subclasses check during
 * SolveInternal and turns any exception into a false return recorded in CaughtException. Iteration
 * count, evaluation count and final objective are written by the subclass and exposed read-only.
 */
using System;
using System.Threading;

namespace GARSALIA.Optimization
{
    public abstract class SystemSolverBase
    {
        protected int iterationCount = 0;
        protected int evaluationCount = 0;
        protected double finalObjective = 0.0d;

        protected readonly ISolveable problem;
        protected CancellationToken cancelToken;

        public SystemSolverBase(ISolveable problemIn)
        {
            problem = problemIn;
            EnableDebugTraces = false;
        }

        public bool EnableDebugTraces { protected get; set; }

        public int IterationCount => iterationCount;
        public int EvaluationCount => evaluationCount;
        public double FinalObjective => finalObjective;

        /// <summary>
        /// Solve sets this on failure but does not clear it, so it keeps the last exception across
        /// later successful calls.
        /// </summary>
        public Exception CaughtException { get; protected set; }

        /// <summary>
        /// Returns SolveInternal's result, or false when anything is thrown, cancellation included.
        /// </summary>
        public bool Solve(CancellationToken cancelTokenIn = default)
        {
            cancelToken = cancelTokenIn;
            var returnBool = true;
            try
            {
                returnBool = SolveInternal();
            }
            catch (Exception ex)
            {
                if ((ex is OperationCanceledException))
                {
                }

                CaughtException = ex;
                returnBool = false;
            }

            return returnBool;
        }

        protected abstract bool SolveInternal();

    }
}
