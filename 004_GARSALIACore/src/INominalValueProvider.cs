namespace GARSALIA.Core
{
	/// <summary>
	/// The serialized name differs from the interface name; keep it as is so saved data still
	/// matches.
	/// </summary>
	[Blur("INominalLengthProvider", 0)]
	public interface INominalValueProvider
	{
		double? GetNominalValue();
	}
}
