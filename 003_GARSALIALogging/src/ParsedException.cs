/*
 * Turns any thrown object into a record of type name, message, throw site, full text and
 * FaultOrigin. Parse unwraps aggregate exceptions and handles objects that are not exceptions. The
 * throw site comes from the first stack frame plus the entry assembly's file version.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace GARSALIA.Logging
{
    public sealed class ParsedException
    {
        /// <summary>
        /// Private, so Parse is the only way to create an instance.
        /// </summary>
        private ParsedException(Exception? exception, string typeName, string message, string throwSite, string fullText,FaultOrigin origin)
        {
            Exception = exception;
            TypeName = typeName;
            Message = message;
            ThrowSite = throwSite;
            FullText = fullText;
            Origin = origin;
        }

        public Exception? Exception { get; }

        public string TypeName { get; }

        public string Message { get; }

        public string ThrowSite { get; }

        public string FullText { get; }

        public FaultOrigin Origin { get; }

        public string ToLogText()
        {
            return "At: " + ThrowSite + Environment.NewLine + FullText;
        }

        public static ParsedException Parse(object exceptionObject)
        {
            Exception? exception = exceptionObject as Exception;
            if (exception is AggregateException aggregate)
            {
                // Flatten merges nested aggregates; a single remaining inner exception is
                // unwrapped, while several keep the flattened aggregate.
                AggregateException flattened = aggregate.Flatten();
                exception = flattened.InnerExceptions.Count == 1
                    ? flattened.InnerExceptions[0]
                    : flattened;
            }

            if (exception == null)
            {
                // A null or non-Exception object is described by its ToString text, or "(null)",
                // with origin Unknown.
                string text = exceptionObject?.ToString() ?? "(null)";
                return new ParsedException(null, "NULL Exception", string.Empty, "NA", text, FaultOrigin.Unknown);
            }

            return new ParsedException(
                exception,
                exception.GetType().Name,
                exception.Message,
                DescribeThrowSite(exception),
                exception.ToString(),
                FaultOriginClassifier.Classify(exception));
        }

        private static string DescribeThrowSite(Exception exception)
        {
            // Frame 0 is the throw point; its line number is 0 when no file information is
            // available.
            var stackTrace = new StackTrace(exception, fNeedFileInfo: true);
            StackFrame? frame = stackTrace.GetFrame(0);
            MethodBase? method = frame?.GetMethod();
            if (method?.DeclaringType == null)
            {
                return "<no stack frame>";
            }

            string version = EntryAssemblyVersion();
            string prefix = string.IsNullOrEmpty(version) ? string.Empty : $"[{version}] ";
            // The version prefix is left out when the entry assembly has no file version
            // attribute.
            return $"{prefix}{method.DeclaringType.FullName}.{method.Name} Line={frame!.GetFileLineNumber()}";
        }

        private static string EntryAssemblyVersion()
        {
            Assembly? entry = Assembly.GetEntryAssembly();
            return entry?.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version
                ?? string.Empty;
        }
    }
}
