using System;
using System.Linq;
using GARSALIA.Logging;

namespace GARSALIA.Optimization {
	public class SystemSolver:SystemSolverBase {
		public const double DefaultTolerance = 0.0000001;
		public const double DefaultSingularValueRatioTolerance = 0.000001;
		public const int DefaultMaxIterations = 5000;
		public const double DefaultVariableStagnationMultiplier = 0.001;
		private const double DefaultFinalSearchDecay = 0.5;
		private const int DefaultFinalSearchCycleLimit = 3;
		private static readonly ILogIt logger = LogItFactory.Instance.GetLogger("SystemSolver");

		public double Tolerance { get; set; }
		public int MaxIterations { get; set; }
		public double RobustnessFactor { get; private set; }
		public bool StopOnVariableStagnation { get; set; }
		public double VariableStagnationMultiplier { get; set; }
		public double SingularValueRatioTolerance { get; set; }
		public int Equations {
			get { return actualEquationCount > 0 ? actualEquationCount : this.equations; }
		}

		public int Variables {
			get { return this.variables; }
		}
		private int FinalSearchCycleLimit { get;  set; }
		private double FinalSearchDecay { get;  set; }

		private readonly ISingularValueDecompositionProvider svdEngine;
		readonly double[] x;
		readonly double[] dx;
		double[,] aMatrix;
		int variables;
		int equations;
		private readonly double[] rhsTest;
		private readonly double[] xBetter;
		private readonly double[] rhsBetter;
		private readonly double[] xLast;
		private readonly int actualEquationCount;
		private double[] rhs;
		private double bestObjective;
		private double lastObjective;
		private double tolerance2;

