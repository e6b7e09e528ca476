/*
 * Computes a high or low limit stop from a set of values and a tolerance, and records whether the
 * stop could be made. The factories supply a placeholder invalid stop, and Stop falls back to it
 * whenever the limit can't be evaluated.
 */
using System.Collections.Generic;
using System.Linq;

namespace GARSALIA.Core
{
    public class LimitEvaluator
    {
        private readonly WorkingColorStop _invalidColorStop;

        public WorkingColorStop Stop { get; }
        public bool CanCreateStop { get; }

        LimitEvaluator(List<double> values, IToleranceDeviation deviation, LimitStopValueSettings settings, IStopColor colorStop, WorkingColorStop invalidColorStop)
        {
            // This must be assigned before CanCreateLimitStop runs, because that method starts by
            // using it as the fallback result.
            _invalidColorStop = invalidColorStop;
            CanCreateStop = CanCreateLimitStop(values, deviation, settings, colorStop, out WorkingColorStop limitStop);
            Stop = limitStop;
        }

        public static LimitEvaluator HighLimitEvaluation(List<double> values, IToleranceDeviation deviation, HighLimitStopValueSettings settings,IStopColor highColorStop) => new LimitEvaluator(values,deviation, settings, highColorStop, WorkingColorStop.CreateInvalidHighLimit(highColorStop));
        public static LimitEvaluator LowLimitEvaluation(List<double> values, IToleranceDeviation deviation, LowLimitStopValueSettings settings, IStopColor lowColorStop) => new LimitEvaluator(values,deviation, settings, lowColorStop, WorkingColorStop.CreateInvalidLowLimit(lowColorStop));
        
        private bool CanCreateLimitStop(List<double> values, IToleranceDeviation deviation, LimitStopValueSettings settings, IStopColor colorStop, out WorkingColorStop limitStop)
        {
            limitStop = _invalidColorStop;
            // A missing color ends evaluation before GetLimit is called. So do a missing tolerance
            // or missing values when the behavior depends on them.
            if (colorStop == null || !CanEvaluateStops(values, deviation, settings)) return false;

            try
            {
                double limitValue = settings.GetLimit(values, deviation);
                limitStop = new WorkingColorStop(colorStop, limitValue);
                return true;
            }
            catch (ToleranceNotValidToCalculateStopLimitException)
            {
                return false;
            }

            catch
            {
                // Any other exception also means no stop can be made, and Stop keeps the
                // placeholder.
                return false;
            }
        }

        private bool CanEvaluateStops(List<double> values, IToleranceDeviation tolerance, LimitStopValueSettings settings)
        {
            // Each check applies only when the behavior reports that it depends on that input, so
            // a behavior that needs neither always passes.
            if (tolerance == null && settings.Behavior.DependsOnTolerance()) return false;
            if ((values == null || !values.Any()) && settings.Behavior.DependsOnValues()) return false;
            return true;
        }
    }
}
