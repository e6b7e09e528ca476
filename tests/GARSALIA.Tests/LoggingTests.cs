/*
 * Tests the logging layer: NLog-backed factory loggers, the global override, the unit-test console
 * setup, the lock-free logger, pass-through and debug loggers, and exception parsing and origin
 * classification. Several facts swap process-wide state such as Trace listeners, Console.Out,
 * LogManager.Configuration and GlobalLogOverride. The assembly attribute therefore turns off
 * parallel runs across the whole test assembly, and most swaps are undone in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GARSALIA.Logging;
using NLog;
using NLog.Config;
using NLog.Targets;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GARSALIA.Tests
{
	/// <summary>
	/// Keeps every formatted line; the lock guards the list against concurrent writes.
	/// </summary>
	public class RecordingLog : LogItGenericBase
	{
		public readonly List<string> Lines = new List<string>();
		public RecordingLog() : base("sink") { }
		protected override void WriteOutput(string level, string message, Exception e = null)
		{
			lock (Lines) Lines.Add(FormatOutput(level, message, e));
		}
	}

	public class LoggingTests
	{
		/// <summary>
		/// Attaches a listener, runs the action, waits waitMs and flushes, and detaches the
		/// listener even when the action throws.
		/// </summary>
		private static List<string> CaptureTrace(Action act, int waitMs = 0)
		{
			var sw = new StringWriter();
			var listener = new TextWriterTraceListener(sw);
			Trace.Listeners.Add(listener);
			try
			{
				act();
				// The wait lets lines written after the action returns reach the listener before
				// the flush.
				Thread.Sleep(waitMs);
				listener.Flush();
			}
			finally
			{
				Trace.Listeners.Remove(listener);
			}
			// Splitting leaves a trailing empty entry when the text ends with a newline.
			return sw.ToString().Split(Environment.NewLine).ToList();
		}

		[Fact]
		public void FactoryLoggerWritesEachLevelToNLog()
		{
			// The logger is fetched before configuration, and its output still reaches the memory
			// target set afterwards.
			var log = LogItFactory.Instance.GetLogger("Db");
			var memory = new MemoryTarget { Layout = "${level}|${logger}|${message}" };
			var config = new LoggingConfiguration();
			config.AddRuleForAllLevels(memory);
			LogManager.Configuration = config;

			log.Trace("t");
			log.Debug("d");
			log.Info("x");
			log.Warn("w");
			log.Error("e", new Exception("boom"));
			log.Fatal("f");

			Assert.Equal(new[] { "Trace|Db|t", "Debug|Db|d", "Info|Db|x", "Warn|Db|w" }, memory.Logs.Take(4));
			// An error line carries the exception message on the next line after the log message.
			Assert.StartsWith("Error|Db|e\nboom\n", memory.Logs[4]);
			Assert.Equal("Fatal|Db|f", memory.Logs[5]);
		}

		[Fact]
		public void GlobalOverrideGetsEveryLoggerWithPrefix()
		{
			var sink = new RecordingLog();
			LogItFactoryBase.GlobalLogOverride = sink;
			try
			{
				// LogItFactory.Instance reads the override once, so the test asks the NLog factory it builds.
				var log = new LogItFactoryNLog().GetLogger("MyName");
				log.Info("hello");
				log.Error("bad", new Exception("boom"));
			}
			finally
			{
				LogItFactoryBase.GlobalLogOverride = null;
			}
			// Lines read "L?:LEVEL|sink-> name: message"; INFO is padded to five characters, and
			// an exception message follows after a space.
			Assert.Equal(new[] { "L?:INFO |sink-> MyName: hello", "L?:ERROR|sink-> MyName: bad boom" }, sink.Lines);
		}

		[Fact]
		public void UnitTestConfigurationLogsToConsole()
		{
			var old = Console.Out;
			var sw = new StringWriter();
			Console.SetOut(sw);
			try
			{
				new LogItFactoryNLog().ConfigureForUnitTest();
				LogItFactory.Instance.GetLogger("UT").Info("via unit-test config");
				// Flushes while Console.Out still points at the writer, so the line is captured
				// before the console is restored.
				LogManager.Flush();
			}
			finally
			{
				Console.SetOut(old);
			}
			Assert.Contains("L:INFO|UT-> via unit-test config", sw.ToString());
		}

		[Fact]
		public void NoLockLoggerQueuesToTrace()
		{
			// /dev/full stands for a full disk
			string full = System.Reflection.Assembly.GetEntryAssembly().Location + ".full.txt";
			// Deleted first because CreateSymbolicLink fails when the link already exists.
			File.Delete(full);
			// Writes through this link fail, as they would on a full disk.
			File.CreateSymbolicLink(full, "/dev/full");
			var lines = CaptureTrace(() =>
			{
				var log = new LogItNoLockLogger(new NoLockLogger { LogToTrace = true }, "NL2");
				log.Warn("with trace", new Exception("exmsg"));
				new NoLockLogger().WriteLine("debug output by default");
				var onFullDisk = new NoLockLogger { LogToDebug = false, LogToFile = true, LogFileSuffix = "full" };
				onFullDisk.WriteLine("lost");
				// The pause lets the failed write happen before trace output is turned on, so only
				// later lines are expected in the trace.
				Thread.Sleep(300);
				onFullDisk.LogToTrace = true;
				onFullDisk.WriteLine("after a full disk");
			}, 400);
			Assert.Contains(lines, l => l.StartsWith("00000000 [") && l.EndsWith("] LN:WARN |NL2-> with trace exmsg"));
			Assert.Contains(lines, l => l.EndsWith("] debug output by default"));
			Assert.Contains(lines, l => l.EndsWith("] after a full disk"));
		}

		[Fact]
		public void PassThroughPrefixesAndSwitchesOff()
		{
			var inner = new RecordingLog();
			var pass = new LogItPassThrough(inner, "P: ");
			pass.Info("m");
			pass.Enabled = false;
			pass.Info("dropped");
			// A null inner logger is accepted and writes nothing.
			new LogItPassThrough(null, "P: ").Info("no inner");
			Assert.Equal(new[] { "L?:INFO |sink-> P: m" }, inner.Lines);
		}

		[Fact]
		public void DebugWriteLineWritesToDebugOutput()
		{
			var lines = CaptureTrace(() => new LogItDebugWriteLine("DW").Info("to debug"));
			Assert.Contains("LD:INFO |DW-> to debug", lines);
		}

		[Fact]
		public void ParsedExceptionSummarisesAndClassifies()
		{
			Exception caught;
			try { throw new InvalidOperationException("bad state"); }
			catch (Exception e) { caught = e; }
			// The AggregateException is unwrapped to its inner exception. Its throw site names
			// this method, so the origin is OurApp.
			var parsed = ParsedException.Parse(new AggregateException(caught));
			Assert.Equal("InvalidOperationException", parsed.TypeName);
			Assert.Equal("bad state", parsed.Message);
			Assert.Contains("GARSALIA.Tests.LoggingTests.ParsedExceptionSummarisesAndClassifies", parsed.ThrowSite);
			Assert.Equal(FaultOrigin.OurApp, parsed.Origin);
			Assert.StartsWith("At: " + parsed.ThrowSite, parsed.ToLogText());
			// Parsing a string rather than an exception yields the "NULL Exception" type name.
			Assert.Equal("NULL Exception", ParsedException.Parse("text").TypeName);

			// A GARSALIA namespace under Plugins is OurPlugin, another namespace there is
			// VendorPlugin, and anything outside Plugins is Unknown.
			Assert.Equal(FaultOrigin.OurPlugin, FaultOriginClassifier.Classify("GARSALIA.X", "/app/Plugins/x.dll"));
			Assert.Equal(FaultOrigin.VendorPlugin, FaultOriginClassifier.Classify("Acme.X", "/app/Plugins/x.dll"));
			Assert.Equal(FaultOrigin.Unknown, FaultOriginClassifier.Classify("Acme.X", "/app/x.dll"));
		}
	}
}
