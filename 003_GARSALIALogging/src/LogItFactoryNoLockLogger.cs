/*
 * Every logger from this factory shares one NoLockLogger, so all their lines pass through a single
 * queue and a single background writer thread started when the factory is constructed.
 */
namespace GARSALIA.Logging
{
    public class LogItFactoryNoLockLogger : LogItFactoryBase, ILogItFactory
    {
        private readonly NoLockLogger log = new NoLockLogger();

        public ILogIt GetLogger(string name)
        {
			return GetGlobalLogOverride(name) ?? new LogItNoLockLogger(log, name);
		}


        public void InitLogger()
        {
            // This local ILogIt is distinct from the NoLockLogger field.
            var log = GetLogger("Log Init");
            log.Info("");

            log.Info("-------------------------------- LogIt Initialized! (NoLockLogger) -------------------------------------------");

            log.Info("");
        }

    }
}
