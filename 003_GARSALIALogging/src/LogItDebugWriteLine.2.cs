using System;

using Debug = System.Diagnostics.Debug;

namespace GARSALIA.Logging
{
    /// <summary>
    /// Writes nothing; every call goes through the empty WriteOutput.
    /// </summary>
    public class LogItDebugWriteLine : LogItGenericBase
        {
        public LogItDebugWriteLine(string logName) : base(logName)
        {
            // Tags formatted output as "LD:".
            this.loggerTypeId = 'D';	
        }
        protected override void WriteOutput(string level, string message, Exception? e = null)
        {
        }

    }
}