		public SystemSolver(ISolveable problemIn):base(problemIn) {
			svdEngine = GarsaliaOptimizationMathProviderFactoryInstance.Instance.GetSingularValueDecompositionInstance();

			problem.GetSystemSize(out variables, out equations);
			if( this.variables > this.equations) {
				actualEquationCount = this.equations;
				this.equations = this.variables;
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

		/// <summary>
		///  Evaluates the Amatrix and the rhs vector and returns the sum of the
		///  squared values from the B vector - the right hand side
		/// </summary>
		/// <returns></returns>
		public double EvaluateOnly(bool finalEvaluation = false) {
			problem.GetXFromObject(x);
			Evaluate(rhs, finalEvaluation);
			return SumRhs().SafeSqrt();
		}

		protected override bool SolveInternal() {
			problem.GetXFromObject(x);
			problem.GetPerturbationValues(dx);

			evaluationCount = 0;
			iterationCount = 0;
			tolerance2 = Tolerance * Tolerance;
			Evaluate(rhs);
			bestObjective = SumRhs();

			lastObjective = bestObjective;
			if( EnableDebugTraces ) {
				logger.Info(String.Format("Solver - Initial Obj = {0}", bestObjective.SafeSqrt()));
			}

			bool stopped = false;

			// The loop prevents any infinite looping -- the primary exit
			// condition is inside the loop.
			do {
				cancelToken?.Token.ThrowIfCancellationRequested();

				x.CopyTo(xLast, 0);

				bool worked = Move();

				iterationCount++;

				if( !worked ) {
					stopped = true;
					break;
				}

				if( EnableDebugTraces ) {
					logger.Info(String.Format("  Iteration {0}, Obj = {1}, Robustness = {2}", iterationCount,
						bestObjective.SafeSqrt(), RobustnessFactor));
				}


				if( CheckStoppingCondition(bestObjective) ) {
					stopped = true;
					break;
				}

				lastObjective = bestObjective;
			} while( iterationCount < MaxIterations );

			if( !stopped ) {
				logger.Warn(String.Format(
					"@@@ SystemSolver stopped after hitting Max Iteration limit of {0}.  Objective = {1}",
					MaxIterations, lastObjective));
			}

			Evaluate(rhs, true);

			finalObjective = bestObjective.SafeSqrt();
			if( EnableDebugTraces ) {
				logger.Info(String.Format("  Solution Complete - Iteration {0} -  Obj = {1}, Evaluations {2}",
					this.IterationCount, FinalObjective, this.EvaluationCount));
			}

			return stopped;
		}
		
		/// <summary>
		///  Evaluates the Amatrix and the rhs vector
		/// </summary>
		private void Evaluate(double[] rhsResult, bool finalEvaluation = false) {
			problem.SetObjectFromX(x);
			problem.EvaluateSystem(rhsResult, finalEvaluation, cancelToken);
			evaluationCount++;
			if( !finalEvaluation )
				cancelToken?.Token.ThrowIfCancellationRequested();
		}


		/// <summary>
		/// Returns the sum of the squared values from the RHS vector (overridable).
		/// If the actual rhs is smaller than the reserved length, ignores the
		/// extra at the end of the vector.
		/// </summary>
		/// <returns></returns>
		private double SumRhs(double[] rhsLocal = null) {
			double[] rhsToUse = rhsLocal ?? rhs;
			double sum = 0.0;

			var equationCount = actualEquationCount > 0 ? actualEquationCount : equations;

			for( int i = 0; i < equationCount ; i++ ) {
				sum += rhsToUse[i] * rhsToUse[i];
			}

			if( equationCount <= 0 ) {
				equationCount = 1;
			}

			return sum/equationCount;
		}


		/// <summary>
		///  Determine if we should stop because of some REALLY GOOD RESULT.
		/// </summary>
		/// <returns></returns>
		private bool CheckStoppingCondition(double testObjective2) {
			// If it got worse, stop
			if( testObjective2 >= lastObjective ) {
				if( EnableDebugTraces )
					logger.Info("SystemSolver - STOPPING because - got worse");
				return true;
			}

			// If the improvement was really tiny, stop
			if( (lastObjective - testObjective2) < tolerance2 ) {
				if( EnableDebugTraces )
					logger.Info("SystemSolver - STOPPING because - insignificant improvement");
				return true;
			}

			// If all the state values are nearly the same as the lastX,
			// stop, because we're not moving any more.
			if( StopOnVariableStagnation && CurrentXMatchesLastX() ) {
				if( EnableDebugTraces )
					logger.Info("SystemSolver - STOPPING because - variable stagnation");
				return true;
			}

			// Couldn't make it stop.
			return false;
		}


		private bool CurrentXMatchesLastX() {
			for( int i = 0; i < variables; i++ ) {
				if( Math.Abs((x[i] - xLast[i])) > (dx[i] * VariableStagnationMultiplier) )
					return false;
			}

			return true;
		}


		/// <summary>
		///  Calculate the Jacobian as a matrix
		/// </summary>
		/// <returns></returns>
		private void Jacobian() {
			for( int i = 0; i < x.Length; i++ ) {
				double xSave = x[i];
				x[i] += dx[i];
				Evaluate(rhsTest);
				if( actualEquationCount <= 0 ) {
					for( int k = 0; k < equations; k++ ) {
						aMatrix[k, i] = (rhsTest[k] - rhs[k]) / dx[i];
					}
				} else {
					for( int k = 0; k < this.equations; k++ ) {
						if( k >= actualEquationCount ) {
							aMatrix[k, i] = 0.0;
						} else {
							aMatrix[k, i] = (rhsTest[k] - rhs[k]) / dx[i];
						}
					}
				}

				x[i] = xSave;
			}
		}




		/// <summary>
		///  Evaluates and computes the descent direction and performs the
		///  search to determine how far to step in that direction.
		///  X and residual vector are updated on exit
		/// </summary>
		/// <returns>True if the search found an improved point</returns>
		private bool Move() {
			Jacobian();

			cancelToken?.Token.ThrowIfCancellationRequested();

			svdEngine.SetAMatrixAndDecompose(aMatrix);

			cancelToken?.Token.ThrowIfCancellationRequested();

			double robustness;
			double singValTolerance;

			AnalyzeSingularValues(svdEngine.GetSingularValues(), out robustness, out singValTolerance);
			RobustnessFactor = robustness;
			if( actualEquationCount > 0 ) {
				// Set the extra pseudo-rhs rows back to 0.
				for( int i = actualEquationCount; i < equations; i++ ) {
					rhs[i] = 0.0;
				}
			}

			/* compute the descent vector  */
			double[] descentVec = svdEngine.BackSubstitute(singValTolerance, rhs);

			cancelToken?.Token.ThrowIfCancellationRequested();

			StoreBetterXAndRhs();


			// This is the step that should improve the result
			// but we have to check that the result doesn't go bad,
			// so this loop is really to modify where we check the
			// results.  Just calling SearchDescentVector once
			// might not get the job done.
			if( SearchDescentVector(descentVec)) {
				return true;
			}

			// Looks like the improvement didn't work out - use the last good
			// result as the next starting point
			RestoreBetterXAndRhs();
			return false;
		}


		/// <summary>
		/// Execute a parabolic search along the descent vector.  If there's a
		/// better value than the current value, use that as a main point
		/// </summary>
		/// <param name="descentVec"></param>
		/// <returns></returns>
		private bool SearchDescentVector(double[]  descentVec) {
			double[] xOld = x.ToArray();
			double BestStep = 0;
			double bestSoFar = SumRhs();
			double bestLocal = bestSoFar;

			double[] localRhs = null;

			// Compute initial position at alpha = x - step*0.5

			double alpha1 = 0.5;
			for( int i = 0; i < variables; i++ ) {
				x[i] = xOld[i] - (descentVec[i] * alpha1);
			}

			double[] rhs1 = new double[equations];
			Evaluate(rhs1);

			double f1 = SumRhs(rhs1);
			if( f1 < bestLocal ) {
				if( !CheckStoppingCondition(f1) ) {
					BestStep = alpha1;
					bestLocal = f1;
					localRhs = rhs1;
				}
			}

			// Compute second pt at alpha = x - step
			double alpha2 = 1.0;
			for( int i = 0; i < variables; i++ ) {
				x[i] = xOld[i] - (descentVec[i] * alpha2);
			}

			double[] rhs2 = new double[equations];
			Evaluate(rhs2);

			double f2 = SumRhs(rhs2);
			if( f2 < bestLocal ) {
				if( !CheckStoppingCondition(f2) ) {
					BestStep = alpha2;
					bestLocal = f2;
					localRhs = rhs2;
				}
			}

			/* Parabolic fit to bestSoFar, f1, and f2 */
			double A = 2.0*bestSoFar - 4.0*f1 + 2.0*f2;
			double B = -3.0*bestSoFar + 4.0*f1 - f2;
			if( A != 0 ) {
				double alpha3 = -B/(2.0*A);
				if( alpha3 > 0.0 && alpha3 < 1.0 ) {
					for( int i = 0; i < variables; i++ ) {
						x[i] = xOld[i] - (descentVec[i] * alpha3);
					}

					double[] rhs3 = new double[equations];
					Evaluate(rhs3);

					double f3 = SumRhs(rhs3);
					if( f3 < bestLocal ) {
						if( !CheckStoppingCondition(f3) ) {
							BestStep = alpha3;
							bestLocal = f3;
							localRhs = rhs3;
						}
					}
				}
			}

			if( localRhs != null ) {
				// The loop above produced clearly better results - use those
				for( int i = 0; i < variables; i++ ) {
					x[i] = xOld[i] - (descentVec[i] * BestStep);
				}

				bestObjective = bestLocal;
				rhs = localRhs;

				if( EnableDebugTraces )
					logger.Info(String.Format("Initial Parabolic test PICKED {0}", BestStep));
				return true;
			}

			double graduatedX = 0.25;
			// Set up to search down the descent vector until
			// something significant happens
			for( int i2 = 0; i2 < FinalSearchCycleLimit; i2++ ) {
				if( EnableDebugTraces )
					logger.Info(String.Format("SystemSolver SEARCH - {0}, damp {1}", i2, graduatedX));

				for( int i = 0; i < variables; i++ ) {
					x[i] = xOld[i] - (descentVec[i] * graduatedX);
				}

				Evaluate(rhs);

				double fNew = SumRhs();

				if( fNew < bestObjective ) {
					if( !CheckStoppingCondition(fNew) ) {
						bestObjective = fNew;
						return true;
					}
				}


				graduatedX *= FinalSearchDecay;
			}

			return false;
		}



		/// <summary>
		/// Did the Singular Value Decomposition fail?
		/// </summary>
		/// <param name="w">Result of SVD</param>
		/// <param name="robustness"></param>
		/// <param name="singValTolerance"></param>
		private void AnalyzeSingularValues(double[] w, out double robustness, out double singValTolerance) {
			double wmax = w.Max();
			if( wmax < DefaultSingularValueRatioTolerance )
				wmax = DefaultSingularValueRatioTolerance;

			singValTolerance = SingularValueRatioTolerance * wmax;

			robustness = 1e6;

			int lowCount = 0;
			foreach( double sv in w ) {
				// See if locally smallest
				double localRobustness = sv / wmax;
				if( localRobustness < robustness ) {
					robustness = localRobustness;
				}

				// see if too small for decomposition
				if( sv < singValTolerance )
					lowCount++;
			}
			
			// Set robustness to negative value to warn of singluar system
			if( lowCount > 0 ) {
				robustness = -lowCount;
			}
		}


		/// <summary>
		///  Store off the better results for later restore
		/// </summary>
		private void StoreBetterXAndRhs() {
			x.CopyTo(xBetter, 0);
			rhs.CopyTo(rhsBetter, 0);
		}


		/// <summary>
		/// Go back to the last best x & rhs
		/// </summary>
		private void RestoreBetterXAndRhs() {
			xBetter.CopyTo(x, 0);
			rhsBetter.CopyTo(rhs, 0);
		}
	}
}
