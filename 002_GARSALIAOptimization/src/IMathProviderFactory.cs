namespace GARSALIA.Optimization {
	/// <summary>
	/// Factory is used to create objects for doing non-trivial math
	/// operations.
	/// </summary>
	public interface IMathProviderFactory {
		/// <summary>
		/// Getter to provide object that implements singular value decomposition.
		/// </summary>
		/// <returns></returns>
		ISingularValueDecompositionProvider GetSingularValueDecompositionInstance();

		/// <summary>
		/// Return the median of a list of values from an array.
		/// </summary>
		/// <param name="values"></param>
		/// <returns></returns>
		double ComputeMedian(double[] values);

		/// <summary>
		/// Determine real roots of a cubic polynomial
		/// </summary>
		/// <param name="roots"></param>
		void RootCubicPolynomial( double A, double B, double C, double D, out double[] roots );

	}
}
