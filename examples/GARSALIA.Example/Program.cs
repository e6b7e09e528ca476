/*
 * Sets the math providers that the optimization, core and geometry libraries call into, then runs
 * one small job from each library on fixed input and prints the outcome. The jobs are a circle fit
 * solved two ways, colours from a go/no-go colorizer, a Blur round trip, a composed transform,
 * octree queries, a plane fit, two surface projections, and an export of two features through the
 * composed export plug-in. The providers are set before any library call.
 */
using System;
using System.Collections.Generic;
using System.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Threading;
using GARSALIA.Core;
using GARSALIA.Core.Tolerance.Entities;
using GARSALIA.Enterprise;
using GARSALIA.Enterprise.MetrologyReporting;
using GARSALIA.Enterprise.Models;
using GARSALIA.Geometry;
using GARSALIA.Logging;
using GARSALIA.Optimization;
using GARSALIA.Stubs;

namespace GARSALIA.Example
{
	// Does the host program's part: hands in the math providers, then runs each library's jobs on a little input.
	public static class Program
	{
		public static void Main()
		{
			GarsaliaOptimizationMathProviderFactoryInstance.Instance = new MathNetMathProviderFactory();
			GarsaliaCoreMathProviderFactoryInstance.Instance = new MathNetMathProviderFactory();
			GeometryMathProviderInstance.geomMathProvider = new GeometryMathProvider();

			var log = LogItFactory.Instance.GetLogger("Example");
			log.Info("Logging through NLog");

			// Printing the problem after Solve shows the values the solver left in it, which
			// should be near centre (1, 2, 3) and radius 5.
			var circle = new CircleProblem();
			var gaussNewton = new SystemSolver(circle);
			Console.WriteLine($"SystemSolver: {gaussNewton.Solve()}, {circle}, objective {gaussNewton.FinalObjective:G3}");
			// A new problem, so the second solver starts from the guess (0.5, -0.3, 1.5, 4) rather
			// than from the first solver's answer.
			circle = new CircleProblem();
			var hookeJeeves = new SystemSolverHookeJeeves(circle);
			Console.WriteLine($"SystemSolverHookeJeeves: {hookeJeeves.Solve()}, {circle}, objective {hookeJeeves.FinalObjective:G3}");

			// Against a symmetric tolerance of 0.1, -0.3 lies below it, 0 lies inside and 0.3 lies
			// above, so the three colours show each case.
			var colorizer = new DynamicColorizer(StopColorSettingsFactory.GetStyleFromStyleType(ColorizerStyleType.TolerancedGoNoGo), StopValueSettings.CreateDefault());
			colorizer.SetTolerance(ToleranceDeviation.CreateSymmetric(0.1));
			var colours = colorizer.GetStops().GetColors(new List<double> { -0.3, 0, 0.3 });
			Console.WriteLine("Colours of -0.3, 0, 0.3 with tolerance 0.1: " + string.Join(", ", colours.Select(c => $"({c.R},{c.G},{c.B})")));

			var settings = WorkingColorizerSettings.CreateDefault();
			var stream = new MemoryStream();
			BlurSerializer.Serialize(stream, settings);
			// Serialize leaves the stream at its end, so without the rewind Deserialize would
			// start reading there.
			stream.Position = 0;
			Console.WriteLine($"Blur round trip of {stream.Length} bytes reads back equal: {settings.Equals(BlurSerializer.Deserialize(stream))}");

			// The 90 degree turn about Z acts first: (1,0,0) turns to (0,1,0), and the move then
			// gives (1,3,3); the inverse !frame should take it back to (1,0,0).
			var frame = new NTransform(new NVector3(1, 2, 3)) * new NTransform(0, 0, 90);
			var moved = frame * new NVector3(1, 0, 0);
			Console.WriteLine($"Turn 90 deg about Z, then move by (1,2,3): (1,0,0) -> ({moved}), back -> ({(!frame * moved).Quantize(1e-9)})");
			// Only points 0 and 1 lie within 1.5 of the origin, and the ray from (5,5,-10) along
			// +Z passes through point 2 at (5,5,5).
			var octree = new Octree(CloudMetadata.None, 0.125);
			octree.AddData(new List<NVector3> { new(0, 0, 0), new(1, 0, 0), new(5, 5, 5) });
			Console.WriteLine("Octree: points within 1.5 of the origin: " + string.Join(",", octree.GetIndicesInRadius(new NVector3(), 1.5)) + "; nearest to the line x=5, y=5: " + octree.GetClosestIndexToRay(new Ray(new NVector3(5, 5, -10), new NVector3(0, 0, 1), null)));

			// All points have z = 3 while x and y vary (i = 0 gives (1,0,3)), so the fitted normal
			// should lie along Z with an error near zero.
			var onPlane = Enumerable.Range(0, 8).Select(i => new NVector3(Math.Cos(i) * (i + 1), Math.Sin(i * 1.7) * 3, 3)).ToList();
			PlaneFactory.MakePlane(onPlane, out double fitError, out BoundedPlane fitted, out _);
			Console.WriteLine($"Plane fit of 8 points on z=3: normal ({fitted.GetAxis()}), max fit error {fitError}");
			// (5,0,4) lies 5 from the Z axis; pulled in to radius 2 it becomes (2,0,4).
			var cylinder = new Cylinder { Radius = 2, Length = 10 };
			Console.WriteLine($"Cylinder r 2 along Z: (5,0,4) projects to ({cylinder.ProjectPoint(new NVector3(5, 0, 4), NVector3f.Invalid).point})");
			// (5,0,3) lies 3 above the tube centre (5,0,0), so the nearest point on a tube of
			// radius 1 is (5,0,1), with normal (0,0,1).
			var onTorus = new Torus { MajorRadius = 5, MinorRadius = 1 }.ProjectPoint(new NVector3(5, 0, 3), NVector3f.Invalid);
			Console.WriteLine($"Torus R 5, r 1: (5,0,3) projects to ({onTorus.point}), normal ({onTorus.normal})");

			// The program that loads the export plug-in composes it; the upload needs a token in the settings file.
			var export = new ContainerConfiguration().WithAssembly(typeof(ExportToMetrologyReporting).Assembly).CreateContainer().GetExport<IExportData>();
			export.OnStatusUpdated += (_, status) => Console.WriteLine($"Export status: {status} (authorized: {export.IsAuthorized}, settings in {MRSettingsManager.SettingsFolder})");
			((ExportToMetrologyReporting)export).BypassUI = true;
			var hole = new Circle { Radius = 1 };
			hole.SetOrigin(new NVector3(1, 2, 3));
			var inches = new UnitsProfile { LengthUnits = UnitOfLength.UnitType.Inches };
			var data = new EnterpriseData { ProgramName = "Bracket", ProgramId = Guid.NewGuid(), SampleId = Guid.NewGuid() };
			data.Features.Add(new EnterpriseFeature { FeatureId = Guid.NewGuid(), FeatureName = "Hole", FeatureType = MeasurementFeatureType.Circle, NominalGeometry = hole, SourceUnits = inches });
			data.Features.Add(new EnterpriseFeature { FeatureId = Guid.NewGuid(), FeatureName = "Top", FeatureType = MeasurementFeatureType.Plane, NominalGeometry = new Plane(), SourceUnits = inches });
			export.ExportData(data);
			Console.WriteLine("Uploader outbox: " + (Environment.GetEnvironmentVariable("NEXUS_STUB_OUTBOX") ?? Path.Combine(Path.GetTempPath(), "NexusOutbox")));
		}
	}

