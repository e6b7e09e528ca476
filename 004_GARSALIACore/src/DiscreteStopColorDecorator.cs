/*
 * Wraps a stop and keeps its colours in step with the stops on either side. Setting Above also
 * sets the upper neighbour's Below, and setting Below also sets the lower neighbour's Above, so
 * two stops share one colour at their common boundary. The links are optional and can be set after
 * construction.
 */
using System.Drawing;
using JetBrains.Annotations;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GARSALIA.Core {
    [Blur("DiscreteStopColorDecorator")]
    public class DiscreteStopColorDecorator : IStopColor {
        /// <summary>
        /// Holds the actual colours; subclasses use it to reach extra members of the wrapped stop.
        /// </summary>
        protected readonly IStopColor _stopColor;

        public DiscreteStopColorDecorator(IStopColor stopColor, [CanBeNull] IStopColor adjacentAboveStop = null,
            [CanBeNull] IStopColor adjacentBelowStop = null) {
            _stopColor = stopColor;
            AdjacentAboveStop = adjacentAboveStop;
            AdjacentBelowStop = adjacentBelowStop;
        }

        public DiscreteStopColorDecorator() : this(new StopColor(), null, null) {}

        /// <summary>
        /// Copies the wrapped stop with MakeCopy but leaves both links null, so a copy passes on no
        /// changes until it is linked again.
        /// </summary>
        public DiscreteStopColorDecorator(DiscreteStopColorDecorator d) : this(d._stopColor.MakeCopy(), null, null) {
        }

        /// <summary>
        /// Reads the wrapped stop, then the above link, then the below link, which is the order
        /// Serialize writes them.
        /// </summary>
        protected DiscreteStopColorDecorator(BlurSerializer s) : this(
            (IStopColor) s.ReadObject(),
            (IStopColor) s.ReadObject(),
            (IStopColor) s.ReadObject()
        ) {}

        public void Serialize(BlurSerializer s) {
            s.Write(_stopColor);
            s.Write(AdjacentAboveStop);
            s.Write(AdjacentBelowStop);
        }

        public Color Above {
            get => _stopColor.Above;
            // Compares ARGB values, so a named colour and an unnamed one with the same channels
            // count as equal and cause no update. The wrapped stop is changed before the
            // neighbour, so if the neighbour links back here, the returning call finds the colour
            // already set and stops.
            set {
                int checkArgb = value.ToArgb();
                if (checkArgb.Equals(_stopColor.Above.ToArgb())) return;
                _stopColor.Above = value;
                OnAboveChanged(value);
                OnPropertyChanged();
            }
        }

        private void OnAboveChanged(Color value) {
            if (AdjacentAboveStop == null) return;
            AdjacentAboveStop.Below = value;
        }

        public Color Below {
            get => _stopColor.Below;
            set {
                int checkArgb = value.ToArgb();
                if (checkArgb.Equals(_stopColor.Below.ToArgb())) return;
                _stopColor.Below = value;
                OnBelowChanged(value);
                OnPropertyChanged();
            }
        }

        private void OnBelowChanged(Color value) {
            if (AdjacentBelowStop == null) return;
            AdjacentBelowStop.Above = value;
        }

        [CanBeNull]
        public IStopColor AdjacentAboveStop { get; set; }

        [CanBeNull]
        public IStopColor AdjacentBelowStop { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString() => $"{nameof(Above)}: {Above}, {nameof(Below)}: {Below}";
    }
}
