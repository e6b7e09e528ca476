/*
 * Represents a single point as a frame whose translation is the point and whose Z axis optionally
 * carries a normal. Every projection returns that point and Z axis regardless of the measured
 * input. Difference scoring uses only the distance between origins.
 */
using GARSALIA.Core;
using GARSALIA.Geometry.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GARSALIA.Geometry
{
    [Blur("PointGeometry", 0)]
	public partial class PointGeometry : GeometryBase, IPointReducible, GARSALIA.Core.Interfaces.ISimulateMeasurements
    {
        public PointGeometry() { }

        #region Asterisk serialization

        protected PointGeometry(BlurSerializer s) : base(s) { }

        #endregion

        public PointGeometry(NVector3 origin) : this(origin, NVector3.Invalid) { }

        public PointGeometry(NVector3 origin, NVector3 normal)
        {
            // With an invalid normal only the translation is set, so the Z axis stays as the
            // default frame had it.
            if (normal.IsValid() == false)
                Frame.SetTranslation(origin);
            else
                Frame.SetOriginAndZAxis(origin, normal);
        }

        public PointGeometry(PointGeometry source)
		{
			Set(source);
		}
		public void Set(PointGeometry source)
		{
			Frame = source.Frame.MakeCopy();
		}

        public override bool Merge(GeometryBase other, double linearEqualityTolerance, double angleEqualityTolerance)
        {
            return IsEqualWithinTolerance(other, linearEqualityTolerance, angleEqualityTolerance);
        }

        /// <summary>
        /// Both scaling hooks leave the point unchanged.
        /// </summary>
        public override void ScaleLength(double s) { }

        public override void ScaleAngle(double s) { }

        public override double GetDifferenceScore(GeometryBase other)
        {
            // Only origin distance counts, so normals are not compared; a non-point gets
            // double.MaxValue.
            if (other is not PointGeometry otherPt) return double.MaxValue;
            return GetOrigin().Distance(otherPt.GetOrigin());
        }

        public override PointAndNormal ProjectPoint(NVector3 measuredPt, NVector3f measuredDirPartToInst)
        {
            return new PointAndNormal(Frame.GetTranslation(), Frame.GetZAxis());
        }

        public override IList<PointAndNormal> ProjectPoints(
            List<NVector3> measuredPts,
            List<NVector3f> measuredDirsPartToInst,
            System.Threading.CancellationToken cancelToken = default)
        {
            var pt = Frame.GetTranslation();
            var norm = Frame.GetZAxis();
            var ret = new PointAndNormal[measuredPts.Count];
            // Every slot receives the same point and normal, filled in parallel by index.
            Parallel.For(0, measuredPts.Count, i => ret[i] = new PointAndNormal(pt, norm));
            return ret;
        }

        public NVector3 GetReduciblePoint() => GetOrigin();
    }
}
