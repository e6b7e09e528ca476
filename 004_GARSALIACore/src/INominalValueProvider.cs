namespace GARSALIA.Core
{
	/// <summary>
	/// Gives the nominal length of a feature (for example a diameter), or null when it has none.
	/// </summary>
	[Blur("INominalLengthProvider", 0)]
	public interface INominalLengthProvider
	{
		double? GetNominalLengthValue();
	}
}
