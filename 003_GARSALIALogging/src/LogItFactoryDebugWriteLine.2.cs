/*
 * Hands out debugger-output loggers, or a prefixed wrapper around the override logger when one is
 * set.
 */
namespace GARSALIA.Logging
{
    public class LogItFactoryDebugWriteLine : LogItFactoryBase, ILogItFactory
    {
        public ILogIt GetLogger(string name)
        {
            var globalLogger = GetGlobalLogOverride(name);
            return globalLogger ?? new LogItDebugWriteLine(logName: name);
        }
        public void InitLogger()
        {
            // The banner goes through GetLogger, so an override logger, when set, receives it too.
            var log = GetLogger("Log Init");
            log.Info("");
            log.Info("-------------------------------- LogIt Initialized! (DebugWriteLine) -------------------------------------------");
            log.Info("");
        }
    }
}
