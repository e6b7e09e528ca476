/*
 * Keeps an upper and a lower bound with a flag per side, persists the four values through
 * BlurSerializer, and raises PropertyChanged from a setter only when the new value differs from
 * the stored one. Serialize and the protected constructor must keep the same order of writes and
 * reads, or loading shifts values into the wrong fields.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GARSALIA.Core.Tolerance.Entities
{
	/// <summary>
	/// The settable twin of ToleranceDeviation: the same four values, stored in the same order,
	/// with PropertyChanged on each real change so that a colorizer can follow it.
	/// </summary>
	[Blur("ToleranceDouble", 0)]
	public class SetToleranceDeviation : ISetToleranceDeviation, IBlurSerializable
	{
		private double _upper, _lower;
		private bool _useUpper, _useLower;

		#region Serialization

		/// <summary>
		/// Writes through the properties, so an override of Lower or UseLower decides what is
		/// stored; the order Upper, UseUpper, Lower, UseLower must match the reading constructor.
		/// </summary>
		public virtual void Serialize(BlurSerializer s)
		{
			s.Write(Upper);
			s.Write(UseUpper);
			s.Write(Lower);
			s.Write(UseLower);
		}

		/// <summary>
		/// Fills the fields directly, so loading raises no PropertyChanged.
		/// </summary>
		protected SetToleranceDeviation(BlurSerializer s)
		{
			_upper = s.ReadDouble();
			_useUpper = s.ReadBool();
			_lower = s.ReadDouble();
			_useLower = s.ReadBool();
		}
		#endregion Serialization

		public SetToleranceDeviation(double lower, double upper, bool useLower, bool useUpper)
		{
			_lower = lower;
			_upper = upper;
			_useLower = useLower;
			_useUpper = useUpper;
		}

		public SetToleranceDeviation(ISetToleranceDeviation t) : this(t.Lower, t.Upper, t.UseLower, t.UseUpper) { }

		public double Upper
		{
			get { return _upper; }
			set
			{
				// Equals rather than == so that setting NaN over NaN counts as no change and
				// raises nothing.
				if (value.Equals(_upper)) return;
				_upper = value;
				OnPropertyChanged();
			}
		}

		public virtual double Lower
		{
			get { return _lower; }
			set
			{
				if (value.Equals(_lower)) return;
				_lower = value;
				OnPropertyChanged();
			}
		}

		public bool UseUpper
		{
			get { return _useUpper; }
			set
			{
				if (value == _useUpper) return;
				_useUpper = value;
				OnPropertyChanged();
			}
		}

		public virtual bool UseLower
		{
			get { return _useLower; }
			set
			{
				if (value == _useLower) return;
				_useLower = value;
				OnPropertyChanged();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		public override string ToString()
		{
			return $"Upper: {Upper}, Lower: {Lower}, UseUpper: {UseUpper}, UseLower: {UseLower}";
		}
	}
}
