/*
 * A plain stop with a separate colour on each side and a position given as a percentage of the
 * range, with change notification on every property. Constructors assign through the property
 * setters, so the range check and the ARGB comparison also apply during construction and
 * deserialization.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace GARSALIA.Core {
    [Blur("PercentStop")]
    public class PercentStopColor : IPercentStopColor {
        private double _percentOfRange;
        private Color _above;
        private Color _below;

        public PercentStopColor() {}

        /// <summary>
        /// A percentOfRange above 100 throws here, after both colours have been assigned.
        /// </summary>
        public PercentStopColor(Color above, Color below, double percentOfRange) {
            Above = above;
            Below = below;
            PercentOfRange = percentOfRange;
        }

        public PercentStopColor(PercentStopColor p) : this(p.Above, p.Below, p.PercentOfRange){}

        /// <summary>
        /// Gives the same colour on both sides of the position.
        /// </summary>
        public static PercentStopColor SolidColor(Color color, double percentOfRange) =>
            new PercentStopColor(color, color, percentOfRange);

        /// <summary>
        /// Reads the above colour, the below colour, then the percentage, in the order Serialize
        /// writes them; a stored percentage above 100 makes reading throw
        /// InvalidOperationException.
        /// </summary>
        protected PercentStopColor(BlurSerializer s) : this(s.ReadColor(), s.ReadColor(), s.ReadDouble()) {}

        public void Serialize(BlurSerializer s) {
            s.Write(Above);
            s.Write(Below);
            s.Write(PercentOfRange);
        }

        /// <summary>
        /// Only values above 100 throw, and 100 itself is accepted. An equal value returns early,
        /// so no PropertyChanged is raised.
        /// </summary>
        public double PercentOfRange {
            get => _percentOfRange;
            set {
                if (value > 100)
                    throw new InvalidOperationException(string.Format("Value cannot exceed 100!"));
                if (value.Equals(_percentOfRange)) return;
                _percentOfRange = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Compared by ARGB value; for example, Color.Red and Color.FromArgb(255, 255, 0, 0) count
        /// as equal, so the stored colour and its name stay unchanged.
        /// </summary>
        public Color Above {
            get => _above;
            set {
                if (value.ToArgb().Equals(_above.ToArgb())) return;
                _above = value;
                OnPropertyChanged();
            }
        }

        public Color Below {
            get => _below;
            set {
                if (value.ToArgb().Equals(_below.ToArgb())) return;
                _below = value;
                OnPropertyChanged();
            }
        }

        private bool Equals(PercentStopColor other) {
            return _above.ToArgb() == other._above.ToArgb() && _below.ToArgb() == other._below.ToArgb() &&
                   _percentOfRange.Equals(other._percentOfRange);
        }

        public override bool Equals(object obj) {
            if (obj is null) return false;
            if (ReferenceEquals(this, obj)) return true;
            return obj.GetType() == GetType() && Equals((PercentStopColor) obj);
        }

        public override int GetHashCode() {
            return HashCode.Combine(_above.ToArgb(), _below.ToArgb(), _percentOfRange);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString() =>
            $"{nameof(PercentOfRange)}: {PercentOfRange}, {nameof(Above)}: {Above}, {nameof(Below)}: {Below}";
    }
}
