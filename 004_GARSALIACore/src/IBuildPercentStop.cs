/*
 * Makes percent colour stops from a position in the range (0 to 100) and the colours above and
 * below it.
 */
using System.Drawing;

namespace GARSALIA.Core {
    public interface IBuildPercentStop {
        IPercentStopColor CreateStop(double percentOfRange, Color above, Color below);
        IPercentStopColor CreateSingleStop(Color above, Color below);
    }
}
