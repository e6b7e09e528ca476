/*
 * Sends converted inspection results to the reporting portal through a native uploader library,
 * either directly or after a review window. ExportData serializes the converted data and the
 * settings, then calls UploadData or UploadConfirmation depending on BypassUI. On the review path,
 * the callback merges any returned settings, writes the final payload and its listed files to a
 * local folder, then uploads. Outcomes are reported only through OnStatusUpdated, raised from
 * native callbacks. Settings load once in the constructor and are replaced and saved by each
 * merge; Dispose releases the native window.
 */
using System;
using System.Collections.Generic;
using System.Composition;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.IO;
using GARSALIA.Enterprise.MetrologyReporting.Models;
using GARSALIA.Enterprise.MetrologyReporting.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using GARSALIA.Logging;
using GARSALIA.Enterprise.Models;
using System.Linq;

namespace GARSALIA.Enterprise.MetrologyReporting
{
    /// <summary>
    /// Exported as a shared IExportData part, so one instance and its settings and callback fields
    /// serve every export.
    /// </summary>
    [Export(typeof(IExportData))]
    [Shared]
    public class ExportToMetrologyReporting : IExportData, IDisposable
    {
        #region Private Using Statics
        private static readonly ILogIt logger = LogItFactory.Instance.GetLogger("ExportToMetrologyReporting");
        #endregion

        #region Fields
        /// <summary>
        /// Each delegate passed to native code is kept in a field so the garbage collector cannot
        /// reclaim it while the native side may still call it; a new call replaces the previous
        /// delegate.
        /// </summary>
        private UploadCallbackStringParam _nexusUploadDataCallback;
        private NexusViewCallbackStringParam _nexusUploadStagingCallback;
        private NexusViewCallbackStringParam _nexusSettingsCallback;
        private bool _disposed = false;
        #endregion

