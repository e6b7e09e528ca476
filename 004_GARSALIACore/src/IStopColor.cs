using System.ComponentModel;
using System.Drawing;

namespace GARSALIA.Core {
    /// <summary>
    /// A colour stop: the colour just above its position and the colour just below it.
    /// </summary>
    public interface IStopColor : INotifyPropertyChanged, IBlurSerializable {
        Color Above { get; set; }
        Color Below { get; set; }
    }

    /// <summary>
    /// A stop placed at a percentage (0 to 100) of the range between the stops around it.
    /// </summary>
    public interface IPercentStopColor : IStopColor {
        double PercentOfRange { get; set; }
    }
}
