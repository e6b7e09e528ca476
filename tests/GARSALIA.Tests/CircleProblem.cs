/*
 * Sets up the same nine-equation circle fit as the example program. Values holds the current
 * guess, and two switches make EvaluateSystem throw, either on every call or only on the final
 * one.
 */
using System;
using System.Threading;
using GARSALIA.Optimization;

namespace GARSALIA.Tests
{
	// Circle of radius 5 about (1,2,3) in the plane z=3; unknowns: centre and radius.
	public class CircleProblem : ISolveable
	{
		/// <summary>
		/// Holds the centre x, y, z and then the radius; it is public so tests can read the solved
		/// values.
		/// </summary>
		public double[] Values = { 0.5, -0.3, 1.5, 4 };
		public Exception ThrowOnEvaluate;
		public bool ThrowOnFinalEvaluation;
		private readonly double[][] points;

		public CircleProblem()
		{
			points = new double[8][];
			for (var i = 0; i < 8; i++)
				points[i] = new[] { 1 + 5 * Math.Cos(i * Math.PI / 4), 2 + 5 * Math.Sin(i * Math.PI / 4), 3.0 };
		}

		public void GetSystemSize(out int variablesX, out int numberOfEquations)
		{
			variablesX = 4;
			numberOfEquations = points.Length + 1;
		}

		public void GetPerturbationValues(double[] dx)
		{
			for (var i = 0; i < dx.Length; i++) dx[i] = 1e-6;
		}

		public void GetXFromObject(double[] x) => Values.CopyTo(x, 0);

		public void SetObjectFromX(double[] x) => x.CopyTo(Values, 0);

		public void EvaluateSystem(double[] rhsResult, bool finalEvaluation = false, CancellationToken cancelToken = default)
		{
			if (ThrowOnEvaluate != null) throw ThrowOnEvaluate;
			// Throws only on a call flagged as final; other calls evaluate normally.
			if (ThrowOnFinalEvaluation && finalEvaluation) throw new InvalidOperationException("final");
			for (var i = 0; i < points.Length; i++)
			{
				var dx = points[i][0] - Values[0];
				var dy = points[i][1] - Values[1];
				var dz = points[i][2] - Values[2];
				rhsResult[i] = Math.Sqrt(dx * dx + dy * dy + dz * dz) - Values[3];
			}
			// The last row pins the centre to the plane z = 3.
			rhsResult[points.Length] = Values[2] - 3;
		}
	}
}
