namespace GARSALIA.Core
{
    /// <summary>
    /// Events of Globals.CultureChangedEvent: CultureChanged carries the new CultureInfo, Disposed
    /// is the registry's own dispose event.
    /// </summary>
    public enum CultureEvents
    {
        CultureChanged,
        Disposed
    }
}
