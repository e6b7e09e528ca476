/*
 * Keeps two warning offsets, both 0.002 by default, and uses them to narrow a tolerance band
 * inward into a warning band. The offsets are saved and loaded in the order UpperOffset then
 * LowerOffset. They are copied through setters that raise PropertyChanged only on a real change,
 * and compared with IsEqualWithinTolerance.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using GARSALIA.OLD;
using GARSALIA.Core.Tolerance.Entities;

namespace GARSALIA.Core
{
    [Blur("WarningStopSettings")]
    public class WarningStopValueSettings : IBlurSerializable, INotifyPropertyChanged
    {
        private double _upperOffset = 0.002;
        private double _lowerOffset = 0.002;

        public WarningStopValueSettings() { }
        public WarningStopValueSettings(WarningStopValueSettings w){ Set(w); }
        /// <summary>
        /// Must read in the same order Serialize writes: UpperOffset first, then LowerOffset.
        /// </summary>
        protected WarningStopValueSettings(BlurSerializer s)
        {
            UpperOffset = s.ReadDouble();
            LowerOffset = s.ReadDouble();
        }

        public void Serialize(BlurSerializer s)
        {
            s.Write(UpperOffset);
            s.Write(LowerOffset);
        }

        public double UpperOffset
        {
            get { return _upperOffset; }
            set
            {
                if (value.IsEqualWithinTolerance(_upperOffset)) return;
                _upperOffset = value;
                OnPropertyChanged();
            }
        }

        public double LowerOffset
        {
            get { return _lowerOffset; }
            set
            {
                if (value.IsEqualWithinTolerance(_lowerOffset)) return;
                _lowerOffset = value;
                OnPropertyChanged();
            }
        }
        
        /// <summary>
        /// Copies LowerOffset before UpperOffset, the reverse of Serialize, so listeners see a
        /// change event for each differing offset in that order.
        /// </summary>
        public void Set(WarningStopValueSettings s)
        {
            LowerOffset = s.LowerOffset;
            UpperOffset = s.UpperOffset;
        }

        [DebuggerStepThrough]
        public ISetToleranceDeviation GetWarningToleranceDeviation(IToleranceDeviation deviation)
        {
            // A null band is rejected with a NullReferenceException carrying a message, instead of
            // failing on the first property access.
            if(deviation is null) throw new NullReferenceException("No tolerance");
            // Math.Abs makes the sign of each offset irrelevant, so both offsets always move their
            // bound toward the middle. For example, Upper 10, Lower 2, UpperOffset -0.5 and
            // LowerOffset 0.5 give a band from 2.5 to 9.5.
            var upper = deviation.Upper - Math.Abs(UpperOffset);
            var lower = deviation.Lower + Math.Abs(LowerOffset);
            // Arguments are passed as lower, upper, UseLower, UseUpper. The flags pass through
            // unchanged, so a side that is switched off stays off even though its bound was moved.
            return new SetToleranceDeviation(lower, upper, deviation.UseLower, deviation.UseUpper);
        }

        #region INOTIFYPROPERTYCHANGED
        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        private bool Equals(WarningStopValueSettings other)
        {
            return _upperOffset.IsEqualWithinTolerance(other._upperOffset)
                   && _lowerOffset.IsEqualWithinTolerance(other._lowerOffset);
        }

        public override bool Equals(object obj)
        {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((WarningStopValueSettings) obj);
        }

        // Both offsets are left out, as Equals compares them within a tolerance.
        public override int GetHashCode()
        {
            return 0;
        }

        public override string ToString()
        {
            return $"{nameof(UpperOffset)}: {UpperOffset}, {nameof(LowerOffset)}: {LowerOffset}";
        }
    }
}
