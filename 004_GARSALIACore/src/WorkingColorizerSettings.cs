/*
 * Holds the choice between dynamic and fixed stop creation, plus one settings object for each
 * method, so switching CreationMethod keeps both configurations. CreateDefault and FactoryDefaults
 * start from one shared static default instead of rebuilding it. Apply and
 * ApplyActiveProfileFromRepository update the nested objects in place. Serialize and the protected
 * constructor use one fixed field order, and DeserializationHelper turns older stored shapes into
 * this type.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;
using GARSALIA.Core.Interfaces;

namespace GARSALIA.Core {
    [Blur("WorkingColorizerSettings")]
    public class WorkingColorizerSettings : INotifyPropertyChanged, ISettingsProfile, IBlurSerializable {
        /// <summary>
        /// Built once on first use of the type and read here only through the copy constructor or
        /// MakeCopy, never handed out directly.
        /// </summary>
        private static readonly WorkingColorizerSettings _factoryDefault = CreateDefaultInstance();

        private StopCreationMethod _creationMethod;

        public WorkingColorizerSettings(
            StopCreationMethod creationMethod,
            DynamicColorizerSettings dynamicColorizerSettings,
            FixedColorizerSettings fixedColorizerSettings) {
            _creationMethod = creationMethod;
            DynamicColorizerSettings = dynamicColorizerSettings;
            FixedColorizerSettings = fixedColorizerSettings;
        }

        /// <summary>
        /// Passes the MakeCopy results of both nested settings rather than the original references
        /// held by wcs.
        /// </summary>
        public WorkingColorizerSettings(WorkingColorizerSettings wcs) :
            this(
                wcs.CreationMethod,
                wcs.DynamicColorizerSettings.MakeCopy(),
                wcs.FixedColorizerSettings.MakeCopy()) {
        }

        public StopCreationMethod CreationMethod {
            get => _creationMethod;
            set {
                if (value == _creationMethod) return;
                _creationMethod = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The private setter is only used by the constructor, so Apply updates this object in
        /// place instead of replacing it, and references others hold stay current.
        /// </summary>
        public DynamicColorizerSettings DynamicColorizerSettings { get; private set; }

        public FixedColorizerSettings FixedColorizerSettings { get; private set; }

        /// <summary>
        /// Goes through the copy constructor, so the returned instance is never the shared default
        /// itself.
        /// </summary>
        public static WorkingColorizerSettings CreateDefault() => new WorkingColorizerSettings(_factoryDefault);

        /// <summary>
        /// Keeps the given dynamic settings object as it is, forces the method to Dynamic and gives
        /// the fixed part defaults.
        /// </summary>
        public static WorkingColorizerSettings CreateUsingDynamicSettings(DynamicColorizerSettings settings) =>
            new WorkingColorizerSettings(StopCreationMethod.Dynamic, settings, FixedColorizerSettings.CreateDefault());

        public WorkingColorizerSettings() : this(
            StopCreationMethod.Dynamic,
            DynamicColorizerSettings.CreateDefault(),
            FixedColorizerSettings.CreateDefault()) {}

        /// <summary>
        /// Reads the creation method, then the dynamic settings, then the fixed settings, which is
        /// the order Serialize writes; changing either side alone would misread stored data.
        /// </summary>
        protected WorkingColorizerSettings(BlurSerializer s) : this(
            s.Read<StopCreationMethod>(),
            (DynamicColorizerSettings) s.ReadObject(),
            (FixedColorizerSettings) s.ReadObject()) {}

        public void Serialize(BlurSerializer s) {
            s.Write(CreationMethod);
            s.Write(DynamicColorizerSettings);
            s.Write(FixedColorizerSettings);
        }

        private static WorkingColorizerSettings CreateDefaultInstance() {
            var dynamicColorizerSettings = DynamicColorizerSettings.CreateDefault();
            var fixedColorizerSettings = FixedColorizerSettings.CreateDefault();
            return new WorkingColorizerSettings(
                StopCreationMethod.Dynamic,
                dynamicColorizerSettings,
                fixedColorizerSettings);
        }

        /// <summary>
        /// Starts from a copy of the shared default but swaps in the dynamic part's own
        /// FactoryDefaults result; the creation method is always Dynamic.
        /// </summary>
        public ISettingsProfile FactoryDefaults {
            get {
                var defaults = _factoryDefault.MakeCopy();
                var dyn = (DynamicColorizerSettings) defaults.DynamicColorizerSettings.FactoryDefaults;
                return new WorkingColorizerSettings(StopCreationMethod.Dynamic, dyn, defaults.FixedColorizerSettings);
            }
        }

        /// <summary>
        /// Profiles of any other type, and null, are ignored without error. Nested settings are
        /// updated before CreationMethod, so a listener reacting to a CreationMethod change already
        /// sees both nested objects updated.
        /// </summary>
        public void Apply(ISettingsProfile value) {
            if (value is WorkingColorizerSettings s) {
                DynamicColorizerSettings.Apply(s.DynamicColorizerSettings);
                FixedColorizerSettings.Apply(s.FixedColorizerSettings);
                CreationMethod = s.CreationMethod;
            }
        }

        /// <summary>
        /// A null from the repository fails the type test in Apply and changes nothing.
        /// </summary>
        public void ApplyActiveProfileFromRepository(ISettingsRepository repository) {
            var settings = repository.GetActiveProfile<WorkingColorizerSettings>();
            Apply(settings);
        }

        public bool IsProfileEqual(ISettingsProfile value) {
            return value is WorkingColorizerSettings s && Equals(s);
        }

        /// <summary>
        /// The two-argument Equals is the static object.Equals, so two null nested parts count as
        /// equal, and a null against a non-null part does not.
        /// </summary>
        private bool Equals(WorkingColorizerSettings other) {
            return _creationMethod == other._creationMethod &&
                   Equals(DynamicColorizerSettings, other.DynamicColorizerSettings) &&
                   Equals(FixedColorizerSettings, other.FixedColorizerSettings);
        }

        /// <summary>
        /// Requires the exact same runtime type, so a derived-class instance never equals a base
        /// instance, even with the same values.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((WorkingColorizerSettings) obj);
        }

        /// <summary>
        /// Combines the same three values that Equals compares. Because they can change, a hash
        /// taken before an Apply may differ afterwards.
        /// </summary>
        public override int GetHashCode() {
            return HashCode.Combine((int) _creationMethod, DynamicColorizerSettings, FixedColorizerSettings);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Chooses how to read one stored object by what kind of object was saved, and always
        /// yields WorkingColorizerSettings; the three shared instances differ only in the function
        /// they wrap.
        /// </summary>
        public class DeserializationHelper {
            public static DeserializationHelper ConvertFromLegacyColorizaterSettings =
                new DeserializationHelper(FromLegacyColorizerSettings);

            public static DeserializationHelper ConvertFromDynamicColorizerSettings =
                new DeserializationHelper(FromDynamicColorizerSettings);

            public static DeserializationHelper ConvertFromWorkingColorizerSettings =
                new DeserializationHelper(FromWorkingColorizerSettings);

            private readonly Func<BlurSerializer, WorkingColorizerSettings> _deserializeAndConvert;

            private DeserializationHelper(Func<BlurSerializer, WorkingColorizerSettings> deserializeAndConvert) {
                _deserializeAndConvert = deserializeAndConvert;
            }

            public WorkingColorizerSettings Deserialize(BlurSerializer s) => _deserializeAndConvert(s);

            /// <summary>
            /// Any value outside the enum's three members throws ArgumentOutOfRangeException.
            /// </summary>
            public static DeserializationHelper Create(TypeOfObjectSerialized typeOfObjectSerialized) {
                switch (typeOfObjectSerialized) {
                    case TypeOfObjectSerialized.LegacyColorizationBindable:
                        return ConvertFromLegacyColorizaterSettings;
                    case TypeOfObjectSerialized.DynamicColorizerSettings:
                        return ConvertFromDynamicColorizerSettings;
                    case TypeOfObjectSerialized.WorkingColorizerSettings:
                        return ConvertFromWorkingColorizerSettings;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(typeOfObjectSerialized), typeOfObjectSerialized,
                            null);
                }
            }

            /// <summary>
            /// Reads a ColorizationSettingsBindable and lets it convert itself to the current type.
            /// </summary>
            private static WorkingColorizerSettings FromLegacyColorizerSettings(BlurSerializer s) {
                var legacyColorizationSettings = (ColorizationSettingsBindable) s.ReadObject();
                return legacyColorizationSettings.ConvertToNewType();
            }

            /// <summary>
            /// Wraps stored dynamic-only settings as a Dynamic working profile with default fixed
            /// settings.
            /// </summary>
            private static WorkingColorizerSettings FromDynamicColorizerSettings(BlurSerializer s) {
                var dynamicColorizerSettings = (DynamicColorizerSettings) s.ReadObject();
                return CreateUsingDynamicSettings(dynamicColorizerSettings);
            }

            /// <summary>
            /// The stored object is already the current type and is only cast.
            /// </summary>
            private static WorkingColorizerSettings FromWorkingColorizerSettings(BlurSerializer s) =>
                (WorkingColorizerSettings) s.ReadObject();

            public enum TypeOfObjectSerialized {
                LegacyColorizationBindable,
                DynamicColorizerSettings,
                WorkingColorizerSettings
            }
        }
    }
}
