/*
 * Builds solid-color percent stops for continuous coloring through one shared Instance. That
 * Instance is created by the static constructor, and the private constructor prevents other
 * instances.
 */
using System.Drawing;

namespace GARSALIA.Core
{
    public class ContinuousStopBuilder : IBuildPercentStop
    {
        public static readonly ContinuousStopBuilder Instance;

        ContinuousStopBuilder() { }

        static ContinuousStopBuilder() => Instance = new ContinuousStopBuilder();

        public IPercentStopColor CreateStop(double percentOfRange, Color above, Color below)
                    => PercentStopColor.SolidColor(above, percentOfRange);

        public IPercentStopColor CreateSingleStop(Color above, Color below)
        {
            // Takes the hue halfway between the two colors without wrapping past 360. For example,
            // an above hue of 0 and a below hue of 240 give hue 120, placed at 50.
            var start = above.GetHue();
            var end = below.GetHue();
            var difference = System.Math.Abs(end - start);

            var hue = System.Math.Min(start, end) + difference / 2f;
            var color = StopColorSettingsFactory.ColorFromHSV(hue, 1.0, 1.0);
            return PercentStopColor.SolidColor(color, 50);
        }
    }
}
