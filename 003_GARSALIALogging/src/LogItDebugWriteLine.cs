/*
 * A LogItGenericBase logger with type id 'D'. Its WriteOutput override has an empty body, so every
 * inherited level method returns without emitting anything.
 */
using System;

namespace GARSALIA.Logging
{
    public class LogItDebugWriteLine : LogItGenericBase 
	{
		#region Constructors 

		public LogItDebugWriteLine(string logName)
			: base(logName)
		{
			loggerTypeId = 'D';
		}

		#endregion

		#region Implement LogItGenericBase

		protected override void WriteOutput(string level, string message, Exception e = null)
		{
		}

		#endregion
	}
}
