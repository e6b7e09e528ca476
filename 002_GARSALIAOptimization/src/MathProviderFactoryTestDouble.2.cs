/*
 * Implements IMathProviderFactory with a sorting median and a new SVDProviderTestDouble for each
 * SVD request.
 */
using System;
using System.Linq;

namespace GARSALIA.Optimization
{
    public class MathProviderFactoryTestDouble : IMathProviderFactory
    {
        public ISingularValueDecompositionProvider GetSingularValueDecompositionInstance()
        {
            return new SVDProviderTestDouble();
        }

        public double ComputeMedian(double[] values)
        {
            // Sorts a copy, so the caller's array keeps its order; an empty array yields 0.
            var sorted = values.OrderBy(numbers => numbers).ToList();
            var n = sorted.Count;
            if (n < 1) return 0.0;

            if (n == 1) return sorted.First();

            double median;
            if(n % 2 == 0)
            {
                int midPoint = n / 2;
                median = (sorted.ElementAt(midPoint - 1) + sorted.ElementAt(midPoint)) / 2.0;
            }
            else
            {
                // For odd n, n/2 is rounded away from zero and then reduced by one to get the
                // middle index: n = 5 gives 2.5, then 3, then index 2.
                var midPoint = n / (double) 2;
                midPoint = Math.Round(midPoint, MidpointRounding.AwayFromZero);
                median = sorted.ElementAt((int) (midPoint - 1));
            }

            return median;
        }

        public void RootCubicPolynomial(double A, double B, double C, double D, out double[] roots)
        {
            roots = new double[3];
        }
    }
}
