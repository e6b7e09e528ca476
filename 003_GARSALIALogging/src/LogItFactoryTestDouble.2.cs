/*
 * A factory for tests: every logger it returns discards all calls, and it ignores
 * GlobalLogOverride.
 */
using System;
using Debug = System.Diagnostics.Debug;

namespace GARSALIA.Logging
{
    public class LogItFactoryTestDouble : LogItFactoryBase, ILogItFactory
    {
        public ILogIt GetLogger(string name)
        {
            return new LogItTestDouble();
        }

        public void InitLogger()
        {
            //No implementation. Test Double.
        }
    }
}
