/*
 * Models a torus whose frame origin is its centre and whose Z axis is its axis, with MajorRadius
 * exposed as the IRadius value alongside MinorRadius. It writes and reads itself with the Blur
 * serializer, compares and scores against other tori by centre, axis and both radii, and hands
 * point projection to the shared geometry math provider.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using GARSALIA.Core;
using GARSALIA.Optimization;

namespace GARSALIA.Geometry
{
	[Blur("Torus", 0)]
	public class Torus : GeometryBase, IRadius, IDirection, IPointReducible, IProjectionTarget
	{
		public double MajorRadius { get; set; }
		public double MinorRadius { get; set; }
		public bool InwardPositiveNormals { get; set; }

		public override void Serialize(BlurSerializer s)
		{
			base.Serialize(s);
			// Fields are written after the base data in the order MajorRadius, MinorRadius,
			// InwardPositiveNormals, and the protected constructor reads them back in that same
			// order. Changing one side without the other breaks round trips.
			s.Write(MajorRadius);
			s.Write(MinorRadius);
			s.Write(InwardPositiveNormals);
		}

		protected Torus(BlurSerializer s) : base(s)
		{
			MajorRadius = s.ReadDouble();
			MinorRadius = s.ReadDouble();
			InwardPositiveNormals = s.ReadBool();
		}

		public Torus()
			: base()
		{
			// The defaults give a major radius of 1 and a minor radius of 0.1;
			// InwardPositiveNormals stays false.
			MajorRadius = 1;
			MinorRadius = 0.1;
		}

		public Torus(Torus source)
		{
			this.Set(source);
		}

		public void Set(Torus source)
		{
			this.Frame = source.Frame.MakeCopy();
			this.MajorRadius = source.MajorRadius;
			this.MinorRadius = source.MinorRadius;
			this.InwardPositiveNormals = source.InwardPositiveNormals;
		}

		public void Set(NVector3 origin, NVector3 normal, double majorRadius, double minorRadius)
		{
			this.Frame.SetOriginAndZAxis(origin, normal);
			this.MajorRadius = majorRadius;
			this.MinorRadius = minorRadius;
		}

		public override bool ValidateGeometry()
		{
			if (MajorRadius <= 0.0 || MinorRadius <= 0)
				return false;
			return true;
		}

		public override double? GetSize()
		{
			// MajorRadius scales the angular error in GetDifferenceScore.
			return MajorRadius;
		}

		public override string ToString()
		{
			return base.ToString() + $", MajorRadius: {MajorRadius}, MinorRadius: {MinorRadius}, InwardPositiveNormals: {InwardPositiveNormals}";
		}

		public override void ScaleLength(double s)
		{
			this.MajorRadius *= s;
			this.MinorRadius *= s;
		}

		public override void ScaleAngle(double s)
		{
			// do nothing
		}

		public override bool IsEqualWithinTolerance(GeometryBase geom, double linearTolerance = 1E-14, double angleToleranceDeg = 1E-14, bool treatOppositeDirectionAsEqual = false)
		{
			var torus = geom as Torus;
			if (torus == null)
				return false;
			// InwardPositiveNormals is not compared, and the axis check may treat opposite
			// directions as equal when asked.
			if (!GetOrigin().IsEqualWithinTolerance(torus.GetOrigin(), linearTolerance))
				return false;
			if (!GetAxis().IsEqualWithinToleranceDegrees(torus.GetAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual))
				return false;
			if (!MajorRadius.IsEqualWithinTolerance(torus.MajorRadius, linearTolerance))
				return false;
			if (!MinorRadius.IsEqualWithinTolerance(torus.MinorRadius, linearTolerance))
				return false;
			return true;
		}

		public override bool Merge(GeometryBase other, double linearEqualityTolerance, double angleEqualityTolerance)
		{
			// Merge only reports whether the other torus matches within the tolerances; it changes
			// neither shape.
			return IsEqualWithinTolerance(other, linearEqualityTolerance, angleEqualityTolerance);
		}

		public override double GetDifferenceScore(GeometryBase other)
		{
			Torus torus = other as Torus;
			if(torus == null)
				return double.MaxValue;
			List<double> errors = new List<double>();
			errors.Add(GetOrigin().Distance(torus.GetOrigin()));
			errors.Add(torus.MajorRadius - MajorRadius);
			errors.Add(torus.MinorRadius - MinorRadius);
			double angle = GetAxis().AngleBetweenIgnoreSign(torus.GetAxis());
			errors.Add(WeightingTools.GetAngularErrorAsDistance(angle, GetSize() ?? 1.0));
			return errors.MaxAbs();
		}

		public override void SetWithRandomData()
		{
			base.SetWithRandomData();
			MajorRadius = Globals.Rand.GetDouble(4.0, 10.0);
			// Minor draws from 1 to 3 sit below major draws from 4 to 10, so a random torus has a
			// minor radius smaller than its major radius.
			MinorRadius = Globals.Rand.GetDouble(1.0, 3.0);
		}

		#region Interfaces
		#region IRadius
		public double Radius
		{
			// Radius is an alias for MajorRadius, so setting it through IRadius leaves MinorRadius
			// unchanged.
			get { return MajorRadius; } 
			set 
			{ 
				MajorRadius = value;
			}
		} 
		#endregion

		#region IDirection
		public NVector3 GetDirection()
		{
			return GetAxis();
		}

		public void ReverseDirection()
		{
			// Flipping Z while keeping X reverses the axis without changing the frame's in-plane X
			// direction.
			Frame.FlipZAxisWhilePreservingXAxis();
		} 
		#endregion

		#region IPointReducible
		public NVector3 GetReduciblePoint()
		{
			return GetOrigin();
		} 
		#endregion
		#endregion

		public override PointAndNormal ProjectPoint(NVector3 measuredPt, NVector3f measuredDirPartToInst)
		{
			PointAndNormal target = new PointAndNormal();
			// Unlike Slot, no units profile is passed, and the measured direction is ignored; a
			// failed provider call yields null.
			if (!GeometryMathProviderInstance.geomMathProvider.ProjectPointToTorus(this, measuredPt, null, out target.point, out target.normal))
				return null;
			return target;
		}

		public override IList<PointAndNormal> ProjectPoints(List<NVector3> measuredPts, List<NVector3f> measuredDirsPartToInst, CancellationToken cancelToken = default)
		{
			// Delegates with only the points and the token; the direction list is not used.
			return this.ProjectPointsUsingSingle(measuredPts, cancelToken);
		}
	}
}
