/*
 * Holds the common state of a stop-limit setting: a Behavior choice, a user-specified value and a
 * percent of tolerance that starts at 50. Derived classes supply the actual limit calculations,
 * from measured values or from a tolerance band. The three values are saved and loaded in one
 * fixed order and copied through setters that raise PropertyChanged only on a real change. Two
 * instances compare equal by value only when they have the same runtime type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GARSALIA.Core.Measurements;
using GARSALIA.OLD;

namespace GARSALIA.Core
{
    [Blur("LimitStopValueSettings")]
    public abstract class LimitStopValueSettings : IStopLimitValueSetting, IBlurSerializable, INotifyPropertyChanged
    {
        private StopLimitValueBehavior _behavior;
        private double _userDefinedValue;
        private double _percentOfTolerance = 50;

        public abstract double GetLimit(List<double> values);
        public abstract double Get3Sigma(List<double> values);
        public abstract double GetPercentOfTolerance(IToleranceDeviation deviation);

        protected LimitStopValueSettings() {}
        protected LimitStopValueSettings(LimitStopValueSettings s) { Set(s);}

        /// <summary>
        /// Reads in exactly the order Serialize writes; changing one order without the other
        /// corrupts loading of saved data.
        /// </summary>
        protected LimitStopValueSettings(BlurSerializer s)
        {
            Behavior = s.Read<StopLimitValueBehavior>();
            UserSpecifiedValue = s.ReadDouble();
            PercentOfTolerance = s.ReadDouble();
        }

        public void Serialize(BlurSerializer s)
        {
            s.Write(Behavior);
            s.Write(UserSpecifiedValue);
            s.Write(PercentOfTolerance);
        }

        public StopLimitValueBehavior Behavior
        {
            get { return _behavior; }
            set
            {
                if (value == _behavior) return;
                _behavior = value;
                OnPropertyChanged();
            }
        }

        public double UserSpecifiedValue
        {
            get { return _userDefinedValue; }
            set
            {
                // A value that IsEqualWithinTolerance judges equal to the stored one is ignored,
                // so it neither overwrites the field nor raises PropertyChanged.
                if(value.IsEqualWithinTolerance(_userDefinedValue)) return;
                _userDefinedValue = value;
                OnPropertyChanged();
            }
        }

        public double PercentOfTolerance
        {
            get { return _percentOfTolerance; }
            set
            {
                if(value.IsEqualWithinTolerance(_percentOfTolerance)) return;
                _percentOfTolerance = value; 
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Copies through the setters, so a listener gets one event for each value that actually
        /// differs; a null source throws on its first property access.
        /// </summary>
        public void Set(IStopLimitValueSetting s)
        {
            Behavior = s.Behavior;
            UserSpecifiedValue = s.UserSpecifiedValue;
            PercentOfTolerance = s.PercentOfTolerance;
        }

        #region INOTIFYPROPERTYCHANGED
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        protected bool Equals(LimitStopValueSettings other)
        {
            // Doubles are compared with IsEqualWithinTolerance rather than ==, which matches how
            // the setters decide whether a value changed.
            return _behavior == other._behavior && _userDefinedValue.IsEqualWithinTolerance(other._userDefinedValue) && _percentOfTolerance.IsEqualWithinTolerance(other._percentOfTolerance);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact runtime type, so two different derived classes that hold the same
            // values are never equal.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((LimitStopValueSettings) obj);
        }

        // The two doubles are left out, as Equals compares them within a tolerance.
        public override int GetHashCode()
        {
            return HashCode.Combine((int) _behavior);
        }

        public override string ToString()
        {
            return $"{nameof(Behavior)}: {Behavior}, {nameof(UserSpecifiedValue)}: {UserSpecifiedValue}, {nameof(PercentOfTolerance)}: {PercentOfTolerance}";
        }
    }
}
