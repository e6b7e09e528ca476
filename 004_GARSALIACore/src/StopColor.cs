/*
 * A plain stop holding one colour for each side of its position, raising PropertyChanged only when
 * a colour's ARGB value changes. DiscreteStopColorDecorator wraps a new one by default, and it
 * keeps no links of its own.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace GARSALIA.Core {
    [Blur("ColorStop")]
    public class StopColor : IStopColor {
        private Color _above;
        private Color _below;

        /// <summary>
        /// Both colours start as the default Color, whose ARGB value is 0, so setting fully
        /// transparent black afterwards counts as no change.
        /// </summary>
        public StopColor() {}

        public StopColor(Color above, Color below) {
            Above = above;
            Below = below;
        }

        public StopColor(StopColor s) : this(s.Above, s.Below) {
        }

        public static StopColor SolidColor(Color color) => new StopColor(color, color);

        /// <summary>
        /// Reads Above then Below, the order Serialize writes; an override of Serialize that writes
        /// more needs a reading constructor that reads the same sequence.
        /// </summary>
        protected StopColor(BlurSerializer s) {
            Above = s.ReadColor();
            Below = s.ReadColor();
        }

        public virtual void Serialize(BlurSerializer s) {
            s.Write(Above);
            s.Write(Below);
        }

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

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString() =>
            $"{nameof(Above)}: {Above}, {nameof(Below)}: {Below}";
    }
}
