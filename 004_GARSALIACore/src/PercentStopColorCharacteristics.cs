/*
 * Holds two mutable values describing a color scale's percentage stops: a style and a stop count.
 * Each setter raises PropertyChanged only when the value actually changes. Create derives an
 * instance from StopColorSettings, choosing Discrete only when every stop is a
 * DiscretePercentStopColor. Equality and hashing use both values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GARSALIA.Core  {
    public class PercentStopColorCharacteristics : System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// Template for the parameterless constructor, so a new instance starts as Discrete with 0
        /// stops.
        /// </summary>
        private static readonly PercentStopColorCharacteristics Default =
            new PercentStopColorCharacteristics(PercentStopsColorStyle.Discrete, 0);
        public PercentStopColorCharacteristics(PercentStopColorCharacteristics s)
            : this(s.PercentStopsColorStyle, s.NumberOfStops) {
        }

        /// <summary>
        /// Assigns through the setters, but no handler can be subscribed yet, so no events fire
        /// here.
        /// </summary>
        private PercentStopColorCharacteristics(PercentStopsColorStyle s, int numberOfStops) {
            this.PercentStopsColorStyle = s;
            NumberOfStops = numberOfStops;
        }

        public PercentStopColorCharacteristics() : this(Default) {
        }
        private PercentStopsColorStyle _percentStopsColorStyle;
        public PercentStopsColorStyle PercentStopsColorStyle {
            get => _percentStopsColorStyle;
            set {
                // Skipping equal values keeps listeners from getting events for no-op assignments.
                if (value == _percentStopsColorStyle) return;
                _percentStopsColorStyle = value;
                OnPropertyChanged();
            }
        }

        public int NumberOfStops {
            get => _numberOfStops;
            set {
                if (value == _numberOfStops) return;
                _numberOfStops = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Every constructor chains to the private one, which overwrites this initial 2.
        /// </summary>
        private int _numberOfStops = 2;

        public static PercentStopColorCharacteristics Create(StopColorSettings stopColorSettings) {
            // A null PercentStops is treated as an empty list.
            List<IPercentStopColor> list = (stopColorSettings.PercentStops?.ToList() ?? new List<IPercentStopColor>());
            int count = list.Count;
            PercentStopsColorStyle percentStopColorStyle = PercentStopsColorStyle.Continuous;
            // An empty list gives 0 == 0 and so Discrete; three stops with two discrete gives 2 !=
            // 3 and so Continuous.
            if (list.OfType<DiscretePercentStopColor>().Count() == count)
                percentStopColorStyle = PercentStopsColorStyle.Discrete;
            return new PercentStopColorCharacteristics() { NumberOfStops = count, PercentStopsColorStyle = percentStopColorStyle };
        }

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string? propertyName = null) {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        private bool Equals(PercentStopColorCharacteristics other) {
            return _percentStopsColorStyle == other._percentStopsColorStyle && _numberOfStops == other._numberOfStops;
        }

        public override bool Equals(object? obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact runtime type, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((PercentStopColorCharacteristics)obj);
        }

        public override int GetHashCode() {
            // Combines the same two fields Equals compares, so equal instances hash alike;
            // changing either value changes the hash.
            return HashCode.Combine((int)_percentStopsColorStyle, _numberOfStops);
        }
    }
}
