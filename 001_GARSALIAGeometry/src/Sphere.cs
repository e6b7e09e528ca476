/*
 * Models a sphere as a frame origin for the centre plus a radius; the frame's orientation plays no
 * part in scoring, equality or projection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARSALIA.Core;
using GARSALIA.Optimization;

namespace GARSALIA.Geometry
{
	[Serializable]
	public class Sphere : GeometryBase, IPointReducible, IRadius, IProjectionTarget
	{
		public double Radius { get; set; }
		public bool InwardPositiveNormals { get; set; }

		public Sphere()
			: base()
		{
			Radius = 1;
		}
		public Sphere(Sphere source)
		{
			this.Set(source);
		}

		public Sphere(NVector center, double radius)
		{
			this.Set(center, radius);
		}

		public void Set(Sphere source)
		{
			this.Frame = source.Frame.MakeCopy();
			this.Radius = source.Radius;
			this.InwardPositiveNormals = source.InwardPositiveNormals;
		}

		public void Set(NVector center, double radius)
		{
			// Only the translation changes; the frame's axes are left as they were.
			this.Frame.SetTranslation(center);
			this.Radius = radius;
		}


		public override void Quantize(double nearestValue)
		{
			base.Quantize(nearestValue);
			Radius = Radius.Quantize(nearestValue);
		}

		public override bool ValidateGeometry()
		{
			if (Radius <= 0)
				return false;
			return true;
		}

		public override double? GetSize()
		{
			return Radius;
		}

		public override IList<NVector> GetRepresentativePoints()
		{
			IList<NVector> representativePts = new List<NVector>();
			double theta = 0;
			// Steps both spherical angles from 0 to 324 degrees in 36 degree increments, giving
			// 100 surface points mapped through the frame.
			for (int i = 0; i < 10; i++)
			{
				double phi = 0;
				for (int j = 0; j < 10; j++)
				{
					NVector pt = new NVectorSpheric(Radius, theta,phi).GetCartesian();
					NVector ptInFrame = Frame * pt;
					representativePts.Add(ptInFrame);
					phi += 36; // 360 / 10
				}
				theta += 36.0;
			}
			return representativePts;
		}



		public override double GetDifferenceScore(GeometryBase other)
		{
			Sphere sphere = other as Sphere;
			if (sphere == null)
				return double.MaxValue;
			List<double> errors = new List<double>();
			errors.Add(GetOrigin().Distance(sphere.GetOrigin()));
			// The score is the larger absolute value of centre distance and radius difference.
			// Centres 0.2 apart with radii 1 and 1.5 give a score of 0.5.
			errors.Add(sphere.Radius - Radius);
			return errors.MaxAbs();
		}

		public NVector GetReduciblePoint()
		{
			return GetOrigin();
		}

		public override bool IsEqualWithinTolerance(GeometryBase geom, double linearTolerance = 1E-14, double angleToleranceDeg = 1E-14, bool treatOppositeDirectionAsEqual = false)
		{
			var sphere = geom as Sphere;
			if (sphere == null)
				return false;
			// Only centre and radius are compared; axes and InwardPositiveNormals do not matter.
			if (!GetOrigin().IsEqualWithinTolerance(sphere.GetOrigin(), linearTolerance))
				return false;
			if (!Radius.IsEqualWithinTolerance(sphere.Radius, linearTolerance))
				return false;
			return true;
		}

		public override void ScaleLength(double s)
		{
			this.Radius *= s;
		}

		public override void ScaleAngle(double s)
		{
			// do nothing
		}

		public override void SetWithRandomData()
		{
			base.SetWithRandomData();
			Radius = Globals.Rand.GetDouble(0.25, 4.0);
		}

		public override string ToString()
		{
			return base.ToString() + $", Radius: {Radius}, InwardPositiveNormals: {InwardPositiveNormals}";
		}

		public override PointAndNormal ProjectPoint(NVector measuredPt)
		{
			PointAndNormal target = new PointAndNormal();
			NVector center = GetOrigin();
			// The normal points from the centre toward the measured point, and the surface point
			// lies Radius along it. With the centre at the origin, radius 2 and a measured point
			// at (3,0,0), the normal is (1,0,0) and the point is (2,0,0).
			target.normal = new NUnitVector(measuredPt - center);
			target.point = center + (NVector)target.normal * Radius;
			// The reversal comes after the point is placed, so only the reported normal direction
			// depends on InwardPositiveNormals.
			if (InwardPositiveNormals)
				((NVector)(target.normal)).Reverse();
			return target;
		}
	}
}
