using GARSALIA.Core;
using System.Collections.Generic;
using System.Linq;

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

		// function to look at list of projected point bundles and abstract the sigend errors as list
		public static double[] GetSignedErrorList(IEnumerable<ProbeOffsetCompensationBundle> bundle)
		{
			if (bundle == null) { return null; }
			return bundle.Select(b => b.ProbeCompResult.signedDistance).ToArray();
		}

		//NX-336 Measured Point-Compensation removed as the concept of Shifted Point is not required
		//for measurement. Callers ask only for OffsetHandling.Ignore.
		public static ProbeOffsetCompensationResult CompensateForProbe(ProbeOffsetCompensationInput input, OffsetHandling offsetHandling)
		{
			NVector3 surfaceVector = input.probeCenter - input.projectionResults.point;
			NVector3 normal = input.projectionResults.normal;

			// no normal (a line): the distance has no sign, but the probe radius still comes off
			if (!normal.IsValid()) { return new ProbeOffsetCompensationResult()
			{
				projectedPoint = input.projectionResults.point,
				signedDistance = surfaceVector.Length() - input.probeOffset,
				probeSufacePoint = input.probeCenter,
				offsetSurfacePoint = input.projectionResults.point
			}; }

			double signedProbeOffset = surfaceVector.Dot(normal) - input.probeOffset;
			var probeSufacePoint = input.projectionResults.point + normal * signedProbeOffset;
			var offsetSurfacePoint = input.projectionResults.point + normal * input.probeOffset;

			var result = new ProbeOffsetCompensationResult()
			{
				projectedPoint = input.projectionResults.point,
				probeSufacePoint = probeSufacePoint,
				offsetSurfacePoint = offsetSurfacePoint,
				signedDistance = signedProbeOffset
			};

			return result;
		}
	}
}
