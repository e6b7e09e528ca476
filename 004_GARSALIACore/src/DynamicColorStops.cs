/*
 * Holds up to six fixed color stops (high and low limit, warning and tolerance) plus optional
 * percent stops, each of which may be null. Color and range queries sort the stops into ascending
 * order on every call and hand them to WorkingColorStopExtensions. AddPercentStops turns
 * percent-of-range stops into stops with absolute values, spread between one high bound and one
 * low bound, so at least one stop on each side must already be set. Equality compares all seven
 * slots. The IStops<IStopColor, IPercentStopColor> view exposes only each stop's color, read from
 * a freshly built StopColors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using JetBrains.Annotations;

namespace GARSALIA.Core
{
    /// <summary>
    /// Concrete, complete collection of the six different color stops required to generate dynamic colors
    /// </summary>
    public class DynamicColorStops : IDynamicColorStops, IStops<WorkingColorStop, WorkingColorStop>, IHaveColorStops, IGetColors, IStopColors, IStops<IStopColor, IPercentStopColor>
    {
        [CanBeNull]
        public WorkingColorStop HighLimit { get; init; }

        [CanBeNull]
        public WorkingColorStop HighWarning { get; init; }

        [CanBeNull]
        public WorkingColorStop HighTolerance { get; init; }
        [CanBeNull]
        public List<WorkingColorStop> PercentStops { get; set; }

        [CanBeNull]
        public WorkingColorStop LowTolerance { get; init; }

        [CanBeNull]
        public WorkingColorStop LowWarning { get; init; }

        [CanBeNull]
        public WorkingColorStop LowLimit { get; init; }
        
        
        /// <summary>
        /// The list is rebuilt on each call, so GetColor, GetColors and GetValueRange see the
        /// current stops, including PercentStops assigned later by AddPercentStops.
        /// </summary>
        public List<WorkingColorStop> GetStopsAscendingOrder() => this.GetStopsAscendingOrder<WorkingColorStop, WorkingColorStop>();

        public Color GetColor(double val)
        {
            var asc = GetStopsAscendingOrder();
            return WorkingColorStopExtensions.GetColor(asc, val);
        }
        public List<Color> GetColors(IReadOnlyList<double> values, int fromIndex=0)
        {
            var asc = GetStopsAscendingOrder();
            return WorkingColorStopExtensions.GetColors(asc, values, fromIndex);
        }

        public double GetValueRange()
        {
            var asc = GetStopsAscendingOrder();
            return asc.GetValueRange();
        }
        
        /// <summary>
        /// Add percent stops to the rest of the required stops
        /// </summary>
        /// <param name="percentStops"></param>
        public void AddPercentStops(List<IPercentStopColor> percentStops)
        {
            // A null or empty list leaves PercentStops untouched, and so does a missing high or
            // low bound, which is checked next.
            if (percentStops==null || !percentStops.Any())
                return;
            if (HasUpperBound(out var highBound) && HasLowerBound(out var lowBound))
            {
                // Any earlier percent stops are replaced, not merged.
                PercentStops = new List<WorkingColorStop>();
                
                var bounds = PercentStopBounds.Create(lowBound.Value, highBound.Value);
                // This is the width of the percent region; for example, bounds at 10 and 90 give
                // 80. A bound at an infinite value makes the width infinite, and then no stop
                // value can be placed, so the method throws.
                var percentRegion = Math.Abs(bounds.Lower - bounds.Upper);
                if (double.IsInfinity(percentRegion))
                    throw new InvalidOperationException("Need to have valid range to determine percent stop value!");
                foreach (var percentStop in percentStops)
                {
                    // Offsets are measured from bounds.Lower. With Lower at 10, a width of 80 and
                    // a 25 percent stop, 0.25 × 80 = 20, which gives a stop value of 30.
                    var offsetValue = percentStop.GetPercentOfRange(percentRegion);
                    var valueForStop = bounds.Lower + offsetValue;
                    System.Diagnostics.Debug.Assert(valueForStop <= bounds.Upper);
                    var newStop = new WorkingColorStop(percentStop, valueForStop);
                    PercentStops.Add(newStop);
                }
            }
        }

        private bool HasUpperBound(out WorkingColorStop upperBoundOfPercentRegion)
        {
            // The warning stop is preferred, then tolerance, then limit, as the top of the region
            // that the percent stops are spread over; the lower bound below follows the same
            // order.
            upperBoundOfPercentRegion = HighWarning ?? HighTolerance ?? HighLimit;
            return upperBoundOfPercentRegion != null;
        }
        private bool HasLowerBound(out WorkingColorStop lowerBoundOfPercentRegion)
        {
            lowerBoundOfPercentRegion = LowWarning ?? LowTolerance ?? LowLimit;
            return lowerBoundOfPercentRegion != null;
        }

        private bool PercentStopsAreEqual(DynamicColorStops other)
        {
            // A null list equals only another null list; otherwise both lists must match element
            // by element, in order.
            if (PercentStops==null)
                return other.PercentStops == null;
            return other.PercentStops != null && PercentStops.SequenceEqual(other.PercentStops);
        }

        private bool Equals(DynamicColorStops other)
        {
            // Each fixed stop is compared through the static object.Equals, so two nulls match and
            // a null never matches a stop that is set.
            return Equals(HighLimit, other.HighLimit) 
                   && Equals(HighWarning, other.HighWarning) 
                   && Equals(HighTolerance, other.HighTolerance) 
                   && PercentStopsAreEqual(other) 
                   && Equals(LowTolerance, other.LowTolerance) 
                   && Equals(LowWarning, other.LowWarning) 
                   && Equals(LowLimit, other.LowLimit);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The runtime types must match exactly, so an instance of a subclass never equals a
            // base instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((DynamicColorStops)obj);
        }

        public override int GetHashCode()
        {
            // PercentStops is left out of the hash, but equal instances still hash alike, because
            // all six fixed stops take part in equality.
            return HashCode.Combine(HighLimit, HighWarning, HighTolerance, LowTolerance, LowWarning, LowLimit);
        }

        private IStopColors StopColors
        {
            get
            {
                // A new StopColors is built on every access from the stops' colors. Percent
                // entries whose StopColor is not an IPercentStopColor are dropped by OfType.
                var stopColors = new StopColors
                {
                    HighLimit = HighLimit?.StopColor,
                    HighTolerance = HighTolerance?.StopColor,
                    HighWarning = HighWarning?.StopColor,
                    PercentStops = PercentStops?.Select(p => p.StopColor).OfType<IPercentStopColor>().ToList(),
                    LowWarning = LowWarning?.StopColor,
                    LowTolerance = LowTolerance?.StopColor,
                    LowLimit = LowLimit?.StopColor
                };
                return stopColors;
            }
        }

        /// <summary>
        /// Each of these explicit members builds a whole new StopColors just to read one slot from
        /// it.
        /// </summary>
        IStopColor IStops<IStopColor, IPercentStopColor>.HighWarning => StopColors.HighWarning;
        IStopColor IStops<IStopColor, IPercentStopColor>.HighTolerance => StopColors.HighTolerance;

        List<IPercentStopColor> IStops<IStopColor, IPercentStopColor>.PercentStops => StopColors.PercentStops;
        IStopColor IStops<IStopColor, IPercentStopColor>.LowTolerance => StopColors.LowTolerance;

        IStopColor IStops<IStopColor, IPercentStopColor>.LowWarning => StopColors.LowWarning;

        IStopColor IStops<IStopColor, IPercentStopColor>.LowLimit => StopColors.LowLimit;

        IStopColor IStops<IStopColor, IPercentStopColor>.HighLimit => StopColors.HighLimit;
    }
}
