/*
 * All loggers from one factory share a single NoLockLogger, so every name feeds the same queue and
 * worker thread; an override logger takes precedence.
 */
namespace GARSALIA.Logging
{
    public class LogItFactoryNoLockLogger : LogItFactoryBase, ILogItFactory
    {
        private readonly NoLockLogger log = new NoLockLogger();
        public ILogIt GetLogger(string name)
        {
            var globalLogger=GetGlobalLogOverride(name);
            return globalLogger??new LogItNoLockLogger(log, name:name);
        }

        public void InitLogger()
        {
            var log = GetLogger("Log Init");
            log.Info("");
            log.Info("-------------------------------- LogIt Initialized! (NoLockLogger) -------------------------------------------");
            log.Info("");
        }
    }
}
