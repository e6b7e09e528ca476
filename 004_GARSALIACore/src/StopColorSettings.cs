/*
 * Holds a colouring style and a set of stop colours, and turns any change to either into a
 * PropertyChanged event. Set stores the stop colours, links the discrete stops and subscribes to
 * every stop in ascending order, so each later stop edit is forwarded. Calling Set again disposes
 * the old subscriptions first. Constructors map a style type to a style, clone another instance,
 * or read the stop colours and then the style from a serializer, which is the order Serialize
 * writes them. Equality compares the style and the colours, and Dispose ends the stop
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;

namespace GARSALIA.Core {
    [Blur("StopColorSettings")]
    public class StopColorSettings : IStopColors, IStops<IStopColor, IPercentStopColor>, INotifyPropertyChanged, IDisposable, IBlurSerializable {
        ColorizationStyle _colorizationStyle;
        /// <summary>
        /// One subscription per stop, created by SubscribeToChanges; it is replaced as a whole on
        /// every Set.
        /// </summary>
        List<IDisposable> _changeObservers;
        StopColors _stopColors;

        public StopColorSettings(StopColors s, ColorizationStyle colorizationStyle) {
            _colorizationStyle = colorizationStyle;
            Set(s);
        }


        public StopColorSettings(StopColors s, ColorizerStyleType colorizerStyleType)
            : this(s, GetStyle(colorizerStyleType)) {
        }


        /// <summary>
        /// Maps each style type onto one of three styles. The plain and discrete types, such as
        /// Discrete16, become EvenlySpaced. The two toleranced types become Toleranced.
        /// GoNoGoWithWarning and Custom become TolerancedWithWarning. Any other value throws.
        /// </summary>
        static ColorizationStyle GetStyle(ColorizerStyleType styleType) {
            switch (styleType) {
                case ColorizerStyleType.None:
                case ColorizerStyleType.Continuous:
                case ColorizerStyleType.Discrete8:
                case ColorizerStyleType.Discrete16:
                case ColorizerStyleType.Discrete32:
                    return ColorizationStyle.EvenlySpaced;
                case ColorizerStyleType.TolerancedGoNoGo:
                case ColorizerStyleType.TolerancedContinuous:
                    return ColorizationStyle.Toleranced;
                case ColorizerStyleType.GoNoGoWithWarning:
                case ColorizerStyleType.Custom:
                    return ColorizationStyle.TolerancedWithWarning;
                default:
                    throw new ArgumentOutOfRangeException(nameof(styleType), styleType, null);
            }
        }
        public static StopColorSettings CreateCustom(StopColors s, ColorizationStyle style = ColorizationStyle.TolerancedWithWarning) {
            return new StopColorSettings(s, style);
        }
        public static StopColorSettings CreateCustom() {
            return CreateCustom(new StopColors());
        }
        
        

        /// <summary>
        /// Builds the clone through CreateCustom with CloneColors, then copies this instance's
        /// style over the TolerancedWithWarning start value. For a Toleranced source, the clone
        /// therefore ends as Toleranced.
        /// </summary>
        public StopColorSettings CloneForCustom() {
            var clone = CreateCustom(this.CloneColors(), ColorizationStyle.TolerancedWithWarning);
            clone.ColorizationStyle = ColorizationStyle;
            return clone;
        }


        /// <summary>
        /// Takes CloneColors of the source's colours and the same style; Set then subscribes the
        /// new instance to its own stops.
        /// </summary>
        public StopColorSettings(StopColorSettings s) : this(s._stopColors.CloneColors(), s._colorizationStyle) {
        }
        
        // ReSharper disable once UnusedMember.Local
        protected StopColorSettings(BlurSerializer s) : this((StopColors)s.ReadObject(), s.Read<ColorizationStyle>()) {
        }

        public void Serialize(BlurSerializer s) {
            s.Write(_stopColors);
            s.Write(_colorizationStyle);
        }
        
        public ColorizationStyle ColorizationStyle {
            get => _colorizationStyle;
            set {
                // Equal values return early, so listeners only hear of real changes.
                if (value == _colorizationStyle) return;
                _colorizationStyle = value;
                OnPropertyChanged();
            }
        }


        public void Set(StopColors s) {
            _stopColors = s;
            // The discrete stops are linked before any subscription exists. The event is raised
            // under the name Set rather than a property name.
            s.SetupDiscreteStopRelationships();
            OnPropertyChanged(nameof(Set));
            
            SubscribeToChanges();
        }


        void SubscribeToChanges() {
            var ascendingColors = this.GetStopsAscendingOrder();
            Debug.Assert(ascendingColors != null);
            
            // Old subscriptions are disposed first, so a replaced set of stops no longer raises
            // events on this object.
            _changeObservers?.ForEach(c=>c.Dispose());
            // Every stop change is reported under the same name, SubscribeToChanges, so listeners
            // can't tell which stop changed.
            _changeObservers = ascendingColors.Select(c => c.ObservePropertyChanged().Subscribe(_ => {
                OnPropertyChanged(nameof(SubscribeToChanges));
            })).ToList();
        }
        public IStopColor HighLimit => _stopColors.HighLimit;


        public IStopColor LowLimit => _stopColors.LowLimit;


        public IStopColor HighWarning => _stopColors.HighWarning;


        public IStopColor LowWarning => _stopColors.LowWarning;


        public IStopColor HighTolerance => _stopColors.HighTolerance;


        public IStopColor LowTolerance => _stopColors.LowTolerance;


        public List<IPercentStopColor> PercentStops => _stopColors.PercentStops;

        public void Dispose() {
            _changeObservers?.ForEach(c => c.Dispose());
        }

        // ReSharper disable once UnusedMember.Local
        bool Equals(StopColorSettings other) {
            return _colorizationStyle == other._colorizationStyle && _stopColors.ColorsAreEqual(other._stopColors);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // The types must match exactly, so an instance of a subclass is never equal to an
            // instance of this class.
            if (obj.GetType() != GetType()) return false;
            return Equals((StopColorSettings)obj);
        }


        /// <summary>
        /// Hashes only what GetColorizerStyleType returns for this instance, not the colours
        /// themselves.
        /// </summary>
        public override int GetHashCode() {
            return this.GetColorizerStyleType().GetHashCode();
        }


        public event PropertyChangedEventHandler PropertyChanged;
        void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString() {
            return this.GetColorizerStyleType().ToString();
        }
    }
}
