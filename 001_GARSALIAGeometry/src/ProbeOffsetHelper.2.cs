using GARSALIA.Core;

namespace GARSALIA.Geometry
{
	/// <summary>
	/// Helper functions to compensate a probe measurement to return the measurement hit point heading down the normal of a part.
	/// </summary>
	public static partial class ProbeOffsetHelper
	{
		/// <summary>
		/// Gets the the signed distance compensated for probe.
		/// </summary>
		/// <param name="input">The probe compensation input.</param>
		/// <returns>The signed distance, or 0 if no compensation result was found.</returns>
		public static double GetDistanceCompensatedForProbe(ProbeOffsetCompensationInput input)
		{
			return CompensateForProbe(input, 0)?.signedDistance ?? 0;
		}
	}
}
