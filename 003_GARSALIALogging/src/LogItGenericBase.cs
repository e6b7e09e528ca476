/*
 * Template for text-formatting loggers. Each public level method forwards a five-character level
 * tag, the message and an optional exception to the virtual WriteOutput. Subclasses override
 * WriteOutput to emit the text, typically through FormatOutput. Subclasses set loggerTypeId in
 * their own constructor, which runs after this one assigns the '?' default.
 */
using System;

namespace GARSALIA.Logging
{


	public abstract class LogItGenericBase : ILogIt 
	{
		private readonly string name;
		protected char			loggerTypeId;

		#region Constructors

		protected LogItGenericBase(string logName)
		{
			name			= logName;
			loggerTypeId	= '?';
		}
		
		#endregion

		#region Implement LogItGenericBase

		protected virtual void WriteOutput(string level, string message, Exception e = null)
		{
		}

		protected string FormatOutput(string level, string message, Exception e = null)
		{
			// Example: type 'N', level "INFO ", name "Db" and message "hi" give "LN:INFO |Db->
			// hi". With an exception, a space and its Message are appended. Because name and
			// message are format arguments, braces inside them are not parsed.
			var format = "L{0}:{1}|{2}-> {3}";
			if (e != null)
				format += " {4}";

			return string.Format(format, loggerTypeId, level, name, message,  e?.Message);
		}

		#endregion

		#region Implement ILogIT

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
			WriteOutput("INFO ", message, null);
		}

		public void Info(string message, Exception e)
		{
			WriteOutput("INFO ", message, e);
		}

		public void Warn(string message)
		{
			WriteOutput("WARN " , message);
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
