using System.Threading;

namespace GARSALIA.Optimization {
	/// <summary>
	/// Interface expected by the SystemSolver and its implementations.
	/// Defines the systemof equations to be solved.
	/// </summary>
	/// <remarks>
	///  The number of variable (or state) items must be less than or
	///  equal to the length of the resultant rhs vector.
	/// </remarks>
	public interface ISolveable {
		/// <summary>
		/// The values returned in the passed pointers indicate the number
		/// of variables (unknowns), and the number of equations.
		/// </summary>
		/// <param name="variablesX"></param>
		/// <param name="equationsRHS"></param>
		void GetSystemSize(out int variablesX, out int equationsRHS);
		/// <summary>
		/// Gets the values of the perturbations used for computing
		/// the jacobian and for producing derivatives of the state
		/// functions in the RHS.
		/// </summary>
		/// <param name="dx"></param>
		void GetPerturbationValues(double[] dx);

		/// <summary>
		/// Populates the X vector with the current value of the variables
		/// </summary>
		/// <param name="x"></param>
		void GetXFromObject(double[] x);

		/// <summary>
		/// Uses values from the X vector to set the respective variable
		/// values in the object
		/// </summary>
		/// <param name="x"></param>
		void SetObjectFromX(double[] x);

		/// <summary>
		/// Invokes the annonymous method code or whatever
		/// other code is need to implement the ISolveable
		/// definition of the problem.  Computes the residual
		/// functions as a function of the current variable
		/// values.
		/// </summary>
		/// <param name="rhsResult"></param>
		void EvaluateSystem(double[] rhsResult, bool finalEvaluation = false,
		                    CancellationTokenSource cancelToken = null);
	}
}
