using System.ComponentModel;

namespace GARSALIA.Core.Tolerance.ChangeProviders
{
	/// <summary>
	/// A tolerance made from the user's own tolerance and the general tolerance settings; a change
	/// in either, or in itself, changes the tolerance it gives.
	/// </summary>
	public interface IToleranceSettings : ISetToleranceDeviation
	{
		ISetToleranceDeviation UserDefinedTolerance { get; }
		INotifyPropertyChanged GeneralToleranceSettings { get; }
	}
}
