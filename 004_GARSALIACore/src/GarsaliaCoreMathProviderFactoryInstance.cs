using GARSALIA.Optimization;

namespace GARSALIA.Core
{
	//Important interfaces:
	// GarsaliaMathIntersectionTest (plane + quad, vector, face, etc.)
	// PluckerCoordinates
	// Ray (infinite ray)
	// NPolygon

	public static class GarsaliaCoreMathProviderFactoryInstance
	{
		private static IMathProviderFactory mathFactory;

		public static IMathProviderFactory Instance
		{
			get { return mathFactory; }
			set { mathFactory = value; }
		}

		static GarsaliaCoreMathProviderFactoryInstance()
		{ 
			mathFactory = new MathProviderFactoryTestDouble();
		}
	}
}
