/*
 * Small helpers on doubles: comparisons with a tolerance, rounding to a step, square roots that
 * cannot fail, and angle helpers. Angles passed to Cos and Sin are in radians; ToRadians converts
 * from degrees and UnwrapAngle works in degrees. The default tolerance, 1e-14, is the same as the
 * vector types use.
 */
using System;

namespace GARSALIA.Core
{
    public static class DoubleExtensionMethods
    {
        /// <summary>
        /// Strict test, as the vector types use: a tolerance of zero or a NaN on either side gives
        /// false. With treatOppositeSignAsEqual only the magnitudes are compared.
        /// </summary>
        public static bool IsEqualWithinTolerance(this double a, double b, double tolerance = 1e-14, bool treatOppositeSignAsEqual = false)
        {
            if (treatOppositeSignAsEqual)
                return Math.Abs(Math.Abs(a) - Math.Abs(b)) < tolerance;
            return Math.Abs(a - b) < tolerance;
        }

        /// <summary>
        /// Two nulls are equal, a null and a value are not.
        /// </summary>
        public static bool IsEqualWithinTolerance(this double? a, double? b, double tolerance = 1e-14)
        {
            if (a == null || b == null)
                return a == null && b == null;
            return a.Value.IsEqualWithinTolerance(b.Value, tolerance);
        }

        public static bool IsZeroWithinTolerance(this double a, double tolerance = 1e-14) => Math.Abs(a) < tolerance;

        /// <summary>
        /// Zero for zero or negative values, so rounding that lands just below zero gives 0, not
        /// NaN.
        /// </summary>
        public static double SafeSqrt(this double val) => val <= 0 ? 0 : Math.Sqrt(val);

        /// <summary>
        /// Rounds to the nearest multiple of nearestValue: 1.26.Quantize(0.5) is 1.5.
        /// </summary>
        public static double Quantize(this double val, double nearestValue) => Math.Round(val / nearestValue) * nearestValue;

        public static double Abs(this double val) => Math.Abs(val);
        public static double Square(this double val) => val * val;
        public static double Cos(this double radians) => Math.Cos(radians);
        public static double Sin(this double radians) => Math.Sin(radians);
        public static double ToRadians(this double degrees) => degrees * MathUtils.Deg2Rad;

        /// <summary>
        /// Brings an angle in degrees into [0, 360) when angleRepresentation360 is set, otherwise
        /// into (-180, 180]: 270 gives -90, or 270 with the flag; -90 gives 270 with the flag.
        /// </summary>
        public static double UnwrapAngle(this double degrees, bool angleRepresentation360 = false)
        {
            double angle = degrees % 360.0;
            if (angleRepresentation360)
                return angle < 0 ? angle + 360.0 : angle;
            if (angle > 180.0)
                return angle - 360.0;
            if (angle <= -180.0)
                return angle + 360.0;
            return angle;
        }
    }
}
