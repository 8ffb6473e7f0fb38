/*
 * Wraps the Sentry SDK behind a static initialized flag. Init configures the SDK once, installs a
 * before-send hook that runs EnrichNetworkException and then EnrichWithAppContext on each event,
 * and sets global scope extras. Every other public method returns immediately until Init has
 * succeeded, and Close turns them back into no-ops. The app name and component stored by Init are
 * read later by the hook. Each public method catches its own failures, so errors in error tracking
 * never reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Base;
using Sentry;

namespace Eldelin.Client
{
    /// <summary>
    /// Provides Sentry error tracking integration for Orbit/Earcity applications.
    /// Handles initialization, error capture, and device/app context enrichment.
    /// </summary>
    public static class SentryIntegration
    {
        /// <summary>
        /// Set only after SentrySdk.Init returns, and cleared by a successful Close.
        /// </summary>
        private static bool _initialized;
        private static string? _appName;
        private static string? _component;

        /// <summary>
        /// Initializes Sentry with the provided DSN and application context
        /// </summary>
        /// <param name="appName">Application name (e.g., "Orbit", "Earcity")</param>
        /// <param name="dsn">Sentry Data Source Name</param>
        /// <param name="component">Optional component name (e.g., "broker", "core", "ui")</param>
        public static void Init(string appName, string? dsn, string? component = null)
        {
            // Later calls return early even with a different app name or DSN. An empty DSN leaves
            // the flag false, so a later call that supplies a DSN can still initialize.
            if (_initialized)
                return;

            try {
                if (string.IsNullOrEmpty(dsn)) {
                    Console.WriteLine("[Sentry] DSN not configured, Sentry disabled");
                    return;
                }

                _appName = appName;
                _component = component;

                SentrySdk.Init(options => {
                    options.Dsn = dsn;
                    // Dev builds report as "development", send default PII and sample half of all
                    // traces. Other builds report as "production", send no default PII and sample
                    // 2%.
                    options.Environment = Zalsabex.AppEnvironment.IsDevEnvironment ? "development" : "production";
                    options.Release = GetReleaseName(appName);
                    options.SendDefaultPii = Zalsabex.AppEnvironment.IsDevEnvironment;
                    options.AutoSessionTracking = true;
                    options.TracesSampleRate = Zalsabex.AppEnvironment.IsDevEnvironment ? 0.5 : 0.02;
                    // Events captured while offline are kept in "SentryCache" under local
                    // application data. Init waits at most 2 seconds to send cached events.
                    var cachePath = System.IO.Path.Combine(Zalsabex.AppEnvironment.GetLocalApplicationDataDirectory(), "SentryCache");
                    options.CacheDirectoryPath = cachePath;
                    options.InitCacheFlushTimeout = TimeSpan.FromSeconds(2);

                    // Network enrichment runs before the app tags. The event is always returned,
                    // so the hook never drops one.
                    options.SetBeforeSend((sentryEvent, hint) => {
                        EnrichNetworkException(sentryEvent);
                        EnrichWithAppContext(sentryEvent);
                        return sentryEvent;
                    });
                });

                // Set after the SDK call, so a throwing Init leaves the wrapper disabled.
                _initialized = true;
                Console.WriteLine($"[Sentry] Initialized for {appName}{(component != null ? " (" + component + ")" : "")}, release: {GetReleaseName(appName)}");

                ConfigureScope();
            }
            catch (Exception ex) {
                Console.WriteLine("[Sentry] Failed to initialize: " + ex.Message);
            }
        }

        /// <summary>
        /// Captures an exception and sends it to Sentry
        /// </summary>
        public static void CaptureException(Exception exception, bool isFatal = false)
        {
            if (!_initialized)
                return;

            try {
                SentrySdk.CaptureException(exception, scope => {
                    // bool.ToString gives "True" or "False", so the value is lower-cased to "true"
                    // or "false".
                    scope.SetTag("is_fatal", isFatal.ToString().ToLower());
                });

                // Fatal captures are flushed for up to 2 seconds so they can be sent before the
                // process ends.
                if (isFatal)
                    Flush(TimeSpan.FromSeconds(2));
            }
            catch (Exception ex) {
                Log.WriteWarning("[Sentry] Failed to capture exception: " + ex.Message);
            }
        }

        /// <summary>
        /// Sets the user context for Sentry (user ID, etc.)
        /// </summary>
        public static void SetUserContext(string userId)
        {
            if (!_initialized)
                return;

            try {
                SentrySdk.ConfigureScope(scope => {
                    // Replaces the whole user object, so any other user fields set earlier are
                    // dropped.
                    scope.User = new SentryUser {
                        Id = userId
                    };
                });
            }
            catch {
                // Analytics failure shouldn't break app
            }
        }

        /// <summary>
        /// Clears user context (e.g., on logout)
        /// </summary>
        public static void ClearUserContext()
        {
            if (!_initialized)
                return;

            try {
                SentrySdk.ConfigureScope(scope => {
                    scope.User = null;
                });
            }
            catch {
                // Analytics failure shouldn't break app
            }
        }

        /// <summary>
        /// Adds a breadcrumb for debugging (automatically captures calling location)
        /// </summary>
        public static void AddBreadcrumb(string message, string? category = null, BreadcrumbLevel level = BreadcrumbLevel.Info,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string filePath = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            if (!_initialized)
                return;

            try {
                // The caller attributes are filled in at each call site unless passed explicitly.
                // Only the file name is kept, not the full path.
                var fileName = string.IsNullOrEmpty(filePath) ? "" : System.IO.Path.GetFileName(filePath);
                var data = new Dictionary<string, string> {
                    ["method"] = memberName,
                    ["file"] = fileName,
                    ["line"] = lineNumber.ToString()
                };
                SentrySdk.AddBreadcrumb(message, category, data: data, level: level);
            }
            catch {
                // Analytics failure shouldn't break app
            }
        }

        /// <summary>
        /// Records network operation with location context (for connection failures)
        /// </summary>
        public static void RecordNetworkOperation(string operation, string endpoint,
            [CallerMemberName] string memberName = "",
            [CallerFilePath] string filePath = "",
            [CallerLineNumber] int lineNumber = 0)
        {
            if (!_initialized)
                return;

            try {
                var fileName = string.IsNullOrEmpty(filePath) ? "" : System.IO.Path.GetFileName(filePath);
                
                SentrySdk.ConfigureScope(scope => {
                    // Overwritten on each call, so later events carry only the most recent
                    // operation. The timestamp is UTC in round-trip "o" format.
                    scope.Contexts["last_network_operation"] = new {
                        operation,
                        endpoint,
                        method = memberName,
                        file = fileName,
                        line = lineNumber,
                        timestamp = DateTime.UtcNow.ToString("o")
                    };
                });

                var data = new Dictionary<string, string> {
                    ["method"] = memberName,
                    ["file"] = fileName,
                    ["line"] = lineNumber.ToString()
                };

                // Also logged as a breadcrumb; for example ("connect", "broker") gives the text
                // "connect: broker".
                SentrySdk.AddBreadcrumb(
                    $"{operation}: {endpoint}",
                    category: "network",
                    data: data
                );
            }
            catch {
                // Analytics failure shouldn't break app
            }
        }

        /// <summary>
        /// Flushes pending Sentry events (useful before shutdown)
        /// </summary>
        public static void Flush(TimeSpan timeout)
        {
            if (!_initialized)
                return;

            try {
                // Blocks the caller until the flush completes or the timeout passes.
                SentrySdk.FlushAsync(timeout).GetAwaiter().GetResult();
            }
            catch {
                // Analytics failure shouldn't prevent shutdown
            }
        }

        /// <summary>
        /// Closes Sentry and flushes remaining events
        /// </summary>
        public static void Close()
        {
            if (!_initialized)
                return;

            try {
                // Pending events are flushed before the SDK closes. If either call throws, the
                // flag stays true.
                Flush(TimeSpan.FromSeconds(2));
                SentrySdk.Close();
                _initialized = false;
            }
            catch {
                // Analytics failure shouldn't prevent shutdown
            }
        }

        private static string GetReleaseName(string appName)
        {
            try {
                // Without a version the release falls back to 0 and "unknown". For example "Orbit"
                // with version 1234 on branch "main" gives "orbit@1234+main". A throw gives
                // "orbit@unknown".
                var version = Debug.Version?.MachineValue ?? 0;
                var branch = Debug.Version?.Branch ?? "unknown";
                return $"{appName.ToLower()}@{version}+{branch}";
            }
            catch {
                return $"{appName.ToLower()}@unknown";
            }
        }

        /// <summary>
        /// These extras go on the global scope, so every later event carries them; a null modifier
        /// is stored as an empty string.
        /// </summary>
        private static void ConfigureScope()
        {
            SentrySdk.ConfigureScope(scope => {
                try {
                    scope.SetExtra("is_dev", Zalsabex.AppEnvironment.IsDevEnvironment);
                    scope.SetExtra("app_name_modifier", Zalsabex.AppEnvironment.AppNameModifier ?? "");
                }
                catch {
                    // Scope configuration failure shouldn't break app
                }
            });
        }

        /// <summary>
        /// Runs for every event through the before-send hook, and missing values become "unknown".
        /// Version tags depend only on Debug.Version being non-null, so a zero version is still
        /// tagged here. The machine ID has its own try block, so a failed lookup loses only that
        /// tag.
        /// </summary>
        private static void EnrichWithAppContext(SentryEvent sentryEvent)
        {
            try {
                sentryEvent.SetTag("app", _appName ?? "unknown");
                if (!string.IsNullOrEmpty(_component))
                    sentryEvent.SetTag("component", _component);

                sentryEvent.SetTag("platform", Zalsabex.AppEnvironment.Platform ?? "unknown");
                sentryEvent.SetTag("os_version", Zalsabex.AppEnvironment.OSVersion ?? "unknown");
                sentryEvent.SetTag("is_64_bit", Environment.Is64BitProcess.ToString().ToLower());

                if (Debug.Version != null) {
                    sentryEvent.SetTag("branch", Debug.Version.Branch ?? "unknown");
                    sentryEvent.SetTag("version", Debug.Version.MachineValue.ToString());
                }

                try {
                    var machineId = MachineId.GetMachineId();
                    sentryEvent.SetTag("machine_id", machineId.ToString());
                }
                catch {
                    // Machine ID generation might fail
                }
            }
            catch {
                // Context enrichment shouldn't block event
            }
        }

        /// <summary>
        /// Enriches Sentry events with fingerprinting, tags, and context for network-level errors
        /// </summary>
        private static void EnrichNetworkException(SentryEvent sentryEvent)
        {
            try {
                // Walks the exception chain from the outermost exception inward and stops at the
                // first socket error. The fingerprint is the default grouping plus the error code
                // name, so ConnectionRefused and TimedOut failures group separately. Events with
                // no exception skip the loop.
                for (var exception = sentryEvent.Exception; exception != null; exception = exception.InnerException) {
                    if (exception is System.Net.Sockets.SocketException socketEx) {
                        sentryEvent.SetTag("socket_error_code", socketEx.SocketErrorCode.ToString());
                        sentryEvent.SetExtra("socket_error_code_numeric", (int)socketEx.SocketErrorCode);
                        sentryEvent.SetExtra("socket_native_error_code", socketEx.NativeErrorCode);
                        sentryEvent.SetFingerprint("{{ default }}", socketEx.SocketErrorCode.ToString());
                        return;
                    }

                    // Matches one step earlier than the next loop pass would, with the same tags
                    // and fingerprint as a direct SocketException.
                    if (exception is System.IO.IOException ioEx && ioEx.InnerException is System.Net.Sockets.SocketException innerSocketEx) {
                        sentryEvent.SetTag("socket_error_code", innerSocketEx.SocketErrorCode.ToString());
                        sentryEvent.SetExtra("socket_error_code_numeric", (int)innerSocketEx.SocketErrorCode);
                        sentryEvent.SetExtra("socket_native_error_code", innerSocketEx.NativeErrorCode);
                        sentryEvent.SetFingerprint("{{ default }}", innerSocketEx.SocketErrorCode.ToString());
                        return;
                    }
                }
            }
            catch {
                // Enrichment failures shouldn't block event
            }
        }
    }
}
