/*
 * Counts events reported from any thread and logs, once per interval, how many arrived since the
 * previous check. ReportEvent increments the counter atomically, and a background thread started
 * in the constructor samples it, logs the difference, then sleeps. The rate divides that
 * difference by the interval in seconds: 250 events over 500 ms gives 500 per sec.
 */
using System.Threading;
using GARSALIA.Logging;

namespace GARSALIA.Core
{
	// Periodically logs how many events were reported since the last interval and the resulting rate,
	// which helps to find bottlenecks.
	public class EventFrequencyLogger
	{
		private ILogIt _logger;
		private int _logIntervalMS;
		private string _eventName;
		private int _eventCount;

		public EventFrequencyLogger(ILogIt logger, int logIntervalMS, string eventName)
		{
			_logger = logger;
			_logIntervalMS = logIntervalMS;
			_eventName = eventName;
			// Zero or negative intervals fall back to 1000 ms; a null name stays null, only an
			// empty one becomes "unknown".
			if (!(_logIntervalMS > 0))
				_logIntervalMS = 1000;
			if (_eventName?.Length == 0)
				_eventName = "unknown";
			_eventCount = 0;
			// Being a background thread, this endless loop does not keep the process alive on
			// exit.
			var thread = new Thread(LoggerThread) {IsBackground = true};
			thread.Start();
		}

		public void ReportEvent()
		{
			Interlocked.Increment(ref _eventCount);
		}

		private void LoggerThread()
		{
			var lastCount = 0;
			while (true)
			{
				var currentCount = _eventCount;
				if (currentCount > lastCount)
				{
					var delta = currentCount - lastCount;
					var elapsedTime = ((double) _logIntervalMS) / 1000;
					var rate = delta / elapsedTime;
					_logger?.Trace($"{_eventName}: {delta} events, {rate} events per sec");
				}

				lastCount = currentCount;
				Thread.Sleep(_logIntervalMS);
			}
		}
	}
}
