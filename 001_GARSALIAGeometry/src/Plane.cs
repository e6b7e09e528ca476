using System;
using System.Collections.Generic;
using System.Linq;
using GARSALIA.Core;
using GARSALIA.Optimization;

namespace GARSALIA.Geometry
{
	[Serializable]
	public class Plane : GeometryBase, IDirection, IPlanar, IProjectionTarget
	{
		public Plane()
			: base()
		{
		}

		public Plane(Plane source)
		{
			this.Set(source);
		}

		public void Set(Plane source)
		{
			this.Frame = source.Frame.MakeCopy();
		}

		public Plane(NTransform frame)
		{
			this.Frame = new NTransform(frame);
		}

		public override IList<NVector> GetRepresentativePoints()
		{
			List<NVector> representativePts = new List<NVector>()
			{
				this.GetOrigin()
			};
			double radius = 1.0;
			representativePts.Add(Frame * new NVector(radius, 0, 0));
			representativePts.Add(Frame * new NVector(0, radius, 0));
			return representativePts;
		}

		public override double GetDifferenceScore(GeometryBase other)
		{
			Plane plane = other as Plane;
			if(plane == null)
				return double.MaxValue;
			List<double> errors = new List<double>();
			errors.Add(this.EvaluatePoint(plane.GetOrigin()));
			double angle = GetAxis().AngleBetween(plane.GetAxis());
			errors.Add(WeightingTools.GetAngularErrorAsDistance(angle, GetSize() ?? 1.0));
			return errors.MaxAbs();
		}

		public void GetCoefficientsInFrame(NTransform frameOfReference, out NUnitVector abcNormalInFrame, out double dInFrame)
		{
			NTransform attIn_ref = frameOfReference.Inverse() * Frame;
			Plane planeInRef = new Plane()
			{
				Frame = attIn_ref
			};
			planeInRef.GetCoefficients(out abcNormalInFrame, out dInFrame);
		}

		public void SetFromCoefficientsInFrame(NTransform frameOfReference, NUnitVector abcNormalInFrame, double dInFrame)
		{
			Plane planeInRef = new Plane();
			planeInRef.SetFromCoefficients(abcNormalInFrame, dInFrame);
			Frame = frameOfReference * planeInRef.Frame;
		}

		/// <summary>
		/// coefficients for: Ax+By+Cz+D = 0
		/// </summary>
		public void GetCoefficients(out NUnitVector abcNormal, out double D)
		{
			abcNormal = this.Frame.GetZAxis();
			D = -abcNormal.Dot(this.Frame.GetTranslation());
		}

		// Setting the xAxis and zAxis of the frame of this plane to arbitrary values can sometimes lead to difficulties.  
		// The frame determines whether points are above or below the plane.  If you take a pt below the plane and fail 
		// to update the axes or translation in a way that is consistent with the intended values for a, b, c and d, then the
		// pt may end up above the plane.  There are case where the solutions have 180 degree ambiguity even after taking 
		// the sign of d into account.
		public void SetFromCoefficients(NUnitVector abcNormal, double D)
		{
			NVector nextOrigin = abcNormal * -D;
			NUnitVector oldXAxis = this.Frame.GetXAxis();
			if (Math.Abs(abcNormal.Dot(oldXAxis)) < 0.95)
				Frame.SetRotationZAxisXAxis(abcNormal, oldXAxis);
			else
				Frame.SetRotationZAxisYAxis(abcNormal, Frame.GetYAxis());
			this.Frame.SetTranslation(nextOrigin);
		}

		public double EvaluatePoint(NVector pt)
		{
			NVector ptInPlaneFrame = this.Frame.Inverse() * pt;
			return ptInPlaneFrame.z;
		}

		public NVector ProjectPointToPlane(NVector ptInput)
		{
			NVector ptPlaneFrame = Frame.Inverse() * ptInput;
			ptPlaneFrame.z = 0;
			return Frame * ptPlaneFrame;
		}

		public Plane MakeOffsetCopy(double offsetAlongZ)
		{
			Plane newPln = new Plane();
			newPln.Frame.Set(this.Frame);
			if (offsetAlongZ != 0)
				newPln.Frame.ShiftTranslationAlongZAxis(offsetAlongZ);
			return newPln;
		}

		public virtual Plane GetPlane()
		{
			return new Plane()
			{
				Frame = new NTransform(this.Frame)
			};
		}

		public virtual void ReverseNormalDirection()
		{
			this.Frame.FlipZAxisWhilePreservingXAxis();
		}

		public NUnitVector GetDirection()
		{
			return GetAxis();
		}

		public void ReverseDirection()
		{
			ReverseNormalDirection();
		}

		public override void ScaleLength(double s)
		{
			// don't scale origin since changing the difference from the plane
		}

		public override void ScaleAngle(double s)
		{
			// do nothing
		}

		public override bool IsEqualWithinTolerance(GeometryBase geom, double linearTolerance = 1e-14, double angleToleranceDeg = 1e-14, bool treatOppositeDirectionAsEqual = false)
		{
			var plane = geom as Plane;
			if (plane == null)
				return false;
			NUnitVector abcNorm1;
			double d1;
			GetCoefficients(out abcNorm1, out d1);
			NUnitVector abcNorm2;
			double d2;
			plane.GetCoefficients(out abcNorm2, out d2);
			if (!abcNorm1.IsEqualWithinToleranceDegrees(abcNorm2, angleToleranceDeg, treatOppositeDirectionAsEqual))
				return false;
			if (treatOppositeDirectionAsEqual && abcNorm1.Dot(abcNorm2) < 0)
				d2 = -d2;
			if (!(d1.IsEqualWithinTolerance(d2, linearTolerance)))
				return false;
			return true;
		}

		public override string ToString()
		{
			return base.ToString();
		}

		public override PointAndNormal ProjectPoint(NVector measuredPt)
		{
			return new PointAndNormal()
			{
				point = ProjectPointToPlane(measuredPt),
				normal = GetAxis()
			};

		}
	}
}
