/*
 * Holds a fixed list of color stops and answers color lookups for values by delegating to list
 * extension methods over that list. Equality compares the stops in order by value and color.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace GARSALIA.Core
{
    public class FixedColorStops: IHaveColorStops
    {
        /// <summary>
        /// The list is assumed to be in ascending value order. Nothing here sorts it, so callers
        /// must pass stops already in that order.
        /// </summary>
        private readonly List<WorkingColorStop> _fixedStopsAscendingOrder;

        public FixedColorStops(List<WorkingColorStop> fixedStopsAscendingOrder)
        {
            // Each input is rewrapped in a new WorkingColorStop built from its color and value,
            // rather than keeping the caller's stop objects.
            _fixedStopsAscendingOrder = fixedStopsAscendingOrder.Select(f => new WorkingColorStop(f.StopColor, f.Value))
                .ToList();
        }

        public Color GetColor(double val) => GetStopsAscendingOrder().GetColor(val);

        public List<Color> GetColors(IReadOnlyList<double> values, int fromIndex = 0) =>
            GetStopsAscendingOrder().GetColors(values, fromIndex);

        public List<WorkingColorStop> GetStopsAscendingOrder() => _fixedStopsAscendingOrder;

        public double GetValueRange() => GetStopsAscendingOrder().GetValueRange();

        bool Equals(FixedColorStops other)
        {
            return _fixedStopsAscendingOrder.SequenceEqual(other._fixedStopsAscendingOrder,WorkingColorStop.ValueStopColorComparer);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((FixedColorStops)obj);
        }

        public override int GetHashCode()
        {
            var hash = new HashCode();
            _fixedStopsAscendingOrder.ForEach(hash.Add);
            return hash.ToHashCode();
        }
    }
}
