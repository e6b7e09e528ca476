/*
 * Keeps a process-wide override logger, which factories check first and wrap with a "name: "
 * prefix.
 */
namespace GARSALIA.Logging;

public class LogItFactoryBase
{
    public static ILogIt? GlobalLogOverride { get; set; }

    protected ILogIt? GetGlobalLogOverride(string name)
    {
        return GlobalLogOverride == null ? null : new LogItPassThrough(GlobalLogOverride, name + ": ");
    }
}
