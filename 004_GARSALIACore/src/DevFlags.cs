using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using GARSALIA.Logging;

namespace GARSALIA.Core
{
    /// <summary>
    /// This class includes a set of non-public features, known as Developer Flags (DevFlags), that is intended for
    /// exclusive use by internal personnel. There are no user-facing controls over these features.
    /// These features are non-Public /Undocumented as they are identified by the product engineering team to be
    /// unsupportable and therefore should not exist in a Consumer-shipping product. If any user discovers that the
    /// flags confer some benefit, the feature should be disabled after it has transitioned into a suitable state
    /// appropriate for general production release. There are no guarantees for DevFlags. They may or may not be
    /// available from one build to the next. DIRECTIVE 4.5 - Do not enable DevFlags unless debugging.
    /// </summary>
    public static class DevFlags
    {
        private static readonly ILogIt logger = LogItFactory.Instance.GetLogger("DevFlags");

        public enum Flags
        {
            ENABLE_PRIZMETRIK_LOGGING, // Enables verbose GD&T logging for GD&T diagnostics.
            ENABLE_PROBING_ONLY_MODE, // Enables Probing-Only license mode
            GRAPHICS_OVERRIDE_ANTIALIASING,  // Overrides the application graphics setting for antialiasing.
            GRAPHICS_OVERRIDE_AMBIENT_OCCLUSION,  // Overrides the application graphics setting for ambient occlusion.
            GRAPHICS_OVERRIDE_BLOOM, // Overrides the application graphics setting for bloom.
            DRAW_EDGE_POINT_DIAGNOSTICS, // Draw additional diagnostics with edge points and surface point directions when edge probing
            ENABLE_HULL_LICENSING, // Turns on software license via a Hull Tokenizer
            ENABLE_RESHAPER_DIAGNOSTIC_FILES, // Creates diagnostic files during Reshaper SDK usage
            DELAY_TO_ATTACH_DEBUGGER, // Adds a time delay to the beginning of execution to allow you to attach a debugger to the process
            SERIALIZATION_STACK_SIZE, // If you are running into StackOverFlowException during loading large and complex file you can use this flag with a value larger than 8000000 to resolve the issue.
            DISABLE_GDT_PROBING_DIRECTION_CORRECTION, // GD&T probing direction will be corrected to the surface normal if within 65 degrees by default, disabling will use custom probing directions.
            HEXAGONGDT, //CookieCutter GDT is now HEXAGONGDT for all recognizer parameters
            ENABLE_GELSIGHT_PROBING_MEASUREMENT, // Re-enables original behavior extracting stylus from gelsight reshapes
            METROLOGY_REPORTING_SERVER, // Enables direct Reporting server for data uploads
        }

        public static string FlagsHelpMessage =
@"Command Line Arguments:
-dev:ENABLE_PRIZMETRIK_LOGGING
Enables verbose GD&T logging for GD&T diagnostics.

-dev:ENABLE_PROBING_ONLY_MODE
Enables Probing-Only license mode.

-dev:GRAPHICS_OVERRIDE_ANTIALIASING=[true/false]
Overrides the application graphics setting for antialiasing.

-dev:GRAPHICS_OVERRIDE_AMBIENT_OCCLUSION=[true/false]
Overrides the application graphics setting for ambient occlusion.

-dev:GRAPHICS_OVERRIDE_BLOOM=[true/false]
Overrides the application graphics setting for bloom.

-dev:ENABLE_RESHAPER_DIAGNOSTIC_FILES
Creates diagnostic files during Reshaper SDK usage

-dev:SERIALIZATION_STACK_SIZE
Defaults to 8000000 (8MiB). Extremely complex files may crash upon opening if their graph of saved objects is very deep. Use this override with a value larger than 8000000 to get around this problem, and notify product support.

-dev:DELAY_TO_ATTACH_DEBUGGER
Delay time at start to allow developer time to attach to process.

-dev:DISABLE_GDT_PROBING_DIRECTION_CORRECTION
Disables correction of measurement probing directions for GD&T based on nominal feature normal

-dev:METROLOGY_REPORTING_SERVER=server
Sets target server for Metrology Reporting data uploads. Options include 'dev', 'sit', 'qa', 'prod', and 'local'.  Default, if not specified, is 'prod'.
";
        private static readonly Dictionary<Flags, string> _devFlags = new Dictionary<Flags, string>();

