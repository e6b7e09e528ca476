/*
 * Formats each call through the shared base class, with tag 'N', and queues the line on a
 * NoLockLogger that other loggers may share.
 */
using System;

namespace GARSALIA.Logging
{
    public class LogItNoLockLogger : LogItGenericBase
    {
        private readonly NoLockLogger logger;
        public LogItNoLockLogger(NoLockLogger log, string name) : base(name)
        {
            this.logger = log;
            this.loggerTypeId = 'N';
        }
        protected override void WriteOutput(string level, string message, Exception? e = null)
        {
            logger.WriteLine(FormatOutput(level, message, e));
        }

    }
}
