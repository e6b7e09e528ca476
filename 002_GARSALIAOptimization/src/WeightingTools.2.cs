/*
 * Converts an angular error in degrees into the matching arc length at a given size.
 */
using System;

namespace GARSALIA.Optimization
{
    public static class WeightingTools
    {
        public static double GetAngularErrorAsDistance(double angleDeg, double objectSize)
        {
            // Degrees become radians, which are multiplied by the size; for example, 90 degrees at
            // size 2 gives π.
            return angleDeg * (Math.PI / 180d) * objectSize;
        }
    }
}
