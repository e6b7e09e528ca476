namespace GARSALIA.Core.Interfaces
{
	/// <summary>
	/// The method in which holes are to be filled
	/// </summary>
	public enum MeshHoleFillMethod : int
	{
		/// <summary>
		/// Unspecified as to whether holes should be filled or not
		/// </summary>
		Preserve = 0,
		/// <summary>
		/// Attempt to fill the mesh, skipping holes that are too hard to fill (at the algorithm's discretion)
		/// </summary>
		FillSome = 1,
		/// <summary>
		/// Attempt to fill the mesh, investing more time to try and fill the holes
		/// </summary>
		FillMany = 2
	}
}
