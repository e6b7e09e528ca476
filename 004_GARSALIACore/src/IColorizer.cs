using System;

namespace GARSALIA.Core {
    /// <summary>
    /// Hands out the current colour stops and tells when their values (StopsChanged) or only
    /// their colours (ColorChanged) change.
    /// </summary>
    public interface IColorizer : IDisposable {
        IHaveColorStops GetStops();
        event EventHandler ColorChanged;
        event EventHandler StopsChanged;
    }
}
