using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using GARSALIA.Core;

namespace GARSALIA.Geometry
{
	/// <summary>A sub-portion of a <see cref="Circle"/>.</summary>
	[Blur("Arc", 0)]
	public class Arc : Circle, INominalLengthProvider, IIntersectionFinder
	{
		#region Data Members

		#endregion

		#region Constructors

		/// <inheritdoc />
		public override void Serialize(BlurSerializer s)
		{
			base.Serialize(s);
			s.Write(SpanDeg);
		}

		/// <summary>
		/// Angle baselined off x axis
		/// </summary>
		[SuppressMessage("Correctness", "RCS1232:Order elements in documentation comment.", Justification = "<Pending>")]
		public double SpanDeg { get; set; } = 360;
		
		/// <summary>Blur deserialization constructor.</summary>
		[SuppressMessage("ReSharper", "RedundantNameQualifier")]
		protected Arc(BlurSerializer s) : base(s)
		{
			SpanDeg = s.ReadDouble();
		}

		/// <summary>Initializes a new instance of the <see cref="Arc"/> class.</summary>
		public Arc() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="Arc"/> class.
		/// </summary>
		/// <param name="source">The source.</param>
		public Arc(Arc source)
		{
			Set(source);
		}

		/// <summary>Sets the specified source.</summary>
		/// <param name="source">The source.</param>
		public void Set(Arc source)
		{
			base.Set((Circle)source);
			SpanDeg = source.SpanDeg;
		}

		/// <summary>
		/// Flips the start and stop vectors.
		/// </summary>
		public void ReverseAngle()
		{
			double reversedSpanDeg = 360 - SpanDeg;
			NTransform t = new NTransform();
			t.SetRotation(new NAngleVector(0, 0, SpanDeg));
			this.Frame *= t;
			SpanDeg = reversedSpanDeg;
		}

		/// <summary>
		/// Reverses the direction of the arc.
		/// </summary>
		public void ReverseArcDirection()
		{
			this.Frame.FlipZAxisWhilePreservingXAxis();
			this.SpanDeg = -SpanDeg;
		}

		#endregion

		/// <inheritdoc />
		public override void SetWithRandomData()
		{
			base.SetWithRandomData();
			SpanDeg = Globals.Rand.GetDoublePositive(359) + 1;
		}

		#region Methods

		/// <summary>
		/// Gets the start and stop vectors defining the arc in world coordinates.
		/// </summary>
		/// <param name="start">The start.</param>
		/// <param name="stop">The stop.</param>
		public void GetSpanVectors(out NVector3 start, out NVector3 stop)
		{
			start = Frame.GetXAxis();
			double angleInRad = SpanDeg * (Math.PI / 180);
			NVector3 stopInPlaneFrame = new NVector3(Math.Cos(angleInRad), Math.Sin(angleInRad), 0).Normalize();
			stop = Frame.MultiplyRot(stopInPlaneFrame).Normalize();
		}

		/// <summary>Determines equality within tolerance.</summary>
		/// <param name="geom">The geom.</param>
		/// <param name="linearTolerance">The linear tolerance.</param>
		/// <param name="angleToleranceDeg">The angle tolerance degrees.</param>
		/// <param name="treatOppositeDirectionAsEqual">if set to <c>true</c> [treat opposite direction as equal].</param>
		/// <returns>False if now within tolerance, or if the object types don't match.</returns>
		public override bool IsEqualWithinTolerance(GeometryBase geom, double linearTolerance = 1e-14,
			double angleToleranceDeg = 1e-14, bool treatOppositeDirectionAsEqual = false)
		{
			var otherArc = geom as Arc;
			if (otherArc == null)
			{
				return false;
			}

			if (!base.IsEqualWithinTolerance(geom, linearTolerance, angleToleranceDeg,
				treatOppositeDirectionAsEqual))
			{
				return false;
			}

			var axis1 = Frame.GetXAxis();
			var axis2 = otherArc.Frame.GetXAxis();
			if (!axis1.IsEqualWithinToleranceDegrees(axis2, angleToleranceDeg, treatOppositeDirectionAsEqual))
			{
				return false;
			}

			if (!otherArc.SpanDeg.IsEqualWithinTolerance(SpanDeg, angleToleranceDeg, false))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Projects the point onto the arc, snapping to the nearest arc end when the point lies outside the span.
		/// </summary>
		/// <param name="measuredPt">The measured point.</param>
		public PointAndNormal ProjectPointBoundedSnapToEnds(NVector3 measuredPt)
		{
			var pointSet = new PointAndNormal();
			var ptInPlane = !Frame * measuredPt; //get measured point in arc flat plane
			double sign = SpanDeg < 0 ? -1 : 1; // a reversed arc (negative span) runs clockwise from the X axis
			double spanDeg = sign * SpanDeg;
			double angleMeasured = Math.Atan2(sign * ptInPlane.y, ptInPlane.x);
			double angleMeasuredDeg = angleMeasured / (Math.PI / 180);
			if (angleMeasuredDeg < 0)
			{
				angleMeasuredDeg += 360; // Get it into the range of 0-360
			}

			double angleToUseDeg;

			// See if it's in our span, and if not pick the arc end that's closest
			if (angleMeasuredDeg <= spanDeg)
			{
				angleToUseDeg = angleMeasuredDeg;
			}
			else
			{
				// See if the measured angle is closer to 360 or to SpanDeg
				double distTo360 = 360 - angleMeasuredDeg;
				double distToSpanEnd = angleMeasuredDeg - spanDeg;
				angleToUseDeg = distTo360 < distToSpanEnd ? 0 : spanDeg;
			}
			double angleToUseRad = sign * angleToUseDeg * (Math.PI / 180);
			var ptOnCircleInPlaneFrame = new NVector3(
				Radius * Math.Cos(angleToUseRad),
				Radius * Math.Sin(angleToUseRad),
				0);
			pointSet.point = Frame * ptOnCircleInPlaneFrame; // Convert it back to world coords

			var normalInFlatFrame = ptOnCircleInPlaneFrame.Normalize();
			pointSet.normal = Frame.MultiplyRot(normalInFlatFrame).Normalize();
			if (InwardPositiveNormals)
			{
				pointSet.normal = pointSet.normal.Reverse();
			}
			return pointSet;
		}

		/// <summary>
		/// Gets the start and stop measure angles relative to some reference frame. The angle returned will take into account
		/// the Z axis in accordance with the right-hand rule.
		/// </summary>
		/// <param name="frameOfRef">the frame of reference that the angles should be relative to</param>
		/// <param name="angleRepresentation360">Should the returned angle go from 0 to 360, otherwise angles from (-180,+180) are returned</param>
		/// <returns>Angles allowing you to see when the stop angle crosses the 0/360 boundary. The possible combos
		/// are (-180,180), (0,360), (180,360), etc.</returns>
		public NProjectedAngles GetProjectedAngles(NTransform frameOfRef, bool angleRepresentation360)
		{
			NVector3 startInWorld, stopInWorld;
			GetSpanVectors(out startInWorld, out stopInWorld);
			NTransform worldInRef = !frameOfRef;
			NVector3 startInRef = worldInRef.MultiplyRot(startInWorld).Normalize();
			NVector3 stopInRef = worldInRef.MultiplyRot(stopInWorld).Normalize();
			NProjectedAngles prjAngles = new NProjectedAngles(startInRef, stopInRef);
			prjAngles.UnwrapAngles(angleRepresentation360);
			return prjAngles;
		}

		#endregion
	}
}
