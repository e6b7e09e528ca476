/*
 * Checks that two solvers fit a CircleProblem to four expected values and that one Hooke-Jeeves
 * solver can be reused across several Solve calls, including a failed one. It also checks that an
 * iteration limit or an evaluation exception makes Solve return false.
 */
using System;
using GARSALIA.Optimization;
using GARSALIA.Stubs;
using Xunit;

namespace GARSALIA.Tests
{
	public class OptimizationTests
	{
		/// <summary>
		/// xUnit builds a new instance for each test, so the global math provider factory is set
		/// before every test runs.
		/// </summary>
		public OptimizationTests()
		{
			GarsaliaOptimizationMathProviderFactoryInstance.Instance = new MathNetMathProviderFactory();
		}

		/// <summary>
		/// Compares the four entries of Values with fixed expected results within tol.
		/// </summary>
		private static void AssertCircle(CircleProblem p, double tol)
		{
			Assert.Equal(1, p.Values[0], tol);
			Assert.Equal(2, p.Values[1], tol);
			Assert.Equal(3, p.Values[2], tol);
			Assert.Equal(5, p.Values[3], tol);
		}

		[Fact]
		public void SystemSolverFitsCircle()
		{
			var p = new CircleProblem();
			var solver = new SystemSolver(p);
			Assert.True(solver.Solve());
			AssertCircle(p, 1e-6);
			Assert.True(solver.FinalObjective < 1e-6);
		}

		[Fact]
		public void HookeJeevesFitsCircleTwiceAfterAFailedSolve()
		{
			var p = new CircleProblem();
			var solver = new SystemSolverHookeJeeves(p);
			Assert.True(solver.Solve());
			AssertCircle(p, 1e-4);
			// Resetting Values to a new start point makes the same solver instance solve again.
			p.Values = new[] { 0.5, -0.3, 1.5, 4 };
			Assert.True(solver.Solve());
			AssertCircle(p, 1e-4);

			// a Solve that fails on its final evaluation leaves the gain as it was
			p.Values = new[] { 0.5, -0.3, 1.5, 4 };
			p.ThrowOnFinalEvaluation = true;
			Assert.False(solver.Solve());
			p.ThrowOnFinalEvaluation = false;
			p.Values = new[] { 0.5, -0.3, 1.5, 4 };
			Assert.True(solver.Solve());
			AssertCircle(p, 1e-4);
		}

		[Fact]
		public void SolverStopsAtMaxIterationsAndCatchesExceptions()
		{
			// One iteration is not enough to converge, so Solve reports false.
			var solver = new SystemSolver(new CircleProblem()) { MaxIterations = 1 };
			Assert.False(solver.Solve());
			var boom = new InvalidOperationException("boom");
			var failing = new SystemSolver(new CircleProblem { ThrowOnEvaluate = boom });
			Assert.False(failing.Solve());
			// Assert.Same requires the very exception object that was thrown, not a wrapper.
			Assert.Same(boom, failing.CaughtException);
		}

		[Fact]
		public void AngularErrorAsDistance()
		{
			// The last argument gives decimal places, so the result must equal PI to 12 places.
			Assert.Equal(Math.PI, WeightingTools.GetAngularErrorAsDistance(90, 2), 12);
		}
	}
}
