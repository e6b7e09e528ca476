/*
 * A settable deviation limited to its upper bound: the lower bound reads 0, always reports unused,
 * and ignores writes, so tolerance checks only ever test the upper side.
 */
using GARSALIA.Core.Tolerance.Constants;
using GARSALIA.Core.Tolerance.Entities;

namespace GARSALIA.Core.Tolerance.Config
{
	[Blur("ToleranceDoubleHighOnly", 0)]
	public class SetToleranceDeviationHighOnly : SetToleranceDeviation
	{
		#region Serialization
		protected SetToleranceDeviationHighOnly(BlurSerializer s) : base(s)
		{
		}
		#endregion Serialization


		public SetToleranceDeviationHighOnly(ISetToleranceDeviation source) : base(source) { }

		public SetToleranceDeviationHighOnly(double highTol) : base(double.MinValue, highTol, true, true)
		{
		}

		/// <summary>
		/// The setter discards values, so copying another deviation into this one through Set
		/// cannot turn on a lower bound.
		/// </summary>
		public override double Lower
		{
			get { return 0; }
			set { }
		}

		public override bool UseLower
		{
			get { return false; }
			set { }
		}
	}
}
