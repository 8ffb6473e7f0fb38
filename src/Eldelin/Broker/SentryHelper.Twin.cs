using System;
using System.Collections.Generic;
using System.IO;
using Sentry;

namespace Eldelin.Broker
{
    /// <summary>
    /// Helper class for Sentry integration including breadcrumb functionality
    /// </summary>
    public static class SentryHelper
    {
        /// <summary>
        /// Converts Crumb level to Sentry BreadcrumbLevel
        /// </summary>
        /// <param name="level">Crumb level</param>
        /// <returns>Sentry BreadcrumbLevel</returns>
        private static BreadcrumbLevel ToBreadcrumbLevel(Crumb level)
        {
            // Both Critical and Fatal map to Critical, the highest breadcrumb level here. Any
            // value not listed falls back to Info.
            switch (level)
            {
                case Crumb.Debug:
                    return BreadcrumbLevel.Debug;
                case Crumb.Info:
                    return BreadcrumbLevel.Info;
                case Crumb.Warning:
                    return BreadcrumbLevel.Warning;
                case Crumb.Error:
                    return BreadcrumbLevel.Error;
                case Crumb.Critical:
                    return BreadcrumbLevel.Critical;
                case Crumb.Fatal:
                    return BreadcrumbLevel.Critical;
                default:
                    return BreadcrumbLevel.Info;
            }
        }

        /// <summary>
        /// Converts Crumb level to SentryLevel
        /// </summary>
        /// <param name="level">Crumb level</param>
        /// <returns>SentryLevel</returns>
        private static SentryLevel ToSentryLevel(Crumb level)
        {
            // SentryLevel has no Critical, so a Critical crumb is sent as Error while Fatal stays
            // Fatal. A Critical crumb therefore ranks lower as an event than as a breadcrumb.
            switch (level)
            {
                case Crumb.Debug:
                    return SentryLevel.Debug;
                case Crumb.Info:
                    return SentryLevel.Info;
                case Crumb.Warning:
                    return SentryLevel.Warning;
                case Crumb.Error:
                    return SentryLevel.Error;
                case Crumb.Critical:
                    return SentryLevel.Error;
                case Crumb.Fatal:
                    return SentryLevel.Fatal;
                default:
                    return SentryLevel.Info;
            }
        }

        /// <summary>
        /// Adds a Sentry breadcrumb with caller context
        /// </summary>
        /// <param name="message">The breadcrumb message</param>
        /// <param name="category">Optional category for the breadcrumb</param>
        /// <param name="level">Breadcrumb level (defaults to Info)</param>
        /// <param name="memberName">Caller member name (automatically filled)</param>
        /// <param name="filePath">Caller file path (automatically filled)</param>
        /// <param name="lineNumber">Caller line number (automatically filled)</param>
        public static void AddBreadcrumb(string message, 
                                 string category = null, 
                                 Crumb level = Crumb.Info,
                                 [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
                                 [System.Runtime.CompilerServices.CallerFilePath] string filePath = "",
                                 [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            // Every exception is swallowed so that diagnostics can never throw into the caller.
            try
            {
                // Only the file name is kept, so "/src/Broker/State.cs" becomes "State.cs". A null
                // or empty path gives "" instead of reaching Path.GetFileName.
                var fileName = string.IsNullOrEmpty(filePath) ? "" : Path.GetFileName(filePath);
                // The line number is stored as text because breadcrumb data is a string-to-string
                // map.
                var data = new Dictionary<string, string>
                {
                    ["method"] = memberName,
                    ["file"] = fileName,
                    ["line"] = lineNumber.ToString()
                };

                SentrySdk.AddBreadcrumb(
                    message: message,
                    category: category,
                    type: null,
                    data: data,
                    level: ToBreadcrumbLevel(level)
                );
            }
            catch
            {
                // Silently ignore breadcrumb errors to avoid affecting main application flow
            }
        }

        /// <summary>
        /// Records the last network operation into Sentry scope context and adds a breadcrumb
        /// </summary>
        /// <param name="operation">Operation type: Connect, Send, Receive, Disconnect</param>
        /// <param name="endpoint">Endpoint description; host:port if available</param>
        /// <param name="details">Optional details such as bytes or timeout</param>
        /// <param name="memberName">Caller member name</param>
        /// <param name="filePath">Caller file path</param>
        /// <param name="lineNumber">Caller line number</param>
        public static void RecordNetworkOperation(
            string operation,
            string endpoint,
            string details = null,
            [System.Runtime.CompilerServices.CallerMemberName] string memberName = "",
            [System.Runtime.CompilerServices.CallerFilePath] string filePath = "",
            [System.Runtime.CompilerServices.CallerLineNumber] int lineNumber = 0)
        {
            // As with breadcrumbs, a failure here must never reach the network code that called
            // it.
            try
            {
                var fileName = string.IsNullOrEmpty(filePath) ? "" : Path.GetFileName(filePath);

                // Set scope context for subsequent event capture
                SentrySdk.ConfigureScope(scope =>
                {
                    // Writing under a fixed key replaces the previous entry, so the scope only
                    // ever holds the latest operation. Every event captured afterwards carries it,
                    // with a UTC round-trip timestamp.
                    scope.Contexts["last_network_operation"] = new
                    {
                        operation = operation,
                        endpoint = endpoint,
                        details = details,
                        method = memberName,
                        file = fileName,
                        line = lineNumber,
                        timestamp_utc = DateTime.UtcNow.ToString("o")
                    };
                });

                // Also add a breadcrumb for full trace context
                var data = new Dictionary<string, string>
                {
                    ["method"] = memberName,
                    ["file"] = fileName,
                    ["line"] = lineNumber.ToString()
                };

                // With details this gives "Send: host:port (512 bytes)", and without them "Send:
                // host:port". Null and empty details are treated the same.
                var message = string.IsNullOrEmpty(details)
                    ? operation + ": " + endpoint
                    : $"{operation}: {endpoint} ({details})";

                SentrySdk.AddBreadcrumb(
                    message: message,
                    category: "network",
                    data: data,
                    level: BreadcrumbLevel.Info
                );
            }
            catch
            {
                // Do not affect main application flow
            }
        }

        /// <summary>
        /// Sends a message to Sentry with the specified level
        /// </summary>
        /// <param name="message">The message to send</param>
        /// <param name="level">Message level (defaults to Info)</param>
        public static void CaptureMessage(string message, Crumb level = Crumb.Info)
        {
            try 
            { 
                SentrySdk.CaptureMessage(message, ToSentryLevel(level)); 
            } 
            catch 
            { 
                // Silently ignore Sentry errors to avoid affecting main application flow
            }
        }

        /// <summary>
        /// Sends a message to Sentry with tags and extras
        /// </summary>
        /// <param name="message">The message to send</param>
        /// <param name="level">Message level</param>
        /// <param name="tags">Optional tags</param>
        /// <param name="extras">Optional extras</param>
        public static void CaptureMessage(string message, Crumb level, IDictionary<string, string> tags, IDictionary<string, object> extras = null)
        {
            try
            {
                // Tags and extras go on the scope for this one event only, not the global scope.
                // Null collections are skipped.
                SentrySdk.CaptureMessage(message, scope =>
                {
                    if (tags != null)
                    {
                        foreach (var kvp in tags) scope.SetTag(kvp.Key, kvp.Value);
                    }
                    if (extras != null)
                    {
                        foreach (var kvp in extras) scope.SetExtra(kvp.Key, kvp.Value);
                    }
                }, ToSentryLevel(level));
            }
            catch
            {
                // Silently ignore Sentry errors to avoid affecting main application flow
            }
        }
    }
}
