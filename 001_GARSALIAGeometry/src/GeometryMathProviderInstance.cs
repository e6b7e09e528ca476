namespace GARSALIA.Geometry
{
	/// <summary>
	/// need to provide a way to perform math on geometries, based on the underlying math libarary.
	/// To do that, a general geometry library (which this lib is) will provide signatures of the methods but no implementation
	/// 
	/// This static instance is the abstract way of storing the math provider instance.
	/// 
	/// this formula is a singleton that stores the actual math provider provided by a separate math library
	/// for testing in this library, we will have to side a test math libarary implmentation.
	/// This way the math lib remainss unknown to this geometry library
	/// </summary>
	public static class GeometryMathProviderInstance
	{
		public static IGeometryMathProvider geomMathProvider = new GeometryMathProviderTestDouble();
	}
}
