namespace GARSALIA.Geometry.Interfaces
{
	/// <summary>
	/// A feature whose surface normals can point into the material (a hole) instead of out of it.
	/// </summary>
	public interface IInwardNormal
	{
		bool InwardPositiveNormals { get; set; }
	}
}
