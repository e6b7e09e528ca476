/*
 * Decorator that forwards each call to another ILogIt with a fixed prefix prepended to the
 * message; the factories use it to wrap the global override. Enabled switches forwarding off at
 * runtime. A null inner logger turns every call into a no-op through the null-conditional call.
 */
using System;

namespace GARSALIA.Logging
{
    public class LogItPassThrough : ILogIt 
    {
		private ILogIt _logger;
		private string _logMessagePrefix;

        /// <summary>
        /// Defaults to true. When false, every method returns before touching the inner logger,
        /// including the exception overloads.
        /// </summary>
        public bool Enabled {get;set;} = true;

        public LogItPassThrough(ILogIt logger, string logMessagePrefix = null) 
        {
            _logger = logger;
			// A null prefix becomes empty, so concatenation yields the bare message. Prefix "Db: "
			// with message "hi" forwards "Db: hi", and a null message forwards just "Db: ".
			_logMessagePrefix = logMessagePrefix ?? "";
		}

        public void Trace(string message)
        {
			if (Enabled == false)
				return;

			_logger?.Trace(_logMessagePrefix + message);
        }

        public void Trace(string message, Exception e)
        {
			if (Enabled == false)
				return;

			// The exception is passed through unchanged; only the message is prefixed.
			_logger?.Trace(_logMessagePrefix + message, e);
        }
        
        public void Debug(string message)
        {
			if (Enabled == false)
				return;

			_logger?.Debug(_logMessagePrefix + message); 
        }
        
        public void Debug(string message, Exception e)
        {
			if (Enabled == false)
				return;

			_logger?.Debug(_logMessagePrefix + message, e);
        }
        
        public void Info(string message)
		{
			if (Enabled == false)
				return;

			_logger?.Info(_logMessagePrefix + message);
		}
        
        public void Info(string message, Exception e)
        {
			if (Enabled == false)
				return;

			_logger?.Info(_logMessagePrefix + message, e);
        }
        
        public void Warn(string message)            
		{ 
			if (Enabled == false)
				return;

			_logger?.Warn(_logMessagePrefix + message); 
        }
        
        public void Warn(string message, Exception e)
		{
			if (Enabled == false)
				return;

			_logger?.Warn(_logMessagePrefix + message, e);
        }
        
        public void Error(string message)           
        {
			if (Enabled == false)
				return;

			_logger?.Error(_logMessagePrefix + message);
        }
        
        public void Error(string message, Exception e)
        { 
			if (Enabled == false)
				return;

			_logger?.Error(_logMessagePrefix + message, e);
        }
        
        public void Fatal(string message)           
        { 
			if (Enabled == false)
				return;

			_logger?.Fatal( _logMessagePrefix + message); 
        }
        
        public void Fatal(string message, Exception e)
        {
			if (Enabled == false)
				return;

			_logger?.Fatal(_logMessagePrefix + message, e);
        }
    }
}
