/*
 * Stores MRSettings as JSON in a per-user application-data folder and reads it back. SaveSettings
 * serializes with Newtonsoft.Json, creates the folder if needed and overwrites the file.
 * LoadSettings falls back to a new default MRSettings when the file is missing or when reading or
 * parsing throws. Both methods build the file path from SettingsFolder at call time, so
 * reassigning that public field redirects later saves and loads.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using GARSALIA.Enterprise.MetrologyReporting.Models;

namespace GARSALIA.Enterprise.MetrologyReporting
{
    public static class MRSettingsManager
    {
        public static string SettingsFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "Fabrikam Instruments",
            "Nexus Metrology Reporting"
        );

        /// <summary>
        /// Built once when the class initializes, so reassigning SettingsFolder later does not move
        /// this path.
        /// </summary>
        public static string UploadFilePath = Path.Combine(
            SettingsFolder,
            "MRUpload"
        );

        private const string SettingsFileName = "MRSettings.json";
        private static string _settingsFilePath => Path.Combine(SettingsFolder, SettingsFileName);

        public static void SaveSettings(MRSettings settings)
        {
            string serializedSettings = JsonConvert.SerializeObject(settings);
            // CreateDirectory is a no-op for an existing folder; without it the first save would
            // throw DirectoryNotFoundException.
            Directory.CreateDirectory(SettingsFolder); // Ensure the directory exists
            File.WriteAllText(_settingsFilePath, serializedSettings);
        }

        public static MRSettings LoadSettings()
        {
            if (File.Exists(_settingsFilePath))
            {
                try
                {
                    string json = File.ReadAllText(_settingsFilePath);
                    // Properties absent from the JSON keep the MRSettings initializer defaults,
                    // while a file holding only the JSON literal null yields null here.
                    return JsonConvert.DeserializeObject<MRSettings>(json);
                }
                catch (Exception)
                {
                    return new MRSettings(); // Return default settings in case of an error
                }
            }
            else
            {
                // Return default settings if the file does not exist
                return new MRSettings();
            }
        }
    }
}
