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
            var l = GetLogger("Log Init");
            l.Info("");

            l.Info("-------------------------------- LogIt Initialized! (NoLockLogger) -------------------------------------------");

            l.Info("");
        }

    }
}
