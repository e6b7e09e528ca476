namespace GARSALIA.Geometry;

public static class GeometryMathProviderInstance
{
    // This is global, public. It needs to be initialized by anybody who is going to be using mathProvider and their ilk. We DO NOT assume they have been initialized.
    public static IGeometryMathProvider geomMathProvider;

    static GeometryMathProviderInstance()
    {
        geomMathProvider = new GeometryMathProviderTestDouble(); // start off with deterministic results for testing.
    }
}
