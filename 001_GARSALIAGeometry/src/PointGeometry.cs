/*
 * Models a single point as a frame whose translation is the point and whose Z axis can carry an
 * optional normal; scaling leaves it unchanged, and its difference score is the distance between
 * origins.
 */
using System;
using GARSALIA.Core;
using GARSALIA.Optimization;

namespace GARSALIA.Geometry
{
	[Serializable]
	public class PointGeometry : GeometryBase, IPointReducible
	{
		public PointGeometry() : base()
		{
		}

		public PointGeometry(NVector origin, NUnitVector normal=null)
		{
			// Without a normal, only the translation is set and the frame keeps its existing axes.
			if (normal == null)
				this.Frame.SetTranslation(origin);
			else
				this.Frame.SetOriginAndZAxis(origin, normal);
		}

		public PointGeometry(PointGeometry source)
		{
			this.Set(source);
		}

		public void Set(PointGeometry source)
		{
			this.Frame = source.Frame.MakeCopy();
		}

		public override void ScaleLength(double s)
		{
		}

		public override void ScaleAngle(double s)
		{
			// do nothing
		}

		public override double GetDifferenceScore(GeometryBase other)
		{
			PointGeometry pt = other as PointGeometry;
			if(pt == null)
				return double.MaxValue;
			return GetOrigin().Distance(pt.GetOrigin());
		}

		public NVector GetReduciblePoint()
		{
			return GetOrigin();
		}
	}

}
