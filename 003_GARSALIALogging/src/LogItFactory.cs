/*
 * Chooses the process-wide factory once, on first access: the override factory if
 * GlobalLogOverride is already set, otherwise NLog, which is then initialized.
 */
namespace GARSALIA.Logging
{

	public static class LogItFactory
	{
		public static readonly ILogItFactory Instance;

		static LogItFactory()
		{
			if (LogItFactoryBase.GlobalLogOverride != null)
			{
				Instance = new LogItFactoryGlobalOverride();
				return;
			}

			Instance = new LogItFactoryNLog();
			Instance.InitLogger();
		}
	}

}
