/*
 * Groups the high limit, low limit and warning settings, and forwards a change in any of them as a
 * PropertyChanged event named after that part. The main constructor subscribes to all three parts,
 * and Dispose ends those subscriptions. Set copies values part by part into the existing objects,
 * so the subscriptions keep watching the same instances. Equality and the hash code both use the
 * three parts. Serialization writes and reads them in the order high, low, warning.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace GARSALIA.Core {
    [Blur("StopValueSettings")]
    public class StopValueSettings : INotifyPropertyChanged, IDisposable, IBlurSerializable {
        /// <summary>
        /// Created once in SubscribeToChanges and disposed by UnsubscribeToChanges.
        /// </summary>
        IDisposable _observeHighLimitSettings;
        IDisposable _observeLowLimitSettings;
        IDisposable _observeWarningSettings;
        
        public HighLimitStopValueSettings HighLimitSettings { get; init; }
        public LowLimitStopValueSettings LowLimitSettings { get; init; }
        public WarningStopValueSettings WarningSettings { get; init; }


        public StopValueSettings(HighLimitStopValueSettings h, LowLimitStopValueSettings l, WarningStopValueSettings w) {
            HighLimitSettings = h;
            LowLimitSettings = l;
            WarningSettings = w;
            // Runs after all three properties are assigned, since SubscribeToChanges reads each of
            // them.
            SubscribeToChanges();
        }


        /// <summary>
        /// Copies each part with MakeCopy; the main constructor then subscribes to the copies, not
        /// to the source's parts.
        /// </summary>
        public StopValueSettings(StopValueSettings s) : this(s.HighLimitSettings.MakeCopy(), s.LowLimitSettings.MakeCopy(), s.WarningSettings.MakeCopy()) {
        }
        
        // ReSharper disable once UnusedMember.Local
        protected StopValueSettings(BlurSerializer s) : this((HighLimitStopValueSettings)s.ReadObject(),(LowLimitStopValueSettings)s.ReadObject(), (WarningStopValueSettings)s.ReadObject()) {
        }


        public static StopValueSettings CreateDefault() {
            // Defaults: a high limit of 0.001 and a low limit of -0.001, both with
            // PercentOfTolerance behaviour, and warning offsets of 0.002 above and below.
            return new StopValueSettings(new HighLimitStopValueSettings { UserSpecifiedValue = 0.001, Behavior = StopLimitValueBehavior.PercentOfTolerance, },
                new LowLimitStopValueSettings { UserSpecifiedValue = -0.001, Behavior = StopLimitValueBehavior.PercentOfTolerance, }, new WarningStopValueSettings { UpperOffset = 0.002, LowerOffset = 0.002, });
        }

        /// <summary>
        /// Copies values into the existing parts rather than replacing them. The subscriptions made
        /// at construction therefore keep forwarding changes, and the init-only properties are left
        /// untouched.
        /// </summary>
        public void Set(StopValueSettings s) {
            HighLimitSettings.Set(s.HighLimitSettings);
            LowLimitSettings.Set(s.LowLimitSettings);
            WarningSettings.Set(s.WarningSettings);
        }

        public void Serialize(BlurSerializer s) {
            s.Write(HighLimitSettings);
            s.Write(LowLimitSettings);
            s.Write(WarningSettings);
        }


        void SubscribeToChanges() {
            // A change inside a part raises this object's event under that part's property name,
            // such as HighLimitSettings.
            _observeHighLimitSettings = HighLimitSettings.ObservePropertyChanged()
                                                         .Subscribe(_ => OnPropertyChanged(nameof(HighLimitSettings)));


            _observeLowLimitSettings = LowLimitSettings.ObservePropertyChanged()
                                                       .Subscribe(_ => OnPropertyChanged(nameof(LowLimitSettings)));


            // this will cause the UI to update for in the row of limits
            _observeWarningSettings = WarningSettings.ObservePropertyChanged()
                                                     .Subscribe(_ => OnPropertyChanged(nameof(WarningSettings)));
        }


        void UnsubscribeToChanges() {
            _observeHighLimitSettings?.Dispose();
            _observeLowLimitSettings?.Dispose();
            _observeWarningSettings?.Dispose();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }


        public void Dispose() {
            UnsubscribeToChanges();
        }

        // ReSharper disable once UnusedMember.Local
        bool Equals(StopValueSettings other) => Equals(HighLimitSettings, other.HighLimitSettings) && Equals(LowLimitSettings, other.LowLimitSettings) && Equals(WarningSettings, other.WarningSettings);


        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((StopValueSettings)obj);
        }


        /// <summary>
        /// Combines the same three parts that Equals compares, so equal instances hash alike as
        /// long as each part's hash agrees with its own Equals.
        /// </summary>
        public override int GetHashCode() {
            return HashCode.Combine(HighLimitSettings, LowLimitSettings, WarningSettings);
        }


        public override string ToString() {
            return $"{nameof(HighLimitSettings)}: {HighLimitSettings}, {nameof(LowLimitSettings)}: {LowLimitSettings}, {nameof(WarningSettings)}: {WarningSettings}";
        }
    }
}
