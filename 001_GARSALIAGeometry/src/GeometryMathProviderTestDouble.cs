/*
 * Stands in as the default provider held by GeometryMathProviderInstance. Every projection,
 * whether onto an ellipse, slot, cone or torus, sets both outputs to null and returns false, so
 * these shapes report that projection failed until another provider is assigned.
 */
using GARSALIA.Core;

namespace GARSALIA.Geometry
{
	class GeometryMathProviderTestDouble : IGeometryMathProvider
	{
		public bool ProjectPointToEllipse(Ellipse ellipse, NVector ptIn, UnitsProfile unitsProfile, out NVector projPt, out NUnitVector projNormal)
		{
			projPt = projNormal = null;
			return false;
		}

		public bool ProjectPointToSlot(Slot slot, NVector ptIn, UnitsProfile unitsProfile, out NVector projPt, out NUnitVector projNormal)
		{
			projPt = projNormal = null;
			return false;
		}

		public bool ProjectPointToCone(Cone cone, NVector ptIn, UnitsProfile unitsProfile, out NVector projPt, out NUnitVector projNormal)
		{
			projPt = projNormal = null;
			return false;
		}

		public bool ProjectPointToTorus(Torus torus, NVector ptIn, UnitsProfile unitsProfile, out NVector projPt, out NUnitVector projNormal)
		{
			projPt = projNormal = null;
			return false;
		}
	}

}