	// Eight points on a circle of radius 5 about (1,2,3) in the plane z=3; unknowns: centre and radius.
	public class CircleProblem : ISolveable
	{
		private readonly double[] v = { 0.5, -0.3, 1.5, 4 };

		public void GetSystemSize(out int variablesX, out int numberOfEquations)
		{
			variablesX = 4;
			numberOfEquations = 9;
		}

		public void GetPerturbationValues(double[] dx) => Array.Fill(dx, 1e-6);

		public void GetXFromObject(double[] x) => v.CopyTo(x, 0);

		public void SetObjectFromX(double[] x) => x.CopyTo(v, 0);

		/// <summary>
		/// Point i sits at angle i * 45 degrees, and its residual is its distance from the centre
		/// minus the radius; for i = 0 at (6,2,3) and the starting guess, sqrt(5.5^2 + 2.3^2 +
		/// 1.5^2) ≈ 6.147 gives a residual of 2.147.
		/// </summary>
		public void EvaluateSystem(double[] rhsResult, bool finalEvaluation = false, CancellationToken cancelToken = default)
		{
			for (var i = 0; i < 8; i++)
			{
				double a = i * Math.PI / 4, dx = 1 + 5 * Math.Cos(a) - v[0], dy = 2 + 5 * Math.Sin(a) - v[1], dz = 3 - v[2];
				rhsResult[i] = Math.Sqrt(dx * dx + dy * dy + dz * dz) - v[3];
			}
			// Without this row, any centre (1, 2, z) fits all eight points equally well with
			// radius sqrt(25 + (z-3)^2), so z would be left unfixed.
			rhsResult[8] = v[2] - 3;
		}

		public override string ToString() => $"centre ({v[0]:F4}, {v[1]:F4}, {v[2]:F4}) radius {v[3]:F4}";
	}
}
