/*
 * Tests the Core colour and tolerance code: Blur round trips, reading an old colorizer file, the
 * colour each style gives a value, where stops fall, equality with matching hashes, tolerance
 * evaluation, applying profiles, and unit conversions. PointList and LegacyColorizerDoc show how a
 * caller type joins Blur. Each has a Blur name attribute, a Serialize method that writes its
 * fields, and a protected constructor that takes the serializer and reads them back.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using GARSALIA.Core;
using GARSALIA.Core.Interfaces;
using GARSALIA.Core.Tolerance;
using GARSALIA.Core.Tolerance.Entities;
using Xunit;
using static GARSALIA.Tests.TestHelpers;

namespace GARSALIA.Tests
{
	// A caller's document holding a list of points.
	[Blur("TestPointList")]
	public class PointList : IBlurSerializable
	{
		public List<PointAndNormal> Points;
		public PointList(List<PointAndNormal> p) { Points = p; }
		/// <summary>
		/// Reads in the same order that Serialize writes, so the two must change together.
		/// </summary>
		protected PointList(BlurSerializer s) { Points = s.ReadObjectList<PointAndNormal>(); }
		public void Serialize(BlurSerializer s) => s.WriteObjects(Points);
	}

	// A caller's document that stored colorizer settings of an older kind.
	// Data/legacy-colorizer.blur holds one such document with legacy GoNoGoWithWarning settings
	// (high limit 0.25, low limit 40 % of tolerance, warnings 0.003/0.004), written in the old layout.
	[Blur("LegacyColorizerDoc")]
	public class LegacyColorizerDoc : IBlurSerializable
	{
		public WorkingColorizerSettings Settings;
		protected LegacyColorizerDoc(BlurSerializer s)
		{
			// The file first holds a tag for the kind of settings that follows;
			// DeserializationHelper picks a reader for that kind, which then reads the rest.
			var kind = s.Read<WorkingColorizerSettings.DeserializationHelper.TypeOfObjectSerialized>();
			Settings = WorkingColorizerSettings.DeserializationHelper.Create(kind).Deserialize(s);
		}
		public void Serialize(BlurSerializer s) { }
	}

	public class Repository : ISettingsRepository
	{
		public ISettingsProfile Active;
		public T GetActiveProfile<T>() where T : class, ISettingsProfile => Active as T;
	}

	public class CoreColourTests
	{
		/// <summary>
		/// System.Drawing's Color.Green is (0,128,0), so full green is built here.
		/// </summary>
		private static readonly Color Green = Color.FromArgb(0, 255, 0);

		private static IHaveColorStops Stops(ColorizerStyleType style)
		{
			var dc = new DynamicColorizer(StopColorSettingsFactory.GetStyleFromStyleType(style), StopValueSettings.CreateDefault());
			dc.SetTolerance(ToleranceDeviation.CreateSymmetric(0.1));
			return dc.GetStops();
		}

		[Fact]
		public void BlurRoundTripOfSettingsTransformAndPoints()
		{
			var wcs = WorkingColorizerSettings.CreateDefault();
			wcs.CreationMethod = StopCreationMethod.Fixed;
			// The added stop makes the fixed list differ from its default, so the round trip
			// carries real content.
			wcs.FixedColorizerSettings.Add(new WorkingColorStop(new StopColor(Color.Yellow, Color.Orange), 0.05));
			var back = (WorkingColorizerSettings)RoundTrip(wcs);
			Assert.Equal(wcs, back);
			Assert.Equal(wcs.GetHashCode(), back.GetHashCode());

			var t = NTransform.MakeRandom();
			Assert.Equal(t, (NTransform)RoundTrip(t));

			// Only the second point sets edgeProjection, so both values of the flag are checked.
			var pts = new List<PointAndNormal> { new(new NVector3(1, 2, 3), new NVector3(0, 0, 1)), new(new NVector3(-4, 5.5, 0.25), new NVector3(1, 0, 0)) { edgeProjection = true } };
			var pts2 = ((PointList)RoundTrip(new PointList(pts))).Points;
			Assert.Equal(pts.Select(p => (p.point, p.normal, p.edgeProjection)), pts2.Select(p => (p.point, p.normal, p.edgeProjection)));

			// A grid with zero rows must keep its three columns through the round trip.
			Assert.Equal(3, ((Grid)RoundTrip(new Grid(new double[0, 3]))).Cells.GetLength(1));
		}

		[Fact]
		public void OldColorizerFileConverts()
		{
			using var f = File.OpenRead(Path.Combine("Data", "legacy-colorizer.blur"));
			var settings = ((LegacyColorizerDoc)BlurSerializer.Deserialize(f)).Settings;
			Assert.Equal(StopCreationMethod.Dynamic, settings.CreationMethod);
			var values = settings.DynamicColorizerSettings.StopValueSettings;
			Assert.Equal(StopLimitValueBehavior.UserSpecified, values.HighLimitSettings.Behavior);
			Assert.Equal(0.25, values.HighLimitSettings.UserSpecifiedValue);
			Assert.Equal(40, values.LowLimitSettings.PercentOfTolerance);
			Assert.Equal(0.003, values.WarningSettings.UpperOffset);
		}

		[Fact]
		public void ColourOfAValueForEachStyle()
		{
			var wc = new WorkingColorizer(WorkingColorizerSettings.CreateDefault());
			((DynamicColorizer)wc.DynamicColorizer).SetTolerance(ToleranceDeviation.CreateSymmetric(0.1));
			// Default settings with a tolerance of 0.1 are expected to colour -0.3 blue, 0 full
			// green and 0.3 red.
			Assert.Equal(new[] { Color.Blue.ToArgb(), Green.ToArgb(), Color.Red.ToArgb() },
				wc.GetStops().GetColors(new List<double> { -0.3, 0, 0.3 }).Select(c => c.ToArgb()));

			// 0.099 sits just inside the upper limit of 0.1, where this style is expected to give
			// yellow.
			Assert.Equal(Color.FromArgb(255, 255, 0).ToArgb(), Stops(ColorizerStyleType.GoNoGoWithWarning).GetColor(0.099).ToArgb());
			Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), Stops(ColorizerStyleType.TolerancedContinuous).GetColor(0).ToArgb());
			Assert.Equal(Green.ToArgb(), Stops(ColorizerStyleType.Continuous).GetColor(0).ToArgb());
			// Continuous stops are expected every 0.1 from -0.2 to 0.2; the comparer absorbs
			// rounding in those sums.
			Assert.Equal(new[] { -0.2, -0.1, 0, 0.1, 0.2 }, Stops(ColorizerStyleType.Continuous).GetStopsAscendingOrder().Select(s => s.Value), new ToleranceComparer());
			Assert.Equal(8 + 2, Stops(ColorizerStyleType.Discrete8).GetStopsAscendingOrder().Count());
			Assert.Equal(3, ((IStopColors)Stops(ColorizerStyleType.Continuous)).PercentStops?.Count);

			var fixedSettings = FixedColorizerSettings.CreateDefault();
			fixedSettings.Add(new WorkingColorStop(new StopColor(Color.Yellow, Color.Yellow), 0.05));
			Assert.Equal(Color.Yellow.ToArgb(), fixedSettings.GetStops().GetColor(0.05).ToArgb());
		}

		[Fact]
		public void ValuesAndSettableToleranceMoveTheStops()
		{
			var values = StopValueSettings.CreateDefault();
			values.HighLimitSettings.Behavior = StopLimitValueBehavior.Limit;
			var dc = new DynamicColorizer(StopColorSettingsFactory.GetStyleFromStyleType(ColorizerStyleType.TolerancedGoNoGo), values);
			// With the high limit set to Limit, the top stop is expected at the largest value,
			// 0.4.
			dc.SetValues(new List<double> { -0.2, -0.1, 0, 0.1, 0.4 });
			var tol = new SetToleranceDeviation(-0.1, 0.15, true, true);
			dc.SetTolerance(tol);
			// The tolerance is changed after SetTolerance, yet 0.2 is expected among the stops, so
			// the stops must follow this tolerance object.
			tol.Upper = 0.2;
			var stops = dc.GetStops().GetStopsAscendingOrder().Select(s => s.Value).ToList();
			Assert.Equal(0.4, stops.Last(), 9);
			Assert.Contains(0.2, stops);
		}

		[Fact]
		public void EqualValuesHaveEqualHashes()
		{
			var p1 = PercentStopColor.SolidColor(Color.Red, 50);
			var p2 = PercentStopColor.SolidColor(Color.FromArgb(255, 0, 0), 50);
			// These are expected equal, although System.Drawing's Color.Equals tells a named
			// colour apart from the same ARGB built by FromArgb.
			Assert.Equal(p1, p2);
			Assert.Equal(p1.GetHashCode(), p2.GetHashCode());
			Assert.Contains(ToleranceDeviation.CreateSymmetric(0.1), new HashSet<ToleranceDeviation> { ToleranceDeviation.CreateSymmetric(0.1) });
			var d = DynamicColorizerSettings.CreateDefault();
			Assert.Contains(d.MakeCopy(), new HashSet<DynamicColorizerSettings> { d });
			var f = FixedColorizerSettings.CreateDefault();
			Assert.Contains(f.MakeCopy(), new HashSet<FixedColorizerSettings> { f });
			var v1 = StopValueSettings.CreateDefault();
			var v2 = StopValueSettings.CreateDefault();
			v1.HighLimitSettings.UserSpecifiedValue = 0.1;
			// 0.3 - 0.2 is 0.09999999999999998, not 0.1, so finding v2 in a set that holds v1
			// needs equality and hashing that tolerate that difference.
			v2.HighLimitSettings.UserSpecifiedValue = 0.3 - 0.2;
			Assert.Contains(v2, new HashSet<StopValueSettings> { v1 });
		}

		[Fact]
		public void EvaluateTolerance()
		{
			var tol = ToleranceDeviation.CreateSymmetric(0.1);
			// Against plus or minus 0.1, 0.15 is out high by 0.05; -0.15 is out by -0.05, and
			// exactly 0.1 still counts as in bounds.
			var high = tol.EvaluateTolerance(0.15);
			Assert.Equal(TolResult.OutHigh, high.Result);
			Assert.Equal(0.05, high.AmountOut, 12);
			Assert.Equal(-0.05, tol.EvaluateTolerance(-0.15).AmountOut, 12);
			Assert.Equal(TolResult.InBounds, tol.EvaluateTolerance(0.1).Result);
			Assert.True(tol.IsOutsideTolerance(0.15));
			// With both flags false, even 5 is expected not to count as outside.
			Assert.False(new ToleranceDeviation(-0.1, 0.1, false, false).IsOutsideTolerance(5));
			Assert.Throws<CannotDetermineToleranceRangeException>(() => new ToleranceDeviation(0, 0.1, false, true).GetRange());
		}

		[Fact]
		public void ProfilesApplyWithoutEditingTheFactoryDefault()
		{
			var a = DynamicColorizerSettings.CreateDefault();
			var b = new DynamicColorizerSettings(StopColorSettingsFactory.GetStyleFromStyleType(ColorizerStyleType.Discrete8), StopValueSettings.CreateDefault());
			// Apply copies b's profile into a; applying a's FactoryDefaults is then expected to
			// bring back the default profile.
			a.Apply(b);
			Assert.True(a.IsProfileEqual(b));
			a.Apply(a.FactoryDefaults);
			Assert.True(a.IsProfileEqual(DynamicColorizerSettings.CreateDefault()));
			var changed = new List<string>();
			a.StopColorSettings.HighLimit.PropertyChanged += (_, e) => changed.Add(e.PropertyName);
			// Setting Above is expected to raise change events for Above and then for Below.
			a.StopColorSettings.HighLimit.Above = Color.Purple;
			Assert.Equal(new[] { "Above", "Below" }, changed);
			((DynamicColorizerSettings)a.FactoryDefaults).StopColorSettings.LowLimit.Above = Color.Orange;
			var fresh = DynamicColorizerSettings.CreateDefault();
			Assert.Equal(Color.Red, fresh.StopColorSettings.HighLimit.Above);
			Assert.Equal(Color.Blue, fresh.StopColorSettings.LowLimit.Above);

			var w = WorkingColorizerSettings.CreateDefault();
			var wb = WorkingColorizerSettings.CreateDefault();
			wb.CreationMethod = StopCreationMethod.Fixed;
			w.ApplyActiveProfileFromRepository(new Repository { Active = wb });
			Assert.True(w.IsProfileEqual(wb));
		}

		[Fact]
		public void UnitConversions()
		{
			Assert.Equal(1, UnitOfLength.Convert(25.4, UnitOfLength.UnitType.Millimeters, UnitOfLength.UnitType.Inches), 12);
			Assert.Equal(System.Math.PI, UnitOfAngle.Convert(180, UnitOfAngle.UnitType.Degrees, UnitOfAngle.UnitType.Radians), 12);
			Assert.Equal(14.7, UnitOfPressure.Convert(760, UnitOfPressure.UnitType.MillimetersofMercury, UnitOfPressure.UnitType.PsiAbsolute), 2);
			var mm = new UnitsProfile { LengthUnits = UnitOfLength.UnitType.Millimeters };
			// Converting 1 from a default UnitsProfile to millimetres gives 25.4, so the default
			// length unit is expected to be inches; a null source gives a factor of 1.
			Assert.Equal(25.4, UnitOfLength.Convert(1, new UnitsProfile(), mm), 12);
			Assert.Equal(1, UnitOfLength.GetConversionFactor(null, mm));
		}
	}

	/// <summary>
	/// Hashes every value to 0, so two values within 1e-9 never land in different buckets and
	/// Equals alone decides.
	/// </summary>
	public class ToleranceComparer : IEqualityComparer<double>
	{
		public bool Equals(double a, double b) => System.Math.Abs(a - b) < 1e-9;
		public int GetHashCode(double d) => 0;
	}
}
