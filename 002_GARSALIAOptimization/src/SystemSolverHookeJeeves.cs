using System;
using System.Collections.Generic;
using System.Linq;
using GARSALIA.Logging;

namespace GARSALIA.Optimization{
	public class SystemSolverHookeJeeves:SystemSolverBase
	{
		private static readonly ILogIt logger = LogItFactory.Instance.GetLogger("SystemSolverHookeJeeves");

		#region Fields
		private int variables;
		private int equations;

		private double[] xPattern;

		private double[] xSolidBase;
		private double[] rhs;
		private double[] x;
		private double[] dx;
		private double[] oldx;
		private List<int> explorationOrder = new List<int>();
		private Random rand = new Random();

		private bool havePattern;
		
		private double lastBaseObjective;

		#endregion

		#region constructor, destructor

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="problemIn">the system being being solved</param>
		public SystemSolverHookeJeeves(ISolveable problemIn):
		base(problemIn) {
			// Default to Euclidean norm - Max causes SystemSolverHookeJeeves "right" to not converge
			problemIn.GetSystemSize(out variables, out equations);

			xPattern = new double[variables];
			xSolidBase = new double[variables];
			x = new double[variables];
			dx = new double[variables];
			oldx = new double[variables];
			rhs = new double[equations];

			PerturbGain = 10000;
			MinPerturbGain = .01;
			PerturbGainDecay = .5;
			OptimizeMax = false;
			havePattern = false;
			lastBaseObjective = 1e6;
		}

		public double PerturbGain { get; set; }
		public double MinPerturbGain { get; set; }
		public double PerturbGainDecay { get; set; }
		#endregion

		#region public properties

		public bool OptimizeMax { get; set; }

		#endregion
		#region public methods

		protected override bool SolveInternal() {
			problem.GetXFromObject(x);
			problem.GetPerturbationValues(dx);

			// calc total number of steps

			int totalSteps = CalculateTotalDecaySteps();

			iterationCount = 0;
			evaluationCount = 0;
			int countExploreCalls = 0;
			bool retValue = true;
			Evaluate(rhs);
			lastBaseObjective = GetObjectiveFunctionValue();
			ResetPattern();
			
			// Force an exception if requested to cancel
			cancelToken?.Token.ThrowIfCancellationRequested();

			if( EnableDebugTraces )
				logger.Info(String.Format("Direct Search Initial Objective = {0}, Iterations expected: {1}",
					lastBaseObjective.SafeSqrt(), totalSteps));



			// The loop below is bounded by bounds set or availability | of objects to move.
			while( PerturbGain >= MinPerturbGain && lastBaseObjective > 0 ) {
				// Force an exception if requested to cancel
				cancelToken?.Token.ThrowIfCancellationRequested();

				SaveXtoSolidBaseX();
				double savedBaseObj = lastBaseObjective;
				if( havePattern ) {
					ApplyPatternToX();

					Evaluate(rhs);
					lastBaseObjective = GetObjectiveFunctionValue();
				}

				bool wasFruitful = Explore();
				countExploreCalls++;

				if( !wasFruitful ) {
					if( !havePattern ) {
						iterationCount++;
						countExploreCalls = 0;

						PerturbGain *= PerturbGainDecay;
					}
					else {
						ResetPattern();
					}
				}

				if( savedBaseObj <= lastBaseObjective) {
					ResetPattern();
					lastBaseObjective = savedBaseObj;
					RestoreXatSolidBaseX();
				}

				// Force an exception if requested to cancel
				cancelToken?.Token.ThrowIfCancellationRequested();

				double baseObjective = lastBaseObjective.SafeSqrt();
				if( EnableDebugTraces )
					logger.Info(String.Format("Direct Search {0}, Cycle {1}, Objective = {2}", iterationCount, countExploreCalls,
					baseObjective));
			}

			Evaluate(rhs, true);

			finalObjective = lastBaseObjective.SafeSqrt();

			if( EnableDebugTraces )
				logger.Info(String.Format("Solver finished.  Iterations {0}, Evaluations {1}, Objective {2}",
				IterationCount, EvaluationCount, FinalObjective));
			return retValue;
		}


		/// <summary>
		///  Evaluate the supplied rhs vector for the current state values
		///  also updates the profit value
		/// </summary>
		private void Evaluate(double[] rhsResult, bool finalEvaluation = false) {
			evaluationCount++;
			problem.SetObjectFromX(x);
			problem.EvaluateSystem(rhsResult, finalEvaluation, cancelToken);
		}


