/*
 * Builds a shared list of seven predefined colorizer styles once, when the type is initialized,
 * and hands out clones of them by style type. Each Create method starts from a new ColorizerStyle,
 * reuses the end stops it already holds and adds inner stops through AddInnerStop. Colors come
 * from the local HSV-to-RGB conversion. After all styles are built, SetDefaults renames each one
 * after its StyleType and raises stop values so that adjacent stops never hold equal or falling
 * values. GetStyleFromStyleType returns MakeClone's result instead of the shared list entry.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GARSALIA.Optimization;

namespace GARSALIA.Core
{
    /// <summary>
    /// Factory class to generate the standard colorizer styles
    /// </summary>
    [Obsolete("SA-10264")]
    public static class ColorizerStyleFactory
    {
        /// <summary>
        /// Gets the default colorizer styles.
        /// </summary>
        public static List<ColorizerStyle> Styles { get; }

        /// <summary>
        /// Initializes static members of the <see cref="ColorizerStyleFactory"/> class.
        /// </summary>
        static ColorizerStyleFactory()
        {
            // The list must exist before SetDefaults runs, because every created style is added to
            // it.
            Styles = new List<ColorizerStyle>();
            SetDefaults();
        }

        /// <summary>
        /// Gets the gray.
        /// </summary>
        /// <value>The gray.</value>
        public static Color NoColor
        {
            get { return Color.Gray; }
        }

        /// <summary>
        /// Gets the color of the in tolerance.
        /// </summary>
        /// <value>The color of the in tolerance.</value>
        public static Color InToleranceColor
        {
            // Pure green at full alpha, since FromArgb with three arguments sets alpha to 255.
            get { return Color.FromArgb(0, 255, 0); }
        }

        /// <summary>
        /// Gets the color of the high.
        /// </summary>
        /// <value>The color of the high.</value>
        public static Color HighColor
        {
            get { return Color.Red; }
        }

        /// <summary>
        /// Gets the color of the low.
        /// </summary>
        /// <value>The color of the low.</value>
        public static Color LowColor
        {
            get { return Color.Blue; }
        }

        /// <summary>
        /// Adds the styles in a fixed order: continuous, go/no-go, go/no-go with warning,
        /// toleranced continuous, then discrete 8, 16 and 32. Naming and ordering run only after
        /// all seven exist, so any name set inside a Create method is overwritten here.
        /// </summary>
        private static void SetDefaults()
        {
            //Create the range continuous style
            ColorizerStyle newStyle = CreateRangeContinuousStyle();
            Styles.Add(newStyle);

            //go/no go
            newStyle = CreateGoNoGoStyle();
            Styles.Add(newStyle);

            //go/no go w warning
            newStyle = CreateGoNoGoStyleWithWarning();
            Styles.Add(newStyle);

            //toleranced continuous
            newStyle = CreateTolerancedContinuousStyle();
            Styles.Add(newStyle);

            //Create the discrete8 range style
            newStyle = CreateDiscreteStyle(8);
            Styles.Add(newStyle);

            //Create the discrete16 range style
            newStyle = CreateDiscreteStyle(16);
            Styles.Add(newStyle);

            //create the discrete32 range style
            newStyle = CreateDiscreteStyle(32);
            Styles.Add(newStyle);

            //set the names
            Styles.ForEach(s => s.Name = s.StyleType.ToString());

            //This ensures stop values ascending order.  It removes the burden of this from the user.
            Styles.ForEach(EnsureStopValuesAreOrdered);
        }

        /// <summary>
        /// Gets a cloned instance of the style requested
        /// </summary>
        /// <param name="styleType">The type of style to retrieve</param>
        /// <returns></returns>
        public static ColorizerStyle GetStyleFromStyleType(ColorizerStyleType styleType)
        {
            // First throws InvalidOperationException when no default style has the requested type.
            // Custom is one such type, because SetDefaults never adds it.
            var clonedStyle = Styles.First(style => style.StyleType == styleType).MakeClone();

            return clonedStyle;
        }

        /// <summary>
        /// Walks adjacent pairs from index 0 upward. Whenever a stop's Val is not strictly below
        /// the next stop's Val, the next stop is given the value proposed by NeedsLargerValue. For
        /// example, values 0.5 then 0.5 become 0.5 then 0.6.
        /// </summary>
        private static void EnsureStopValuesAreOrdered(ColorizerStyle style)
        {
            //This ensures stop values ascending order.  It removes the burden of this from the user.
            for (int i = 0; i < style.Stops.Count; i++)
            {
                var currentStop = style.Stops[i];

                // A pair is checked only while index i + 1 exists, so a style with zero or one
                // stop is left unchanged.
                bool notLastStop = i + 1 < style.Stops.Count;

                if(!notLastStop)
                    return; // We can return here because all stops after the last stop will have been handled prior going through the loop.

                var nextStop = style.Stops[i + 1];

                bool currentStopGreaterThanOrEqualNextStop = NeedsLargerValue(out double proposedLargerValue, ref currentStop, ref nextStop);

                if (currentStopGreaterThanOrEqualNextStop)
                    nextStop.Val = proposedLargerValue;

            }
        }

        /// <summary>
        /// Adds three percentage stops at 0.25, 0.50 and 0.75 with hues 180, 120 and 60. Each stop
        /// uses the same color above and below itself.
        /// </summary>
        private static ColorizerStyle CreateRangeContinuousStyle()
        {
            //Create the continuous style
            ColorizerStyle newStyle = new ColorizerStyle { StyleType = ColorizerStyleType.Continuous };

            //Add Cyan
            Color CyanUpper = ColorFromHSV(180, 1, 1);
            ColorizerStop UpperStop = new ColorizerStop
            {
                StopType = ColorizerStopType.Percentage,
                ValType = StopValDataType.Percentage,
                Val = 0.25,
                AboveColor = CyanUpper,
                BelowColor = CyanUpper,
            };

            newStyle.AddInnerStop(UpperStop);

            //Add Green
            Color GreenMid = ColorFromHSV(120, 1, 1);
            UpperStop = new ColorizerStop
            {
                StopType = ColorizerStopType.Percentage,
                ValType = StopValDataType.Percentage,
                Val = 0.50,
                AboveColor = GreenMid,
                BelowColor = GreenMid,
            };
            newStyle.AddInnerStop(UpperStop);

            //Add Yellow
            Color Yellow = ColorFromHSV(60, 1, 1);
            UpperStop = new ColorizerStop
            {
                StopType = ColorizerStopType.Percentage,
                ValType = StopValDataType.Percentage,
                Val = 0.75,
                AboveColor = Yellow,
                BelowColor = Yellow,
            };
            newStyle.AddInnerStop(UpperStop);

            return newStyle;
        }

        private static ColorizerStyle CreateGoNoGoStyle()
        {
            // Relies on the new style already holding end stops at index 0 and at Count - 1. Both
            // end stops are switched to PercentOfTolerance values.
            ColorizerStyle newStyle = new ColorizerStyle { StyleType = ColorizerStyleType.TolerancedGoNoGo };

            ColorizerStop lowLimit = newStyle.Stops[0];
            ColorizerStop highLimit = newStyle.Stops[newStyle.Stops.Count - 1];

            lowLimit.ValType = StopValDataType.PercentOfTolerance;
            highLimit.ValType = StopValDataType.PercentOfTolerance;

            //Add low truth
            ColorizerStop lowTruth = new ColorizerStop
            {
                StopType = ColorizerStopType.LowTolerance,
                ValType = StopValDataType.ToleranceVal,
                AboveColor = InToleranceColor,
                BelowColor = lowLimit.AboveColor
            };
            // The band under the low tolerance stop takes the low end stop's above color, and the
            // band above it is InToleranceColor. The high tolerance stop mirrors this, so only
            // values between the two tolerance stops get InToleranceColor.
            newStyle.AddInnerStop(lowTruth);

            //Add high truth
            ColorizerStop highTruth = new ColorizerStop
            {
                StopType = ColorizerStopType.HighTolerance,
                ValType = StopValDataType.ToleranceVal,
                AboveColor = highLimit.BelowColor,
                BelowColor = InToleranceColor
            };
            newStyle.AddInnerStop(highTruth);

            return newStyle;
        }

        private static ColorizerStyle CreateTolerancedContinuousStyle()
        {
            ColorizerStyle newStyle = new ColorizerStyle { StyleType = ColorizerStyleType.TolerancedContinuous };

            ColorizerStop lowLimit = newStyle.Stops[0];
            ColorizerStop highLimit = newStyle.Stops[newStyle.Stops.Count - 1];

            lowLimit.ValType = StopValDataType.PercentOfTolerance;
            highLimit.ValType = StopValDataType.PercentOfTolerance;

            // Gray marks the in-tolerance band. Below it the low side shows hue 180, and above it
            // the high side shows hue 60.
            Color gray = NoColor;

            //Add low truth
            ColorizerStop lowTruth = new ColorizerStop
            {
                StopType = ColorizerStopType.LowTolerance,
                ValType = StopValDataType.ToleranceVal,
                AboveColor = gray,
                BelowColor = ColorFromHSV(180, 1, 1)
            };
            newStyle.AddInnerStop(lowTruth);

            //Add high truth
            ColorizerStop highTruth = new ColorizerStop
            {
                StopType = ColorizerStopType.HighTolerance,
                ValType = StopValDataType.ToleranceVal,
                AboveColor = ColorFromHSV(60, 1, 1),
                BelowColor = gray
            };
            newStyle.AddInnerStop(highTruth);

            return newStyle;
        }

        private static ColorizerStyle CreateGoNoGoStyleWithWarning()
        {
            // Each added stop's BelowColor copies the AboveColor of the stop added before it. The
            // bands therefore run: low end color, hue 180, InToleranceColor, hue 60, high end
            // color. Neighbouring stops agree on the band they share.
            ColorizerStyle newStyle = new ColorizerStyle { StyleType = ColorizerStyleType.GoNoGoWithWarning };

            ColorizerStop lowLimit = newStyle.Stops[0];
            ColorizerStop highLimit = newStyle.Stops[newStyle.Stops.Count - 1];

            lowLimit.ValType = StopValDataType.PercentOfTolerance;
            highLimit.ValType = StopValDataType.PercentOfTolerance;

            
            //Add low truth
            ColorizerStop lowTruth = new ColorizerStop
            {
                StopType = ColorizerStopType.LowTolerance,
                ValType = StopValDataType.ToleranceVal,
                AboveColor = ColorFromHSV(180, 1, 1),
                BelowColor = lowLimit.AboveColor
            };
            newStyle.AddInnerStop(lowTruth);

            //Add low warning
            ColorizerStop lowWarning = new ColorizerStop
            {
                StopType = ColorizerStopType.LowWarning,
                ValType = StopValDataType.ToleranceVal,
                AboveColor = InToleranceColor,
                BelowColor = lowTruth.AboveColor
            };
            newStyle.AddInnerStop(lowWarning);

            //Add high warning
            ColorizerStop highWarning = new ColorizerStop
            {
                StopType = ColorizerStopType.HighWarning,
                ValType = StopValDataType.ToleranceVal,
                AboveColor = ColorFromHSV(60, 1, 1),
                BelowColor = lowWarning.AboveColor
            };
            newStyle.AddInnerStop(highWarning);

            //Add high truth
            ColorizerStop highTruth = new ColorizerStop
            {
                StopType = ColorizerStopType.HighTolerance,
                ValType = StopValDataType.ToleranceVal,
                AboveColor = highLimit.BelowColor,
                BelowColor = highWarning.AboveColor
            };
            newStyle.AddInnerStop(highTruth);

            return newStyle;
        }

        private static ColorizerStyle CreateDiscreteStyle(int bins)
        {
            //Determine the range (in degrees) that we should consider
            List<Color> colors = new List<Color>(bins);
            const double minColorHState = 240;
            // Spreads the hues evenly from 240 down to 0 across the bins. For bins = 8, range is
            // 240 / 7 ≈ 34.29, so the hues run 240, 205.7, …, 34.3, 0. Traced through
            // ColorFromHSV, hue 240 gives (0, 0, 255) and hue 0 gives (255, 0, 0).
            double range = minColorHState / (bins - 1);

            //Create one color per bin over the end point range
            for (int i = 0; i < bins; i++)
            {
                double hue = minColorHState - (i * range);
                Color color = ColorFromHSV(hue, 1, 1);
                colors.Add(color);
            }

            //Create the new style
            ColorizerStyle newStyle = new ColorizerStyle();
            // Only 8, 16 and 32 map to named discrete types. Any other count becomes Custom, with
            // a name that carries the count, for example Discrete (10).
            switch (bins)
            {
                case 8:
                    newStyle.StyleType = ColorizerStyleType.Discrete8;
                    break;

                case 16:
                    newStyle.StyleType = ColorizerStyleType.Discrete16;
                    break;

                case 32:
                    newStyle.StyleType = ColorizerStyleType.Discrete32;
                    break;

                default:
                    newStyle.StyleType = ColorizerStyleType.Custom;
                    newStyle.Name = $"Discrete ({bins})";
                    break;
            }
            //Set the upper stop's above color
            newStyle.Stops[0].AboveColor = colors[0];
            //Set the lower stop's below color
            newStyle.Stops[newStyle.Stops.Count - 1].BelowColor = colors[colors.Count - 1];

            // Inner stops sit at j / bins for j = 1 to bins - 1. With 8 bins these are 0.125,
            // 0.25, …, 0.875, so seven stops lie between the two ends. Each new stop's BelowColor
            // is read from whatever stop sits at index j - 1 after the earlier insertions, so the
            // result depends on where AddInnerStop places stops.
            double percentageDelta = 1.0 / bins;
            for (int j = 1; j < colors.Count; j++)
            {
                ColorizerStop newStop = new ColorizerStop
                {
                    StopType = ColorizerStopType.Percentage,
                    ValType = StopValDataType.Percentage,
                    Val = j * percentageDelta,
                    AboveColor = colors[j],
                    BelowColor = newStyle.Stops[j - 1].AboveColor,
                };

                newStyle.AddInnerStop(newStop);
            }
            return newStyle;
        }


        #region From Wikipedia
        /// <summary>
        /// HSV Conversion from Wikipedia
        /// <para>http://en.wikipedia.org/wiki/HSV_color_space#Conversion_from_HSV_to_RGB</para>
        /// </summary>
        /// <param name="h"></param>
        /// <param name="s"></param>
        /// <param name="v"></param>
        /// <returns></returns>
        private static Color ColorFromHSV(double h, double s, double v)
        {
            // When v counts as zero within 1e-14, the result is black whatever the hue and
            // saturation.
            if (v.IsZeroWithinTolerance(1e-14))
                return Color.Black;

            double r;
            double g;
            double b;

            // With zero saturation every channel equals v, which gives a shade of gray.
            if (s.IsZeroWithinTolerance(1e-14))
            {
                r = g = b = v;
            }
            else
            {
                // Dividing by 60 splits the hue into a sector index i and a fraction f within that
                // sector. For h = 180, i = 3 and f = 0.
                double hTemp = h / 60.0;
                int i = (int)hTemp;
                double f = hTemp - i;

                // p is the lowest channel level, q falls as f grows and t rises as f grows. For h
                // = 120 with s = v = 1: i = 2 and f = 0, so p = 0 and t = 0, and case 2 gives (0,
                // 1, 0).
                double p = v * (1.0 - s);
                double q = v * (1.0 - s * f);
                double t = v * (1.0 - s * (1.0 - f));

                switch (i)
                {
                    case 0:
                        r = v;
                        g = t;
                        b = p;
                        break;
                    case 1:
                        r = q;
                        g = v;
                        b = p;
                        break;
                    case 2:
                        r = p;
                        g = v;
                        b = t;
                        break;
                    case 3:
                        r = p;
                        g = q;
                        b = v;
                        break;
                    case 4:
                        r = t;
                        g = p;
                        b = v;
                        break;
                    case 5:
                    // Any sector index other than 0 to 4 uses the sector-5 formula.
                    default:
                        r = v;
                        g = p;
                        b = q;
                        break;
                }
            }

            // Channels in the range 0..1 are scaled to 0..255 and truncated by the int cast. For
            // example, 0.999 becomes 254.
            return Color.FromArgb((int)(255.0 * r), (int)(255.0 * g), (int)(255.0 * b));
        }

        #endregion

        /// <summary>
        /// Returns true when currentStop is not strictly below nextStop, and then proposes
        /// currentStop.Val + 0.1. Otherwise it returns false and the proposal is nextStop's own
        /// Val. For example, 0.75 against 0.5 gives true with a proposal of 0.85.
        /// </summary>
        private static bool NeedsLargerValue(out double proposedLargerValue, ref ColorizerStop currentStop, ref ColorizerStop nextStop)
        {
            proposedLargerValue = nextStop.Val;

            if (currentStop.Val >= nextStop.Val)
            {
                //Determine a value that would be larger based on a proposed arbitrary offset
                proposedLargerValue = currentStop.Val + 0.1;
                return true;
            }

            return false;
        }
    }
}
