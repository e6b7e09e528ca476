// Stand-in for the math provider that the host program hands to the libraries (IMathProviderFactory):
// SVD, median and the real roots of a cubic, computed over MathNet.Numerics.
using System;
using System.Linq;
using GARSALIA.Optimization;
using MathNet.Numerics.RootFinding;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.Statistics;

namespace GARSALIA.Stubs
{
	public class MathNetMathProviderFactory : IMathProviderFactory
	{
		public ISingularValueDecompositionProvider GetSingularValueDecompositionInstance()
		{
			return new MathNetSvdProvider();
		}

		public double ComputeMedian(double[] values)
		{
			return values.Length == 0 ? 0.0 : values.Median();
		}

		public void RootCubicPolynomial(double A, double B, double C, double D, out double[] roots)
		{
			if (A != 0.0)
			{
				var r = Cubic.RealRoots(D / A, C / A, B / A);
				roots = new[] { r.Item1, r.Item2, r.Item3 }.Where(v => !double.IsNaN(v)).ToArray();
			}
			else if (B != 0.0)
			{
				var disc = C * C - 4 * B * D;
				roots = disc < 0 ? new double[0] : new[] { (-C + Math.Sqrt(disc)) / (2 * B), (-C - Math.Sqrt(disc)) / (2 * B) };
			}
			else
			{
				roots = C != 0.0 ? new[] { -D / C } : new double[0];
			}
		}
	}

	/// <summary>Thin SVD A = U W V^T of an m x n matrix (m >= n).</summary>
	public class MathNetSvdProvider : ISingularValueDecompositionProvider
	{
		private double[] w;
		private double[,] u;
		private double[,] v;

		public void SetAMatrixAndDecompose(double[,] a)
		{
			var svd = Matrix<double>.Build.DenseOfArray(a).Svd(true);
			var n = a.GetLength(1);
			w = svd.S.ToArray();
			u = svd.U.SubMatrix(0, a.GetLength(0), 0, n).ToArray();
			v = svd.VT.Transpose().ToArray();
		}

		public double[] GetSingularValues()
		{
			return w;
		}

		public double[,] GetVMatrix()
		{
			return v;
		}

		public double[,] GetUMatrix()
		{
			return u;
		}

		public double[] BackSubstitute(double singularValueTolerance, double[] rhs)
		{
			var m = u.GetLength(0);
			var n = w.Length;
			var tmp = new double[n];
			for (var j = 0; j < n; j++)
			{
				if (w[j] <= singularValueTolerance)
					continue;
				var s = 0.0;
				for (var i = 0; i < m; i++)
					s += u[i, j] * rhs[i];
				tmp[j] = s / w[j];
			}
			var x = new double[n];
			for (var i = 0; i < n; i++)
				for (var j = 0; j < n; j++)
					x[i] += v[i, j] * tmp[j];
			return x;
		}
	}
}