        static DevFlags()
        {
            // Parse command line arguments for dev flags
            var argz = Environment.GetCommandLineArgs();
            if (argz.HasElements())
            {
                string flagPattern = @"-dev:([a-zA-Z0-9_]+)=([a-zA-Z0-9_]+)";
                var flagRegEx1 = new Regex(flagPattern, RegexOptions.IgnoreCase);
                string flagWithValuePattern = @"-dev:([a-zA-Z0-9_]+)";
                var flagRegEx2 = new Regex(flagWithValuePattern, RegexOptions.IgnoreCase);
                foreach (var arg in argz)
                {
                    var match = flagRegEx1.Match(arg);
                    if (match?.Success == true && match.Groups.Count == 3)
                    {
                        // has name AND value
                        var name = match.Groups[1].Value;
                        var val = match.Groups[2].Value;
                        if (Enum.TryParse(name, true, out Flags flag))
                        {
                            _devFlags[flag] = val;
                            logger.Trace($"dev flag with value present, name={flag}, value={val}");
                        }
                        else
                        {
                            logger.Trace($"dev flag with value but unrecognized name ignored, {name}");
                        }
                    }
                    else
                    {
                        match = flagRegEx2.Match(arg);
                        if (match?.Success == true && match.Groups.Count == 2)
                        {
                            // has only name
                            var name = match.Groups[1].Value;
                            if (Enum.TryParse(name, true, out Flags flag))
                            {
                                _devFlags[flag] = null;
                                logger.Trace($"dev flag present, {flag}");
                            }
                            else
                            {
                                logger.Trace($"dev flag with unrecognized name ignored, {name}");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if the specified dev flag exists.
        /// </summary>
        public static bool Check(Flags name)
        {
            if (_devFlags?.ContainsKey(name) ?? false)
                return true;
            return false;
        }

        /// <summary>
        /// Sets the specified dev flag, optionally with a string value.
        /// </summary>
        public static void Set(Flags name, string val = null)
        {
            _devFlags[name] = val;
        }

        /// <summary>
        /// Clears the specified dev flag.
        /// </summary>
        public static void Clear(Flags name)
        {
            if (_devFlags.ContainsKey(name))
                _devFlags.Remove(name);
        }

        /// <summary>
        /// Gets the value of the specified dev flag, if available.
        /// </summary>
        public static bool GetValue(Flags name, ref string val)
        {
            if (!_devFlags.TryGetValue(name, out string flagVal))
                return false;
            val = flagVal;
            return true;
        }

        /// <summary>
        /// Gets the bool value of the specified dev flag, if available.
        /// Specifying a value of "true" (any case) or "1" will evaluate to TRUE
        /// </summary>
        public static bool GetValueAsBool(Flags name, ref bool val)
        {
            string tempVal = null;
            if (!GetValue(name, ref tempVal))
                return false;

            if (tempVal != null && (string.Compare(tempVal, "true", StringComparison.OrdinalIgnoreCase) == 0 || tempVal.Equals("1")))
                val = true;
            else
                val = false;

            return true;
        }

        /// <summary>
        /// Gets the int value of the specified dev flag, if available.
        /// </summary>
        public static bool GetValueAsInt(Flags name, ref int val)
        {
            string tempVal = null;
            if (!GetValue(name, ref tempVal))
                return false;
            // val keeps the caller's default when the value is not a number
            if (tempVal == null || !int.TryParse(tempVal, out var parsed))
                return false;
            val = parsed;
            return true;
        }
    }
}
