/*
 * Converts a stop's percent of range into an absolute offset; for example, PercentOfRange 25 with
 * a range of 80 gives 0.25 × 80 = 20.
 */
using System.Diagnostics;

namespace GARSALIA.Core
{
    public static class PercentStopColorExtensions
    {
        public static double GetPercentOfRange(this IPercentStopColor p, double range)
        {
            var decimalPercent = p.PercentOfRange / 100.0;
            VerifyDecimalPercentIsValid(decimalPercent);
            return range * decimalPercent;
        }
        
        /// <summary>
        /// Calls to this check are compiled out unless DEBUG is defined.
        /// </summary>
        [Conditional("DEBUG")]
        static void VerifyDecimalPercentIsValid(double decimalPercent)
        {
            Debug.Assert(decimalPercent >= 0);
            Debug.Assert(decimalPercent <= 100);
        }
    }
}
