/*
 * Adds a percentage position to the neighbour-linked stop. The wrapped object is an
 * IPercentStopColor, and colour changes still go through the base decorator, which passes them on
 * to adjacent stops. The copy constructor copies only the wrapped stop and leaves both links
 * empty.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace GARSALIA.Core {
    [Blur("DiscretePercentStopColor")]
    public class DiscretePercentStopColor : DiscreteStopColorDecorator, IPercentStopColor {
        private DiscretePercentStopColor(
            IPercentStopColor percentStopColor,
            IStopColor adjacentAboveStop,
            IStopColor adjacentBelowStop) : base(percentStopColor, adjacentAboveStop, adjacentBelowStop) {}

        public DiscretePercentStopColor() : this(new PercentStopColor(), null, null) {}

        public DiscretePercentStopColor(Color above, Color below, double percentOfRange,
            IStopColor adjacentAboveStop, IStopColor adjacentBelowStop) : this(
            new PercentStopColor(above, below, percentOfRange),
            adjacentAboveStop, adjacentBelowStop) {}

        public DiscretePercentStopColor(DiscretePercentStopColor p) : this(p.PercentStopColor.MakeCopy(), null, null) {}

        protected DiscretePercentStopColor(BlurSerializer s) : base(s) {}

        /// <summary>
        /// Casts the base's wrapped stop; every constructor here except the reading one supplies an
        /// IPercentStopColor.
        /// </summary>
        private IPercentStopColor PercentStopColor => (IPercentStopColor) _stopColor;

        /// <summary>
        /// Checks the limit itself before delegating, so a value above 100 throws even if the
        /// wrapped stop allowed it; exactly 100 is accepted. PropertyChanged is raised by this
        /// decorator, not by the wrapped stop.
        /// </summary>
        public double PercentOfRange {
            get => PercentStopColor.PercentOfRange;
            set {
                if (value > 100)
                    throw new InvalidOperationException(string.Format("Value cannot exceed 100!"));
                if (value.Equals(PercentStopColor.PercentOfRange)) return;
                PercentStopColor.PercentOfRange = value;
                OnPropertyChanged();
            }
        }

        public override string ToString() =>
            string.Format("PercentOfRange: {{{0}}}, Above: {{{1}}}, Below: {{{2}}}", PercentOfRange, Above, Below);
    }
}
