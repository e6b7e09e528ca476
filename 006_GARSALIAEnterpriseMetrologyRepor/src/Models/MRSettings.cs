/*
 * Defines the settings tree that MRSettingsManager stores as JSON: one branch for uploader
 * behaviour and one for which payload parts to send. Defaults come from initializers, so a new
 * MRSettings is fully populated except authorizationToken, which starts null.
 */
using GARSALIA.Core;
using GARSALIA.Enterprise.MetrologyReporting.Converters;
using System.Globalization;

namespace GARSALIA.Enterprise.MetrologyReporting.Models
{
    public class MRSettings
    {
        public UploaderSettings uploaderSettings { get; set; } = new UploaderSettings();
        public PayloadSettings payloadSettings { get; set; } = new PayloadSettings();
    }

    public class UploaderSettings
    {
        /// <summary>
        /// Recomputed on every read from the current culture's two-letter code via
        /// LanguageConverter; it has no setter, so any saved value is ignored on load.
        /// </summary>
        public string language => LanguageConverter.ConvertLanguageCode(CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
        public string viewToOpen { get; set; } = "settings";
        public bool uploaderSettingsModeManual { get; set; } = true;
        public bool showDevtoolsOnCefWindowOpen { get; set; } = false;
        public bool closeViewOnComplete { get; set; } = true;
        public string metrologyReportingTargetEnvironment {
            get
            {
                // Defaults to "prod"; DevFlags.GetValue can replace it through the ref argument,
                // and this happens on every read, not once.
                string environment = "prod";
                DevFlags.GetValue(DevFlags.Flags.METROLOGY_REPORTING_SERVER, ref environment);
                return environment;
            }
        }
        public string authorizationToken { get; set; }
        /// <summary>
        /// Fixed at 1 with no setter, so a settings file cannot change it.
        /// </summary>
        public int apiVersion => 1;
        /// <summary>
        /// A public field rather than a property; Newtonsoft.Json still reads and writes public
        /// fields by default.
        /// </summary>
        public bool useExtendableUnifiedReturnObject = true;
    }

    /// <summary>
    /// Out of the box every part is sent except the CAD mesh.
    /// </summary>
    public class PayloadSettings
    {
        public bool sendDataToNexus { get; set; } = true;
        public bool shouldSendPdf { get; set; } = true;
        public bool shouldSendCadMesh { get; set; } = false;
        public bool shouldSendCadModel { get; set; } = true;
        public bool shouldSendFeatureData { get; set; } = true;
        public bool shouldSendDimensionResults { get; set; } = true;
    }
}
