/*
 * Backs ILogIt with NLog, mapping each name to an NLog logger unless an override is set.
 * Initialisation has three steps. It swaps in an in-code configuration when the MSTest framework
 * assembly is loaded. It limits NLog's own diagnostics to errors on stderr. Outside tests, it logs
 * the entry assembly's title and version.
 */
using NLog;
using NLog.Config;
using NLog.Targets;
using System;
using System.Linq;
using System.Reflection;

namespace GARSALIA.Logging
{
    public class LogItFactoryNLog : LogItFactoryBase, ILogItFactory
    {
        /// <summary>
        /// Computed once when the type initialises, from the assemblies loaded at that moment;
        /// later loads do not change it.
        /// </summary>
        private static readonly bool IsRunningFromUnitTest= AppDomain.CurrentDomain.GetAssemblies().Any(a => a.FullName!.StartsWith("Microsoft.VisualStudio.TestPlatform.TestFramework"));
        public ILogIt GetLogger(string name)
        {
            var globalLogger = GetGlobalLogOverride(name);
            return globalLogger ?? new LogItNLog(LogManager.GetLogger(name));
        }

        public void InitLogger()
        {
            // Runs before GetLogger, so every logger created afterwards uses the test
            // configuration.
            if (IsRunningFromUnitTest) ConfigureForUnitTest();

            NLog.Common.InternalLogger.LogLevel = LogLevel.Error;
            NLog.Common.InternalLogger.LogToConsoleError=true;
            NLog.Common.InternalLogger.LogToConsole = false;
            var log = GetLogger("Log Init");

            if (!IsRunningFromUnitTest)
            {
                var exeAssembly = Assembly.GetEntryAssembly();
                if (exeAssembly != null)
                {
                    var netAssemblyFileVersion = exeAssembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
                    var netAssemblyTitle = exeAssembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
                    // The start line is written only when both attributes are present.
                    if (netAssemblyTitle!=null && netAssemblyFileVersion != null)
                    {
                        log.Info($"Application Started: {netAssemblyTitle} v{netAssemblyFileVersion}");
                    }
                }
            }
        }

        /// <summary>
        /// Replaces LogManager.Configuration as a whole, dropping any file-based configuration for
        /// the rest of the process.
        /// </summary>
        public void ConfigureForUnitTest()
        {
            var logTestConfig = new LoggingConfiguration();

            var outputDebugTarget = new OutputDebugStringTarget();
            logTestConfig.AddTarget("outDebg", outputDebugTarget);

            var debugTarget = new DebuggerTarget();
            logTestConfig.AddTarget("debug", debugTarget);

            var consoleTarget = new ConsoleTarget();
            logTestConfig.AddTarget("console", debugTarget);

            consoleTarget.Layout = "L:${level:uppercase=true}|${logger}-> ${message} ${exception:format=tostring} ${onexception}";
            debugTarget.Layout = consoleTarget.Layout;
            outputDebugTarget.Layout = consoleTarget.Layout;

            // Covers every logger name at Trace and above; Final stops evaluation of any rules
            // added after it.
            var rule = new LoggingRule("*", NLog.LogLevel.Trace, consoleTarget);
            rule.Targets.Add(debugTarget);
            rule.Targets.Add(outputDebugTarget);

            rule.Final = true;

            logTestConfig.LoggingRules.Add(rule);

            LogManager.Configuration = logTestConfig;
        }

    }
}
