/*
 * Formats each entry through the base and enqueues it on the shared NoLockLogger, so WriteLine
 * returns at once. The background worker later adds a line counter and thread id before writing.
 */
using System;

namespace GARSALIA.Logging
{
	public class LogItNoLockLogger : LogItGenericBase {

		private readonly NoLockLogger logger;
	
		#region Constructors 
		public LogItNoLockLogger(NoLockLogger log, string name)
			:base(name)
		{
			logger	= log;
			loggerTypeId = 'N';
		}

		#endregion

		#region Implement LogItGenericBase

		protected override void WriteOutput(string level, string message, Exception e = null)
		{
			var output = FormatOutput(level, message, e);
			logger.WriteLine(output);
		}

		#endregion
	}
}
