namespace GARSALIA.Core
{
    /// <summary>
    /// Something placed by a frame: NTransform itself and every geometry.
    /// </summary>
    public interface INTransform
    {
        NTransform Transform { get; set; }
    }
}
