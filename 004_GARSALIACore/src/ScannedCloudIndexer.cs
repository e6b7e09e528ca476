/*
 * Cursor for GetNextPoint: current line and point, points stepped per call, and whether the first
 * point is still pending.
 */
namespace GARSALIA.Core
{
    public class ScannedCloudIndexer
    {
        public int lineIdx, pointIdx, skipFactor;
        public bool firstPoint;

        public void Reset()
        {
            lineIdx = 0;
            pointIdx = 0;
            firstPoint = true;
        }

        public ScannedCloudIndexer(int skipFactor = 1)
        {
            Reset();
            this.skipFactor = skipFactor;
        }
    }
}
