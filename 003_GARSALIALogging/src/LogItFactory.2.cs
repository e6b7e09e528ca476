/*
 * Holds one process-wide factory, picked once in the static constructor. If GlobalLogOverride is
 * already set on first access, the override factory is used; otherwise NLog is used and
 * initialised.
 */
namespace GARSALIA.Logging
{
    public interface ILogItFactory
    {
        ILogIt GetLogger(string name);
        void InitLogger();
    }

    public static class LogItFactory
    {
        public static readonly ILogItFactory Instance;
        static LogItFactory()
        {
            if (LogItFactoryBase.GlobalLogOverride!=null)
            {
                Instance = new LogItFactoryGlobalOverride();
            }
            else
            {
                Instance = new LogItFactoryNLog();
                Instance.InitLogger();
            }
        }
    }
}
