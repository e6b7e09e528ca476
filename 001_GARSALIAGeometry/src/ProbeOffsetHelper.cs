/*
 * Turns a probe center and its projection onto a surface into probe-compensated points and a
 * signed distance. ProbeOffsetHelper reads a ProbeOffsetCompensationInput and fills a
 * ProbeOffsetCompensationResult. A bundle pairs the two, and GetSignedErrorList pulls the
 * distances out of a sequence of bundles.
 */
using GARSALIA.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GARSALIA.Geometry
{
	[Serializable]
	public class ProbeOffsetCompensationBundle
	{
		public ProbeOffsetCompensationInput ProbeCompInput = null;
		public ProbeOffsetCompensationResult ProbeCompResult = null;


		public ProbeOffsetCompensationBundle() { }

		public ProbeOffsetCompensationBundle(ProbeOffsetCompensationInput input, ProbeOffsetCompensationResult result)
		{
			this.ProbeCompInput = input;
			this.ProbeCompResult = result;
		}

		/// <summary>
		/// Copies references only, so source and copy share the same input and result objects.
		/// </summary>
		public ProbeOffsetCompensationBundle(ProbeOffsetCompensationBundle source)
		{
			this.ProbeCompInput = source.ProbeCompInput;
			this.ProbeCompResult = source.ProbeCompResult;
		}
	}

	[Serializable]
	public class ProbeOffsetCompensationInput
	{
		public NVector probeCenter = null;
		public double probeOffset = 0;
		public PointAndNormal projectionResults = null;
	}

	[Serializable]
	public class ProbeOffsetCompensationResult
	{
		public NVector probeSufacePoint = null;
		public NVector offsetSurfacePoint = null;
		public double signedDistance = 0;
		public NVector projectedPoint = null;

		public ProbeOffsetCompensationResult() { }

		public ProbeOffsetCompensationResult(ProbeOffsetCompensationResult source)
		{
			this.probeSufacePoint = source.probeSufacePoint;
			this.offsetSurfacePoint = source.offsetSurfacePoint;
			this.signedDistance = source.signedDistance;
			this.projectedPoint = source.projectedPoint;
		}

		public void ReverseSignedDistance()
		{
			this.signedDistance = -signedDistance;
		}

		/// <summary>
		/// Computes probe surface point minus projected point, a vector that points from the
		/// projected point toward the probe surface point.
		/// </summary>
		public NFreeVector GetProbeSurfaceToProjectedPoint()
		{
			return (this.probeSufacePoint - this.projectedPoint).ToFreeVector();
		}
	}

	public static class ProbeOffsetHelper
	{
		// function to look at list of projected point bundles and abstract the sigend errors as list
		public static double[] GetSignedErrorList(IEnumerable<ProbeOffsetCompensationBundle> bundle)
		{
			// A null sequence gives null. Each bundle must have a non-null ProbeCompResult.
			if (bundle == null) { return null; }
			return bundle.Select(b => b.ProbeCompResult.signedDistance).ToArray();
		}

		public static double GetDistanceCompensatedForProbe(ProbeOffsetCompensationInput input)
		{
			var compResult = CompensateForProbe(input);
			// Returns only the signed distance from CompensateForProbe.
			return compResult?.signedDistance ?? 0;
		}

		//NX-336 Measured Point-Compensation removed as the concept of Shifted Point is not required
		//for measurement.
		public static ProbeOffsetCompensationResult CompensateForProbe(ProbeOffsetCompensationInput input)
		{
			NVector surfaceVector = input.probeCenter - input.projectionResults.point;
			NUnitVector normal = input.projectionResults.normal;

			// Without a normal, no side can be determined, so the distance is the unsigned
			// center-to-projection length.
			if (normal == null) { return new ProbeOffsetCompensationResult()
			{
				projectedPoint = input.projectionResults.point,
				signedDistance = surfaceVector.Length(),
				probeSufacePoint = new NVector(input.probeCenter),
				offsetSurfacePoint = new NVector(input.projectionResults.point)
			}; }

			// The center's height along the normal minus the probe offset. With projection
			// (0,0,0), normal (0,0,1), center (0,0,3) and offset 1, the distance is 2. The probe
			// surface point is then (0,0,2) and the offset surface point is (0,0,1).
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

		//NX-335 Measured Point-Compensation.
		public static ProbeOffsetCompensationResult CompensateForProbeOriginal(ProbeOffsetCompensationInput input)
		{
			var result = new ProbeOffsetCompensationResult();
			result.projectedPoint = input.projectionResults.point;

			// Here the vector runs from the probe center to the surface, the reverse of
			// CompensateForProbe.
			NVector surfaceVector = input.projectionResults.point - input.probeCenter;
			NUnitVector normal = null;

			if (input.projectionResults.normal is null) { result.signedDistance = surfaceVector.Length(); result.probeSufacePoint = new NVector(input.probeCenter); result.offsetSurfacePoint = new NVector(input.projectionResults.point); return result; }


			// With the center on the surface the direction is undefined, so the reversed
			// projection normal is used instead.
			if (surfaceVector.Length() < 0.0001)
			{
				surfaceVector = new NVector(input.projectionResults.normal);
				surfaceVector.Reverse();
			}
			normal = new NUnitVector(surfaceVector); // used the surface vector incase the normal is flipped due to rounding errors in the calculation


			var offset = input.probeOffset;
			// When the projection normal points the same way as the center-to-surface direction,
			// the probe lies behind the surface, so the offset is applied the other way.
			if (input.projectionResults.normal.Dot(normal) > 0)
			{
				offset = -input.probeOffset;
			}
			var offsetVector = normal * offset;

			result.probeSufacePoint = input.probeCenter + offsetVector;
			result.offsetSurfacePoint = input.projectionResults.point - offsetVector;

			NVector correctedVector = result.probeSufacePoint - input.projectionResults.point;
			result.signedDistance = correctedVector.Length();
			// Gets the sign from the side of the projection normal the probe surface point lies
			// on; a zero dot product counts as negative. The same example as above gives +2.
			if (correctedVector.Dot(input.projectionResults.normal) <= 0)
			{
				result.signedDistance = -result.signedDistance;
			}

			return result;
		}
	}
}
