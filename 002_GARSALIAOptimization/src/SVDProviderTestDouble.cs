/*
 * SVD provider that does no decomposition. It keeps the matrix reference, reports all-zero
 * singular values, returns that same zero vector as the solution, and has no U or V. A warning is
 * logged at construction and on each value request.
 */
using GARSALIA.Logging;

namespace GARSALIA.Optimization {
	internal class SVDProviderTestDouble : ISingularValueDecompositionProvider {
		private double[,] aMatrix;

		private static readonly ILogIt logger = LogItFactory.Instance.GetLogger("SVDProviderTestDouble");


		public SVDProviderTestDouble() {
			logger.Warn("SVD TEST DOUBLE INITIALIZED!  -- you intend this??");
		}

		#region Implementation of ISingularValueDecompositionProvider
		/// <summary>
		/// Only stores the reference. Call it before GetSingularValues or BackSubstitute, which
		/// read the matrix.
		/// </summary>
		public void SetAMatrixAndDecompose(double[,] a) {
			this.aMatrix = a;
		}

		public double[] GetSingularValues() {
			logger.Warn("SVD TEST DOUBLE GetSingularValues!  -- you intend this??");
			int rank = this.aMatrix.Rank;

			// One zero per column of the stored matrix.
			return new double[this.aMatrix.GetLength(1)];
		}


		public double[] BackSubstitute(double singularValueTolerance, double[] rhs) {
			logger.Warn("SVD TEST DOUBLE BackSubstitute!  -- you intend this??");

			// The tolerance and rhs are not used. The result has the column count as its length.
			return this.GetSingularValues();
		}
		public double[,] GetVMatrix() {
			return null;
		}

		public double[,] GetUMatrix() {
			return null;
		}

		#endregion
	}
}
