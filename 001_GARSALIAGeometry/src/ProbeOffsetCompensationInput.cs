using System;
using GARSALIA.Core;

namespace GARSALIA.Geometry
{
	/// <summary>
	/// Holds data used as input to the <see cref="ProbeOffsetHelper.CompensateForProbeForRoundMeasurableGeometry"/> method.
	/// </summary>
	[Blur("ProbeOffsetCompensationInput", 2)]
	// Schema changelog:
	// * 2: Adding IDFIN attributes to helper class instances.
	public class ProbeOffsetCompensationInput : IBlurSerializable
	{
		/// <summary>
		/// The <see cref="GARSALIA.Core.NVector3"/> location of the probe center (i.e., side of the probe where it contacts the surface).
		/// </summary>
		public NVector3 probeCenter = NVector3.Invalid;
		/// <summary>
		/// The probe offset distance.
		/// </summary>
		public double probeOffset;

		/// <summary>
		/// The location and <see cref="GARSALIA.Core.NVector3"/> normal ptDirs to the surface that the measurement location was projected to.
		/// </summary>
		public PointAndNormal projectionResults;

		/// <summary>
		/// IDFIN source index for the source entity
		/// </summary>
		// Valid for schema 2 or above
		public short SourceEntityIndex;

		/// <summary>
		/// IDFIN index for the entity
		/// </summary>
		// Valid for schema 2 or above
		public int EntityIndex;

		/// <summary>
		/// Blur serialization method
		/// </summary>
		public void Serialize(BlurSerializer s)
		{
			s.Write(probeCenter);
			s.Write(probeOffset);
			s.Write(projectionResults);
			s.Write(SourceEntityIndex);
			s.Write(EntityIndex);
		}

		/// <summary>
		/// Blur deserialization Constructor
		/// </summary>
		protected ProbeOffsetCompensationInput(BlurSerializer s)
		{
			var savedSchema = s.GetSavedSchema<ProbeOffsetCompensationInput>(this);
			probeCenter = savedSchema < 1 ? NVector3.ReadLegacyVector(s) : s.Read<NVector3>(); 
			probeOffset = s.ReadDouble();
			projectionResults = (PointAndNormal)s.ReadObject();
			if (projectionResults.GetType() != typeof(PointAndNormal)) //Convert any old subclasses of PointAndNormal (which was abstract) to PointAndNormal
			{
				PointAndNormal converted = new PointAndNormal(projectionResults.point, projectionResults.normal);
				converted.edgeProjection = projectionResults.edgeProjection;
				projectionResults = converted;
			}
			if (savedSchema < 2)
			{
				SourceEntityIndex = -1;//default
				EntityIndex = -1;
			}
			else
			{
				SourceEntityIndex = s.ReadShort();
				EntityIndex = s.ReadInt();
			}
		}

		/// <summary>
		/// Default ctor, for serialization
		/// </summary>
		public ProbeOffsetCompensationInput()
		{
		}

		/// <summary>
		/// Copy Constructor
		/// </summary>
		public ProbeOffsetCompensationInput(ProbeOffsetCompensationInput other)
		{
			probeCenter = other.probeCenter;
			probeOffset = other.probeOffset;
			projectionResults = other.projectionResults.MakeCopy();
			SourceEntityIndex = other.SourceEntityIndex;
			EntityIndex = other.EntityIndex;
		}

	}
}
