/*
 * Used when an override exists at startup; it wraps that override for each name, and returns
 * do-nothing loggers if the override is later cleared.
 */
namespace GARSALIA.Logging
{
    //Used internally. Dont use this!
    class LogItFactoryGlobalOverride :  LogItFactoryBase, ILogItFactory
    {
        public ILogIt GetLogger(string name)
        {
            var globalLogger = GetGlobalLogOverride(name);
            return globalLogger ?? new LogItTestDouble();
        }

        public void InitLogger()
        {
            //Do nothing.
        }

    }
}
