/*
 * Small read-only tolerance values; SymmetricDeviation turns one number into an enabled band
 * around zero.
 */
using System;

namespace GARSALIA.Core.Tolerance.Entities
{
	public class ToleranceHighValues : IHighTolerance
	{
		public double Upper { get; }
		public bool UseHigh { get; }
	}

	public class SymmetricDeviation : IToleranceDeviation
	{
		/// <summary>
		/// The absolute value makes the sign irrelevant: -0.2 and 0.2 both give Upper 0.2 and Lower
		/// -0.2.
		/// </summary>
		public SymmetricDeviation(double value)
		{
			var absValue = Math.Abs(value);
			Upper = absValue;
			Lower = -absValue;
			UseLower = UseUpper = true;
		}

		public static SymmetricDeviation Create(double value) => new SymmetricDeviation(value);

		public double Upper { get; }

		public bool UseUpper { get; }

		public double Lower { get; }

		public bool UseLower { get; }
	}
}
