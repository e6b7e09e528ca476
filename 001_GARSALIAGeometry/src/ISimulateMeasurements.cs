namespace GARSALIA.Core.Interfaces
{
	/// <summary>
	/// Marks a feature that makes synthetic measured points.
	/// </summary>
	public interface ISimulateMeasurements
	{
	}
}
