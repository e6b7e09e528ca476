/*
 * Creates NLog-backed loggers and configures NLog at startup. GetLogger checks GlobalLogOverride
 * on every call, so an override set after startup applies to loggers created afterwards.
 * InitLogger replaces NLog's configuration when a test framework is loaded. It then sends NLog's
 * own internal errors to standard error and logs a banner. Outside tests it also logs the entry
 * assembly's title and file version, but only when both are present.
 */
using System;
using System.Linq;
using System.Reflection;
using NLog;
using NLog.Common;
using NLog.Config;
using NLog.Targets;

namespace GARSALIA.Logging
{
	public class LogItFactoryNLog : LogItFactoryBase, ILogItFactory
	{

		#region Constructor

		public LogItFactoryNLog()
        {

		}
		#endregion

		#region Implement ILogItFactory

		public ILogIt GetLogger(string name)
		{
			return GetGlobalLogOverride(name) ?? new LogItNLog(NLog.LogManager.GetLogger(name));
		}

		public void InitLogger()
		{
			if (IsRunningFromUnitTest)
			{
				ConfigureForUnitTest();
			}

			InternalLogger.LogLevel = LogLevel.Error;
			InternalLogger.LogToConsoleError = true;
			InternalLogger.LogToConsole = false;

			var log = GetLogger("Log Init");
			log.Info("---------------------   LogIt Initialized! (NLog)   ------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------------");

			if (IsRunningFromUnitTest == false)
			{
				var version = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
				var appName = Assembly.GetEntryAssembly()?.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
				if (string.IsNullOrWhiteSpace(appName) == false && string.IsNullOrWhiteSpace(version) == false)
				{
					log.Info("                                  " + appName + " v" + version);
				}
			}
		}

		public void ConfigureForUnitTest()
		{
			var nLogConfig = new LoggingConfiguration();

			// Targets where to log to: debugger and console
			var debugger	= new NLog.Targets.DebuggerTarget();
			nLogConfig.AddTarget("debug", debugger);

			var consoleTarget = new NLog.Targets.ConsoleTarget();
			nLogConfig.AddTarget("console", consoleTarget);

			// The same layout serves both targets: level INFO from logger Db with message hi
			// renders as "L:INFO|Db-> hi", followed by any exception details.
			consoleTarget.Layout	= "L:${level:uppercase=true}|${logger}-> ${message} ${exception:format=tostring} ${onexception}";
			debugger.Layout			= consoleTarget.Layout;

			// Rules for mapping loggers to targets            
			var rule = new LoggingRule("*", LogLevel.Trace, consoleTarget);
			rule.Targets.Add(debugger);
			// The "*" pattern with a Trace minimum sends every logger at every level to both
			// targets, and Final stops later rules from also matching.
			rule.Final = true;
			nLogConfig.LoggingRules.Add(rule);


			LogManager.Configuration = nLogConfig;
		}

		/// <summary>
		/// Evaluated once, when the type initializes, by scanning assemblies already loaded into
		/// the AppDomain. A test assembly loaded later is not detected.
		/// </summary>
		public static readonly bool IsRunningFromUnitTest = AppDomain.CurrentDomain.GetAssemblies().Any(a => a.FullName.StartsWith("Microsoft.VisualStudio.TestPlatform.TestFramework"));

		#endregion
	}


}
