using System.Collections.Generic;

namespace GARSALIA.Core {
    /// <summary>
    /// The named stops of a colour scale from the high limit down to the low limit; any of them may
    /// be null.
    /// </summary>
    public interface IStops<TType, TPercentStop> where TPercentStop : TType {
        TType HighLimit { get; }
        TType HighWarning { get; }
        TType HighTolerance { get; }
        List<TPercentStop> PercentStops { get; }
        TType LowTolerance { get; }
        TType LowWarning { get; }
        TType LowLimit { get; }
    }

    public interface IStopColors : IStops<IStopColor, IPercentStopColor> {
    }
}
