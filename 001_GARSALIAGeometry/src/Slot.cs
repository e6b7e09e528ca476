/*
 * Models a slot lying in the XY plane of its frame, with Length along X, Width along Y and Z as
 * the normal, and either Round or Square ends. Representative points, difference scores and
 * equality checks read Length, Width and the frame, and point projection is handed to the shared
 * geometry math provider.
 */
using System;
using System.Collections.Generic;
using GARSALIA.Core;
using GARSALIA.Optimization;

namespace GARSALIA.Geometry
{
	[Serializable]
	public class Slot : GeometryBase, IDirection, IPlanar, IPointReducible, IProjectionTarget, ILength
	{
		public double Length { get; set; }
		public double Width { get; set; }
		public bool InwardPositiveNormals { get; set; }
		public TypeOfSlot SlotType { get; set; }

		public enum TypeOfSlot
		{
			Round,
			Square
		}

		public Slot() : base()
		{
			Length = 2;
			Width = 1;
			InwardPositiveNormals = true;
			SlotType = TypeOfSlot.Round;
		}

		public Slot(Slot source)
		{
			Set(source);
		}

		public override void Quantize(double nearestValue)
		{
			base.Quantize(nearestValue);
			Length = Length.Quantize(nearestValue);
			Width = Width.Quantize(nearestValue);
		}

		public override bool ValidateGeometry()
		{
			if (Length <= 0 || Width <= 0)
				return false;
			return true;
		}

		public override double? GetSize()
		{
			// Size is the mean of the two dimensions, so the defaults 2 and 1 give 1.5; it scales
			// the angular error in GetDifferenceScore.
			return (Length + Width) / 2.0;
		}

		public override IList<NVector> GetRepresentativePoints()
		{
			List<NVector> representativePts = null;
			// Square slots give eight points, all at z = 0 in the frame: the four corners plus the
			// midpoints of the four edges.
			if (SlotType == TypeOfSlot.Square)
			{
				double halfLength = Length / 2.0;
				double halfWidth = Width / 2.0;
				representativePts = new List<NVector>()
				{
					this.Frame * new NVector(halfLength, halfWidth, 0.0),
					this.Frame * new NVector(0, halfWidth, 0),
					this.Frame * new NVector(-halfLength, halfWidth, 0),
					this.Frame * new NVector(-halfLength, 0, 0),
					this.Frame * new NVector(-halfLength, -halfWidth, 0),
					this.Frame * new NVector(0, -halfWidth, 0),
					this.Frame * new NVector(halfLength, -halfWidth, 0),
					this.Frame * new NVector(halfLength, 0, 0)
				};
			}
			else
			{
				double halfLength = Length / 2.0;
				double halfWidth = Width / 2.0;
				// Round slots give the two midpoints of the long sides, then five points at 45
				// degree steps on each end arc, twelve points in all. The arc centres sit at x =
				// ±(halfLength − halfWidth) with radius halfWidth. For Length 2 and Width 1, the
				// centres are at ±0.5 and the arcs reach out to x = ±1.
				representativePts = new List<NVector>()
				{
					this.Frame * new NVector(0, halfWidth, 0),
					this.Frame * new NVector(0, -halfWidth, 0),
				};
				double th = -90;
				// left half of cylinder
				for (int i = 0; i < 5; i++)
				{
					// The fifth angle is set to 90 directly, which is also where four 45 degree
					// steps from -90 land.
					if (i == 4)
						th = 90.0;
					NVector pt = new NVectorCylindric(halfWidth, th, 0).GetCartesian();

					NVector ptInFrame = this.Frame * (pt + new NVector(halfLength - halfWidth, 0, 0));
					representativePts.Add(ptInFrame);
					th += 45.0;
				}
				th = 90.0;
				// right half of cylinder
				for (int i = 0; i < 5; i++)
				{
					// Likewise, the second arc runs through 90, 135, 180 and 225, then ends at
					// 270.
					if (i == 4)
						th = 270.0;
					NVector pt = new NVectorCylindric(halfWidth, th, 0).GetCartesian();
					NVector ptInFrame = this.Frame * (pt + new NVector(-(halfLength - halfWidth), 0, 0));
					representativePts.Add(ptInFrame);
					th += 45.0;
				}
			}
			return representativePts;
		}

