/*
 * Byte-backed enum with three modes; default(OffsetHandling) is Ignore, since it equals zero.
 */
namespace GARSALIA.Geometry;

public enum OffsetHandling : byte
{
    Ignore = 0,

    /// <summary>
    /// Implicitly 1, and UseRadial follows as 2.
    /// </summary>
    UsePlanar,

    UseRadial
}
