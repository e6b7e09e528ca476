/*
 * Base class for text loggers. Each ILogIt method passes a level tag, the message and any
 * exception to WriteOutput, which subclasses override. FormatOutput builds the shared line layout.
 */
using System;

namespace GARSALIA.Logging
{
    public abstract class LogItGenericBase : ILogIt
    {
        private readonly string name;
        /// <summary>
        /// One character shown after the "L" in each line; it stays '?' unless a subclass
        /// constructor sets it.
        /// </summary>
        protected char loggerTypeId;
        protected LogItGenericBase(string logName)
        {
            this.name = logName;
            this.loggerTypeId = '?';
        }
        /// <summary>
        /// A subclass that does not override this writes nothing.
        /// </summary>
        protected virtual void WriteOutput(string level, string message, Exception? e = null)
        {
            //Noop
        }
        /// <summary>
        /// Keeps only e.Message. Example: tag 'N', level "WARN ", name "Db", message "slow" and
        /// exception message "timeout" give "LN:WARN |Db-&gt; slow timeout".
        /// </summary>
        protected string FormatOutput(string level, string message, Exception? e = null)
        {
	        var eMessage = e == null ? "" : $" {e.Message}";
            return $"L{this.loggerTypeId}:{level}|{this.name}-> {message}{eMessage}";
        }


        #region ILogIt
        public void Debug(string message)
        {
            WriteOutput("DEBUG", message);
        }

        public void Debug(string message, Exception e)
        {
            WriteOutput("DEBUG", message, e);
        }

        public void Info(string message)
        {
            // Levels are padded to five characters so the text after them lines up.
            WriteOutput("INFO ", message);
        }

        public void Info(string message, Exception e)
        {
            WriteOutput("INFO ", message, e);
        }

        public void Warn(string message)
        {
            WriteOutput("WARN ", message);
        }

        public void Warn(string message, Exception e)
        {
            WriteOutput("WARN ", message, e);
        }

        public void Error(string message)
        {
            WriteOutput("ERROR", message);
        }

        public void Error(string message, Exception e)
        {
            WriteOutput("ERROR", message, e);
        }

        public void Fatal(string message)
        {
            WriteOutput("FATAL", message);
        }

        public void Fatal(string message, Exception e)
        {
            WriteOutput("FATAL", message, e);
        }

        public void Trace(string message)
        {
            WriteOutput("TRACE", message);
        }

        public void Trace(string message, Exception e)
        {
            WriteOutput("TRACE", message, e);
        }
        #endregion
    }
}
