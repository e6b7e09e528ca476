using System;

namespace GARSALIA.Core
{
    public static class MathUtils
    {
        public const double Deg2Rad = Math.PI / 180.0;

        /// <summary>
        /// Acos with the argument clamped to [-1, 1], so rounding just past 1 gives 0 instead of
        /// NaN.
        /// </summary>
        public static double SafeACos(double value) => Math.Acos(Math.Max(-1.0, Math.Min(1.0, value)));
    }
}
