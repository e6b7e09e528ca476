/*
 * Pairs colour settings with value settings as one storable settings profile, and reports their
 * replacement as PropertyChanged events. A single factory default is built once, from the
 * TolerancedGoNoGo colour style and the default value settings. CreateDefault and the
 * parameterless constructor build new instances from that default. Apply takes another profile: it
 * adopts that profile's colour settings object, copies its value settings into the existing
 * instance, then may swap in other colour settings through IsDefault. Serialization writes and
 * reads the colour settings before the value settings.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using GARSALIA.Core.Interfaces;

namespace GARSALIA.Core {
    [Blur("ColorizerSettings", 1)]
    public class DynamicColorizerSettings : ISettingsProfile, IBlurSerializable, INotifyPropertyChanged {
        StopColorSettings _stopColorSettings;
        StopValueSettings _stopValueSettings;

        public StopColorSettings StopColorSettings {
            get => _stopColorSettings;
            set {
                _stopColorSettings = value;
                OnPropertyChanged(nameof(StopColorSettings));
            }
        }
        
        public StopValueSettings StopValueSettings {
            get => _stopValueSettings;
            // The setter is private and init-only, so only constructors set this value. The Equals
            // check skips the event when an equal value is given.
            private init {
                if (Equals(value, _stopValueSettings)) return;
                _stopValueSettings = value;
                OnPropertyChanged(nameof(StopValueSettings));
            }
        }
        public DynamicColorizerSettings(StopColorSettings stopColorSettings, StopValueSettings stopValueSettings) {
            StopColorSettings = stopColorSettings;
            StopValueSettings = stopValueSettings;
        }


        /// <summary>
        /// Builds the new instance from MakeCopy of both parts of the source.
        /// </summary>
        public DynamicColorizerSettings(DynamicColorizerSettings s) : this(s.StopColorSettings.MakeCopy(), s.StopValueSettings.MakeCopy()) {
        }


        public DynamicColorizerSettings() : this(CreateDefault()) {
        }


        public static DynamicColorizerSettings CreateDefault() {
            // Passes the shared default through the copy constructor, so callers receive a new
            // instance and never the shared default itself.
            return new DynamicColorizerSettings(_factoryDefault);
        }


        // ReSharper disable once UnusedMember.Local
        protected DynamicColorizerSettings(BlurSerializer s) : this((StopColorSettings)s.ReadObject(), (StopValueSettings)s.ReadObject()) {
        }

        public void Serialize(BlurSerializer s) {
            s.Write(StopColorSettings);
            s.Write(StopValueSettings);
        }
        
        static DynamicColorizerSettings CreateDefaultInstance() {
            var stopColorSettings = StopColorSettingsFactory.GetStyleFromStyleType(ColorizerStyleType.TolerancedGoNoGo);
            var stopValueSettings = StopValueSettings.CreateDefault();
            return new DynamicColorizerSettings(stopColorSettings, stopValueSettings);
        }

        /// <summary>
        /// Built once and shared by CreateDefault and FactoryDefaults.
        /// </summary>
        static readonly DynamicColorizerSettings _factoryDefault = CreateDefaultInstance();

        public ISettingsProfile FactoryDefaults {
            get {
                // this method of cloning is used because we want to preserve the existing colors so the profile selection priority 
                // does not switch the custom mode
                var result = _factoryDefault;
                var newStopColorSettings = result.StopColorSettings.MakeCopy(); 
                var copy = result.MakeCopy();
                // The copy's colour settings are a copy of the shared default's too, so editing
                // them leaves the factory default alone.
                copy.StopColorSettings = newStopColorSettings;
                return copy;
            }
        }

        public void Apply(ISettingsProfile value) {
            if (value is DynamicColorizerSettings s) {
                // Takes the profile's colour settings object itself, so this instance and the
                // profile then hold the same reference.
                _stopColorSettings = s.StopColorSettings;
                // Value settings are copied into the existing instance rather than replaced. This
                // keeps that object, its subscriptions and its listeners in place.
                _stopValueSettings.Set(s.StopValueSettings);


                // check for default color values and make them use the current style; a copy of
                // the stock style, so that later colour edits leave the stock style alone
                if(_stopColorSettings.IsDefault(out var settings))
                    _stopColorSettings = settings.Item2.MakeCopy();
                
                // Both events are raised by hand, because the fields above were assigned directly
                // and so skipped the setters.
                OnPropertyChanged(nameof(StopColorSettings));
                OnPropertyChanged(nameof(StopValueSettings));
            }
        }


        public void ApplyActiveProfileFromRepository(ISettingsRepository repository) {
            var profile = repository.GetActiveProfile<DynamicColorizerSettings>();
            Apply(profile);
        }


        public bool IsProfileEqual(ISettingsProfile value) {
            // Any profile that isn't a DynamicColorizerSettings, including null, is reported as
            // not equal.
            return value is DynamicColorizerSettings s && Equals(s);
        }

        // ReSharper disable once UnusedMember.Local
        bool Equals(DynamicColorizerSettings other) {
            // Colours are compared through ColorsAreEqual rather than StopColorSettings.Equals.
            // The value settings use StopValueSettings.Equals, which compares all three of its
            // parts.
            if(!_stopColorSettings.ColorsAreEqual(other.StopColorSettings))
                return false;
            
            return Equals(_stopValueSettings, other._stopValueSettings);
        }

        public override bool Equals(object obj) {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((DynamicColorizerSettings)obj);
        }
        

        /// <summary>
        /// Hashes the stop colours by ARGB, as Equals compares them.
        /// </summary>
        public override int GetHashCode() {
            var hash = new HashCode();
            foreach (var stop in _stopColorSettings.GetStopsAscendingOrder()) {
                hash.Add(stop.Above.ToArgb());
                hash.Add(stop.Below.ToArgb());
            }
            return hash.ToHashCode();
        }


        public event PropertyChangedEventHandler PropertyChanged;
        
        [NotifyPropertyChangedInvocator]
        // ReSharper disable once UnusedMember.Local
        void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
