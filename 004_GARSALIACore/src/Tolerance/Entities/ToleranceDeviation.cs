/*
 * A serializable, read-only pair of lower and upper bounds, each with its own enable flag.
 * Equality and hashing go through the shared tolerance comparer.
 */
using GARSALIA.Core.Tolerance.Constants;
using GARSALIA.Core.Tolerance.Equality;

namespace GARSALIA.Core.Tolerance.Entities
{
	[Blur("ToleranceDeviation", 0)]
	public class ToleranceDeviation : IBlurSerializable, IToleranceDeviation
	{
		protected double _upper, _lower;
		#region IBlurSerializable Implementation

		#region Serialization

		/// <summary>
		/// The write order is upper, useUpper, lower, useLower. The deserializing constructor must
		/// read in the same order, which differs from the parameter order of the public
		/// constructor.
		/// </summary>
		public virtual void Serialize(BlurSerializer s)
		{
			s.Write(_upper);
			s.Write(_useUpper);
			s.Write(_lower);
			s.Write(_useLower);
		}

		protected bool _useUpper = true;
		protected bool _useLower = true;

		protected ToleranceDeviation(BlurSerializer s)
		{
			_upper = s.ReadDouble();
			_useUpper = s.ReadBool();
			_lower = s.ReadDouble();
			_useLower = s.ReadBool();
		}
		#endregion Serialization
		#endregion

		public ToleranceDeviation(double lowTol, double upper, bool useLower, bool useUpper)
		{
			_upper = upper;
			_useUpper = useUpper;
			_lower = lowTol;
			_useLower = useLower;
		}

		public ToleranceDeviation(IToleranceDeviation t) : this(t.Lower, t.Upper, t.UseLower, t.UseUpper) { }

		/// <summary>
		/// The cast selects the interface overload; without it the call would resolve to this
		/// constructor itself.
		/// </summary>
		public ToleranceDeviation(ToleranceDeviation t) : this((IToleranceDeviation)t) { }

		/// <summary>
		/// Builds a plus-or-minus band, so CreateSymmetric(-0.5) gives Lower -0.5 and Upper 0.5,
		/// with both bounds enabled.
		/// </summary>
		public static ToleranceDeviation CreateSymmetric(double value)
		{
			var dev = new SymmetricDeviation(value);
			return new ToleranceDeviation(dev);
		}

		public double Upper
		{
			get { return _upper; }
		}

		public bool UseUpper
		{

			get { return _useUpper; }
		}

		public double Lower
		{
			get { return _lower; }
		}

		public bool UseLower
		{
			get { return _useLower; }
		}

		/// <summary>
		/// Any IToleranceDeviation can compare equal, not only ToleranceDeviation.
		/// </summary>
		public override bool Equals(object obj)
		{
			var other = obj as IToleranceDeviation;
			if (other == null) return false;

			return ToleranceExtensions.ToleranceValuesAreEqual(this, other);
		}

		public override int GetHashCode() => ToleranceValuesEqualityComparer.Instance.GetHashCode(this);

		public override string ToString()
		{
			return $"Upper: {Upper}, Lower: {Lower}, UseUpper: {UseUpper}, UseLower: {UseLower}";
		}
	}
}
