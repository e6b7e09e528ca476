/*
 * Checks the geometry features against hand-worked results. It covers projection onto each
 * surface, fits and constructions, probe-compensated signed distance, clipping, comparison and
 * merging. It also covers unit conversion, simulated measurements and round trips of randomised
 * copies. The constructor fills three static math-provider slots with MathNet-based providers
 * before each test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GARSALIA.Core;
using GARSALIA.Geometry;
using GARSALIA.Optimization;
using GARSALIA.Stubs;
using Xunit;
using static GARSALIA.Tests.TestHelpers;

namespace GARSALIA.Tests
{
	public class GeometryTests
	{
		public GeometryTests()
		{
			GarsaliaOptimizationMathProviderFactoryInstance.Instance = new MathNetMathProviderFactory();
			GarsaliaCoreMathProviderFactoryInstance.Instance = new MathNetMathProviderFactory();
			GeometryMathProviderInstance.geomMathProvider = new GeometryMathProvider();
		}

		/// <summary>
		/// A plane's normal is its frame's z axis, so setting origin and z axis fixes the whole
		/// plane.
		/// </summary>
		private static Plane PlaneAt(NVector3 origin, NVector3 normal)
		{
			var p = new Plane();
			p.Frame.SetOriginAndZAxis(origin, normal);
			return p;
		}

		/// <summary>
		/// Checks the one-point projection and the list form. The list holds the same point twice
		/// and index 1 is read, so later entries must be handled too. The normal is checked only
		/// when one is given.
		/// </summary>
		private static void AssertProjects(GeometryBase g, NVector3 from, NVector3 to, NVector3? normal = null)
		{
			var single = g.ProjectPoint(from, NVector3f.Invalid);
			AssertNear(to, single.point, 1e-6);
			if (normal.HasValue)
				AssertNear(normal.Value, single.normal, 1e-6);
			AssertNear(to, g.ProjectPoints(new List<NVector3> { from, from }, null)[1].point, 1e-6);
		}

		[Fact]
		public void ProjectionOntoEveryFeature()
		{
			// Plane z = 3 drops (4,5,10) straight down to (4,5,3), normal +z.
			var plane = PlaneAt(new NVector3(0, 0, 3), new NVector3(0, 0, 1));
			AssertProjects(plane, new NVector3(4, 5, 10), new NVector3(4, 5, 3), new NVector3(0, 0, 1));
			var cylinder = new Cylinder { Radius = 2, Length = 10 };
			// (5,0,4) is 5 from the axis, so it lands on radius 2 along the same ray at (2,0,4),
			// normal +x. At z = 12, past the length of 10, the bounded projection is null.
			AssertProjects(cylinder, new NVector3(5, 0, 4), new NVector3(2, 0, 4), new NVector3(1, 0, 0));
			Assert.Null(cylinder.ProjectPointBounded(new NVector3(5, 0, 12)));
			var circle = new Circle();
			circle.Set(new NVector3(1, 2, 3), new NVector3(0, 0, 1), 5);
			// The point first drops into the circle's plane at (11,2,3). It then moves to 5 from
			// the centre along +x, giving (6,2,3).
			AssertProjects(circle, new NVector3(11, 2, 7), new NVector3(6, 2, 3));
			// The point is 10 above the centre, so it lands on the sphere 5 above the centre.
			AssertProjects(new Sphere(new NVector3(1, 2, 3), 5), new NVector3(1, 2, 13), new NVector3(1, 2, 8), new NVector3(0, 0, 1));
			var line = new Line(new NVector3(0, 0, 0), new NVector3(10, 0, 0));
			// The foot on the x axis is (3,0,0); x = 12 lies past the end at 10, so the bounded
			// projection is null.
			AssertProjects(line, new NVector3(3, 4, 0), new NVector3(3, 0, 0));
			Assert.Null(line.ProjectPointBounded(new NVector3(12, 1, 0)));
			// A 90 included angle makes the surface z = r, so (4,0,4) lies on it. (5,0,3) −
			// (4,0,4) = (1,0,−1) lies along the expected normal.
			AssertProjects(new Cone { IncludedAngle = 90, Length = 10 }, new NVector3(5, 0, 3), new NVector3(4, 0, 4), new NVector3(Math.Sqrt(0.5), 0, -Math.Sqrt(0.5)));
			// The major end lies 4 from the centre at (4,0,0). With InwardPositiveNormals off, the
			// normal there points outward, +x.
			AssertProjects(new Ellipse { MajorAxis = 4, MinorAxis = 2, InwardPositiveNormals = false }, new NVector3(6, 0, 1), new NVector3(4, 0, 0), new NVector3(1, 0, 0));
			// Width 4 puts the slot's side at y = 2, and the normal points outward, +y.
			AssertProjects(new Slot { Length = 10, Width = 4, InwardPositiveNormals = false }, new NVector3(0, 5, 0), new NVector3(0, 2, 0), new NVector3(0, 1, 0));
			// The tube centre is at (5,0,0) with radius 1, so (5,0,3) lands on the top at (5,0,1).
			AssertProjects(new Torus { MajorRadius = 5, MinorRadius = 1 }, new NVector3(5, 0, 3), new NVector3(5, 0, 1), new NVector3(0, 0, 1));
			AssertProjects(new PointGeometry(new NVector3(1, 2, 3), new NVector3(0, 0, 1)), new NVector3(5, 5, 5), new NVector3(1, 2, 3));
			var bounded = new BoundedPlane();
			bounded.Frame.SetOriginAndZAxis(new NVector3(0, 0, 3), new NVector3(0, 0, 1));
			// (1,1,10) lands inside the bounds at z = 3; x = 6 is expected to fall outside them
			// and give null.
			AssertNear(new NVector3(1, 1, 3), bounded.ProjectPointBounded(new NVector3(1, 1, 10)).point);
			Assert.Null(bounded.ProjectPointBounded(new NVector3(6, 0, 1)));

			// paraboloid z = r^2/4 - 1: the foot of the perpendicular from (2,0,3), found through the cubic roots
			var foot = new Paraboloid { FocalLength = 1, Length = 5 }.ProjectPoint(new NVector3(2, 0, 3), NVector3f.Invalid).point;
			// The foot must satisfy z = x²/4 − 1 and lie at right angles to the tangent (1,0,x/2),
			// since dz/dx = x/2.
			Assert.Equal(foot.x * foot.x / 4 - 1, foot.z, 9);
			Assert.Equal(0, (new NVector3(2, 0, 3) - foot).Dot(new NVector3(1, 0, foot.x / 2)), 9);
		}

		[Fact]
		public void FitsAndConstructions()
		{
			// All eight points have z = 3, so the fit is exact with normal ±z. Two points cannot
			// fix a plane.
			var onPlane = Enumerable.Range(0, 8).Select(i => new NVector3(Math.Cos(i) * (i + 1), Math.Sin(i * 1.7) * 3, 3)).ToList();
			Assert.True(PlaneFactory.MakePlane(onPlane, out double fitError, out BoundedPlane fitted, out _));
			Assert.Equal(1, Math.Abs(fitted.GetAxis().z), 9);
			Assert.Equal(0, fitError, 9);
			Assert.False(PlaneFactory.MakePlane(onPlane.Take(2).ToList(), out _, out _, out _));

			// The offsets from (1,2,3) are (5,0), (0,5) and (3,−4), each of length 5. Collinear
			// points have no circle.
			Assert.True(CircleFactory.MakeCircle(new NVector3(6, 2, 3), new NVector3(1, 7, 3), new NVector3(4, -2, 3), out Circle circle, out _));
			AssertNear(new NVector3(1, 2, 3), circle.GetOrigin());
			Assert.Equal(5, circle.Radius, 9);
			Assert.False(CircleFactory.MakeCircle(new NVector3(0, 0, 0), new NVector3(1, 1, 1), new NVector3(2, 2, 2), out _, out _));

			// Each of the four points is 5 from (1,2,3) along a different axis direction.
			Assert.True(SphereFactory.MakeSphere(new NVector3(6, 2, 3), new NVector3(1, 7, 3), new NVector3(1, 2, 8), new NVector3(-4, 2, 3), out Sphere sphere, out _));
			AssertNear(new NVector3(1, 2, 3), sphere.GetOrigin());
			Assert.Equal(5, sphere.Radius, 9);

			var x1 = PlaneAt(new NVector3(1, 0, 0), new NVector3(1, 0, 0));
			var y2 = PlaneAt(new NVector3(0, 2, 0), new NVector3(0, 1, 0));
			var z3 = PlaneAt(new NVector3(0, 0, 3), new NVector3(0, 0, 1));
			// x = 1, y = 2 and z = 3 meet at (1,2,3). Below, z = 0 and x = 0 meet along y, and
			// parallel planes z = 3 and z = 5 give no line.
			Assert.True(PointFactory.TryToMakePoint(x1, y2, z3, out var corner, out _));
			AssertNear(new NVector3(1, 2, 3), corner);
			Assert.True(LineFactory.MakeLine(PlaneAt(new NVector3(), new NVector3(0, 0, 1)), PlaneAt(new NVector3(), new NVector3(1, 0, 0)), out Line line, out _));
			Assert.Equal(1, Math.Abs(line.GetAxis().y), 9);
			Assert.False(LineFactory.MakeLine(z3, PlaneAt(new NVector3(0, 0, 5), new NVector3(0, 0, 1)), out _, out _));

			// A cut tilted 60 from the axis stretches radius 2 to 2 / cos 60 = 4 along the tilt,
			// and the minor axis stays 2. The square cut z3 gives a circle, so its major axis is
			// 2.
			var cut = PlaneAt(new NVector3(0, 0, 5), new NVector3(Math.Sin(Math.PI / 3), 0, Math.Cos(Math.PI / 3)));
			Assert.True(EllipseFactory.MakeEllipse(new Cylinder { Radius = 2, Length = 10 }, cut, out Ellipse ellipse, out _));
			Assert.Equal(4, ellipse.MajorAxis, 9);
			Assert.Equal(2, ellipse.MinorAxis, 9);
			Assert.True(EllipseFactory.MakeEllipse(new Cylinder { Radius = 2, Length = 10 }, z3, out Ellipse square, out _));
			Assert.Equal(2, square.MajorAxis, 9);

			// Origin (1,2,3), z along +z and x along normalised (1,1,0); the frame must hand back
			// those axes and the origin as translation.
			Assert.True(FrameFactory.MakeFrame(new NVector3(1, 2, 3), new NVector3(), new NAngleVector(), false, new NVector3(0, 0, 1), NVector3.Component.z, new NVector3(1, 1, 0).Normalize(), NVector3.Component.x, out NTransform frame, out _));
			AssertNear(new NVector3(1, 1, 0).Normalize(), frame.GetXAxis());
			AssertNear(new NVector3(0, 0, 1), frame.GetZAxis());
			AssertNear(new NVector3(1, 2, 3), frame.GetTranslation());
		}

		[Fact]
		public void SignedDistanceWithProbeCompensation()
		{
			var plane = PlaneAt(new NVector3(), new NVector3(0, 0, 1));
			// Each point is 2 from its feature, and the 0.5 probe radius is taken off, giving 1.5.
			Assert.True(plane.ProjectPointToPrimitiveAndGetSignedDistance(new NVector3(0, 0, 2), 0.5, out double distance));
			Assert.Equal(1.5, distance, 12);
			var line = new Line(new NVector3(0, 0, 0), new NVector3(10, 0, 0));
			Assert.True(line.ProjectPointToPrimitiveAndGetSignedDistance(new NVector3(3, 2, 0), 0.5, out distance));
			Assert.Equal(1.5, distance, 12);
		}

		[Fact]
		public void ClippingPlaneClipsBehind()
		{
			// Points on the side opposite the normal are clipped. The copy moved up 5 puts the
			// plane at z = 5, so z = 4 is clipped. RoundTrip must keep the set equal.
			var clip = new ClippingPlaneSet(new[] { PlaneAt(new NVector3(), new NVector3(0, 0, 1)) });
			Assert.True(clip.IsPointClipped(new NVector3(0, 0, -1)));
			Assert.False(clip.IsPointClipped(new NVector3(0, 0, 1)));
			var moved = new ClippingPlaneSet(clip);
			moved.Transform(new NTransform(new NVector3(0, 0, 5)));
			Assert.True(moved.IsPointClipped(new NVector3(0, 0, 4)));
			Assert.True(((ClippingPlaneSet)RoundTrip(moved)).IsEqualWithinTolerance(moved));
		}

		[Fact]
		public void CompareMergeConvertSimulateAndSave()
		{
			var arc = new Arc { Radius = 5, SpanDeg = 90 };
			Assert.True(arc.IsEqualWithinTolerance(new Arc(arc), 1e-9, 1e-6));
			// Planes at z = 5 and z = −5 share a normal but must compare unequal.
			Assert.False(PlaneAt(new NVector3(0, 0, 5), new NVector3(0, 0, 1)).IsEqualWithinTolerance(PlaneAt(new NVector3(0, 0, -5), new NVector3(0, 0, 1)), 1e-6, 1e-6, true));

			var a = new Line(new NVector3(0, 0, 0), new NVector3(5, 0, 0));
			// Overlapping segments 0–5 and 3–10 merge into 0–10, so the length is 10.
			Assert.True(a.Merge(new Line(new NVector3(3, 0, 0), new NVector3(10, 0, 0)), 1e-6, 1e-6));
			Assert.Equal(10, a.Length, 9);

			var c5 = new Circle();
			c5.Set(new NVector3(), new NVector3(0, 0, 1), 5);
			// A copy scores 0; moving the centre by 1 and the radius by 0.5 gives a positive
			// score.
			Assert.Equal(0, c5.GetDifferenceScore(new Circle(c5)), 9);
			var wider = new Circle();
			wider.Set(new NVector3(1, 0, 0), new NVector3(0, 0, 1), 5.5);
			Assert.True(c5.GetDifferenceScore(wider) > 0);

			var mm = new UnitsProfile { LengthUnits = UnitOfLength.UnitType.Millimeters };
			var inches = new UnitsProfile { LengthUnits = UnitOfLength.UnitType.Inches };
			var circle = new Circle();
			circle.Set(new NVector3(25.4, 0, 0), new NVector3(0, 0, 1), 25.4);
			// 25.4 mm becomes 1 in for both the centre and the radius, and the source circle keeps
			// 25.4.
			var converted = (Circle)circle.Convert(mm, inches);
			AssertNear(new NVector3(1, 0, 0), converted.GetOrigin());
			Assert.Equal(1, converted.Radius, 12);
			Assert.Equal(25.4, circle.Radius);
			var plane = (Plane)PlaneAt(new NVector3(0, 0, 25.4), new NVector3(0, 0, 1)).Convert(mm, inches);
			// The plane at 25.4 mm moves to z = 1 in, so the point at z = 3 evaluates to 2.
			Assert.Equal(2, plane.EvaluatePoint(new NVector3(0, 0, 3)), 9);

			var features = new GeometryBase[] { c5, new Cylinder { Radius = 2, Length = 5 }, new Ellipse { MajorAxis = 4, MinorAxis = 2 }, a, new Slot { Length = 10, Width = 4 }, new Sphere(new NVector3(), 5), new BoundedPlane(), new Cone { IncludedAngle = 90, Length = 3 }, new PointGeometry(new NVector3(1, 2, 3), new NVector3(0, 0, 1)) };
			// the first seven simulate measurements
			foreach (var g in features.Take(7))
			{
				// Called through dynamic because the method is not reached through GeometryBase;
				// it returns points and directions.
				var simulated = ((dynamic)g).SimulateMeasurements(1, 0, 0.5, 0.25);
				List<NVector3> points = simulated.Item1, directions = simulated.Item2;
				Assert.NotEmpty(points);
				Assert.Equal(points.Count, directions.Count);
				// each point lies off the surface by the planar and the radial offset at most
				Assert.All(points, p => Assert.True((p - g.ProjectPoint(p, NVector3f.Invalid).point).Length() <= Math.Sqrt(0.5 * 0.5 + 0.25 * 0.25) + 1e-9, g.GetType().Name));
			}
			// an ellipse is probed along its radius in its plane, toward the centre for inward normals
			var (ellipsePts, ellipseDirs) = new Ellipse { MajorAxis = 4, MinorAxis = 2 }.SimulateMeasurements(1, 0, 0, 0.25);
			for (int i = 0; i < ellipsePts.Count; i++)
				AssertNear(ellipsePts[i].Normalize().Reverse(), ellipseDirs[i]);

			// Each feature, plus arc, torus, paraboloid and plain plane, gets a randomised copy
			// that must survive RoundTrip within 1e-12 and 1e-9.
			foreach (var g in features.Concat(new GeometryBase[] { arc, new Torus { MajorRadius = 5, MinorRadius = 1 }, new Paraboloid { FocalLength = 1, Length = 5 }, new Plane() }))
			{
				var copy = (GeometryBase)g.MakeCopy();
				copy.SetWithRandomData();
				Assert.True(copy.IsEqualWithinTolerance((GeometryBase)RoundTrip(copy), 1e-12, 1e-9), g.GetType().Name);
			}
		}
	}
}
