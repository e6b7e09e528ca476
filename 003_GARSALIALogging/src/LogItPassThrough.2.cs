/*
 * Forwards every ILogIt call to another logger, putting a fixed prefix in front of the message. It
 * can be switched off through Enabled. LogItFactoryBase uses it to route loggers to the override
 * with a "name: " prefix.
 */
using System;
namespace GARSALIA.Logging
{
    public class LogItPassThrough : ILogIt
    {
        /// <summary>
        /// May be null; every call uses ?., so a null target silently swallows the message.
        /// </summary>
        private ILogIt _logger;
        private string _logMessagePrefix;

        /// <summary>
        /// Read on every call, so changing it takes effect for the very next message.
        /// </summary>
        public bool Enabled { get; set; } = true;

        public LogItPassThrough(ILogIt logger, string? logMessagePrefix = null)
        {
            this._logger = logger;
            // A null prefix is stored as empty, so messages then pass through unchanged.
            this._logMessagePrefix = logMessagePrefix ?? "";
        }

        public void Trace(string message)
        {
            // A disabled call returns before touching the target.
            if (false == Enabled) return;
            // Example: prefix "Db: " and message "open" reach the target as "Db: open".
            _logger?.Trace(_logMessagePrefix + message);
        }

        public void Trace(string message, Exception e)
        {
	        if (false == Enabled) return;
	        // The exception is passed through as is; only the message text gets the prefix.
	        _logger?.Trace(_logMessagePrefix + message, e);
        }

        public void Debug(string message)
        {
	        if (false == Enabled) return;
	        _logger?.Debug(_logMessagePrefix + message);
        }

        public void Debug(string message, Exception e)
        {
	        if (false == Enabled) return;
	        _logger?.Debug(_logMessagePrefix + message, e);
        }

        public void Info(string message)
        {
	        if (false == Enabled) return;
	        _logger?.Info(_logMessagePrefix + message);
        }

        public void Info(string message, Exception e)
        {
	        if (false == Enabled) return;
	        _logger?.Info(_logMessagePrefix + message, e);
        }

        public void Warn(string message)
        {
	        if (false == Enabled) return;
	        _logger?.Warn(_logMessagePrefix + message);
        }

        public void Warn(string message, Exception e)
        {
	        if (false == Enabled) return;
	        _logger?.Warn(_logMessagePrefix + message, e);
        }

        public void Error(string message)
        {
	        if (false == Enabled) return;
	        _logger?.Error(_logMessagePrefix + message);
        }

        public void Error(string message, Exception e)
        {
	        if (false == Enabled) return;
	        _logger?.Error(_logMessagePrefix + message, e);
        }

        public void Fatal(string message)
        {
	        if (false == Enabled) return;
	        _logger?.Fatal(_logMessagePrefix + message);
        }

        public void Fatal(string message, Exception e)
        {
	        if (false == Enabled) return;
	        _logger?.Fatal(_logMessagePrefix+message,e);
        }
    }
}
