/*
 * Derivative-free Hooke-Jeeves pattern search over the same problem contract. Each cycle keeps a
 * base point. When a pattern exists, it first jumps by the accumulated pattern and then explores
 * each variable in random order with ± dx times PerturbGain. Accepted moves add to the pattern. If
 * the jump plus exploration does not beat the base, it reverts to the base and drops the pattern.
 * Failed exploration without a pattern halves the gain, and the search ends once the gain drops
 * below MinPerturbGain or the objective reaches zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARSALIA.Logging;

namespace GARSALIA.Optimization
{
    public class SystemSolverHookeJeeves : SystemSolverBase
    {
        private static readonly ILogIt logger = LogItFactory.Instance.GetLogger("SystemSolverHookeJeeves");

        /// <summary>
        /// A random permutation of variable indices, rebuilt for each exploration.
        /// </summary>
        private readonly List<int> explorationOrder = new List<int>();
        private readonly Random rand = new Random();

        private int variables;
        private int equations;

        /// <summary>
        /// Sum of accepted exploration steps, applied as a jump at the start of the next cycle.
        /// </summary>
        private double[] xPattern;
        /// <summary>
        /// x at the start of the current cycle, restored when the jump and exploration fail to beat
        /// it.
        /// </summary>
        private double[] xSolidBase;
        private double[] rhs;
        private double[] x;
        private double[] dx;
        /// <summary>
        /// x before the current exploration, so each variable can be tried both ways and reset.
        /// </summary>
        private double[] oldx;

        private bool havePattern;
        /// <summary>
        /// Objective at the current accepted point; the initial evaluation replaces the starting
        /// value.
        /// </summary>
        private double lastBaseObjective;

        public SystemSolverHookeJeeves(ISolveable problemIn)
            : base(problemIn)
        {
            problem.GetSystemSize(out variables, out equations);

            xPattern = new double[variables];
            xSolidBase = new double[variables];
            x = new double[variables];
            dx = new double[variables];
            oldx = new double[variables];
            rhs = new double[equations];

            PerturbGain = 10000.0d;
            MinPerturbGain = 0.01d;
            PerturbGainDecay = 0.5d;
            OptimizeMax = false;

            havePattern = false;
            lastBaseObjective = 1000000.0d;
        }

        public double PerturbGain { get; set; }
        public double MinPerturbGain { get; set; }
        public double PerturbGainDecay { get; set; }
        public bool OptimizeMax { get; set; }

        /// <summary>
        /// PerturbGain decays during the search and is restored afterward, even on exceptions, so
        /// each Solve starts from the same gain.
        /// </summary>
        protected override bool SolveInternal()
        {
            var startPerturbGain = PerturbGain;
            try
            {
                return DirectSearch();
            }
            finally
            {
                PerturbGain = startPerturbGain;
            }
        }

        private bool DirectSearch()
        {
            problem.GetXFromObject(x);
            problem.GetPerturbationValues(dx);

            // Used only in the debug trace.
            var expectIterations = CalculateTotalDecaySteps();

            iterationCount = 0;
            evaluationCount = 0;
            var exploreCount = 0;

            Evaluate(rhs);
            lastBaseObjective = GetObjectiveFunctionValue();
            ResetPattern();
            cancelToken.ThrowIfCancellationRequested();

            if (EnableDebugTraces)
                logger.Info($"Direct Search Initial Objective = {lastBaseObjective.SafeSqrt()}, Iterations expected: {expectIterations}");

            // PerturbGainDecay must be below 1 and MinPerturbGain above 0 for the gain to fall
            // below the limit and end the loop.
            while ((PerturbGain >= MinPerturbGain) && (lastBaseObjective > 0.0d))
            {
                cancelToken.ThrowIfCancellationRequested();

                SaveXtoSolidBaseX();

                // Objective at the base point, kept for comparison after the jump and exploration.
                var bestObjective = lastBaseObjective;

                // The jumped point's objective becomes the baseline for exploration, even when it
                // is worse than the base.
                if (havePattern)
                {
                    ApplyPatternToX();
                    Evaluate(rhs);
                    lastBaseObjective = GetObjectiveFunctionValue();
                }

                var better = Explore();
                exploreCount++;
                // Decay happens only when exploration fails from the base itself; a failure after
                // a jump just drops the pattern and retries from the base next cycle.
                if (!better)
                {
                    if (!havePattern)
                    {
                        iterationCount++;
                        exploreCount = 0;
                        PerturbGain *= PerturbGainDecay;
                    }
                    else
                        ResetPattern();
                }

                // If the jump and exploration did not strictly beat the base, x and the objective
                // revert to the base point.
                if (bestObjective <= lastBaseObjective)
                {
                    ResetPattern();
                    lastBaseObjective = bestObjective;
                    RestoreXatSolidBaseX();
                }

                cancelToken.ThrowIfCancellationRequested();
                var currentObj = lastBaseObjective.SafeSqrt();

                if (EnableDebugTraces)
                    logger.Info($"Direct Search {iterationCount}, Cycle {exploreCount}, Objective = {currentObj}");
            }

            // Pushes the final x into the problem with the final-evaluation flag; the returned
            // result is always true.
            Evaluate(rhs, true);
            finalObjective = lastBaseObjective.SafeSqrt();

            if (EnableDebugTraces)
                logger.Info($"Solver finished.  Iterations {IterationCount}, Evaluations {EvaluationCount}, Objective {FinalObjective}");

            return true;
        }

        private void Evaluate(double[] rhsResult, bool finalEvaluation = false)
        {
            evaluationCount++;
            problem.SetObjectFromX(x);
            problem.EvaluateSystem(rhsResult, finalEvaluation, cancelToken);
        }

        /// <summary>
        /// OptimizeMax uses the square of the largest absolute residual, which keeps it on the same
        /// squared scale as the mean-square objective.
        /// </summary>
        private double GetObjectiveFunctionValue()
        {
            if (OptimizeMax)
            {
                var maxRhs = MaxRhsValue();
                return maxRhs * maxRhs;
            }

            return SumRhs();
        }

        private double MaxRhsValue()
        {
            double maxRhsValue = 0.0d;
            foreach (var d in rhs)
                if (Math.Abs(d) > maxRhsValue)
                    maxRhsValue = Math.Abs(d);
            return maxRhsValue;
        }

        /// <summary>
        /// Divides by the full rhs length; this solver applies no equation padding.
        /// </summary>
        private double SumRhs()
        {
            var prospectiveObjective = rhs.Sum(d => d * d);

            var divisor = rhs.Length;
            if (divisor < 1)
                divisor = 1;

            return prospectiveObjective / divisor;
        }

        private void ResetPattern()
        {
            for (var i = 0; i < variables; i++)
                xPattern[i] = 0.0d;

            havePattern = false;
        }

        private void SaveXtoOldX()
        {
            x.CopyTo(oldx, 0);
        }

        private void SaveXtoSolidBaseX()
        {
            x.CopyTo(xSolidBase, 0);
        }

        private void RestoreXatSolidBaseX()
        {
            xSolidBase.CopyTo(x, 0);
        }

        private void ApplyPatternToX()
        {
            for (var i = 0; i < variables; i++)
                x[i] += xPattern[i];
        }

        /// <summary>
        /// Counts the gains from PerturbGain down to MinPerturbGain: 10000 halved down to 0.01
        /// gives 20 steps (the last is about 0.019).
        /// </summary>
        private int CalculateTotalDecaySteps()
        {
            var totalSteps = 0;
            var traceGain = PerturbGain;
            while (traceGain >= MinPerturbGain)
            {
                totalSteps++;
                traceGain *= PerturbGainDecay;
            }

            return totalSteps;
        }

        /// <summary>
        /// Draw-and-remove shuffle that yields a random permutation of 0..variables-1.
        /// </summary>
        private void DetermineExplorationOrder()
        {
            var indexList = new List<int>();
            for (var i = 0; i < variables; i++)
                indexList.Add(i);

            explorationOrder.Clear();

            while (indexList.Count > 0)
            {
                var randIndex = rand.Next(indexList.Count);
                explorationOrder.Add(indexList[randIndex]);
                indexList.RemoveAt(randIndex);
            }
        }

        /// <summary>
        /// Tries each variable once, first at +change, then at the old value minus change, keeping
        /// the first that improves. It updates lastBaseObjective and the pattern for each accepted
        /// move. Returns whether any move was accepted.
        /// </summary>
        private bool Explore()
        {
            DetermineExplorationOrder();
            SaveXtoOldX();
            var better = false;

            for (var i = 0; i < variables; i++)
            {
                var orderedIndex = explorationOrder[i];
                // Example: dx 0.001 at gain 10000 gives a change of 10, so a variable at 1 is
                // tried at 11 and then at -9.
                var change = dx[orderedIndex] * PerturbGain;

                x[orderedIndex] += change;
                Evaluate(rhs);
                cancelToken.ThrowIfCancellationRequested();

                var prospectiveObjective = GetObjectiveFunctionValue();

                if (prospectiveObjective < lastBaseObjective)
                {
                    lastBaseObjective = prospectiveObjective;
                    better = true;

                    xPattern[orderedIndex] += change;
                    havePattern = true;
                }
                else
                {
                    // oldx holds the value before this exploration, because each index is visited
                    // once per call.
                    x[orderedIndex] = oldx[orderedIndex] - change;
                    Evaluate(rhs);
                    cancelToken.ThrowIfCancellationRequested();

                    prospectiveObjective = GetObjectiveFunctionValue();

                    if (prospectiveObjective < lastBaseObjective)
                    {
                        lastBaseObjective = prospectiveObjective;
                        better = true;

                        xPattern[orderedIndex] -= change;
                        havePattern = true;
                    }
                    else
                        x[orderedIndex] = oldx[orderedIndex];
                }
            }

            return better;
        }
    }
}
