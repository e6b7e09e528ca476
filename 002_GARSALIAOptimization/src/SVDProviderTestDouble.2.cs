/*
 * Keeps the given matrix without decomposing it and logs a warning when constructed and when
 * values are read. Singular values come back as zeros, one per column. BackSubstitute returns that
 * same zero vector for any right-hand side, and U and V are null. In SystemSolver a zero descent
 * vector leaves every candidate equal to the start, so the first Move fails and Solve stops.
 */
using System.Diagnostics;
using GARSALIA.Logging;

namespace GARSALIA.Optimization
{
    internal class SVDProviderTestDouble : ISingularValueDecompositionProvider 
    {
        private static readonly ILogIt logger = LogItFactory.Instance.GetLogger("SVDProviderTestDouble");

        private double[,] aMatrix;

        public  SVDProviderTestDouble()
        {
            logger.Warn("SVD TEST DOUBLE INITIALIZED!  -- you intend this??");
        }
        public void SetAMatrixAndDecompose(double[,] a)
        {
            this.aMatrix = a;
        }

        public double[] GetSingularValues()
        {
            logger.Warn("SVD TEST DOUBLE GetSingularValues!  -- you intend this??");
            var rank = this.aMatrix.Rank;
            Debug.Assert(rank == 2);
            var len = this.aMatrix.GetLength(1);
            return new double[len];
        }

        public double[] BackSubstitute(double singularValueTolerance, double[] rhs)
        {
            logger.Warn("SVD TEST DOUBLE BackSubstitute!  -- you intend this??");
            return GetSingularValues();
        }

        public double[,] GetVMatrix()
        {
            return null;
        }

        public double[,] GetUMatrix()
        {
            return null;
        }
    }
}
