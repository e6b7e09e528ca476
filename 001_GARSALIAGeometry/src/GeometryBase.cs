using GARSALIA.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GARSALIA.Geometry
{
	/// <summary>
	/// GeometryBase is an abstract class
	/// it cannot be instantiated and its abstract methods must be overridden by classes such as Plane and Line
	/// but GeometryBase still provides some useful common methods to all geometries
	/// </summary>
	[Serializable]
	public abstract class GeometryBase : IProjectionTarget, INTransform
	{
		public NTransform Frame { get; set; }

		protected GeometryBase()
		{
			Frame = new NTransform();
		}

		public void SetOrigin(NVector origin)
		{
			Frame.SetTranslation(origin);
		}

		public UnitsProfile Units { get; set; }


		public NTransform Transform
		{
			get => Frame; set => Frame = value;
		}
		public GeometryBase Convert(UnitsProfile from, UnitsProfile to)
		{
			var ret = this.MakeCopy();
			if (from == to) { return ret; }
			var lenFactor = UnitOfLength.GetConversionFactor(from.LengthUnits, to.LengthUnits);
			var angleFactor = UnitOfAngle.GetConversionFactor(from.AngleUnits, to.AngleUnits);
			ret.Scale(lenFactor, angleFactor);
			ret.Units = to;
			return ret;
		}

		/// <summary>
		/// override these in subclasses to scale quanities that have units.  e.g. Line.p1 and Line.p2
		/// </summary>
		public void Scale(double sLength)
		{
			Frame.ScaleTranslation(sLength);
			ScaleLength(sLength);
		}
		public void Scale(double sLength, double sAngle) { Scale(sLength); ScaleAngle(sAngle); }
		public abstract void ScaleLength(double s);
		public abstract void ScaleAngle(double s);


		public virtual void SetWithRandomData() { Frame.SetRandom(100, 120); }
		public virtual bool IsEqualWithinTolerance(GeometryBase geom, double linearTolerance = 1e-14, double angleToleranceDeg = 1e-14, bool treatOppositeDirectionAsEqual = false)
		{
			//NOTE: do not call these here ValidateGeometry(); geom.ValidateGeometry();
			// to validate, call the IList<GeomPrimitive> ValidatePrimList(this IList<GeomPrimitive> primitiveList);
			// this way any data that throws can be caught in a try initerferring the rest of the prim test data

			if (!Frame.IsEqualWithinTolerance(geom.Frame, linearTolerance)) { return false; }

			return true;
		}

		/// <summary>
		/// flips the z-axis of the transform frame to match the desired orientation of z-axis.
		/// preserves the x-axis, so this should ideally be used for projected geometries and not for initialized geometry
		/// please only use it on projected geometry or is it absolutely ok to lose data on the line or spots points
		/// </summary>
		/// <param name="desiredDirection"></param>
		public bool FlipZAxisToMatchDesired(NUnitVector desiredDirection)
		{
			if (GetAxis().Dot(desiredDirection) < 0)
			{
				FlipZAxisWhilePreservingXAxis();
				return true;
			}
			return false;
		}

		public void FlipZAxisWhilePreservingXAxis()
		{
			Frame.FlipZAxisWhilePreservingXAxis();
		}

		public virtual bool ValidateGeometry() { return true; }

		public virtual void Quantize(double nearestValue)
		{
			Frame.Quantize(nearestValue);
		}

		public virtual double? GetSize()
		{
			return null;
		}

		public NUnitVector GetAxis()
		{
			return Frame.GetZAxis();
		}
		public NVector GetOrigin()
		{
			return Frame.GetTranslation();
		}

		public virtual PointAndNormal ProjectPoint(NVector measuredPt)
		{
			return null;
		}

		public virtual IList<PointAndNormal> ProjectPoints(IList<NVector> measuredPts, CancellationTokenSource cancelToken = null)
		{
			return this.ProjectPointsUsingSingle(measuredPts, cancelToken);
		}

		public virtual PointAndNormal ProjectPointBounded(NVector measuredPt)
		{
			return ProjectPoint(measuredPt);
		}

		public bool ProjectPointToPrimitiveAndGetSignedDistance(NVector measuredPt, double targetOffset, out double signedDistance, bool boundedProjection = false)
		{
			signedDistance = 0.0;
			PointAndNormal results = null;
			if (boundedProjection) { results = this.ProjectPointBounded(measuredPt); }
			else { results = this.ProjectPoint(measuredPt); }
			if (results == null) { return false; }
			signedDistance = ProbeOffsetHelper.GetDistanceCompensatedForProbe(new ProbeOffsetCompensationInput() { probeCenter = measuredPt, probeOffset = targetOffset, projectionResults = results });
			return true;
		}

		public override string ToString()
		{
			return Frame.ToString();
		}

		public virtual IList<NVector> GetRepresentativePoints() { return null; }
		public virtual double GetDifferenceScore(GeometryBase other) { return double.MaxValue; }
	}
}
