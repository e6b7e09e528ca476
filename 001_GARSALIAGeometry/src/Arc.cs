/*
 * Models an arc as a Circle plus SpanDeg, the angle swept from the frame x-axis about the frame
 * z-axis. The arc always starts on the x-axis, so the reversing methods change Frame and SpanDeg
 * together.
 */
using GARSALIA.Core;
using System;

namespace GARSALIA.Geometry
{
	[Serializable]
	public class Arc : Circle
	{
		///the arc is propigated in the direction specified by the z-axis
		///SpanDeg determines the angluar distance from the x-axis
		public double SpanDeg { get; set; } = 360;

		public Arc() { }

		public Arc(Arc source) { Set(source); }

		public void Set(Arc source)
		{
			base.Set(source);
			SpanDeg = source.SpanDeg;
		}

		/// <summary>
		/// Rotates the frame by SpanDeg about z so the start lands on the old end, then keeps the
		/// complement: a span of 90 becomes 270.
		/// </summary>
		public void ReverseAngle()
		{
			var revs = 360 - SpanDeg;
			var t = new NTransform();
			t.SetRotation(new NAngleVector(0, 0, SpanDeg));
			Frame *= t;
			SpanDeg = revs;
		}

		/// <summary>
		/// Flipping z with x held and negating SpanDeg keeps the same start and swept points.
		/// </summary>
		public void ReverseArcDirection()
		{
			Frame.FlipZAxisWhilePreservingXAxis();
			SpanDeg = -SpanDeg;
		}

		public override void SetWithRandomData()
		{
			base.SetWithRandomData();
			SpanDeg = Globals.Rand.GetDoublePositive((359)) + 1;
		}

		public void GetSpanVectors(out NUnitVector start, out NUnitVector stop)
		{
			start = Frame.GetXAxis();

			var phi = SpanDeg * DoubleExtensionMethods.DegToRad;
			var v = new NUnitVector(System.Math.Cos(phi), System.Math.Sin(phi), 0);

			// The end direction is mapped as a free vector, so translation is ignored. A span of
			// 90 gives local (0,1,0), which is the frame y-axis.
			stop = (Frame * (NFreeVector)v).ToUnitVector();
		}

		public override bool IsEqualWithinTolerance(GeometryBase geom, double linearTolerance = 1e-14, double angleToleranceDeg = 1e-14, bool treatOppositeDirectionAsEqual = false)
		{
			if (!(geom is Arc a)) { return false; }
			if (!base.IsEqualWithinTolerance(geom, linearTolerance, angleToleranceDeg, treatOppositeDirectionAsEqual)) { return false; }
			if (!Frame.GetXAxis().IsEqualWithinToleranceDegrees(a.Frame.GetXAxis(), angleToleranceDeg, treatOppositeDirectionAsEqual)) { return false; }
			if (!a.SpanDeg.IsEqualWithinTolerance(SpanDeg, angleToleranceDeg)) { return false; }
			return true;
		}
	}

}
