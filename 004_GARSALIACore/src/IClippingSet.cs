namespace GARSALIA.Core
{
    /// <summary>
    /// A set of clipping shapes; a clipped point is left out of the data.
    /// </summary>
    public interface IClippingSet
    {
        bool IsPointClipped(NVector3 pt);
    }

    /// <summary>
    /// Marks data split into regions (the obsolete scan line classes).
    /// </summary>
    public interface IRegionalValues
    {
    }
}