		public override double GetDifferenceScore(GeometryBase other)
		{
			Slot slot = other as Slot;
			if(slot == null)
				return double.MaxValue;
			List<double> errors = new List<double>();
			errors.Add(GetOrigin().Distance(slot.GetOrigin()));
			errors.Add(slot.Width - Width);
			errors.Add(slot.Length - Length);
			// Axes are compared ignoring sign, and the angle is turned into a distance at this
			// slot's size so it can be weighed against the linear errors. The score is the largest
			// absolute error.
			double angle = GetAxis().AngleBetweenIgnoreSign(slot.GetAxis());
			errors.Add(WeightingTools.GetAngularErrorAsDistance(angle, GetSize() ?? 1.0));
			return errors.MaxAbs();
		}

		public NVector GetReduciblePoint()
		{
			return GetOrigin();
		}

		public Plane GetPlane()
		{
			return new Plane()
			{
				Frame = this.Frame.MakeCopy()

			};
		}

		public void FlipLengthAndWidthIfNeeded()
		{
			// Keeps Length as the larger dimension; equal values are left as they are.
			if (Length < Width)
				FlipLengthAndWidth();
		}

		public void FlipLengthAndWidth()
		{
			double len = Length;
			Length = Width;
			Width = len;
			NUnitVector xAxis = Frame.GetZAxis();
			NUnitVector yAxis = Frame.GetYAxis();
			NUnitVector zAxis = xAxis * yAxis;
			// The frame's axes are rebuilt from its old Y and Z axes alongside the swap of the two
			// values.
			Frame.SetAxes(yAxis, zAxis, xAxis);
		}

		public void ReverseNormalDirection()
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

		public void Set(Slot source)
		{
			this.Frame = source.Frame.MakeCopy();
			this.Length = source.Length;
			this.Width = source.Width;
			this.SlotType = source.SlotType;
			InwardPositiveNormals = source.InwardPositiveNormals;
		}

		public override void ScaleLength(double s)
		{
			this.Length *= s;
			this.Width *= s;
		}

		public override void ScaleAngle(double s)
		{
			// do nothing
		}

		public override void SetWithRandomData()
		{
			base.SetWithRandomData();
			double length = 0;
			double width = 0;
			length = Globals.Rand.GetDouble(4.0, 10.0);
			width = Globals.Rand.GetDouble(1.0, 5.0);
			// The larger draw becomes Length, so random slots keep Length at least equal to Width.
			if(length > width)
			{
				this.Length = length;
				this.Width = width;
			}
			else
			{
				this.Length = width;
				this.Width = length;
			}
		}

		public override string ToString()
		{
			return base.ToString() + $", Length: {Length}, Width: {Width}, SlotType: {SlotType}, InwardPositiveNormals: {InwardPositiveNormals}";
		}

		public override bool IsEqualWithinTolerance(GeometryBase geom, double linearTolerance = 1e-14, double angleToleranceDeg = 1e-14, bool treatOppositeDirectionAsEqual = false)
		{
			var slot = geom as Slot;
			if (slot == null)
				return false;
			// InwardPositiveNormals is not compared; both the normal and the X axis must match,
			// and the X axis fixes the slot's in-plane orientation.
			if (!GetOrigin().IsEqualWithinTolerance(slot.GetOrigin(), linearTolerance))
				return false;
			if (!Frame.GetZAxis().IsEqualWithinToleranceDegrees(slot.Frame.GetZAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual))
				return false;
			if (!Frame.GetXAxis().IsEqualWithinToleranceDegrees(slot.Frame.GetXAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual))
				return false;
			if (!Length.IsEqualWithinTolerance(slot.Length, linearTolerance))
				return false;
			if (!Width.IsEqualWithinTolerance(slot.Width, linearTolerance))
				return false;
			if (SlotType != slot.SlotType)
				return false;
			return true;
		}

		public override PointAndNormal ProjectPoint(NVector measuredPt)
		{
			PointAndNormal target = new PointAndNormal();
			// A slot with no Units falls back to a default UnitsProfile for the provider call.
			UnitsProfile unitsProfile = Units ?? new UnitsProfile();
			if (!GeometryMathProviderInstance.geomMathProvider.ProjectPointToSlot(this, measuredPt, unitsProfile, out target.point, out target.normal))
				return null;
			if (SlotType == TypeOfSlot.Square)
			{
				// For square slots, the provider's normal is replaced by the unit vector from the
				// projected point toward the measured point.
				target.normal = new NUnitVector(measuredPt - target.point);
			}
			return target;
		}
	}
}
