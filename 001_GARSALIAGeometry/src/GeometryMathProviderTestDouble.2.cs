/*
 * Stands in for the geometry math provider: each projection method ignores the shape, point and
 * units, sets both outputs to NVector3.Invalid and returns false, so any projection through it
 * reports failure.
 */
using GARSALIA.Core;
using System.Diagnostics.CodeAnalysis;

namespace GARSALIA.Geometry
{
	internal class GeometryMathProviderTestDouble : IGeometryMathProvider
	{
		public bool ProjectPointToEllipse(Ellipse ellipse, NVector3 ptIn, UnitsProfile unitsProfile, out NVector3 projPt, out NVector3 projNormal)
		{
			// The out parameters must be assigned on every path, and Invalid marks them as holding
			// no projected point or normal.
			projPt = projNormal = NVector3.Invalid;
			return false;
		}

		public bool ProjectPointToSlot(Slot slot, NVector3 ptIn, UnitsProfile unitsProfile, out NVector3 projPt, out NVector3 projNormal)
		{
			projPt = projNormal = NVector3.Invalid;
			return false;
		}

		public bool ProjectPointToCone(Cone cone, NVector3 ptIn, UnitsProfile unitsProfile, out NVector3 projPt, out NVector3 projNormal)
		{
			projPt = projNormal = NVector3.Invalid;
			return false;
		}

		public bool ProjectPointToTorus(Torus torus, NVector3 ptIn, UnitsProfile unitsProfile, out NVector3 projPt, out NVector3 projNormal)
		{
			projPt = projNormal = NVector3.Invalid;
			return false;
		}
	}
}
