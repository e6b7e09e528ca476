using System;

namespace GARSALIA.Optimization
{
    public static class WeightingTools
    {
        public static double GetAngularErrorAsDistance(double angleDeg, double objectSize)
        {
            var error = angleDeg * (Math.PI / 180d) * objectSize;
            return error;
        }
    }
}
