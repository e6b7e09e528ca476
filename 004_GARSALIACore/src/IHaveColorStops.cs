using System.Collections.Generic;
using System.Drawing;

namespace GARSALIA.Core {
    public interface IGetColors {
        Color GetColor(double val);
        List<Color> GetColors(IReadOnlyList<double> values, int fromIndex = 0);
    }

    /// <summary>
    /// Colour stops placed at values, which give the colour of any value.
    /// </summary>
    public interface IHaveColorStops : IGetColors {
        List<WorkingColorStop> GetStopsAscendingOrder();
        double GetValueRange();
    }

    /// <summary>
    /// Stops built from the values and the tolerance at run time (DynamicColorStopsBuilder).
    /// </summary>
    public interface IDynamicColorStops : IHaveColorStops, IStops<WorkingColorStop, WorkingColorStop> {
    }
}
