using GARSALIA.Core;
using GARSALIA.Core.Interfaces;
using GARSALIA.Optimization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace GARSALIA.Geometry
{
    [Blur("Plane", 0)]
	public partial class Plane : GeometryBase, IDirection, IPlanar, IProjectionTarget, GARSALIA.Core.INominalLengthProvider
    {
        public Plane() { }

        #region Asterisk serialization

        protected Plane(BlurSerializer s) : base(s) { }

        #endregion

        public Plane(Plane source)
		{
			Set(source);
		}

		public void Set(Plane source)
		{
			Frame = source.Frame.MakeCopy();
		}

		public Plane(NTransform frame)
		{
			Frame = new NTransform(frame);
		}

        public override IList<NVector3> GetRepresentativePoints()
        {
            var ret = new List<NVector3>()
            {
                GetOrigin(),
            };
            var dist = 1.0;
            ret.Add(Frame *
                new NVector3(dist, 0, 0));
            ret.Add(Frame *
                new NVector3(0, dist, 0));
            return ret;
        }

        /// <summary>
        /// Geometric Difference
        /// </summary>
        public override double GetDifferenceScore(GeometryBase other)
        {
            if (other is not Plane otherPlane) return double.MaxValue;
            var list = new List<double>();
            list.Add(this.EvaluatePoint(otherPlane.GetOrigin()));
            var angErr = GetAxis().AngleBetweenIgnoreSign(otherPlane.GetAxis());
            list.Add(WeightingTools.GetAngularErrorAsDistance(angErr, GetSize().GetValueOrDefault(1.0)));
            return list.MaxAbs();
        }

        public void GetCoefficientsInFrame(NTransform frameOfReference, out NVector3 abcNormalInFrame, out double dInFrame)
        {
            var internalPlane = new Plane();
            internalPlane.Frame = !frameOfReference * this.Frame;
            internalPlane.GetCoefficients(out abcNormalInFrame, out dInFrame);
        }

        public void SetFromCoefficientsInFrame(NTransform frameOfReference, NVector3 abcNormalInFrame, double dInFrame)
        {
            var internalPlane = new Plane();
            internalPlane.SetFromCoefficients(abcNormalInFrame, dInFrame);
            Frame = frameOfReference * internalPlane.Frame;
        }

        /// <summary>
        /// Get the equation of the plane formatted as Ax + By + Cz + D = 0
        /// </summary>
        public void GetCoefficients(out NVector3 abcNormal, out double D)
        {
            abcNormal = Frame.GetZAxis();
            var loc = Frame.GetTranslation();
            D = -abcNormal.Dot(loc);
        }

        // Setting the xAxis and zAxis of the frame of this plane to arbitrary values can sometimes lead to difficulties.
        // The frame determines whether points are above or below the plane.  If you take a pt below the plane and fail
        // to update the axes or translation in a way that is consistent with the intended values for a, b, c and d, then the
        // pt may end up above the plane.  There are case where the solutions have 180 degree ambiguity even after taking
        // the sign of d into account.
        public void SetFromCoefficients(NVector3 abcNormal, double D)
        {
            NVector3 nextOrigin = abcNormal * -D;
            NVector3 oldXAxis = Frame.GetXAxis();
            if (Math.Abs(abcNormal.Dot(oldXAxis)) < 0.95)
                Frame.SetRotationZAxisXAxis(abcNormal, oldXAxis);
            else
                Frame.SetRotationZAxisYAxis(abcNormal, Frame.GetYAxis());
            Frame.SetTranslation(nextOrigin);
        }

        public double EvaluatePoint(NVector3 pt) => (!Frame * pt).z;

        public NVector3 ProjectPointToPlane(NVector3 ptInput)
        {
            NVector3 ptHere = !Frame * ptInput;
            ptHere = ptHere.ZeroZComponent();
            return Frame * ptHere;
        }

        /// <summary>
        /// Make an offset copy of this plane. offsetAlongZ refers to sign/value of offset along Z axis.
        /// </summary>
        /// <returns>new plane offset along its Z axis</returns>
        public Plane MakeOffsetCopy(double offsetAlongZ)
        {
			Plane ret = new Plane();
			ret.Frame.Set(this.Frame);
			if(offsetAlongZ != 0.0) ret.Frame.ShiftTranslationAlongZAxis(offsetAlongZ);
			return ret;
		}

		public virtual Plane GetPlane() { return new Plane() { Frame = new NTransform(Frame) }; }

		public virtual void ReverseNormalDirection()
		{
			Frame.FlipZAxisWhilePreservingXAxis();
		}

		#region IDirection

		public NVector3 GetDirection()
        {
            return GetAxis();
        }

        public void ReverseDirection() => ReverseNormalDirection();

		#endregion

		public override bool Merge(GeometryBase other, double linearEqualityTolerance, double angleEqualityTolerance)
        {
            return IsEqualWithinTolerance(other, linearEqualityTolerance, angleEqualityTolerance);
        }

        // A plane has no length of its own (Scale has already moved its origin); a scaled frame would leave EvaluatePoint in the old unit.
        public override void ScaleLength(double s) { }

        public override void ScaleAngle(double s) { }

        public override bool IsEqualWithinTolerance(GeometryBase geom,
                                                    double linearTolerance = 1e-14,
                                                    double angleToleranceDeg = 1e-14,
                                                    bool treatOppositeDirectionAsEqual = false)
        {
            if (geom is not Plane otherPlane) return false;
            GetCoefficients(out var normalCoeffs, out var distCoeff);
            otherPlane.GetCoefficients(out var otherNormalCoeffs, out var otherDistCoeffs);
            if (false == normalCoeffs.IsEqualWithinToleranceDegrees(otherNormalCoeffs, angleToleranceDeg, treatOppositeDirectionAsEqual))
                return false;
            if (treatOppositeDirectionAsEqual && normalCoeffs.Dot(otherNormalCoeffs) < 0)
            {
                otherDistCoeffs = -otherDistCoeffs;
            }
            if (false == distCoeff.IsEqualWithinTolerance(otherDistCoeffs, linearTolerance))
                return false;
            //otherwise they're equal
            return true;
        }

        public static IEqualityComparer<Plane> PlaneComparer => new PlaneEqualityComparer(); 

        sealed class PlaneEqualityComparer : IEqualityComparer<Plane>
        {
            public bool Equals(Plane x, Plane y)
            {
                if (ReferenceEquals(x, y)) return true;
                if (x is null) return false;
                if (y is null) return false;
                return x.IsEqualWithinTolerance(y, 0.001, 0.001);
            }

            public int GetHashCode(Plane obj)
            {
                // tolerance-based equality cannot be hashed per instance
                return 0;
            }
        }

        public override PointAndNormal ProjectPoint(NVector3 measuredPt, NVector3f measuredDirPartToInst)
        {
            var ptAboutPlaneCenter = measuredPt.MapPointFromWorld(Frame);
            return ProjectPointInternal(ptAboutPlaneCenter, NVector3f.Invalid, GetAxis());
        }

        public override IList<PointAndNormal> ProjectPoints(
            List<NVector3> measuredPts,
            List<NVector3f> measuredDirsPartToInst,
            System.Threading.CancellationToken cancelToken = default)
        {
            var ret = new PointAndNormal[measuredPts.Count];

            var axis = GetAxis();
            NTransform worldToGeom = !Frame;
            Parallel.For(0, measuredPts.Count, i => ret[i] = ProjectPointInternal(worldToGeom * measuredPts[i], NVector3f.Invalid, axis));
            return ret;
        }

        private PointAndNormal ProjectPointInternal(NVector3 ptInGeom, NVector3f dirInGeomPartToInst, NVector3 axis)
        {
            ptInGeom = ptInGeom.ZeroZComponent();
            return new PointAndNormal(ptInGeom.MapPointToWorld(Frame), axis);
        }

        protected override List<double?> GetLengthCharacteristics()
        {
            var ret = base.GetLengthCharacteristics();
            var maxDistAmongPoints = GetRepresentativePoints().FindMaxDistanceBetweenPoints();
            ret.Add(maxDistAmongPoints);
            return ret;
        }
    }
}
