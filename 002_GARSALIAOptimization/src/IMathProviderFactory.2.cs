/*
 * Supplies numeric services: an SVD engine per request, a median of values, and cubic polynomial
 * roots.
 */
namespace GARSALIA.Optimization
{
    public interface IMathProviderFactory
    {
        ISingularValueDecompositionProvider GetSingularValueDecompositionInstance();

        double ComputeMedian(double[] values);

        void RootCubicPolynomial(double A, double B, double C, double D, out double[] roots);
    }

}
