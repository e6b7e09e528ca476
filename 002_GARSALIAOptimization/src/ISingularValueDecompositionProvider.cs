namespace GARSALIA.Optimization {
	/// <summary>
	///  Interface for solving linear system AX=B using Singular Value Decomposition
	/// </summary>
	public interface ISingularValueDecompositionProvider {
		/// <summary>
		/// Load a new matrix to be solved - also does the decomposition
		/// </summary>
		/// <param name="a"></param>
		void SetAMatrixAndDecompose(double[,] a);
		/// <summary>
		/// Return the array of singular values from decomposition
		/// </summary>
		/// <returns></returns>
		double[] GetSingularValues();
		/// <summary>
		/// Return the computed V holder for the decomposition
		/// </summary>
		/// <returns></returns>
		double[,] GetVMatrix();
		/// <summary>
		/// Return the computed U holder for the decomposition
		/// </summary>
		/// <returns></returns>
		double[,] GetUMatrix();

		/// <summary>
		/// Solves linear equation AX=B using decomposition from
		/// SetAMatrixAndDecompose for supplied right hand side.
		/// Singular values below supplied tolerance are replace w/
		/// approximation.
		/// </summary>
		/// <param name="singularValueTolerance"></param>
		/// <param name="rhs"></param>
		/// <returns></returns>
		double[] BackSubstitute(double singularValueTolerance, double[] rhs);
	}
}
