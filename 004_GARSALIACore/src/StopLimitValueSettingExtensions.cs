/*
 * Extension methods that turn a limit setting into a numeric stop value, taken from measured
 * values, a tolerance deviation or a fixed user value. Helpers for 3-sigma bounds and tolerance
 * offsets are included.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GARSALIA.Core.Tolerance;

namespace GARSALIA.Core
{
    public static class StopLimitValueSettingExtensions
    {
        [DebuggerStepThrough]
        public static double GetLimit(this IStopLimitValueSetting limitSettings, List<double> values, IToleranceDeviation tolDeviation)
        {
            StopLimitValueBehavior type = limitSettings.Behavior;
            // Value-based behaviors throw here on null or empty values, before any statistics are
            // computed.
            if ((type == StopLimitValueBehavior.Limit || type == StopLimitValueBehavior.ThreeSigma) && (values == null || !values.Any()))
                throw new NoValuesToCalculateStopLimitException();

            switch (type)
            {
                case StopLimitValueBehavior.Limit:
                    return limitSettings.GetLimit(values);

                case StopLimitValueBehavior.ThreeSigma:
                    return limitSettings.Get3Sigma(values);

                case StopLimitValueBehavior.PercentOfTolerance:
                    // The tolerance must exist and be able to give a range, because the percentage
                    // is taken of that range.
                    if (tolDeviation == null || !tolDeviation.CanGetDeviationRange())
                        throw new ToleranceNotValidToCalculateStopLimitException();
                    return limitSettings.GetPercentOfTolerance(tolDeviation);

                case StopLimitValueBehavior.UserSpecified:
                    return limitSettings.UserSpecifiedValue;

                default:
                    throw new ArgumentOutOfRangeException($"Not implemented for {type}");
            }
        }

        public static double GetPlus3Sigma(this List<double> values)
        {
            double factor = 3;
            double sig = values.StandardDeviationMeanZero(out double mean);
            // For a mean of 10 and a deviation of 0.5 this gives 11.5, and GetMinus3Sigma gives
            // 8.5.
            return mean + factor * sig;
        }

        public static double GetMinus3Sigma(this List<double> values)
        {
            double factor = -3;
            double sig = values.StandardDeviationMeanZero(out double mean);
            return mean + factor * sig;
        }


        public static double GetPercentOfHighTolerance(this IToleranceDeviation tolDeviation, double percentOfTolerance)
        {
            // A near-zero percentage returns the bound directly, without calling GetRange.
            if (percentOfTolerance.IsZeroWithinTolerance()) return tolDeviation.Upper;
            // The percentage's sign is dropped, so -25 and 25 give the same result. With a range
            // of 0.4 and 25%, the result is Upper plus 0.1; the low variant subtracts from Lower
            // instead.
            double p = Math.Abs(percentOfTolerance/100);
            double tolRange = tolDeviation.GetRange();
            double ppTol = tolRange * p;
            return tolDeviation.Upper + ppTol;
        }

        public static double GetPercentOfLowTolerance(this IToleranceDeviation tolDeviation, double percentOfLowTolerance)
        {
            if (percentOfLowTolerance.IsZeroWithinTolerance()) return tolDeviation.Lower;
            double p = Math.Abs(percentOfLowTolerance / 100);
            double tolRange = tolDeviation.GetRange();
            double ppTol = tolRange * p;
            return tolDeviation.Lower - ppTol;
        }
    }
}
