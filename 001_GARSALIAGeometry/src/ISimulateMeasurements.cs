using System.Collections.Generic;
using GARSALIA.Core;

namespace GARSALIA.Core.Interfaces
{
	/// <summary>
	/// Makes synthetic measured points on a feature, with their measuring directions, in world coordinates.
	/// </summary>
	public interface ISimulateMeasurements
	{
		(List<NVector3> pts, List<NVector3> dirs) SimulateMeasurements(double measurementSpacing, double noiseMagnitude, double planarOffset, double radialOffset);
	}
}
