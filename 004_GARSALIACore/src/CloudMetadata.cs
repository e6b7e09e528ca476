using System;

namespace GARSALIA.Core
{
    /// <summary>
    /// Which values a point cloud holds for each point besides its position; stored in one byte.
    /// </summary>
    [Flags]
    public enum CloudMetadata : byte
    {
        None = 0,
        Directions = 1,
        Intensities = 2,
        Errors = 4,
        Qualities = 8,
        Boundaries = 16
    }
}
