/*
 * A stop at one end of the scale with a single colour: Above and Below read and write the same
 * value. Changing it sets Above on the linked stop below and Below on the linked stop above, so
 * both neighbours meet it with the same colour. A decorator passes its own change on to its
 * neighbour, so a link back to this stop comes round to SetColor again and ends at the ARGB
 * equality check.
 */
using System.Drawing;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using JetBrains.Annotations;

namespace GARSALIA.Core {
    [Blur("EndStop")]
    public class EndStopColor : IStopColor {
        private Color _color;

        /// <summary>
        /// The below link comes before the above link here, the reverse of the decorator's
        /// constructor.
        /// </summary>
        public EndStopColor(
            Color color,
            [CanBeNull] DiscreteStopColorDecorator adjacentBelowStop = null,
            [CanBeNull] DiscreteStopColorDecorator adjacentAboveStop = null) {
            _color = color;
            AdjacentBelowStop = adjacentBelowStop;
            AdjacentAboveStop = adjacentAboveStop;
        }

        /// <summary>
        /// Copies only the colour; the links are not carried over.
        /// </summary>
        public EndStopColor(EndStopColor s) : this(s._color, null, null) {
        }

        /// <summary>
        /// Reads the colour, then the below link, then the above link, matching Serialize.
        /// </summary>
        protected EndStopColor(BlurSerializer s) : this(
            s.ReadColor(),
            (DiscreteStopColorDecorator) s.ReadObject(),
            (DiscreteStopColorDecorator) s.ReadObject()
        ) {}

        /// <summary>
        /// Each access builds a new, unlinked stop in
        /// StopColorSettingsFactory.GrayNotBackgroundColor.
        /// </summary>
        public static EndStopColor CreateInvalidGrayEndStop =>
            new EndStopColor(StopColorSettingsFactory.GrayNotBackgroundColor, null, null);

        public void Serialize(BlurSerializer s) {
            s.Write(_color);
            s.Write(AdjacentBelowStop);
            s.Write(AdjacentAboveStop);
        }

        public virtual Color Above {
            get => _color;
            set => SetColor(value);
        }

        public virtual Color Below {
            get => _color;
            set => SetColor(value);
        }

        [CanBeNull]
        public DiscreteStopColorDecorator AdjacentBelowStop { get; set; }

        [CanBeNull]
        public DiscreteStopColorDecorator AdjacentAboveStop { get; set; }

        /// <summary>
        /// _color is stored before the neighbours are touched, which lets a looping link end at the
        /// equality check.
        /// </summary>
        private void SetColor(Color newColor) {
            if (newColor.ToArgb().Equals(_color.ToArgb())) return;
            _color = newColor;
            ModifyAdjacentBelowStop(newColor);
            ModifyAdjacentAboveStop(newColor);
            OnPropertyChanged(nameof(Above));
            OnPropertyChanged(nameof(Below));
        }

        private void ModifyAdjacentBelowStop(Color newColor) {
            if (AdjacentBelowStop == null) return;
            AdjacentBelowStop.Above = newColor;
        }

        private void ModifyAdjacentAboveStop(Color newColor) {
            if (AdjacentAboveStop == null) return;
            AdjacentAboveStop.Below = newColor;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString() => $"{nameof(_color)}: {_color}";
    }
}
