/*
 * Shared factory base. When the static GlobalLogOverride is set, GetGlobalLogOverride wraps it
 * with a "name: " prefix, so logger "Db" logging "hi" emits "Db: hi".
 */
namespace GARSALIA.Logging
{
    public class LogItFactoryBase 
	{
		public static ILogIt GlobalLogOverride
		{
			get;
			set;
		}

		protected ILogIt GetGlobalLogOverride(string name)
		{
			if (GlobalLogOverride == null)
				return null;

			return  new LogItPassThrough(GlobalLogOverride, name + ": ");
		}
	}
}
