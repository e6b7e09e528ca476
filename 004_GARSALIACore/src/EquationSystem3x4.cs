using System;

namespace GARSALIA.Core
{
	/// <summary>
	/// Class to capture and solve systems of linear simultaneous equations.
	/// </summary>
	public class EquationSystem3x4
	{
		public double[,] A = new double[3, 3];
		public double[] b = new double[3];

		public bool SolveCramersRule(out NVector3 point)
		{
			double[] result;
			if (SolveCramersRule(out result))
			{
				point = new NVector3(result[0], result[1], result[2]);
				return true;
			}
			else
			{
				point = new NVector3();
				return false;
			}
		}

		/// <summary>Solve the equation for x, y, z</summary>
		public bool SolveCramersRule(out double[] point)
		{
			point = new double[3];

			double a = Determinate(A);
			if (Math.Abs(a) < 1e-14)
				return false;	// insufficient precision or no solution

			double[,] a1 = new double[3, 3];
			for (int i = 0; i <= 2; i++)
			{
				Copy(A, a1);
				a1[0, i] = b[0];
				a1[1, i] = b[1];
				a1[2, i] = b[2];
				point[i] = Determinate(a1) / a;
			}
			return true;
		}

		static double Determinate(double[,] q)
		{
			//Using Rule of Sarrus
			return q[0, 0] * q[1, 1] * q[2, 2] + q[0, 1] * q[1, 2] * q[2, 0] + q[0, 2] * q[1, 0] * q[2, 1]
				 - (q[2, 0] * q[1, 1] * q[0, 2] + q[1, 0] * q[0, 1] * q[2, 2] + q[0, 0] * q[2, 1] * q[1, 2]);
		}

		static void Copy(double[,] source, double[,] destination)
		{
			for (int x = 0; x <= 2; x++)
				for (int y = 0; y <= 2; y++)
					destination[x, y] = source[x, y];
		}
	}
}
