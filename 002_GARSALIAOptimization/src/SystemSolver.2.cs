/*
 * Solves a residual system by repeated Newton-like steps. Each iteration builds a
 * forward-difference Jacobian and decomposes it with the SVD engine. The descent vector comes from
 * back-substituting the residuals, and the solver then line-searches along it. The shared arrays x
 * and rhs must always describe the same point. Jacobian reads rhs as the base residuals,
 * SearchDescentVector replaces both x and rhs when it accepts a step, and Move restores both from
 * its snapshot when no step is accepted. The objective is the mean squared residual over the real
 * equations, and results are reported as its square root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARSALIA.Logging;

namespace GARSALIA.Optimization

{
    public class SystemSolver : SystemSolverBase
    {
        private static readonly ILogIt logger = LogItFactory.Instance.GetLogger("SystemSolver");

        /// <summary>
        /// Objectives are mean squares, so this tolerance is squared into tolerance2 before it is
        /// compared with improvements.
        /// </summary>
        public const double DefaultTolerance = 0.0000001;
        public const double DefaultSingularValueRatioTolerance = 0.000001;
        public const int DefaultMaxIterations = 5000;
        public const double DefaultVariableStagnationMultiplier = 0.001;
        /// <summary>
        /// With decay 0.5 and three cycles, the fallback search tries dampings of 0.25, 0.125 and
        /// 0.0625.
        /// </summary>
        private const double DefaultFinalSearchDecay = 0.5;
        private const int DefaultFinalSearchCycleLimit = 3;

        private readonly ISingularValueDecompositionProvider svdEngine;

        private readonly double[] x;
        private readonly double[] dx;
        /// <summary>
        /// Has equations rows, padded to at least variables rows; padded rows stay zero.
        /// </summary>
        private readonly double[,] aMatrix;

        private readonly int variables;
        private readonly int equations;

        /// <summary>
        /// Scratch residuals for one perturbed variable during Jacobian.
        /// </summary>
        private readonly double[] rhsTest;
        private readonly double[] xBetter;
        private readonly double[] rhsBetter;
        /// <summary>
        /// x at the start of the current iteration, used by the variable stagnation test.
        /// </summary>
        private readonly double[] xLast;
        /// <summary>
        /// Real equation count when padding was applied, otherwise 0, which means every row is
        /// real.
        /// </summary>
        private readonly int actualEquationCount;

        /// <summary>
        /// Residuals at the current x; SearchDescentVector may replace this array with a fresh one
        /// of the same length.
        /// </summary>
        private double[] rhs;

        private double bestObjective;
        /// <summary>
        /// Objective at the start of the iteration; CheckStoppingCondition measures improvement
        /// against it.
        /// </summary>
        private double lastObjective;
        private double tolerance2;

        public SystemSolver(ISolveable problemIn)
            : base(problemIn)
        {
            svdEngine = GarsaliaOptimizationMathProviderFactoryInstance.Instance.GetSingularValueDecompositionInstance();

            problem.GetSystemSize(out variables, out equations);
            // Pads a wide system to square: 5 variables and 3 equations give a 5x5 matrix, with
            // actualEquationCount set to 3.
            if (variables > equations)
            {
                actualEquationCount = equations;
                equations = variables;
            }

            x = new double[variables];
            dx = new double[variables];
            xBetter = new double[variables];
            xLast = new double[variables];
            rhs = new double[equations];
            rhsTest = new double[equations];
            rhsBetter = new double[equations];
            aMatrix = new double[equations, variables];

            Tolerance = DefaultTolerance;
            SingularValueRatioTolerance = DefaultSingularValueRatioTolerance;
            MaxIterations = DefaultMaxIterations;
            VariableStagnationMultiplier = DefaultVariableStagnationMultiplier;
            StopOnVariableStagnation = true;

            FinalSearchDecay = DefaultFinalSearchDecay;
            FinalSearchCycleLimit = DefaultFinalSearchCycleLimit;
        }

        public double Tolerance { get; set; }
        public int MaxIterations { get; set; }
        /// <summary>
        /// Set on each Move: the smallest ratio of a singular value to the largest, or minus the
        /// number of singular values below tolerance.
        /// </summary>
        public double RobustnessFactor { get; private set; }
        public bool StopOnVariableStagnation { get; set; }
        public double VariableStagnationMultiplier { get; set; }
        public double SingularValueRatioTolerance { get; set; }

        /// <summary>
        /// Reports the problem's real equation count, not the padded row count.
        /// </summary>
        public int Equations => actualEquationCount > 0 ? actualEquationCount : equations;

        public int Variables => variables;

        private int FinalSearchCycleLimit { get; set; }
        private double FinalSearchDecay { get; set; }

        /// <summary>
        /// Reads x from the problem, evaluates once (counted in EvaluationCount) and returns the
        /// RMS residual without iterating.
        /// </summary>
        public double EvaluateOnly(bool finalEvaluation = false)
        {
            problem.GetXFromObject(x);
            Evaluate(rhs, finalEvaluation);

            return SumRhs().SafeSqrt();
        }

        protected override bool SolveInternal()
        {
            problem.GetXFromObject(x);
            problem.GetPerturbationValues(dx);

            evaluationCount = 0;
            iterationCount = 0;
            // Matches the squared scale of the objectives.
            tolerance2 = Tolerance * Tolerance;

            Evaluate(rhs, false);
            bestObjective = SumRhs();
            lastObjective = bestObjective;
            if (EnableDebugTraces)
                logger.Info($"Solver - Initial Obj = {bestObjective.SafeSqrt()}");

            var stopped = false;

            while (true)
            {
                cancelToken.ThrowIfCancellationRequested();

                // Snapshot of x taken before Move changes it, so stagnation can be measured over
                // one iteration.
                x.CopyTo(xLast, 0);

                var success = Move();
                iterationCount++;
                // A failed Move means no damping improved enough. Move has already restored x and
                // rhs, and this counts as a normal stop.
                if (!success)
                {
                    stopped = true;
                    break;
                }

                if (EnableDebugTraces)
                    logger.Info($"  Iteration {iterationCount}, Obj = {bestObjective.SafeSqrt()}, Robustness = {RobustnessFactor}");
                // Candidates that trip this test are already rejected inside SearchDescentVector,
                // so convergence can end the loop through Move failing instead.
                if (CheckStoppingCondition(bestObjective))
                {
                    stopped = true;
                    break;
                }

                lastObjective = bestObjective;

                // Hitting the limit leaves stopped false, so Solve returns false.
                if (iterationCount >= MaxIterations)
                {
                    logger.Warn(
                        $"@@@ SystemSolver stopped after hitting Max Iteration limit of {MaxIterations}.  Objective = {lastObjective}");
                    break;
                }
            }
            
            // The final evaluation pushes the accepted x into the problem and is not cancelled by
            // the token check below.
            Evaluate(rhs, true);

            finalObjective = bestObjective.SafeSqrt();

            if (EnableDebugTraces)
                logger.Info($"  Solution Complete - Iteration {IterationCount} -  Obj = {FinalObjective}, Evaluations {EvaluationCount}");

            return stopped;
        }

        private void Evaluate(double[] rhsResult, bool finalEvaluation = false)
        {
            problem.SetObjectFromX(x);
            problem.EvaluateSystem(rhsResult, finalEvaluation, cancelToken);
            evaluationCount++;

            // Cancellation is checked after every ordinary evaluation; an
            // OperationCanceledException reaches Solve, which records it.
            if (!finalEvaluation)
                cancelToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Mean of squared residuals over the real equations only: residuals {3, 4} give (9 + 16) /
        /// 2 = 12.5.
        /// </summary>
        private double SumRhs(double[] rhsLocal = null)
        {
            var localArray = rhsLocal ?? rhs;

            double objectiveValue = 0.0d;
            var eqs = (actualEquationCount > 0 ? actualEquationCount : equations);
            for (var i = 0; i < eqs; i++)
                objectiveValue += (localArray[i] * localArray[i]);

            // Guards the division when there are no equations; the sum is then 0.
            if (eqs < 1)
                eqs = 1;

            return objectiveValue / eqs;
        }

        /// <summary>
        /// Returns true when the candidate is no better than lastObjective, when it improves by
        /// less than tolerance2, or when x has stagnated. Example: tolerance 1e-7 gives tolerance2
        /// 1e-14, so going from 0.5 to 0.5 - 5e-15 stops.
        /// </summary>
        private bool CheckStoppingCondition(double testObjective2)
        {
            if (testObjective2 >= lastObjective)
            {
                if (EnableDebugTraces)
                    logger.Info("SystemSolver - STOPPING because - got worse");
                return true;
            }

            var delta = lastObjective - testObjective2;
            if (delta < tolerance2)
            {
                if (EnableDebugTraces)
                    logger.Info("SystemSolver - STOPPING because - insignificant improvement");
                return true;
            }

            if (StopOnVariableStagnation)
                if (CurrentXMatchesLastX())
                {
                    if (EnableDebugTraces)
                        logger.Info("SystemSolver - STOPPING because - variable stagnation");
                    return true;
                }

            return false;
        }

        private bool CurrentXMatchesLastX()
        {
            // Stagnation means every variable moved no more than its step times the multiplier: dx
            // 0.01 and multiplier 0.001 allow 1e-5.
            for (var i = 0; i < variables; i++)
                if (Math.Abs(x[i] - xLast[i]) > dx[i] * VariableStagnationMultiplier)
                    return false;

            return true;
        }

        /// <summary>
        /// Forward differences: column i is (residuals at x + dx[i] - rhs) / dx[i]. This needs one
        /// evaluation per variable, and rhs must hold the residuals at the unperturbed x.
        /// </summary>
        private void Jacobian()
        {
            for (var i = 0; i < x.Length; i++)
            {
                var save = x[i];
                x[i] += dx[i];
                Evaluate(rhsTest);

                // Padded rows are set to zero so they add nothing to the decomposition.
                if (actualEquationCount > 0)
                {
                    for (var k = 0; k < equations; k++)
                    {
                        if (k < actualEquationCount)
                            aMatrix[k, i] = (rhsTest[k] - rhs[k]) / dx[i];
                        else
                            aMatrix[k, i] = 0.0d;
                    }
                }
                else
                {
                    for (var k = 0; k < equations; k++)
                        aMatrix[k, i] = (rhsTest[k] - rhs[k]) / dx[i];
                }

                // Restores the variable before the next column, so every column is taken about the
                // same base point.
                x[i] = save;
            }
        }

        /// <summary>
        /// Performs one iteration: Jacobian, decomposition, singular value analysis, descent
        /// vector, then line search. Returns false after restoring x and rhs when the search finds
        /// no acceptable step.
        /// </summary>
        private bool Move()
        {
            Jacobian();
            cancelToken.ThrowIfCancellationRequested();

            svdEngine.SetAMatrixAndDecompose(aMatrix);
            cancelToken.ThrowIfCancellationRequested();

            AnalyzeSingularValues(svdEngine.GetSingularValues(), out var robustness, out var singValTolerance);
            RobustnessFactor = robustness;

            if (actualEquationCount > 0)
            {
                // Zero out the unused equations
                for (var k = actualEquationCount; k < equations; k++)
                    rhs[k] = 0.0d;
            }

            // Candidates are x minus damping times this vector. For A·d ≈ rhs, a full step
            // predicts rhs − A·d ≈ 0 to first order.
            var descentVec = svdEngine.BackSubstitute(singValTolerance, rhs);
            cancelToken.ThrowIfCancellationRequested();

            // The snapshot lets a failed search leave x and rhs exactly as they were before Move.
            StoreBetterXAndRhs();

            if (SearchDescentVector(descentVec))
                return true;

            RestoreBetterXAndRhs();
            return false;
        }

        /// <summary>
        /// Line search along the descent vector. It tries damping 0.5 and 1, then the vertex of the
        /// parabola through the objectives at 0, 0.5 and 1. The best candidate below the current
        /// objective that does not trip the stopping test is taken. If none qualifies, smaller
        /// dampings are tried in turn.
        /// </summary>
        private bool SearchDescentVector(IReadOnlyList<double> descentVec)
        {
            // Copies the starting x, because x itself is overwritten for each candidate.
            var xSource = x.ToArray();

            var objIteration = SumRhs();
            var bestDamping = 0.0d;
            var bestObjectiveTest = objIteration;
            double[] rhsBetterlocal = null;

            // Uses the constant, not the FinalSearchDecay property, for the first probe.
            var tryWithDamping = DefaultFinalSearchDecay;

            for (var i = 0; i < variables; i++)
                x[i] = xSource[i] - descentVec[i] * tryWithDamping;

            var rhs50 = new double[equations];
            Evaluate(rhs50);
            var objectiveDamp50 = SumRhs(rhs50);
            // A candidate must beat the best so far and also pass the stopping test, so tiny or
            // stagnant improvements are not accepted.
            if (objectiveDamp50 < bestObjectiveTest)
                if (!CheckStoppingCondition(objectiveDamp50))
                {
                    bestDamping = tryWithDamping;
                    bestObjectiveTest = objectiveDamp50;
                    rhsBetterlocal = rhs50;
                }

            tryWithDamping = 1.0d;
            for (var i = 0; i < variables; i++)
                x[i] = xSource[i] - descentVec[i] * tryWithDamping;

            var rhs100 = new double[equations];
            Evaluate(rhs100);
            var objectiveDamp100 = SumRhs(rhs100);
            if (objectiveDamp100 < bestObjectiveTest)
                if (!CheckStoppingCondition(objectiveDamp100))
                {
                    bestDamping = tryWithDamping;
                    bestObjectiveTest = objectiveDamp100;
                    rhsBetterlocal = rhs100;
                }

            // Coefficients of f(t) = pA·t² + pB·t + f(0) fitted through t = 0, 0.5 and 1. For f0 =
            // 1, f50 = 0.3 and f100 = 0.5: pA = 1.8, pB = -2.3, and the vertex is p ≈ 0.639.
            var pA = 2.0d * objIteration - 4.0d * objectiveDamp50 + 2.0d * objectiveDamp100;
            var pB = -3.0d * objIteration + 4.0d * objectiveDamp50 - objectiveDamp100;

            if (pA != 0.0d)
            {
                var p = -pB / (2.0d * pA);
                // Only vertices strictly between the two probes are evaluated; pA = 0 (a straight
                // line) skips this probe.
                if (p > 0.0 && p < 1.0d)
                {
                    for (var i = 0; i < variables; i++)
                        x[i] = xSource[i] - descentVec[i] * p;

                    var rhsp = new double[equations];
                    Evaluate(rhsp);
                    var objectiveP = SumRhs(rhsp);
                    if (objectiveP < bestObjectiveTest)
                        if (!CheckStoppingCondition(objectiveP))
                        {
                            bestDamping = p;
                            bestObjectiveTest = objectiveP;
                            rhsBetterlocal = rhsp;
                        }
                }
            }

            // x is rebuilt from xSource because the last probe left x at a different damping. rhs
            // takes the array of the chosen candidate, so x and rhs match.
            if (rhsBetterlocal != null)
            {
                for (var i = 0; i < variables; i++)
                    x[i] = xSource[i] - descentVec[i] * bestDamping;
                bestObjective = bestObjectiveTest;
                rhs = rhsBetterlocal;

                if(EnableDebugTraces)
                    logger.Info($"Initial Parabolic test PICKED {bestDamping}");

                return true;
            }

            // Fallback when none of the probes qualified. It evaluates directly into rhs, which is
            // valid only on success; on failure Move restores rhs.
            var tryDamp = 0.25d;
            for (var k = 0; k < FinalSearchCycleLimit; k++)
            {
                if (EnableDebugTraces)
                    logger.Info($"SystemSolver SEARCH - {k}, damp {tryDamp}");

                for (var i = 0; i < variables; i++)
                     x[i] = xSource[i] - descentVec[i] * tryDamp;

                Evaluate(rhs);
                var objBetter = SumRhs();

                // Compares against bestObjective, which still holds the objective at the start of
                // this search.
                if (objBetter < bestObjective)
                    if (!CheckStoppingCondition(objBetter))
                    {
                        bestObjective = objBetter;
                        return true;
                    }

                tryDamp *= FinalSearchDecay;
            }

            return false;
        }

        /// <summary>
        /// Floors the largest singular value at 1e-6 and sets the cutoff to
        /// SingularValueRatioTolerance times it. Example: w = {10, 0.5, 1e-8} with ratio 1e-6 gives
        /// a cutoff of 1e-5 and ratios 1, 0.05 and 1e-9. One value falls below the cutoff, so
        /// robustness is -1. An empty w makes Max throw, and Solve records that exception.
        /// </summary>
        private void AnalyzeSingularValues(double[] w, out double robustness, out double singValTolerance)
        {
            double maxSingularValue = w.Max();
            // Uses the default constant, not the property, as the floor, so an all-zero spectrum
            // still gives a positive divisor.
            if (maxSingularValue < DefaultSingularValueRatioTolerance)
                maxSingularValue = DefaultSingularValueRatioTolerance;

            singValTolerance = SingularValueRatioTolerance * maxSingularValue;
            robustness = 1000000;

            var beyondTolerance = 0;
            foreach (var sv in w)
            {
                var t = sv / maxSingularValue;
                if (t < robustness)
                    robustness = t;
                if (sv < singValTolerance)
                    beyondTolerance++;
            }

            // A negative robustness counts the values below the cutoff; otherwise it holds the
            // smallest ratio.
            if (beyondTolerance > 0)
                robustness = -beyondTolerance;
        }

        private void StoreBetterXAndRhs()
        {
            x.CopyTo(xBetter, 0);
            rhs.CopyTo(rhsBetter, 0);
        }

        private void RestoreBetterXAndRhs()
        {
            xBetter.CopyTo(x, 0);
            rhsBetter.CopyTo(rhs, 0);
        }

    }
}
