/*
 * Wraps calls to the Sentry SDK so callers can record breadcrumbs, network context and message
 * events using the local Crumb level. Caller attributes fill in the calling method, file and line
 * at compile time, and the breadcrumb methods record only the file name without its directory.
 * Each public method swallows any exception, so reporting never throws to its caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Sentry;

namespace Zalsabex.Broker
{
    /// <summary>
    /// Severity levels accepted by the helper methods and translated to Sentry's own level types.
    /// </summary>
    public enum Crumb
    {
        Debug,
        Info,
        Warning,
        Error,
        Critical,
        Fatal,
    }

    public static class SentryHelper
    {
        /// <summary>
        /// Critical becomes Fatal for breadcrumbs, and any value outside the enum becomes Info.
        /// </summary>
        static BreadcrumbLevel ToBreadcrumbLevel(Crumb level)
        {
            switch (level)
            {
                case Crumb.Debug: return BreadcrumbLevel.Debug;
                case Crumb.Info: return BreadcrumbLevel.Info;
                case Crumb.Warning: return BreadcrumbLevel.Warning;
                case Crumb.Error: return BreadcrumbLevel.Error;
                case Crumb.Critical: return BreadcrumbLevel.Fatal;
                case Crumb.Fatal: return BreadcrumbLevel.Fatal;
                default: return BreadcrumbLevel.Info;
            }
        }

        /// <summary>
        /// Unlike the breadcrumb mapping, Critical becomes Error here, so only Fatal produces a
        /// fatal event.
        /// </summary>
        static SentryLevel ToSentryLevel(Crumb level)
        {
            switch (level)
            {
                case Crumb.Debug: return SentryLevel.Debug;
                case Crumb.Info: return SentryLevel.Info;
                case Crumb.Warning: return SentryLevel.Warning;
                case Crumb.Error: return SentryLevel.Error;
                case Crumb.Critical: return SentryLevel.Error;
                case Crumb.Fatal: return SentryLevel.Fatal;
                default: return SentryLevel.Info;
            }
        }

        /// <summary>
        /// Add a breadcrumb with automatic method/file/line information
        /// </summary>
        public static void AddBreadcrumb(
            string message,
            string category = null,
            Crumb level = Crumb.Info,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string filePath = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            try
            {
                // An empty caller path gives an empty file name instead of calling
                // Path.GetFileName.
                var fileName = string.IsNullOrEmpty(filePath) ? "" : Path.GetFileName(filePath);
                // The line number is stored as a string because the breadcrumb data holds string
                // values.
                var data = new Dictionary<string, string>
                {
                    ["method"] = memberName,
                    ["file"] = fileName,
                    ["line"] = lineNumber.ToString()
                };

                // The Crumb level is translated with ToBreadcrumbLevel, and a null category is
                // passed through as is.
                SentrySdk.AddBreadcrumb(message, category, data: data, level: ToBreadcrumbLevel(level));
            }
            catch
            {
                // Fail silently
            }
        }

        /// <summary>
        /// Record detailed information about a network operation for debugging purposes
        /// </summary>
        public static void RecordNetworkOperation(
            string operation,
            string endpoint,
            string details = null,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string filePath = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            try
            {
                var fileName = string.IsNullOrEmpty(filePath) ? "" : Path.GetFileName(filePath);

                // The last_network_operation context is overwritten on each call, so the scope
                // keeps only the latest operation. It is stamped in UTC with the round-trip "o"
                // format.
                SentrySdk.ConfigureScope(scope =>
                {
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

                var data = new Dictionary<string, string>
                {
                    ["method"] = memberName,
                    ["file"] = fileName,
                    ["line"] = lineNumber.ToString()
                };

                // Operation "GET", endpoint "host" and details "timeout" give "GET: host
                // (timeout)". Null or empty details give "GET: host".
                var message = string.IsNullOrEmpty(details)
                    ? $"{operation}: {endpoint}"
                    : $"{operation}: {endpoint} ({details})";

                // The breadcrumb is filed under category "network" at the SDK's default level.
                SentrySdk.AddBreadcrumb(message, "network", data: data);
            }
            catch
            {
                // Fail silently
            }
        }

        /// <summary>
        /// Capture a message event using the app's SentryHelper wrapper
        /// </summary>
        public static void CaptureMessage(string message, Crumb level = Crumb.Info)
        {
            try
            {
                // Crumb levels go through ToSentryLevel, so Crumb.Critical is sent as an Error
                // event.
                SentrySdk.CaptureMessage(message, ToSentryLevel(level));
            }
            catch
            {
                // Fail silently
            }
        }

        /// <summary>
        /// Capture a message event with tags and optional extras using the app's SentryHelper wrapper
        /// </summary>
        public static void CaptureMessage(string message, Crumb level, IDictionary<string, string> tags, IDictionary<string, object> extras = null)
        {
            try
            {
                // The scope callback applies tags and extras to this captured event only, and null
                // dictionaries are skipped.
                SentrySdk.CaptureMessage(message, scope =>
                {
                    if (tags != null)
                        foreach (var kv in tags)
                            scope.SetTag(kv.Key, kv.Value);

                    if (extras != null)
                        foreach (var kv in extras)
                            scope.SetExtra(kv.Key, kv.Value);
                }, ToSentryLevel(level));
            }
            catch
            {
                // Fail silently
            }
        }
    }
}
