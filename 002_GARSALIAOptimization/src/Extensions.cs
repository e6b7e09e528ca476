/*
 * Square root that returns 0 instead of NaN for zero or negative inputs.
 */
using System;

namespace GARSALIA.Optimization
{
	internal static class Extensions
	{
		public static double SafeSqrt(this double val)
		{
			return val <= 0.0 ? 0.0 : Math.Sqrt(val);
		}
	}
}
