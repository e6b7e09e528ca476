/*
 * A read-only upper bound, serialized as a single double, whose equality and hash both go through
 * ToleranceValuesEqualityComparer so they stay consistent.
 */
using GARSALIA.Core.Tolerance.Constants;
using GARSALIA.Core.Tolerance.Equality;

namespace GARSALIA.Core.Tolerance.Entities
{
	[Blur("HighToleranceValueReadonly", 0)]
	[System.Diagnostics.DebuggerDisplay("Upper: {Upper}")]
	public class HighTolerance : IBlurSerializable, IHighTolerance
	{
		protected double _highTol;

		#region IBlurSerializable Implementation

		#region Serialization

		/// <summary>
		/// The deserializing constructor reads exactly this one double, so the two must change
		/// together.
		/// </summary>
		public virtual void Serialize(BlurSerializer s)
		{
			s.Write(_highTol);
		}

		protected HighTolerance(BlurSerializer s)
		{
			_highTol = s.ReadDouble();
		}
		#endregion Serialization
		#endregion

		public HighTolerance(double highTol)
		{
			_highTol = highTol;
		}

		public HighTolerance(IHighTolerance t) : this(t.Upper) { }

		public double Upper
		{
			get { return _highTol; }
		}

		protected bool Equals(HighTolerance other)
		{
			return this.ToleranceValuesAreEqual(other);
		}

		/// <summary>
		/// Only HighTolerance instances can compare equal; any other IHighTolerance returns false
		/// here.
		/// </summary>
		public override bool Equals(object obj)
		{
			var highTolerance = obj as HighTolerance;
			if (highTolerance == null) return false;
			return ToleranceExtensions.ToleranceValuesAreEqual(this, highTolerance);
		}

		public override int GetHashCode()
		{
			return ToleranceValuesEqualityComparer.Instance.GetHashCode(this);
		}

		public override string ToString()
		{
			return string.Format("HighTol: {0}", _highTol);
		}
	}
}
