/*
 * Sorts an exception into a fault origin. It first finds the first stack frame that belongs to a
 * non-framework assembly, then looks at that assembly's name and file location. The exception
 * overload walks the stack through FindCulprit and passes the result to the string overload, which
 * callers can also use directly. The folder test and the name test are independent, and any lookup
 * that finds nothing ends in Unknown.
 */
using System;
using System.Reflection;
namespace GARSALIA.Logging;

public enum FaultOrigin
{
    Unknown,
    OurApp,
    OurPlugin,
    VendorPlugin,
}

public static class FaultOriginClassifier
{
    /// <summary>
    /// Backslash-delimited; forward slashes in a location are read as backslashes.
    /// </summary>
    private const string PluginPathMarker = @"\Plugins\";

    public static FaultOrigin Classify(Exception? exception)
    {
        if (exception == null)
        {
            return FaultOrigin.Unknown;
        }

        (string? assemblyName, string? assemblyLocation) = FindCulprit(exception);
        return Classify(assemblyName, assemblyLocation);
    }

    public static FaultOrigin Classify(string? assemblyName, string? assemblyLocation)
    {
        // A null or empty name gives Unknown, even when a location is supplied.
        if (string.IsNullOrEmpty(assemblyName))
        {
            return FaultOrigin.Unknown;
        }

        // Folder decides plugin versus app, the name prefix decides ours versus vendor; e.g.
        // "GARSALIA.X" under \Plugins\ is OurPlugin.
        bool isPlugin = !string.IsNullOrEmpty(assemblyLocation)
            && assemblyLocation.Replace('/', '\\').IndexOf(PluginPathMarker, StringComparison.OrdinalIgnoreCase) >= 0;
        bool isOurs = IsOurAssembly(assemblyName);

        if (isPlugin)
        {
            return isOurs ? FaultOrigin.OurPlugin : FaultOrigin.VendorPlugin;
        }

        // A non-plugin assembly outside the two known prefixes stays Unknown, not vendor; for
        // example, "Acme.Tools" loaded from the application folder.
        return isOurs ? FaultOrigin.OurApp : FaultOrigin.Unknown;
    }

    private static bool IsOurAssembly(string assemblyName)
    {
        // The prefix check is ordinal and case-insensitive, so "garsalia.core" and "UI.Shell" both
        // match, but "GARSALIA" without the dot does not.
        return assemblyName.StartsWith("GARSALIA.", StringComparison.OrdinalIgnoreCase)
            || assemblyName.StartsWith("UI.", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Frames run from the throw point outward, so the first match is the innermost code outside
    /// the framework lists.
    /// </summary>
    private static (string? AssemblyName, string? AssemblyLocation) FindCulprit(Exception exception)
    {
        var stackTrace = new System.Diagnostics.StackTrace(exception, fNeedFileInfo: false);
        System.Diagnostics.StackFrame[]? frames = stackTrace.GetFrames();
        if (frames == null)
        {
            return (null, null);
        }

        foreach (System.Diagnostics.StackFrame frame in frames)
        {
            Assembly? assembly = frame.GetMethod()?.DeclaringType?.Assembly;
            string? name = assembly?.GetName().Name;
            if (name != null && !IsFrameworkAssembly(name))
            {
                return (name, SafeLocation(assembly!));
            }
        }

        return (null, null);
    }

    /// <summary>
    /// Prefixes here are case-sensitive, and any name starting with "System", "Microsoft" or
    /// "Presentation" is skipped.
    /// </summary>
    private static bool IsFrameworkAssembly(string name)
    {
        return name.StartsWith("System", StringComparison.Ordinal)
            || name.StartsWith("Microsoft", StringComparison.Ordinal)
            || name.StartsWith("Presentation", StringComparison.Ordinal)
            || name == "WindowsBase"
            || name == "mscorlib"
            || name == "netstandard"
            || name == "DirectWriteForwarder"
            || name == "UIAutomationTypes";
    }

    /// <summary>
    /// A failure reading the location becomes null, which the classifier reads as not under
    /// Plugins.
    /// </summary>
    private static string? SafeLocation(Assembly assembly)
    {
        try
        {
            return assembly.Location;
        }
        catch
        {
            return null;
        }
    }
}
