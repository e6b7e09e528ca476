/*
 * Maps a two-letter language code to the locale tag used for reporting. Any code not in the table
 * becomes "en-US".
 */
using System.Collections.Generic;

namespace GARSALIA.Enterprise.MetrologyReporting.Converters
{
    public static class LanguageConverter
    {
        /// <summary>
        /// Some codes gain a region, such as "de" to "de-DE", while others such as "cs" or "ja"
        /// stay unchanged.
        /// </summary>
        private static readonly Dictionary<string, string> LanguageCodeConversions = new Dictionary<string, string>
        {
            { "cs", "cs" },
            { "de", "de-DE" },
            { "en", "en-US" },
            { "es", "es-ES" },
            { "fr", "fr-FR" },
            { "hu", "hu" },
            { "it", "it-IT" },
            { "ja", "ja" },
            { "ko", "ko" },
            { "nl", "nl-NL" },
            { "pl", "pl" },
            { "pt", "pt-PT" },
            { "ru", "ru" },
            { "sv", "sv-SE" },
            { "tr", "tr" },
            { "zh", "zh-CN" }
        };

        public static string ConvertLanguageCode(string languageCode)
        {
            // The lookup is exact and case-sensitive. "de" gives "de-DE", while "DE" or "de-AT"
            // gives "en-US".
            if(LanguageCodeConversions.ContainsKey(languageCode)) return LanguageCodeConversions[languageCode];

            return "en-US";
        }
    }
}
