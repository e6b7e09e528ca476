/*
 * Drives the metrology-reporting export from feature data to sent payload. Features measured in
 * inches go into EnterpriseData, are converted and handed to the uploader. Its replies come back
 * as EnterpriseUploadStatus events, and its sent payloads are read back as JSON from an outbox
 * folder. Each test owns a temporary folder; the constructor points the settings folder, the
 * upload path and NEXUS_STUB_OUTBOX into it, and Dispose clears NEXUS_STUB_CANCEL and deletes the
 * folder. Settings pass through MRSettings.json, so a token saved by SaveToken, or an edited file,
 * decides what a later exporter sees.
 */
using System;
using System.Collections.Generic;
using System.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using GARSALIA.Core;
using GARSALIA.Enterprise;
using GARSALIA.Enterprise.MetrologyReporting;
using GARSALIA.Enterprise.MetrologyReporting.Converters;
using GARSALIA.Enterprise.MetrologyReporting.Models;
using GARSALIA.Enterprise.Models;
using GARSALIA.Geometry;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GARSALIA.Tests
{
	public class EnterpriseTests : IDisposable
	{
		// The uploader stand-in reads its outbox and its cancel switch from the process environment.
		[DllImport("libc")] private static extern int setenv(string name, string value, int overwrite);
		[DllImport("libc")] private static extern int unsetenv(string name);

		/// <summary>
		/// xUnit builds a new instance for every test, and the Guid keeps each test's files apart.
		/// </summary>
		private readonly string folder = Path.Combine(Path.GetTempPath(), "garsalia-tests-" + Guid.NewGuid());
		/// <summary>
		/// Statuses are recorded in the order they are raised, and the facts compare whole
		/// sequences, so each exporter gets exactly one handler.
		/// </summary>
		private readonly List<EnterpriseUploadStatus> statuses = new List<EnterpriseUploadStatus>();
		private string Outbox => Path.Combine(folder, "outbox");
		private string SettingsFile => Path.Combine(MRSettingsManager.SettingsFolder, "MRSettings.json");

		/// <summary>
		/// Runs before every test, so the settings and upload paths are redirected before any
		/// exporter is made.
		/// </summary>
		public EnterpriseTests()
		{
			Directory.CreateDirectory(folder);
			MRSettingsManager.SettingsFolder = Path.Combine(folder, "settings");
			MRSettingsManager.UploadFilePath = Path.Combine(folder, "upload");
			setenv("NEXUS_STUB_OUTBOX", Outbox, 1);
		}

		public void Dispose()
		{
			// Some tests set the cancel switch; clearing it keeps later tests in the same process
			// from being cancelled.
			unsetenv("NEXUS_STUB_CANCEL");
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// Writes default settings with only the token changed, replacing any saved file.
		/// </summary>
		private static void SaveToken(string token)
		{
			var settings = new MRSettings();
			settings.uploaderSettings.authorizationToken = token;
			MRSettingsManager.SaveSettings(settings);
		}

		private ExportToMetrologyReporting Exporter()
		{
			// Resolves IExportData from a composition container over the exporter's assembly, so
			// the fact also checks that the exporter is discoverable; the cast fails if another
			// export comes back.
			var export = (ExportToMetrologyReporting)new ContainerConfiguration().WithAssembly(typeof(ExportToMetrologyReporting).Assembly).CreateContainer().GetExport<IExportData>();
			export.OnStatusUpdated += (_, status) => statuses.Add(status);
			return export;
		}

		/// <summary>
		/// A radius-1 circle at (1,2,3) and a default plane, both in inches, so the expected
		/// payload values are the inch values times 25.4.
		/// </summary>
		private static EnterpriseData CircleAndPlane()
		{
			var circle = new Circle { Radius = 1 };
			circle.SetOrigin(new NVector3(1, 2, 3));
			var inches = new UnitsProfile { LengthUnits = UnitOfLength.UnitType.Inches };
			var data = new EnterpriseData { ProgramName = "Bracket", ProgramId = Guid.NewGuid(), SampleId = Guid.NewGuid() };
			data.Features.Add(new EnterpriseFeature { FeatureId = Guid.NewGuid(), FeatureName = "Hole", FeatureType = MeasurementFeatureType.Circle, NominalGeometry = circle, SourceUnits = inches });
			data.Features.Add(new EnterpriseFeature { FeatureId = Guid.NewGuid(), FeatureName = "Top", FeatureType = MeasurementFeatureType.Plane, NominalGeometry = new Plane(), SourceUnits = inches });
			return data;
		}

		/// <summary>
		/// Each sent payload sits in its own subfolder; names are sorted ordinally, and a missing
		/// outbox means nothing was sent.
		/// </summary>
		private List<JObject> Payloads() => !Directory.Exists(Outbox) ? new List<JObject>() :
			Directory.GetDirectories(Outbox).OrderBy(d => d, StringComparer.Ordinal).Select(d => JObject.Parse(File.ReadAllText(Path.Combine(d, "payload.json")))).ToList();

		[Fact]
		public void ExportUploadsConvertedDataThroughTheUploader()
		{
			// Saved before the exporter is built, so the upload is authorized.
			SaveToken("fixture-token");
			var export = Exporter();
			export.BypassUI = true;
			var data = CircleAndPlane();
			export.ExportData(data);
			export.ExportData(data);
			Assert.Equal(new[] { EnterpriseUploadStatus.Success, EnterpriseUploadStatus.Success }, statuses);
			var circles = Payloads().Select(p => p["FeaturesData"][0]).ToList();
			Assert.Equal(2, circles.Count);
			foreach (var circle in circles)
			{
				// (1,2,3) in × 25.4 = (25.4, 50.8, 76.2) mm, and the diameter is 2 × 1 in × 25.4 =
				// 50.8.
				Assert.Equal(25.4, (double)circle["NominalCenterX"], 9);
				Assert.Equal(50.8, (double)circle["NominalCenterY"], 9);
				Assert.Equal(76.2, (double)circle["NominalCenterZ"], 9);
				Assert.Equal(50.8, (double)circle["NominalDiameter"], 9);
			}
			// The caller's circle keeps radius 1, so conversion must not change the source
			// geometry.
			Assert.Equal(1, ((Circle)data.Features[0].NominalGeometry).Radius);

			// through the review view
			export.BypassUI = false;
			statuses.Clear();
			export.ExportData(data);
			Assert.Equal(new[] { EnterpriseUploadStatus.Success }, statuses);
			Assert.True(File.Exists(Path.Combine(MRSettingsManager.UploadFilePath, "payload.json")));
			setenv("NEXUS_STUB_CANCEL", "1", 1);
			export.ExportData(data);
			Assert.Equal(EnterpriseUploadStatus.Cancelled, statuses.Last());

			// review replies of JSON null, of no JSON, and with a null payload
			var review = (Delegate)typeof(ExportToMetrologyReporting).GetField("_nexusUploadStagingCallback", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(export);
			// A JSON null reply and an unparsable reply each raise UnknownResponse.
			review.DynamicInvoke(IntPtr.Zero, "null");
			review.DynamicInvoke(IntPtr.Zero, "not json");
			Assert.Equal(new[] { EnterpriseUploadStatus.UnknownResponse, EnterpriseUploadStatus.UnknownResponse }, statuses.TakeLast(2));
			// Status 200 with a null payload still counts as Success, and the last outbox payload
			// still carries the converted centre.
			review.DynamicInvoke(IntPtr.Zero, "{\"statusCode\":200,\"payload\":null}");
			Assert.Equal(EnterpriseUploadStatus.Success, statuses.Last());
			Assert.Equal(25.4, (double)Payloads().Last()["FeaturesData"][0]["NominalCenterX"], 9);
		}

		[Fact]
		public void UploadWithoutTokenIsRefused()
		{
			// No settings were saved in this test's folder, so there is no token; the export
			// reports ErrorAuth and sends nothing.
			var export = new ExportToMetrologyReporting { BypassUI = true };
			export.OnStatusUpdated += (_, status) => statuses.Add(status);
			Assert.False(export.IsAuthorized);
			export.ExportData(CircleAndPlane());
			Assert.Equal(new[] { EnterpriseUploadStatus.ErrorAuth }, statuses);
			Assert.Empty(Payloads());
		}

		[Fact]
		public void UpdateSettingsSavesTheViewsAnswer()
		{
			var export = new ExportToMetrologyReporting();
			export.OnStatusUpdated += (_, status) => statuses.Add(status);
			// A cancelled answer writes no settings file; the accepted answer afterwards writes
			// it.
			setenv("NEXUS_STUB_CANCEL", "1", 1);
			export.UpdateSettings();
			Assert.Equal(new[] { EnterpriseUploadStatus.Cancelled }, statuses);
			Assert.False(File.Exists(SettingsFile));
			unsetenv("NEXUS_STUB_CANCEL");
			export.UpdateSettings();
			Assert.Equal(EnterpriseUploadStatus.Success, statuses.Last());
			Assert.True(File.Exists(SettingsFile));

			// Edits the written file by hand; a new exporter must then report the token as
			// authorized and PDF sending as off.
			var saved = JObject.Parse(File.ReadAllText(SettingsFile));
			saved["uploaderSettings"]["authorizationToken"] = "fixture-token";
			saved["payloadSettings"]["shouldSendPdf"] = false;
			File.WriteAllText(SettingsFile, saved.ToString());
			var readBack = new ExportToMetrologyReporting();
			Assert.True(readBack.IsAuthorized);
			Assert.False(readBack.ShouldSendPDF);
		}

		[Fact]
		public void PortalUrlsLanguageAndFeatureTypes()
		{
			var export = new ExportToMetrologyReporting();
			Assert.Equal("https://portal.example/metrology-reporting/home", export.PortalResultsUrl);
			// The dev flag switches the portal host to the named server. It is cleared so that
			// later code sees the default again.
			DevFlags.Set(DevFlags.Flags.METROLOGY_REPORTING_SERVER, "qa");
			Assert.Equal("https://qa.portal.example/metrology-reporting/home", export.PortalResultsUrl);
			DevFlags.Clear(DevFlags.Flags.METROLOGY_REPORTING_SERVER);

			var culture = CultureInfo.CurrentCulture;
			// The default language follows the current culture, and an unknown code falls back to
			// "en-US".
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			Assert.Equal("de-DE", new UploaderSettings().language);
			CultureInfo.CurrentCulture = culture;
			Assert.Equal("en-US", LanguageConverter.ConvertLanguageCode("xx"));

			// Arcs report as circles and bounded planes as planes; a square slot maps to
			// SlotSquare, and a paraboloid has no feature type.
			Assert.Equal(MeasurementFeatureType.Circle, FeatureTypeConverter.FeatureTypeForGeometry(new Arc()));
			Assert.Equal(MeasurementFeatureType.Plane, FeatureTypeConverter.FeatureTypeForGeometry(new BoundedPlane()));
			Assert.Equal(MeasurementFeatureType.SlotSquare, FeatureTypeConverter.FeatureTypeForGeometry(new Slot { SlotType = Slot.TypeOfSlot.Square }));
			Assert.Equal(MeasurementFeatureType.Cone, FeatureTypeConverter.FeatureTypeForGeometry(new Cone()));
			Assert.Equal(MeasurementFeatureType.Unknown, FeatureTypeConverter.FeatureTypeForGeometry(new Paraboloid()));
		}
	}
}
