/*
 * Override-only factory. If GlobalLogOverride is later set to null, GetLogger returns a discarding
 * LogItTestDouble.
 */
namespace GARSALIA.Logging
{
    internal class LogItFactoryGlobalOverride : LogItFactoryBase,ILogItFactory
    {

		public ILogIt GetLogger(string name)
        {
			return GetGlobalLogOverride(name) ?? new LogItTestDouble();
		}

		public void InitLogger()
		{
		}
	}
}
