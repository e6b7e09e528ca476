/*
 * Square root that returns zero for zero or negative input instead of NaN.
 */
using System;

namespace GARSALIA.Optimization
{
    internal static class Extensions
    {
        public static double SafeSqrt(this double val)
        {
            return val <= 0.0d ? 0.0d : Math.Sqrt(val);
        }
    }
}
