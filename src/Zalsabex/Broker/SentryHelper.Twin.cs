using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace Zalsabex.Broker
{
    // Local severity enum used by SentryHelper.
    public enum Crumb
    {
        Debug,
        Info,
        Warning,
        Error,
        Critical,
        Fatal
    }

    /// <summary>
    /// Helper class for Sentry integration to standardize error reporting across the codebase.
    /// </summary>
    public static class SentryHelper
    {
        // Map local severity to Sentry's breadcrumb level
        private static Sentry.BreadcrumbLevel ToBreadcrumbLevel(Crumb level)
        {
            switch (level)
            {
                case Crumb.Debug:
                    return Sentry.BreadcrumbLevel.Debug;
                case Crumb.Info:
                    return Sentry.BreadcrumbLevel.Info;
                case Crumb.Warning:
                    return Sentry.BreadcrumbLevel.Warning;
                case Crumb.Error:
                    return Sentry.BreadcrumbLevel.Error;
                case Crumb.Critical:
                    return Sentry.BreadcrumbLevel.Critical;
                // Fatal shares Critical here, so breadcrumbs cannot tell these two levels apart.
                case Crumb.Fatal:
                    return Sentry.BreadcrumbLevel.Critical;
                // Values outside the enum, such as cast integers, fall back to Info.
                default:
                    return Sentry.BreadcrumbLevel.Info;
            }
        }

        // Map local severity to Sentry's event level
        private static Sentry.SentryLevel ToSentryLevel(Crumb level)
        {
            switch (level)
            {
                case Crumb.Debug:
                    return Sentry.SentryLevel.Debug;
                case Crumb.Info:
                    return Sentry.SentryLevel.Info;
                case Crumb.Warning:
                    return Sentry.SentryLevel.Warning;
                case Crumb.Error:
                    return Sentry.SentryLevel.Error;
                // Critical and Error both become Error events; only Fatal produces a Fatal event.
                case Crumb.Critical:
                    return Sentry.SentryLevel.Error;
                case Crumb.Fatal:
                    return Sentry.SentryLevel.Fatal;
                // Values outside the enum, such as cast integers, fall back to Info.
                default:
                    return Sentry.SentryLevel.Info;
            }
        }
        /// <summary>
        /// Adds a breadcrumb to the Sentry scope with additional context information
        /// </summary>
        /// <param name="message">The breadcrumb message</param>
        /// <param name="category">The category of the event (e.g., "network", "parsing")</param>
        /// <param name="level">The log level (e.g., "debug", "info", "warning", "error")</param>
        public static void AddBreadcrumb(string message, string? category = null, Crumb level = Crumb.Info, [CallerMemberName] string memberName = "",
            [CallerFilePath] string filePath = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            try
            {
                // This keeps only the file name, so "/src/app/Foo.cs" becomes "Foo.cs"; with no
                // path the value is empty.
                var fileName = string.IsNullOrEmpty(filePath) ? "" : Path.GetFileName(filePath);
                // Breadcrumb data is string to string, so the line number is stored as text.
                var data = new System.Collections.Generic.Dictionary<string, string>
                {
                    ["method"] = memberName,
                    ["file"] = fileName,
                    ["line"] = lineNumber.ToString()
                };
                Sentry.SentrySdk.AddBreadcrumb(
                    message: message,
                    category: category,
                    data: data,
                    level: ToBreadcrumbLevel(level));
            }
            catch
            {
                // Swallow so analytics never breaks runtime
            }
        }

        /// <summary>
        /// Records network operation details to Sentry
        /// </summary>
        public static void RecordNetworkOperation(
            string operation,
            string endpoint,
            string? details = null,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string filePath = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            try
            {
                var fileName = string.IsNullOrEmpty(filePath) ? "" : Path.GetFileName(filePath);

                Sentry.SentrySdk.ConfigureScope(scope =>
                {
                    // Every call overwrites this single context key on the shared scope, so only
                    // the latest operation is kept, and it stays attached to every event sent
                    // afterwards.
                    scope.Contexts["last_network_operation"] = new
                    {
                        operation,
                        endpoint,
                        details,
                        method = memberName,
                        file = fileName,
                        line = lineNumber,
                        timestamp = DateTime.UtcNow.ToString("o")
                    };
                });

                // These are the same caller keys that AddBreadcrumb uses, so breadcrumbs from both
                // methods can be filtered alike.
                var data = new System.Collections.Generic.Dictionary<string, string>
                {
                    ["method"] = memberName,
                    ["file"] = fileName,
                    ["line"] = lineNumber.ToString()
                };
                Sentry.SentrySdk.AddBreadcrumb(
                    message: string.IsNullOrEmpty(details) ? $"{operation}: {endpoint}" : $"{operation}: {endpoint} ({details})",
                    category: "network",
                    data: data,
                    level: Sentry.BreadcrumbLevel.Info);
            }
            catch
            {
                // Swallow so analytics never breaks runtime
            }
        }
        
        /// <summary>
        /// Records a message to Sentry
        /// </summary>
        public static void CaptureMessage(string message, Crumb level = Crumb.Info)
        {
            try
            {
                Sentry.SentrySdk.CaptureMessage(message, ToSentryLevel(level));
            }
            catch
            {
                // Swallow so analytics never breaks runtime
            }
        }

        /// <summary>
        /// Captures a message with tags and extras in a temporary scope to avoid mutating the global scope
        /// </summary>
        public static void CaptureMessage(string message, Crumb level, System.Collections.Generic.IDictionary<string, string>? tags, System.Collections.Generic.IDictionary<string, object?>? extras = null)
        {
            try
            {
                // Tags and extras go on a per-event scope only, so they do not carry over to later
                // events.
                Sentry.SentrySdk.CaptureMessage(message, scope =>
                {
                    if (tags is not null)
                    {
                        foreach (var kv in tags)
                            scope.SetTag(kv.Key, kv.Value);
                    }
                    if (extras is not null)
                    {
                        // Extras are applied after tags, and a repeated key replaces the earlier
                        // value on the scope.
                        foreach (var kv in extras)
                            scope.SetExtra(kv.Key, kv.Value);
                    }
                }, ToSentryLevel(level));
            }
            catch
            {
                // Swallow so analytics never breaks runtime
            }
        }
    }
}
