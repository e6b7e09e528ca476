/*
 * Minimal math factory: it hands out a new SVDProviderTestDouble per request, computes a real
 * median by sorting, and returns a fixed cubic-roots array.
 */
using System.Collections.Generic;
using System.Linq;

namespace GARSALIA.Optimization {
	public class MathProviderFactoryTestDouble : IMathProviderFactory {
		#region Implementation of IMathProviderFactory
		public ISingularValueDecompositionProvider GetSingularValueDecompositionInstance() {
			return new SVDProviderTestDouble();
		}


		/// <summary>
		/// Sorts a copy of the values, so the caller's array keeps its order. An empty input gives
		/// 0.
		/// </summary>
		public double ComputeMedian(double[] values) {
			List<double> list = values.OrderBy(numbers => numbers).ToList();

			int listSize = list.Count;
			double result;

			if( listSize < 1 ) {
				result = 0;
			} else if( listSize == 1 ) {
				result = list.First();
			} else {
				// For an even count, it averages the two middle items: {1,2,3,4} gives (2+3)/2 =
				// 2.5.
				if( listSize % 2 == 0 ) {
					int midPoint = listSize / 2;
					result = (list.ElementAt(midPoint - 1) + list.ElementAt(midPoint)) / 2;
				} else {
					// For an odd count, it rounds half the count up: a count of 5 gives 2.5, which
					// rounds to 3, so the value at index 2 is the middle one.
					double midPoint = (listSize / 2.0);
					midPoint = System.Math.Round(midPoint, System.MidpointRounding.AwayFromZero);
					result = list.ElementAt((int) (midPoint - 1));
				}
			}

			return result;
		}


		/// <summary>
		/// Ignores the coefficients and always yields three zeros.
		/// </summary>
		public void RootCubicPolynomial(double A, double B, double C, double D, out double[] roots) {
			roots = new double[3];
		}

		#endregion
	}
}
