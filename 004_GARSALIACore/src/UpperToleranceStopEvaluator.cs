/*
 * Makes a stop at the deviation's upper bound, but only when a color is given and the deviation
 * exists and uses its upper side.
 */
namespace GARSALIA.Core
{
    public static class UpperToleranceStopEvaluator
    {
        public static bool CanCreateStop(IToleranceDeviation deviation, IStopColor highToleranceColor, out WorkingColorStop highToleranceStop)
        {
            highToleranceStop = null;
            if (highToleranceColor == null) return false;
            if (deviation == null || !deviation.UseUpper) return false;
            highToleranceStop = new WorkingColorStop(highToleranceColor, deviation.Upper);
            return true;
        }
    }
}
