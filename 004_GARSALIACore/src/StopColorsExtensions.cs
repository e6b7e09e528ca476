/*
 * Provides helpers over stop-color structures: ordering stops by value, copying them, linking
 * discrete stops to their neighbours, comparing colors, filling in missing tolerance or warning
 * stops, rebuilding percent stops and matching settings against the factory defaults. Ascending
 * order runs low limit, low tolerance, low warning, percent stops, high warning, high tolerance,
 * high limit, with null entries dropped. The descending, linking and comparison helpers build on
 * that order. The Add and Modify helpers return a new StopColors that reuses the unchanged stops
 * by reference, while CloneColors calls MakeCopy on each stop and then relinks the copies.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;

namespace GARSALIA.Core
{
    public static class StopColorsExtensions
    {
        public static List<TType> GetStopsDescendingOrder<TType, TPercentStop>(this IStops<TType, TPercentStop> s)
            where TPercentStop : TType
        {
            var stops = s.GetStopsAscendingOrder();

            // Reverse works in place, but only on the list just built by GetStopsAscendingOrder.
            stops.Reverse();

            return stops;
        }

        public static List<TType> GetStopsAscendingOrder<TType, TPercentStop>(this IStops<TType, TPercentStop> s)
            where TPercentStop : TType
        {
            var upperStops = GetUpperStopsAscendingOrder(s);
            var lowerStops = GetLowerStopsAscendingOrder(s);

            var stops = new List<TType>();
            stops.AddRange(lowerStops);

            // A null PercentStops collection adds nothing, and OfType also drops null entries.
            if (s.PercentStops != null)
                stops.AddRange(s.PercentStops.OfType<TType>());

            stops.AddRange(upperStops);

            // Removes unset limit, tolerance and warning slots, so the count depends on which
            // stops are present.
            return stops.Where(stop => stop != null).ToList();
        }

        private static List<TType> GetLowerStopsAscendingOrder<TType, TPercentStop>(IStops<TType, TPercentStop> s)
            where TPercentStop : TType
        {
            return new List<TType>
            {
                s.LowLimit,
                s.LowTolerance,
                s.LowWarning
            };
        }

        private static List<TType> GetUpperStopsAscendingOrder<TType, TPercentStop>(IStops<TType, TPercentStop> s)
            where TPercentStop : TType
        {
            return new List<TType>
            {
                s.HighWarning,
                s.HighTolerance,
                s.HighLimit
            };
        }

        public static StopColors CloneColors(this IStopColors s)
        {
            // A null PercentStops collection stays null in the copy instead of becoming an empty
            // list.
            var newPercentStops = s.PercentStops != null
                ? new List<IPercentStopColor>(s.PercentStops.Select(c => c.MakeCopy()))
                : null;

            var newStopColors = new StopColors
            {
                HighLimit = s.HighLimit.MakeCopy(),
                HighWarning = s.HighWarning.MakeCopy(),
                HighTolerance = s.HighTolerance.MakeCopy(),
                PercentStops = newPercentStops,
                LowTolerance = s.LowTolerance.MakeCopy(),
                LowWarning = s.LowWarning.MakeCopy(),
                LowLimit = s.LowLimit.MakeCopy()
            };

            // Neighbour links are rebuilt over the copied stops, so they point at members of the
            // new StopColors.
            newStopColors.SetupDiscreteStopRelationships();

            return newStopColors;
        }

        /// <summary>
        /// Links every DiscreteStopColorDecorator, in ascending order, to the stop directly below
        /// and directly above it, with the low and high limits as the outer ends. The links are
        /// written in place, and the same object is returned for chaining. If either limit is null,
        /// nothing is linked.
        /// </summary>
        public static TType SetupDiscreteStopRelationships<TType>(this TType stops) where TType : IStopColors
        {
            var high = stops.HighLimit;
            var low = stops.LowLimit;

            IStopColor currentAboveStop = low;

            if (high == null || low == null)
                return stops;

            var discreteStops = stops.GetStopsAscendingOrder().OfType<DiscreteStopColorDecorator>().ToList();

            var count = discreteStops.Count;

            for (var i = 0; i < count; i++)
            {
                var stop = discreteStops[i];

                IStopColor adjacentBelowStop = currentAboveStop;
                IStopColor adjacentAboveStop = null;

                if (i + 1 < count)
                    adjacentAboveStop = discreteStops[i + 1];
                else
                    adjacentAboveStop = high;

                stop.AdjacentAboveStop = adjacentAboveStop;
                stop.AdjacentBelowStop = adjacentBelowStop;

                // Example with decorators A and B between EndStopColor limits low and high: A gets
                // low below and B above, and B gets A below and high above. The end stops point
                // back, with low above set to A and high below set to B.
                if (adjacentAboveStop is EndStopColor aboveEnd)
                    aboveEnd.AdjacentBelowStop = stop;
                if (adjacentBelowStop is EndStopColor belowEnd)
                    belowEnd.AdjacentAboveStop = stop;

                stop.AdjacentAboveStop = adjacentAboveStop;
                stop.AdjacentBelowStop = adjacentBelowStop;

                //prepare for next pass
                currentAboveStop = stop;
            }
            return stops;
        }

        public static bool HasTolerancedStop<TType, TPercentStop>(this IStops<TType, TPercentStop> s)
            where TPercentStop : TType
        {
            // Warning and limit stops are not considered here.
            return s.HighTolerance != null || s.LowTolerance != null;
        }


        /// <summary>
        /// Note: this is only really written to see if a discrete decorated structure has the same colors.
        /// This doesnt worry about other settings that may not be equal that otherwise result in the same color map.
        /// </summary>
        /// <param name="colorsA"></param>
        /// <param name="colorsB"></param>
        public static bool ColorsAreEqual(this IStopColors colorsA, IStopColors colorsB)
        {
            // Stops are compared position by position in descending order. A null colorsB counts
            // as having no stops, so it matches only a structure whose stops are all null.
            var stopsA = colorsA.GetStopsDescendingOrder();
            var stopsB = (colorsB?.GetStopsDescendingOrder() ?? new List<IStopColor>());

            if (stopsA.Count != stopsB.Count)
                return false;

            for (int j = 0; j < stopsA.Count; j++)
            {
                var stopA = stopsA[j];
                var stopB = stopsB[j];
                if (!ColorsAreEqual(stopA, stopB))
                    return false;
            }
            return true;
        }

        public static bool ColorsAreEqual(this IStopColor a, IStopColor b)
        {
            // Compares ARGB values rather than Color equality, so two colors with the same
            // channels but different names count as equal.
            if (a.Above.ToArgb() != (b.Above.ToArgb()))
                return false;

            if (a.Below.ToArgb() != (b.Below.ToArgb()))
                return false;

            return true;
        }

        /// <summary>
        /// Missing tolerance stops become gray solid discrete decorators, while present stops and
        /// all other stops are reused as they are.
        /// </summary>
        public static StopColors AddToleranceStopsWhereNecessary(this IStopColors s)
        {
            return new StopColors
            {
                HighLimit = s.HighLimit,
                HighWarning = s.HighWarning,
                HighTolerance = s.HighTolerance ?? new DiscreteStopColorDecorator(StopColor.SolidColor(StopColorSettingsFactory.GrayNotBackgroundColor)),
                PercentStops = s.PercentStops,
                LowTolerance = s.LowTolerance ?? new DiscreteStopColorDecorator(StopColor.SolidColor(StopColorSettingsFactory.GrayNotBackgroundColor)),
                LowWarning = s.LowWarning,
                LowLimit = s.LowLimit
            };
        }

        public static StopColors AddWarningStopsWhereNecessary(this IStopColors s) => new StopColors
        {
            HighLimit = s.HighLimit,
            HighWarning = s.HighWarning ?? new DiscreteStopColorDecorator(StopColor.SolidColor(StopColorSettingsFactory.GrayNotBackgroundColor)),
            HighTolerance = s.HighTolerance,
            PercentStops = s.PercentStops,
            LowTolerance = s.LowTolerance,
            LowWarning = s.LowWarning ?? new DiscreteStopColorDecorator(StopColor.SolidColor(StopColorSettingsFactory.GrayNotBackgroundColor)),
            LowLimit = s.LowLimit
        };

        public static StopColors OnColorizationStyleChanged(this StopColors s, ColorizationStyle style)
        {
            // Toleranced adds tolerance stops, and TolerancedWithWarning adds tolerance stops and
            // then warning stops. Any other style returns the same instance unchanged.
            return style switch
            {
                ColorizationStyle.Toleranced => s.AddToleranceStopsWhereNecessary(),
                ColorizationStyle.TolerancedWithWarning => s.AddToleranceStopsWhereNecessary().AddWarningStopsWhereNecessary(),
                _ => s
            };
        }

        public static StopColors ModifyPercentStops(this IStopColors s, int numberOfPercentStops, PercentStopsColorStyle colorStyle)
        {
            // A count of zero or less removes all percent stops by setting the collection to null.
            var percentStops = numberOfPercentStops > 0
                    ? CreatePercentStopColors(s, numberOfPercentStops, colorStyle)
                    : null;

            return new StopColors
            {
                HighLimit = s.HighLimit,
                HighTolerance = s.HighTolerance,
                HighWarning = s.HighWarning,
                PercentStops = percentStops,
                LowWarning = s.LowWarning,
                LowTolerance = s.LowTolerance,
                LowLimit = s.LowLimit,
            };
        }

        private static List<IPercentStopColor> CreatePercentStopColors(IStopColors existing, int bins, PercentStopsColorStyle colorStyle)
        {
            var (startColor, endColor) = GetStartAndEndColorForPercentStops(existing);
            return PercentStopsBuilder.Build(startColor, endColor, bins, colorStyle);
        }

        /// <summary>
        /// Percent stops run from the high limit's below color to the low limit's above color.
        /// HighColor and LowColor are used when a limit is absent.
        /// </summary>
        public static (Color startColor, Color endColor) GetStartAndEndColorForPercentStops(IStopColors stopColors)
        {
            var highLimit = stopColors.HighLimit;
            var lowLimit = stopColors.LowLimit;
            var startColor = highLimit?.Below ?? StopColorSettingsFactory.HighColor;
            var endColor = lowLimit?.Above ?? StopColorSettingsFactory.LowColor;
            return (startColor, endColor);
        }

        public static bool IsDefault(this StopColorSettings s, out (ColorizerStyleType type, StopColorSettings reference) defaultReference)
        {
            // When no default's Value equals s, the element returned carries a null Value, so the
            // check below fails.
            var defaultWithMatchingColors = StopColorSettingsFactory.DefaultStopColorSettings
                                                                    .FirstOrDefault(i => Equals(i.Value, s)).Value;

            if (defaultWithMatchingColors is not null)
            {
                // The key is found by a second lookup that uses == on the matched Value, so the
                // first entry holding that object supplies the style type.
                defaultReference = ( 
                    StopColorSettingsFactory.DefaultStopColorSettings.First(t => t.Value == defaultWithMatchingColors).Key, 
                    defaultWithMatchingColors
                );

                return true;
            }

            defaultReference = (ColorizerStyleType.Custom, null);
            return false;
        }

        /// <summary>
        /// Settings that match no default report Custom.
        /// </summary>
        public static ColorizerStyleType GetColorizerStyleType(this StopColorSettings s) => s.IsDefault(out var tuple) ? tuple.type : ColorizerStyleType.Custom;
    }
}
