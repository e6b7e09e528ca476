/*
 * Keeps an editable list of color stops in ascending value order and raises events when it
 * changes. Add inserts each stop at its sorted position. Every add, remove or apply rebuilds the
 * property-change subscriptions for the current stops and then raises StopsChanged. A change to a
 * stop's color raises ColorChanged, and a change to a stop's Value raises StopsChanged. GetStops
 * hands the list to a FixedColorStops for color lookups.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

namespace GARSALIA.Core
{
    [Blur("FixedColorizerSettings")]
    public class FixedColorizerSettings :IColorizer, IBlurSerializable

    {
        private IDisposable _observeStopChanged;
        private IDisposable _observeColorsChanged;

        public List<WorkingColorStop> FixedStopsAscendingColorStops { get; }

        public FixedColorizerSettings(List<WorkingColorStop> stopsDescendingOrder)
        {
            FixedStopsAscendingColorStops = new List<WorkingColorStop>();
            stopsDescendingOrder.ForEach(Add);
            SubscribeToStopChangedEvent();

        }

        void SubscribeToStopChangedEvent()
        {
            // The previous subscriptions are disposed first so that repeated calls don't stack
            // subscriptions.
            _observeColorsChanged?.Dispose();
            _observeStopChanged?.Dispose();
            _observeColorsChanged = FixedStopsAscendingColorStops.Select(stop => stop.StopColor).ObserveAnyPropertyChanged().Subscribe(_ =>OnColorChanged());
            // Only changes to Value raise StopsChanged. Other property changes on a stop are
            // filtered out.
            _observeStopChanged = FixedStopsAscendingColorStops.ObserveAnyPropertyChanged().Where(prop => prop.EventArgs.PropertyName == nameof(WorkingColorStop.Value))  .Subscribe(_ => OnStopsChanged());
        }

        /// <summary>
        /// Stops read back go through the main constructor, so they are re-sorted and subscribed
        /// like any others.
        /// </summary>
        protected FixedColorizerSettings(BlurSerializer s) : this(s.ReadObjectList<WorkingColorStop>()) { }
        /// <summary>
        /// Copies each stop with MakeCopy so that the new settings observe their own stop objects,
        /// not the source's.
        /// </summary>
        public FixedColorizerSettings(FixedColorizerSettings fcs) : this(fcs.FixedStopsAscendingColorStops.Select(f => f.MakeCopy()).ToList()) { }

        public void Serialize(BlurSerializer s) => s.WriteObjects(FixedStopsAscendingColorStops);

        public void Apply(FixedColorizerSettings s)
        {
            FixedStopsAscendingColorStops.Clear();
            foreach (WorkingColorStop stop in s.FixedStopsAscendingColorStops.ToList()) FixedStopsAscendingColorStops.Add(stop.MakeCopy());
            OnStopsModified();
        }

        public static FixedColorizerSettings CreateDefault() => new FixedColorizerSettings(new List<WorkingColorStop>()
        {
            new WorkingColorStop(new EndStopColor(Color.Blue), -0.1),
            new WorkingColorStop(new StopColor(StopColor.SolidColor(Color.Green)), 0),
            new WorkingColorStop(new EndStopColor(Color.Red), 0.1)
        });


        public event EventHandler ColorChanged;
        void OnColorChanged()
        {
            ColorChanged?.Invoke(this, EventArgs.Empty);
        }


        public void Add(WorkingColorStop stop)
        {
            // Inserts before the first stop with a larger value, so a stop with an equal value
            // goes after the existing ones. For stops at -0.1, 0 and 0.1, adding 0 lands at index
            // 2.
            for (int i = 0; i < FixedStopsAscendingColorStops.Count; i++)
            {
                if (stop.Value < FixedStopsAscendingColorStops[i].Value)
                {
                    FixedStopsAscendingColorStops.Insert(i, stop);
                    OnStopsModified();
                    return;
                }
            }

            FixedStopsAscendingColorStops.Add(stop);
            OnStopsModified();
        }

        public void Remove(WorkingColorStop stop)
        {
            FixedStopsAscendingColorStops.Remove(stop);
            // StopsChanged is raised even when the stop wasn't in the list.
            OnStopsModified();
        }


        private void OnStopsModified()
        {
            SubscribeToStopChangedEvent();
            OnStopsChanged();
        }

        public IHaveColorStops GetStops() => new FixedColorStops(FixedStopsAscendingColorStops);

        /// <summary>
        /// Proposes a stop halfway between the matching stop and the stop just below it, and
        /// reports the value limits around that position.
        /// </summary>
        public bool CanCreateStopBelow(WorkingColorStop currentCopy, out WorkingColorStop newStop, out double? stopValueUpperConstraint, out double? stopValueLowerConstraint)
        {
            newStop = null;
            stopValueLowerConstraint = double.MinValue;
            stopValueUpperConstraint = double.MaxValue;
            List<WorkingColorStop> sortedStops = FixedStopsAscendingColorStops.ToList();
            // Matching is by value and color, so a copy of a list stop is found. With no match,
            // the method returns false with the default limits.
            WorkingColorStop item = sortedStops.FirstOrDefault(s => WorkingColorStop.ValueStopColorComparer.Equals(s, currentCopy));
            int indexStop = sortedStops.IndexOf(item);
            if (indexStop == -1) return false;
            int nextStopIndex = indexStop + 1;
            // The upper limit is set before the first-stop check, so it is still reported when
            // false is returned for the lowest stop.
            if (nextStopIndex <= sortedStops.Count - 1) stopValueUpperConstraint = sortedStops[nextStopIndex].Value;
            if (indexStop <= 0) return false;
            int lowerStopIndex = indexStop - 1;
            WorkingColorStop lowerStop = sortedStops[lowerStopIndex];
            double stopStart = lowerStop.Value;
            double stopEnd = item.Value;
            double range = Math.Abs(stopEnd - stopStart);
            // For a lower stop at 0 and a matching stop at 0.1, range is 0.1 and the new stop sits
            // at 0.05.
            double halfWay = stopStart + range / 2;
            IReadOnlyList<IPercentStopColor> stop2StopColor =
                PercentStopsBuilder.Build(item.StopColor.Below, lowerStop.StopColor.Above, 1,
                    PercentStopsColorStyle.Continuous);
            // Takes Above and Below from the first result that PercentStopsBuilder produces for
            // the matching stop's Below color and the lower stop's Above color.
            var newStopColor = new StopColor(stop2StopColor[0].Above, stop2StopColor[0].Below);
            stopValueLowerConstraint = stopStart;
            newStop = new WorkingColorStop(newStopColor, halfWay);
            return true;
        }

        bool Equals(FixedColorizerSettings other)
        {
            return FixedStopsAscendingColorStops.SequenceEqual(other.FixedStopsAscendingColorStops, WorkingColorStop.ValueStopColorComparer);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((FixedColorizerSettings)obj);
        }

        public override int GetHashCode()
        {
            var hash = new HashCode();
            FixedStopsAscendingColorStops?.ForEach(hash.Add);
            return hash.ToHashCode();
        }

        public event EventHandler StopsChanged;

        void OnStopsChanged()
        {
            StopsChanged?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
            _observeStopChanged?.Dispose();
            _observeColorsChanged?.Dispose();
        }
    }
}
