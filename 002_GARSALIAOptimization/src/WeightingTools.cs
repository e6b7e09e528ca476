using System;

namespace GARSALIA.Optimization {
	public static class WeightingTools {
		/// <summary>
		///  Turn angular errors into positonal errors so blind targeting measurements can
		///  have the appropriate affects on course corrections instead of having program
		///  determine arbitrary weights based on geometry.
		/// </summary>
		/// <param name="angleDeg"></param>
		/// <param name="objectSize"></param>
		/// <returns></returns>
		public static double GetAngularErrorAsDistance(double angleDeg, double objectSize) {
			return (angleDeg*(2.0*Math.PI/360.0))*objectSize;
		}
	}
}
