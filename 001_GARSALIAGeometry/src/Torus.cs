using System;
using System.Collections.Generic;
using GARSALIA.Core;
using GARSALIA.Optimization;

namespace GARSALIA.Geometry
{
	[Serializable]
	public class Torus : GeometryBase, IRadius, IDirection, IPointReducible, IProjectionTarget
	{
		public double MajorRadius { get; set; }
		public double MinorRadius { get; set; }
		public bool InwardPositiveNormals { get; set; }

		public Torus()
			: base()
		{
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

		public void Set(NVector origin, NUnitVector normal, double majorRadius, double minorRadius)
		{
			this.Frame.SetOriginAndZAxis(origin, normal);
			this.MajorRadius = majorRadius;
			this.MinorRadius = minorRadius;
		}

		public override void Quantize(double nearestValue)
		{
			base.Quantize(nearestValue);
			MajorRadius = MajorRadius.Quantize(nearestValue);
			MinorRadius = MinorRadius.Quantize(nearestValue);
		}

		public override bool ValidateGeometry()
		{
			if (MajorRadius <= 0.0 || MinorRadius <= 0)
				return false;
			return true;
		}

		public override double? GetSize()
		{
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
			MinorRadius = Globals.Rand.GetDouble(1.0, 3.0);
		}

		#region Interfaces
		#region IRadius
		public double Radius
		{
			get { return MajorRadius; } 
			set 
			{ 
				MajorRadius = value;
			}
		} 
		#endregion

		#region IDirection
		public NUnitVector GetDirection()
		{
			return GetAxis();
		}

		public void ReverseDirection()
		{
			Frame.FlipZAxisWhilePreservingXAxis();
		} 
		#endregion

		#region IPointReducible
		public NVector GetReduciblePoint()
		{
			return GetOrigin();
		} 
		#endregion
		#endregion

		public override PointAndNormal ProjectPoint(NVector measuredPt)
		{
			PointAndNormal target = new PointAndNormal();
			UnitsProfile unitsProfile = Units ?? new UnitsProfile();
			if (!GeometryMathProviderInstance.geomMathProvider.ProjectPointToTorus(this, measuredPt, unitsProfile, out target.point, out target.normal))
				return null;
			return target;
		}
	}
}
