/*
 * Builds low and high warning stops from the warning deviation that the settings derive from the
 * tolerance. Each side is created only if its color is given and the warning deviation uses that
 * side.
 */
namespace GARSALIA.Core
{
    public static class WarningStopsEvaluator
    {
        public static bool CanCreateStops(IToleranceDeviation deviation,WarningStopValueSettings settings, IStopColor lowWarningStop, IStopColor highWarningStop, out WorkingColorStop lowWarningWorkingStop, out WorkingColorStop highWarningWorkingStop)
        {
            lowWarningWorkingStop = highWarningWorkingStop = null;
            // With neither color given, the settings aren't consulted at all.
            if (lowWarningStop == null && highWarningStop == null) return false;
            try
            {
                ISetToleranceDeviation warningDeviation = settings.GetWarningToleranceDeviation(deviation);
                if (warningDeviation.UseLower && lowWarningStop != null)
                    lowWarningWorkingStop = new WorkingColorStop(lowWarningStop, warningDeviation.Lower);

                if (warningDeviation.UseUpper && highWarningStop != null)
                    highWarningWorkingStop = new WorkingColorStop(highWarningStop, warningDeviation.Upper);

                return lowWarningWorkingStop != null || highWarningWorkingStop != null;
            }
            catch
            {
                // ignored
            }
            // Any exception while deriving the deviation or building the stops ends here with
            // false.
            return false;
        }
    }
}
