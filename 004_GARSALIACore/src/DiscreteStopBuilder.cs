/*
 * Builds discrete percent stops that keep separate above and below colors, through one shared
 * Instance. A single stop sits at 50 and keeps both colors.
 */
using System.Drawing;

namespace GARSALIA.Core
{
    public class DiscreteStopBuilder : IBuildPercentStop
    {
        public static readonly DiscreteStopBuilder Instance;

        DiscreteStopBuilder() { }

        static DiscreteStopBuilder() => Instance = new DiscreteStopBuilder();

        public IPercentStopColor CreateStop(double percentOfRange, Color above, Color below)
            => new DiscretePercentStopColor { Above = above, Below = below, PercentOfRange = percentOfRange };

        public IPercentStopColor CreateSingleStop(Color above, Color below)
            => new DiscretePercentStopColor { Above = above, Below = below, PercentOfRange = 50 };
    }
}
