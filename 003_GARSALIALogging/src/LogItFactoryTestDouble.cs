/*
 * Always returns a discarding logger and, unlike the other factories, ignores GlobalLogOverride.
 */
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
        }

    }
}
