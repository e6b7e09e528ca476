/*
 * StopwatchAccumulator collects elapsed-time samples and logs their count, min, max and average at
 * most once per reporting interval, then trims to the newest samples. AutoStopwatch times a using
 * block and passes a "name took N ms" line to a callback on Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using GARSALIA.Logging;

namespace GARSALIA.Core
{
	public class StopwatchAccumulator
	{
		double _reportingFrequencyMS;int _maxNumSamples;
		
		Stopwatch _lastReportSW;
		List<double> _values = new List<double>();
		
		public StopwatchAccumulator(double reportingFrequencyMS, int maxNumSamples)
		{
			_reportingFrequencyMS = reportingFrequencyMS;
			_maxNumSamples = maxNumSamples;
			_lastReportSW = Stopwatch.StartNew();
		}
		
		public void AddSample(Stopwatch sw)
		{
			_values.Add(sw.Elapsed.TotalMilliseconds);
		}
		
		public void Report(ILogIt logger, string prefix)
		{
			if (_lastReportSW.Elapsed.TotalMilliseconds < _reportingFrequencyMS || _values.Count == 0)
				return;
			
			logger.Trace($"{prefix} count={_values.Count}, min={_values.Min()}, max={_values.Max()}, avg={_values.Avg()}");
			if (_values.Count > _maxNumSamples)
			{
				// Trimming runs only after a report: with a cap of 100 and 130 samples, the first
				// 30 are skipped and the newest 100 are kept for the next report.
				_values = _values.Skip(_values.Count - _maxNumSamples).ToList();	
			}
			
			_lastReportSW.Restart();
		}
	}
	
	public class AutoStopwatch : IDisposable
	{private string _name;
		Stopwatch _sw;
		Action<string> _reportMethod;
		public AutoStopwatch(string name, Action<string> reportMethod)
		{
			_name = name;
			_reportMethod = reportMethod;
			_sw = Stopwatch.StartNew();
		}

		public void Dispose()
		{
			_reportMethod($"{_name} took {_sw.Elapsed.TotalMilliseconds} ms");
		}
	}
}
