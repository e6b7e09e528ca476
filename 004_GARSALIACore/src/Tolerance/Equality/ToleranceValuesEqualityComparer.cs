using System;
using System.Collections.Generic;

namespace GARSALIA.Core.Tolerance.Equality
{
	/// <summary>
	/// Two tolerances are equal when their upper values are; when both are deviations, their lower
	/// values and both Use flags must be equal too. A deviation never equals a high-only tolerance.
	/// </summary>
	public class ToleranceValuesEqualityComparer : IEqualityComparer<IHighTolerance>
	{
		public static readonly ToleranceValuesEqualityComparer Instance = new ToleranceValuesEqualityComparer();

		public bool Equals(IHighTolerance x, IHighTolerance y)
		{
			if (ReferenceEquals(x, y)) return true;
			if (x is null || y is null) return false;
			if (!x.Upper.Equals(y.Upper)) return false;
			var dx = x as IToleranceDeviation;
			var dy = y as IToleranceDeviation;
			if (dx == null || dy == null) return dx == null && dy == null;
			return dx.Lower.Equals(dy.Lower) && dx.UseUpper == dy.UseUpper && dx.UseLower == dy.UseLower;
		}

		public int GetHashCode(IHighTolerance t)
		{
			if (t is IToleranceDeviation d)
				return HashCode.Combine(d.Upper, d.Lower, d.UseUpper, d.UseLower);
			return t.Upper.GetHashCode();
		}
	}
}
