/*
 * Holds one decomposition: SystemSolver calls SetAMatrixAndDecompose first, then reads singular
 * values and back-substitutes against that stored matrix.
 */
using System.Numerics;

namespace GARSALIA.Optimization
{
    public interface ISingularValueDecompositionProvider
    {
        void SetAMatrixAndDecompose(double[,] a);

        double[] GetSingularValues();

        double[,] GetVMatrix();

        double[,] GetUMatrix();

        double[] BackSubstitute(double singularValueTolerance, double[] rhs);
    }
}
