using System;
using System.Collections.Generic;
using System.Linq;

namespace GARSALIA.Core
{
    /// <summary>
    /// Statistics of a list of values; like Min and Max, each throws on an empty list.
    /// </summary>
    public static class DoubleListExtensions
    {
        public static double Avg(this IList<double> values) => values.Average();

        public static double MaxAbs(this IList<double> values) => values.Max(Math.Abs);

        /// <summary>
        /// Root mean square: the square root of the mean of the squares.
        /// </summary>
        public static double RMS(this IList<double> values) => Math.Sqrt(values.Average(v => v * v));

        /// <summary>
        /// The middle value, or the mean of the two middle values of an even count.
        /// </summary>
        public static double Median(this IList<double> values)
        {
            if (values.Count == 0)
                throw new InvalidOperationException("Sequence contains no elements");
            var sorted = values.OrderBy(v => v).ToList();
            var mid = sorted.Count / 2;
            return sorted.Count % 2 == 1 ? sorted[mid] : (sorted[mid - 1] + sorted[mid]) / 2;
        }

        /// <summary>
        /// The standard deviation about the mean (population form, divided by the count), with the
        /// mean given out.
        /// </summary>
        public static double StandardDeviationMeanZero(this IList<double> values, out double mean)
        {
            var m = values.Average();
            mean = m;
            return Math.Sqrt(values.Average(v => (v - m) * (v - m)));
        }
    }
}
