/*
 * Returns the override wrapper when one is set, otherwise a new LogItDebugWriteLine on each call.
 * InitLogger writes a three-line banner through a logger named "Log Init".
 */
namespace GARSALIA.Logging
{
    public class LogItFactoryDebugWriteLine : LogItFactoryBase, ILogItFactory
    {
		public ILogIt GetLogger(string name)
        {
			return GetGlobalLogOverride(name) ?? new LogItDebugWriteLine(name); ;
        }

		public void InitLogger()
		{
			var log = GetLogger("Log Init");
			log.Info("");
			log.Info("-------------------------------- LogIt Initialized! (DebugWriteLine) -------------------------------------------");
			log.Info("");
		}
    }
}
