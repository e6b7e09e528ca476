/*
 * Keeps a current set of color stops, rebuilt from the values, the tolerance and the settings, and
 * replaces the Stops reference whenever the rebuilt set differs from it. Rebuilds are triggered by
 * SetValues, by SetTolerance, by tolerance change notifications, and by property changes on the
 * settings and on their nested stop value and stop color settings. The nested subscriptions are
 * renewed whenever the settings object itself reports a change. A rebuild that changes the stops
 * raises StopsChanged, while a color setting change that leaves the stops equal raises
 * ColorChanged instead. Dispose ends the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARSALIA.Core;
using GARSALIA.Core.Tolerance;

namespace GARSALIA.Core
{
    /// <summary>
    /// A colorizer that will generate new color stops based on parameters set at runtime. It will retain this
    /// information until said parameters change. It is thread-safe. Once an IDynamicColorStops has been passed to a
    /// client through GetStops, any future changed to the internal color stops will be done behind the scenes and not
    /// affect any color stops already distributed.
    /// </summary>
    public class DynamicColorizer : IColorizer, IDisposable
    {
        private IDisposable _observeChangesToStopValueSettings;
        private IDisposable _observeChangesToStopColorSettings;
        private IDisposable _observeChangesToSettings;
        public DynamicColorizerSettings Settings { get; }
        /// <summary>
        /// This placeholder stands until the constructor's first rebuild replaces it.
        /// </summary>
        public IDynamicColorStops Stops { get; private set; } = new InvalidColorStops();
        public DynamicColorizer(DynamicColorizerSettings settings)
        {
            // Settings must be assigned before subscribing, because the subscriptions read its
            // nested settings objects.
            Settings = settings; 
            SubscribeToSettingsChanges();
            StopsUpdated();
        }
        
        public DynamicColorizer(StopColorSettings stopColorSettings,
                                StopValueSettings stopValueSettings)
            :this(new DynamicColorizerSettings(stopColorSettings, stopValueSettings))
        {
            
        }

        public IHaveColorStops GetStops()
        {
            return Stops;
        }
        private void SubscribeToSettingsChanges()
        {
            _observeChangesToSettings?.Dispose();
            _observeChangesToSettings = Settings.ObservePropertyChanged()
                                                   .Subscribe(_ =>
                                                   {
                                                       // It resubscribes first, because a changed Settings
                                                       // property may have swapped out the nested settings
                                                       // objects that the older subscriptions still point
                                                       // to.
                                                       SubscribeToSettingsChanges();
                                                       OnStopColorsChanged();
                                                   });
            SubscribeToStopSettingsChanged();
        }
        private void SubscribeToStopSettingsChanged()
        {
            // The old subscriptions are disposed first, so repeated calls do not stack handlers on
            // the same objects or on stale ones.
            _observeChangesToStopValueSettings?.Dispose();
            _observeChangesToStopColorSettings?.Dispose();
            _observeChangesToStopValueSettings = Settings.StopValueSettings.ObservePropertyChanged()
                                                        .Subscribe(_ => StopsUpdated());
            var stopColorSettings = Settings.StopColorSettings;
            _observeChangesToStopColorSettings = stopColorSettings.ObservePropertyChanged()
                                                         .Subscribe(_ => OnStopColorsChanged());
        }
        private void OnStopColorsChanged()
        {
            var stopsUpdated = StopsUpdated();
            // When the rebuilt stops equal the current ones, no StopsChanged is raised, so
            // ColorChanged tells listeners that a color setting still changed.
            if (!stopsUpdated)
                OnColorChanged();
        }
        
        
        /// <summary>
        /// Set the values for the range of colorizing
        /// </summary>
        /// <param name="values"></param>
        public List<double> Values { get; private set; }
        public void SetValues(List<double> values)
        {
            // An equal sequence skips the rebuild, while a null on either side always leads to a
            // rebuild.
            if (Values != null && values != null && Values.SequenceEqual(values))
                return;

            Values = values;
            StopsUpdated();
        }
        
        /// <summary>
        /// Set the upper and lower tolerance for the colorizer.
        /// </summary>
        /// <param name="deviation"></param>
        public IToleranceDeviation Tolerance { get; private set; }

        private readonly object _evaluationLock = new object();
        private Action _unsubscribeToToleranceChanges;

        public void SetTolerance(IToleranceDeviation deviation)
        {
            // This skips the work when the current tolerance equals the new one; a null current
            // tolerance always proceeds.
            if (Tolerance?.Equals(deviation)==true)
                return;

            Tolerance = deviation;
            SubscribeToToleranceChanged(deviation);
            StopsUpdated();
        }
        private void SubscribeToToleranceChanged(IToleranceDeviation deviation)
        {
            _unsubscribeToToleranceChanges?.Invoke();
            // Only ISetToleranceDeviation instances can report changes, and each report triggers a
            // rebuild.
            if ((deviation is ISetToleranceDeviation iDeviation))
                iDeviation.SubscribeToChanges((_, _) => StopsUpdated(), out _unsubscribeToToleranceChanges);
        }

        
        private bool StopsUpdated()
        {
            // The lock stops concurrent rebuilds from interleaving the build, the compare and the
            // swap, and StopsChanged handlers run while it is still held.
            lock (_evaluationLock)
            {
                var stops = DynamicColorStopsBuilder.Create(Values,
                                                            Tolerance,
                                                            Settings.StopValueSettings,
                                                            Settings.StopColorSettings);
                if (Equals(Stops, stops))
                    return false;
                // Stops is replaced here, not mutated, so a stops object already returned by
                // GetStops keeps its contents.
                Stops = stops;
                OnStopsChanged();
                return true;
            }
        }

        public event EventHandler ColorChanged;

        private void OnColorChanged()
        {
            ColorChanged?.Invoke(this, EventArgs.Empty);
        }
        public event EventHandler StopsChanged;

        private void OnStopsChanged()
        {
            StopsChanged?.Invoke(this, EventArgs.Empty);
        }
        public void Dispose()
        {
            _observeChangesToSettings?.Dispose();
            _observeChangesToStopValueSettings?.Dispose();
            _observeChangesToStopColorSettings?.Dispose();
            _unsubscribeToToleranceChanges?.Invoke();
        }
    }
}
