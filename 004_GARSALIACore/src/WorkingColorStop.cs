/*
 * A stop colour placed at a value on the scale. The stop colour is shared with whoever passed it
 * in (the colour settings), so a colour edit there shows here; only the copy constructor copies it.
 * PropertyChanged tells of a change of Value only. Two stops are equal when their values are equal
 * and their colours have the same ARGB values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GARSALIA.Core {
    [Blur("WorkingColorStop")]
    public class WorkingColorStop : INotifyPropertyChanged, IBlurSerializable {
        private double _value;

        public WorkingColorStop(IStopColor stopColor, double value) {
            StopColor = stopColor;
            _value = value;
        }

        /// <summary>
        /// Copies the stop colour as well, so editing the copy leaves the source alone.
        /// </summary>
        public WorkingColorStop(WorkingColorStop w) : this(w.StopColor.MakeCopy(), w.Value) {
        }

        /// <summary>
        /// Reads the stop colour, then the value, the order Serialize writes them.
        /// </summary>
        protected WorkingColorStop(BlurSerializer s) : this((IStopColor) s.ReadObject(), s.ReadDouble()) {
        }

        public void Serialize(BlurSerializer s) {
            s.Write(StopColor);
            s.Write(Value);
        }

        /// <summary>
        /// A limit that could not be placed sits at infinity: no value passes it, and GetValueRange
        /// and PercentStopBounds leave it out.
        /// </summary>
        public static WorkingColorStop CreateInvalidHighLimit(IStopColor stopColor) =>
            new WorkingColorStop(stopColor, double.PositiveInfinity);

        public static WorkingColorStop CreateInvalidLowLimit(IStopColor stopColor) =>
            new WorkingColorStop(stopColor, double.NegativeInfinity);

        /// <summary>
        /// Compares the value and the ARGB values of the stop colour, as Equals does.
        /// </summary>
        public static readonly IEqualityComparer<WorkingColorStop> ValueStopColorComparer =
            EqualityComparer<WorkingColorStop>.Default;

        public IStopColor StopColor { get; }

        public double Value {
            get => _value;
            set {
                if (value.Equals(_value)) return;
                _value = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool Equals(WorkingColorStop other) {
            if (!_value.Equals(other._value)) return false;
            if (StopColor == null || other.StopColor == null) return StopColor == other.StopColor;
            return StopColor.ColorsAreEqual(other.StopColor);
        }

        public override bool Equals(object obj) {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj is WorkingColorStop other && Equals(other);
        }

        public override int GetHashCode() =>
            HashCode.Combine(_value, StopColor?.Above.ToArgb(), StopColor?.Below.ToArgb());

        public override string ToString() => $"{nameof(Value)}: {Value}, {nameof(StopColor)}: {StopColor}";
    }
}
