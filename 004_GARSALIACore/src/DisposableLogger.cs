/*
 * Logs one message when a scope ends: the caller's member name is captured at construction, and
 * Dispose builds the text and hands it to the subclass's Log override, which DisposableTrace sends
 * to Trace and DisposableDebug sends to Debug. Meant for a using block, so the log line is written
 * as the block exits. Each Dispose call writes another line.
 */
using System;
using System.Runtime.CompilerServices;
using GARSALIA.Logging;

namespace GARSALIA.Core
{
    public abstract class DisposableLoggerBase : IDisposable
    {
        protected readonly ILogIt _logger;

        private readonly string _callerName;
        /// <summary>
        /// Invoked only inside Dispose, so the extra text reflects state at the end of the scope
        /// rather than at its start.
        /// </summary>
        private readonly Func<string> _additionalMessage;

        protected abstract void Log(string message);

        protected DisposableLoggerBase(ILogIt logger, Func<string> additionalMessage, [CallerMemberName] string callerName = "")
        {
            _logger = logger;
            _callerName = callerName;
            _additionalMessage = additionalMessage;
        }

        /// <summary>
        /// Logs the caller's name, followed by the additional message when there is one.
        /// </summary>
        public void Dispose()
        {
            Log(_additionalMessage == null ? _callerName : _callerName + " " + _additionalMessage());
        }
    }

    public class DisposableTrace : DisposableLoggerBase
    {
        /// <summary>
        /// CallerMemberName is filled by the compiler only when the argument is omitted, and it is
        /// passed on explicitly to the base, so the logged name is the member that created this
        /// object.
        /// </summary>
        public DisposableTrace(ILogIt logger, Func<string> additionalMessage = null, [CallerMemberName] string callerName = "")
            : base(logger, additionalMessage, callerName)
        {
        }

        protected override void Log(string message)
        {
            _logger.Trace(message);
        }
    }

    public class DisposableDebug : DisposableLoggerBase
    {
        public DisposableDebug(ILogIt logger, Func<string> additionalMessage = null, [CallerMemberName] string callerName = "")
            : base(logger, additionalMessage, callerName)
        {
        }

        protected override void Log(string message)
        {
            _logger.Debug(message);
        }
    }
}
