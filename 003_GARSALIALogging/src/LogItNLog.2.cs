/*
 * Adapts an NLog logger to ILogIt. Every call is wrapped in a try/catch that drops failures, so
 * logging errors never reach the caller. The exception overloads fold the exception into the
 * message text, and fall back to the plain overload when the exception is null.
 */
using System;
using NLog;

namespace GARSALIA.Logging
{
    public class LogItNLog : ILogIt
    {
        /// <summary>
        /// Set only by the constructor; if it is null, every later call fails inside its try and is
        /// dropped.
        /// </summary>
        private readonly Logger logger;

        public LogItNLog(Logger log)
        {
            try
            {
                this.logger = log;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Level filtering is left to NLog; nothing here checks whether Trace is enabled.
        /// </summary>
        public void Trace(string message)
        {
            try
            {
                logger.Trace(message);
            }
            catch
            {
            }
        }

        public void Trace(string message, Exception e)
        {
            try
            {
                // Example: "Save failed" with exception message "Disk full" logs "Save failed",
                // "Disk full" and the stack trace as three lines. An exception that was never
                // thrown has no stack, so the last line is empty.
                if (e == null)
                    Trace(message);
                else
                    logger.Trace($"{message}\n{e.Message}\n{e.StackTrace}");
            }
            catch
            {
            }
        }

        public void Debug(string message)
        {
            try
            {
                logger.Debug(message);
            }
            catch
            {
            }
        }

        public void Debug(string message, Exception e)
        {
            try
            {
                // A null exception goes to the plain Debug overload, which has its own try/catch.
                if (e == null)
                    Debug(message);
                else
                    logger.Debug($"{message}\n{e.Message}\n{e.StackTrace}");
            }
            catch
            {
            }
        }

        public void Info(string message)
        {
            try
            {
                logger.Info(message);
            }
            catch
            {
            }
        }

        public void Info(string message, Exception e)
        {
            try
            {
                // Inner exceptions are not written; only the outer message and stack appear.
                if (e == null)
                    Info(message);
                else
                    logger.Info($"{message}\n{e.Message}\n{e.StackTrace}");
            }
            catch
            {
            }
        }

        public void Warn(string message)
        {
            try
            {
                logger.Warn(message);
            }
            catch
            {
            }
        }

        public void Warn(string message, Exception e)
        {
            try
            {
                if (e == null)
                    Warn(message);
                else
                    logger.Warn($"{message}\n{e.Message}\n{e.StackTrace}");
            }
            catch
            {
            }
        }

        public void Error(string message)
        {
            try
            {
                logger.Error(message);
            }
            catch
            {
            }
        }

        public void Error(string message, Exception e)
        {
            try
            {
                // Error and Fatal use the same three-line layout, so exceptions look the same at
                // every level.
                if (e == null)
                    Error(message);
                else
                    logger.Error($"{message}\n{e.Message}\n{e.StackTrace}");
            }
            catch
            {
            }
        }

        public void Fatal(string message)
        {
            try
            {
                logger.Fatal(message);
            }
            catch
            {
            }
        }

        public void Fatal(string message, Exception e)
        {
            try
            {
                if (e == null)
                    Fatal(message);
                else
                    logger.Fatal($"{message}\n{e.Message}\n{e.StackTrace}");
            }
            catch
            {
            }
        }
    }
}
