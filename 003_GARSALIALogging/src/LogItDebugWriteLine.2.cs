/*
 * Formats each call through the shared base class and sends the line to the debugger output.
 */
using System;

using Debug = System.Diagnostics.Debug;

namespace GARSALIA.Logging
{
    /// <summary>
    /// Writes each call to Debug.WriteLine.
    /// </summary>
    public class LogItDebugWriteLine : LogItGenericBase
        {
        public LogItDebugWriteLine(string logName) : base(logName)
        {
            // The tag appears after the "L", for example "LD:INFO |name-> text".
            this.loggerTypeId = 'D';	
        }
        protected override void WriteOutput(string level, string message, Exception? e = null)
        {
            System.Diagnostics.Debug.WriteLine(FormatOutput(level, message, e));
        }

    }
}