        #region Interop
        /// <summary>
        /// CharSet.Unicode passes strings as UTF-16, and optional parameters default to null or
        /// zero so callers pass only what they need.
        /// </summary>
        [DllImport("NexusUploaderPackage.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern void UploadDataToNexus(string jsonData, [MarshalAs(UnmanagedType.FunctionPtr)] UploadCallbackStringParam callback, string settingsJson = null, IntPtr extraData = default);

        [DllImport("NexusUploaderPackage.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern void DisposeCefWindow();

        [DllImport("NexusUploaderPackage.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern void OpenNexusView(string settingsJson, [MarshalAs(UnmanagedType.FunctionPtr)] NexusViewCallbackStringParam callbackStringParam, string jsonData = null, IntPtr callbackFirstParam = default, string[] files = null, int numberOfFiles = 0);

        [DllImport("NexusUploaderPackage.dll", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        internal static extern void CommunicateWithCurrentCefWindow(string message, [MarshalAs(UnmanagedType.FunctionPtr)] NexusViewCallbackStringParam callback = null, IntPtr callbackFirstParameter = default);
        #endregion

        /// <summary>
        /// Native code calls these with an opaque pointer, which the handlers ignore, and a UTF-16
        /// JSON response string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate void UploadCallbackStringParam(IntPtr extraData, [MarshalAs(UnmanagedType.LPWStr)] string jsonResponse);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void NexusViewCallbackStringParam(
            IntPtr i_ExtraData,
            [MarshalAs(UnmanagedType.LPWStr)] string i_JsonResponse);

        /// <summary>
        /// The constructor immediately replaces this empty instance with the loaded settings.
        /// </summary>
        private MRSettings _settings = new MRSettings();
        public ExportToMetrologyReporting()
        {
            _settings = MRSettingsManager.LoadSettings();
        }

        /// <summary>
        /// Only checks that a token is stored; the token is not validated against the portal.
        /// </summary>
        public bool IsAuthorized
        {
            get
            {
                return !string.IsNullOrEmpty(_settings.uploaderSettings.authorizationToken);
            }
        }

        public bool ShouldSendPDF
        {
            get
            {
                return _settings.payloadSettings.shouldSendPdf;
            }
        }
        public bool ShouldSendCAD
        {
            get
            {
                return _settings.payloadSettings.shouldSendCadModel;
            }
        }
        public bool ShouldSendFeatures
        {
            get
            {
                return _settings.payloadSettings.shouldSendFeatureData;
            }
        }
        public bool ShouldSendCriteria
        {
            get
            {
                return _settings.payloadSettings.shouldSendDimensionResults;
            }
        }

        /// <summary>
        /// When true, ExportData uploads at once without showing the review window.
        /// </summary>
        public bool BypassUI
        {
            get;
            set;
        }

        #region IExportData support

        /// <summary>
        /// Raised from native callbacks with the outcome of an upload, a review or a settings
        /// change; never raised synchronously by ExportData.
        /// </summary>
        public event EventHandler<EnterpriseUploadStatus> OnStatusUpdated;

        public string PortalUrl
        {
            get => "https://portal.example/home/contact/sales";
        }
        /// <summary>
        /// Built on PortalBaseUrl, so it follows the configured target environment.
        /// </summary>
        public string PortalResultsUrl
        {
            get => PortalBaseUrl + "metrology-reporting/home";
        }

        /// <summary>
        /// Nothing is returned; the result arrives later through OnStatusUpdated.
        /// </summary>
        public void ExportData(EnterpriseData data)
        {
            MRUploadData uploadData = DataConverter.ConvertEnterpriseData(data);
            var json = JsonConvert.SerializeObject(uploadData);
            var settings = JsonConvert.SerializeObject(_settings);

            // The argument order differs: UploadData takes the data first, while
            // UploadConfirmation takes the settings first.
            if (BypassUI)
                UploadData(json, settings);
            else
                UploadConfirmation(settings, json);
        }

        #endregion


        private string PortalBaseUrl
        {
            get
            {
                // A value of "prod" gives no host prefix; any other value, for example "qa",
                // becomes the prefix "qa." before the host name.
                var env = _settings.uploaderSettings.metrologyReportingTargetEnvironment == "prod" ? "" : $"{_settings.uploaderSettings.metrologyReportingTargetEnvironment}.";
                return $"https://{env}portal.example/";
            }
        }

        /// <summary>
        /// Sets viewToOpen on the stored settings object itself, so it stays "settings" until
        /// another view overwrites it.
        /// </summary>
        public void UpdateSettings()
        {
            _settings.uploaderSettings.viewToOpen = "settings";
            var settings = JsonConvert.SerializeObject(_settings);

            _nexusSettingsCallback = new NexusViewCallbackStringParam((IntPtr _, string sResponse) =>
            {
                try
                {
                    var settingsResponse = JsonConvert.DeserializeObject<UploaderReturnObject>(sResponse);
                    // Status 499 means the user cancelled, so the stored settings are left
                    // untouched.
                    if(settingsResponse.statusCode == 499)
                    {
                        OnStatusUpdated?.Invoke(this, EnterpriseUploadStatus.Cancelled);
                        return;
                    }
                    // Merges the returned settings into the current ones and saves them before
                    // reporting success.
                    UpdateSettings(settingsResponse.settings);
                    OnStatusUpdated?.Invoke(this, EnterpriseUploadStatus.Success);
                }
                catch (Exception ex)
                {
                    // Parse and save errors are logged and swallowed, so no status event is raised
                    // in that case.
                    Debug.Write(ex);
                    logger.Error("Error with MR Settings: " + ex);
                }
            });

            try
            {
                // Errors from opening the view only reach debug output.
                OpenNexusView(settings, _nexusSettingsCallback);
            }
            catch (Exception ex)
            {
                Debug.Write(ex);
            }
        }

        private void UploadData(string jsonData, string jsonSettings)
        {
            _nexusUploadDataCallback = new UploadCallbackStringParam((IntPtr _, string sResponse) =>
           {
               UploaderReturnObject response = null;
               try { response = JsonConvert.DeserializeObject<UploaderReturnObject>(sResponse); } catch (JsonException) { }
               // A response of JSON null, or of no JSON, gives null and is reported as UnknownResponse.
               if(response == null)
               {
                   OnStatusUpdated?.Invoke(this, EnterpriseUploadStatus.UnknownResponse);
                   logger.Trace("Unknown Response from Nexus Uploader: " + sResponse);
                   return;
               }
               // Only these four codes map to specific statuses; any other code, for example 403,
               // becomes UnknownResponse.
               switch (response.statusCode) {
                   case 200:
                       OnStatusUpdated?.Invoke(this, EnterpriseUploadStatus.Success);
                       break;
                   case 400:
                       OnStatusUpdated?.Invoke(this, EnterpriseUploadStatus.ErrorDataFormat);
                       break;
                   case 401:
                       OnStatusUpdated?.Invoke(this, EnterpriseUploadStatus.ErrorAuth);
                       break;
                   case 500:
                       OnStatusUpdated?.Invoke(this, EnterpriseUploadStatus.ErrorServer);
                       break;
                   default:
                       OnStatusUpdated?.Invoke(this, EnterpriseUploadStatus.UnknownResponse);
                       break;
               }
               logger.Trace("MR Upload Data Response: " + sResponse);
           });

            UploadDataToNexus(jsonData, _nexusUploadDataCallback, jsonSettings);
        }

        private void UploadConfirmation(string jsonSettings, string jsonData)
        {

            // Runs when the review window closes, and either reports cancellation or stores, saves
            // to disk and uploads the reviewed data.
            _nexusUploadStagingCallback = new NexusViewCallbackStringParam((_, sResponse) =>
           {
               UploaderReturnObject response = null;
               try { response = JsonConvert.DeserializeObject<UploaderReturnObject>(sResponse); } catch (JsonException) { }
               if(response == null)
               {
                   OnStatusUpdated?.Invoke(this, EnterpriseUploadStatus.UnknownResponse);
                   logger.Trace("Unknown Response from Nexus Uploader: " + sResponse);
               }
               else if(response.statusCode == 499)
               {
                    // cancelled
                    this.OnStatusUpdated?.Invoke(this, EnterpriseUploadStatus.Cancelled);
               }
               else
               {
                   // Settings are merged first so that the settings serialized below carry the
                   // user's choices from the review window.
                   if (response.settings != null) UpdateSettings(response.settings);
                    
                    // The payload is read from the raw JSON, which keeps any edits made in the
                    // window exactly as sent; without a payload, or with a null one, the originally
                    // converted data is uploaded.
                    var payload = JObject.Parse(sResponse)["payload"] is JToken token && token.Type != JTokenType.Null ? token.ToString() : null;
                   var finalJson = payload ?? jsonData;
                   // Reassigns the captured parameter so the upload uses the merged settings
                   // rather than those from before the review.
                   jsonSettings = JsonConvert.SerializeObject(_settings);
                   // When the typed payload is absent, null is passed and only payload.json is
                   // written.
                   DumpDataToDisk(finalJson, response.payload?.Binaries.Select(n => n.Filename).ToList());
                   UploadData(finalJson, jsonSettings);
               }
           });

            try
            {
                // Manual mode opens the "upload" view; otherwise the "sendingData" view is shown.
                _settings.uploaderSettings.viewToOpen = _settings.uploaderSettings.uploaderSettingsModeManual ? "upload" : "sendingData";
                var settings = JsonConvert.SerializeObject(_settings);
                // The converted data goes to the window for review, and the reply comes back
                // through the staging callback.
                OpenNexusView(settings, _nexusUploadStagingCallback, jsonData);
            }
            catch (Exception ex)
            {
                Debug.Write(ex);
            }

        }

        private void UpdateSettings(MRSettings newSettings)
        {

            JObject incomingSettings = JObject.FromObject(newSettings);
            JObject currentSettings = JObject.FromObject(_settings);

            // Incoming values overwrite current ones, arrays are replaced rather than appended,
            // and under default merge settings null incoming values keep the current value; for
            // example, current [a,b] merged with incoming [c] gives [c].
            currentSettings.Merge(incomingSettings, new JsonMergeSettings
            {
                MergeArrayHandling = MergeArrayHandling.Replace
            });

            _settings = currentSettings.ToObject<MRSettings>();
            // Every merge is saved at once, so cancelled reviews are the only path that leaves the
            // file unchanged.
            MRSettingsManager.SaveSettings(_settings);
        }

        private void DumpDataToDisk(string json, List<string> binaries)
        {
            // The folder is cleared first so that only the latest payload and its files remain.
            if (Directory.Exists(MRSettingsManager.UploadFilePath))
                Directory.Delete(MRSettingsManager.UploadFilePath, true);
            Directory.CreateDirectory(MRSettingsManager.UploadFilePath);
            using (var sw = new StreamWriter(Path.Combine(MRSettingsManager.UploadFilePath, "payload.json")))
            {
                sw.Write(json);
            }

            if (binaries != null)
                foreach (var file in binaries)
                    File.Copy(file, Path.Combine(MRSettingsManager.UploadFilePath, Path.GetFileName(file)));
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Repeat calls return early, so the native window is released only once.
            if (_disposed) return;

            DisposeCefWindow();
            _disposed = true;
        }
    }
}
