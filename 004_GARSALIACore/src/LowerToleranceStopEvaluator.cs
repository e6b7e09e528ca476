/*
 * Makes a stop at the deviation's lower bound, but only when a color is given and the deviation
 * exists and uses its lower side.
 */
namespace GARSALIA.Core
{
    public static class LowerToleranceStopEvaluator
    {
        public static bool CanCreateStop(IToleranceDeviation deviation, IStopColor lowToleranceColor, out WorkingColorStop lowToleranceStop)
        {
            lowToleranceStop = null;
            if (lowToleranceColor == null) return false;
            if (deviation == null || !deviation.UseLower) return false;
            lowToleranceStop = new WorkingColorStop(lowToleranceColor, deviation.Lower);
            return true;
        }
    }
}
