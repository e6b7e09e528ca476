using GARSALIA.Core;

namespace GARSALIA.Geometry
{
	/// <summary>
	/// Holds data about the result after compensating for probe position and orientation.
	/// Normally the coordinate returned can be diagnosed relative to the measured coordinate.
	/// Due to convention, the signed distance will be positive or negative depending on the direction of the vector
	/// relative to the hit location normal.
	/// </summary>
	// Change Log:
	// * schema 1: changed to NVector3
	[Blur("ProbeOffsetCompensationResult", 1)]
	public class ProbeOffsetCompensationResult : IBlurSerializable
	{
		/// <summary>
		/// The offset direction signed distance measured from the original measurement location to the probe sphere surface point.
		/// </summary>
		public double signedDistance;
		/// <summary>
		/// The <see cref="GARSALIA.Core.NVector3"/> location on the original surface line where the probing vector intersected and
		/// started creating a sphere of probe radius.
		/// </summary>
		public NVector3 probeSufacePoint = NVector3.Invalid;
		/// <summary>
		/// The probe radius offset along the direction vector from the probeSurfacePoint.
		/// </summary>
		public NVector3 offsetSurfacePoint = NVector3.Invalid;

		/// <summary>
		/// The hit point on the measurable geometry when the probe radius started to touch the line
		/// </summary>
		public NVector3 projectedPoint = NVector3.Invalid;

		/// <summary>
		/// Blur serialization method
		/// </summary>
		public virtual void Serialize(BlurSerializer s)
		{
			s.Write(probeSufacePoint);
			s.Write(offsetSurfacePoint);
			s.Write(signedDistance);
			s.Write(projectedPoint);
		}

		/// <summary>
		/// Blur deserialization Constructor
		/// </summary>
		protected ProbeOffsetCompensationResult(BlurSerializer s)
		{
			var savedSchema = s.GetSavedSchema<ProbeOffsetCompensationResult>(this);
			if (savedSchema < 1)
			{
				probeSufacePoint = NVector3.ReadLegacyVector(s); 
				offsetSurfacePoint = NVector3.ReadLegacyVector(s);
			}
			else
			{
				probeSufacePoint = s.Read<NVector3>();
				offsetSurfacePoint = s.Read<NVector3>();
			}
			signedDistance = s.ReadDouble();
			projectedPoint = savedSchema < 1 ? NVector3.ReadLegacyVector(s) : s.Read<NVector3>(); 
		}

		/// <summary>
		/// Default ctor for serialization
		/// </summary>
		public ProbeOffsetCompensationResult()
		{
		}

		/// <summary>
		/// Copy Constructor
		/// </summary>
		public ProbeOffsetCompensationResult(ProbeOffsetCompensationResult source)
		{
			probeSufacePoint = source.probeSufacePoint;
			offsetSurfacePoint = source.offsetSurfacePoint;
			signedDistance = source.signedDistance;
			projectedPoint = source.projectedPoint;
		}

		/// <summary>
		/// Reverses the sign of the signed distance
		/// </summary>
		public void ReverseSignedDistance()
		{
			signedDistance = -signedDistance;
		}

		/// <summary>
		/// The vector from the projected point to the probe surface point
		/// </summary>
		public NVector3 GetProbeSurfaceToProjectedPoint()
		{
			return probeSufacePoint - projectedPoint;
		}
	}
}