		/// <summary>
		///  Return the best objective value seen (so far - it is or converges to
		///  the current objective value)
		/// </summary>
		/// <returns></returns>
		private double GetObjectiveFunctionValue() {
			if( OptimizeMax ) {
				double maxValue = MaxRhsValue();
				return maxValue * maxValue;
			}

			return SumRhs();
		}


		/// <summary>
		///  Returns the maximum value seen in the rhs vector
		/// </summary>
		/// <returns></returns>
		private double MaxRhsValue() {
			double rVal = 0.0;
			foreach( double d in rhs ) {
				if( Math.Abs(d) > rVal )
					rVal = Math.Abs(d);
			}

			return rVal;
		}


		/// <summary>
		/// Returns the sum of the squared values from the RHS vector (overridable).
		/// If the actual rhs is smaller than the reserved length, ignores the
		/// extra at the end of the vector.
		/// </summary>
		/// <returns></returns>
		private double SumRhs() {
			double sum = rhs.Sum(d => d*d);

			int divisor = rhs.Length;
			if( divisor < 1 )
				divisor = 1;

			return sum/divisor;
		}


		/// <summary>
		/// Zero the pattern vector
		/// </summary>
		private void ResetPattern() {
			for( int i = 0; i < variables; i++ )
				xPattern[i] = 0.0;

			havePattern = false;
		}


		/// <summary>
		/// Save off x
		/// </summary>
		private void SaveXtoOldX() {
			x.CopyTo(oldx, 0);
		}


		/// <summary>
		/// Save off x
		/// </summary>
		private void SaveXtoSolidBaseX()  {
			x.CopyTo(xSolidBase, 0);
		}


		/// <summary>
		/// Recover from the failed pattern search
		/// </summary>
		private void RestoreXatSolidBaseX() {
			xSolidBase.CopyTo(x, 0);
		}

		/// <summary>
		/// Use the pattern to modify X.
		/// </summary>
		private void ApplyPatternToX() {
			for( int i = 0; i < variables; i++ )
				x[i] += xPattern[i];
		}


		/// <summary>
		/// Computes the number of iterations expected for the solution - preparing
		/// for progress reports.
		/// </summary>
		/// <returns></returns>
		private int CalculateTotalDecaySteps() {
			int totSteps = 0;
			for( double localGain = PerturbGain; localGain >= MinPerturbGain; localGain *= PerturbGainDecay ) {
				totSteps += 1;
			}

			return totSteps;
		}


		/// <summary>
		/// This function is supposed to randomize the exploration order.
		/// </summary>
		private void DetermineExplorationOrder() {
			List<int> indexList = new List<int>();
			for( int i = 0; i < variables; i++ ) {
				indexList.Add(i);
			}

			explorationOrder.Clear();
			while( indexList.Count > 0 ) {
				int randIndex = rand.Next(indexList.Count);

				explorationOrder.Add(indexList[randIndex]);

				indexList.RemoveAt(randIndex);
			}
			
		}


		/// <summary>
		/// Performs the pattern search for one gain setting.  Returns true if the
		/// pattern was improved.
		/// </summary>
		private bool Explore() {
			DetermineExplorationOrder();
			SaveXtoOldX();
			bool exploreWasFruitful = false;

			for( int i = 0; i < variables; i++ ) {
				int logicalIndex = explorationOrder[i];
				double xTest = dx[logicalIndex]*PerturbGain;

				x[logicalIndex] += xTest;

				Evaluate(rhs);

				// Force an exception if requested to cancel
				cancelToken?.Token.ThrowIfCancellationRequested();

				double trialValue = GetObjectiveFunctionValue();
				if( trialValue < lastBaseObjective ) {
					lastBaseObjective = trialValue;
					exploreWasFruitful = true;
					xPattern[logicalIndex] += xTest;
					havePattern = true;
				} else {
					x[logicalIndex] = oldx[logicalIndex] - xTest;

					Evaluate(rhs);

					// Force an exception if requested to cancel
					cancelToken?.Token.ThrowIfCancellationRequested();
					trialValue = GetObjectiveFunctionValue();
					if( trialValue < lastBaseObjective ) {
						lastBaseObjective = trialValue;
						exploreWasFruitful = true;
						xPattern[logicalIndex] -= xTest;
						havePattern = true;
					} else {
						// Unsuccessful exploration - go back to the old value
						x[logicalIndex] = oldx[logicalIndex];
					}
				}
			}

			return exploreWasFruitful;
		}
		#endregion
	}
}
