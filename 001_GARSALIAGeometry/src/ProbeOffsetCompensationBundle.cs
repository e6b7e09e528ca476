using GARSALIA.Core;

namespace GARSALIA.Geometry
{
	/// <summary>
	/// Strictly a data bag that wraps up all the inputs and outputs of the
	/// <see cref="ProbeOffsetHelper.CompensateForProbeForRoundMeasurableGeometry(IMeasuredFeature,UnitsProfile,NVector3)"/>
	/// method.
	/// </summary>
	[Blur("ProbeOffsetCompensationBundle", 0)]
	public class ProbeOffsetCompensationBundle : IBlurSerializable
	{
		/// <summary>
		/// The original input to <see cref="ProbeOffsetHelper.CompensateForProbeForRoundMeasurableGeometry"/>
		/// </summary>
		public ProbeOffsetCompensationInput ProbeCompInput;
		/// <summary>
		/// The compensated point that would have been measured using a probe.
		/// </summary>
		public ProbeOffsetCompensationResult ProbeCompResult;

		/// <summary>
		/// Href="Geometry.IBlurSerializable.Serialize(Geometry.BlurSerializer)"
		/// </summary>
		public void Serialize(BlurSerializer s)
		{
			s.Write(ProbeCompInput);
			s.Write(ProbeCompResult);
		}

		/// <summary>
		/// Blur Deserialization constructor
		/// </summary>
		protected ProbeOffsetCompensationBundle(BlurSerializer s)
		{
			ProbeCompInput = (ProbeOffsetCompensationInput)s.ReadObject();
			ProbeCompResult = (ProbeOffsetCompensationResult)s.ReadObject();
		}

		/// <summary>
		/// Default constructor for serialization
		/// </summary>
		public ProbeOffsetCompensationBundle()
		{
		}

		/// <summary>
		/// Simple property constructor
		/// </summary>
		public ProbeOffsetCompensationBundle(ProbeOffsetCompensationInput input, ProbeOffsetCompensationResult result)
		{
			ProbeCompInput = input;
			ProbeCompResult = result;
		}

		/// <summary>
		/// Copy Constructor
		/// </summary>
		public ProbeOffsetCompensationBundle(ProbeOffsetCompensationBundle source)
		{
			ProbeCompInput = source.ProbeCompInput.MakeCopy();
			ProbeCompResult = source.ProbeCompResult.MakeCopy();
		}
	}
}
