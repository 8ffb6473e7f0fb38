/*
 * Sets up application analytics and error reporting. Init creates the event store directory,
 * builds the shared EventManager, stamps super properties on it, and subscribes handlers to
 * database, log and HTTP-failure events. Each handler turns a failure into an analytics Event and
 * also sends it to Sentry; the HTTP handler first filters by classification and host.
 * NotifyAppLaunched collects hardware and environment facts into one "app.launched" event. Init
 * must run before NotifyAppLaunched, which reads EventManager.Instance directly. Shutdown disposes
 * the manager, unsubscribes the handlers and closes Sentry through SentryIntegration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using LevelDb;

using Base;

using Zalsabex;
using Zalsabex.Analytics;
using Zalsabex.Exceptions;
using Sentry;
using System.Text.RegularExpressions;
using Zalsabex.MacOS;
using Microsoft.Win32;
using System.Net;

// singleton that performs common analytics operations

namespace Eldelin.Client {
    public class ClientAnalytics {
        /// <summary>
        /// The instance handlers are bound to this object, so Init and Shutdown must be called on
        /// the same instance for the unsubscribes to match the subscribes.
        /// </summary>
        public static readonly ClientAnalytics Instance = new();

        /// <summary>
        /// Starts empty. NotifyAppLaunched copies these entries first, so a built-in launch key
        /// with the same name overwrites the entry here.
        /// </summary>
        public static Dictionary<string, PropertyValue> ExtraMachineInfoProps { get; private set; } = [];

        public void Init(string rootdir) {
            PT.Start("CreateDirectory");
            // The directory is created before EventManager is built on the same path, so the store
            // location exists when the manager opens it.
            Directory.CreateDirectory(PathUtils.Combine([ rootdir, "Database", "Orbit" ]));
            PT.End();
            PT.Start("new EventManager");
            EventManager.Instance = new EventManager( PathUtils.Combine([ rootdir, "Database", "Orbit" ]) );
            PT.End();

            PT.Start("set superproperties");
            // report superproperties with app version
            EventManager.Instance.SetSuperProperty("app", Base.Utils.AppName);
            EventManager.Instance.SetSuperProperty("platform", Base.Utils.Platform);
            EventManager.Instance.SetSuperProperty("os_version", Base.Utils.OSVersion);
            EventManager.Instance.SetSuperProperty("is_64_bit", Environment.Is64BitProcess);
            EventManager.Instance.SetSuperProperty("machine_id", MachineId.GetMachineId().ToString());
            // A fresh GUID on each Init, so every event from one process run shares one run_id.
            EventManager.Instance.SetSuperProperty("run_id", Guid.NewGuid().ToString());
            // Version and branch are attached only when a non-zero machine version is known.
            if (Debug.Version.MachineValue != 0) {
                EventManager.Instance.SetSuperProperty("version", Debug.Version.MachineValue.ToString());
                EventManager.Instance.SetSuperProperty("branch", Debug.Version.Branch);
            }

            if (Base.Utils.IsDevEnvironment) {
                EventManager.Instance.SetSuperProperty("is_dev", true);
            }

            // Added only when the modifier has non-whitespace text.
            if (!string.IsNullOrWhiteSpace(Base.Utils.AppNameModifier)) {
                EventManager.Instance.SetSuperProperty("app_modifier", Base.Utils.AppNameModifier);
            }
            PT.End();

            // Handlers are attached after the super properties are set, so any event they report
            // already carries them.
            Database.GlobalError += ev_db_global_error;
            Base.Log.LoggedException += ev_exception;
            Base.Log.LoggedCritical += ev_critical;
            Base.HttpFailure.RequestFailure += ev_http_req_failure;
        }

        /// <summary>
        /// Drops failures the classifier marks as not worth reporting. It also skips hosts of the
        /// event and monitoring services, so a failing call to those services doesn't produce more
        /// reports aimed at the same services. Hosts that are raw IP addresses are skipped too.
        /// </summary>
        private void ev_http_req_failure(string url, System.Exception e) {
            var c = HttpFailureClassifier.Classify(e);
            if (!c.AnalyticsWorthy)
                return;

            string host = new Uri(url).Host;

            if (host.Contains("events.vendor.example"))
                return;

            if (host.Contains("sentry") || host.Contains("monitoring.vendor.example"))
                return;

            if (IPAddress.TryParse(host, out _))
                return;

            string? service = null;
            var m = Regex.Match(url, @"https:\/\/api.vendor.example\/(.*?)\/.*");
            if (m.Success) {
                service = m.Groups[1].ToString();
            }

            string failure_type = c.FailureType;
            int? status_code = c.StatusCode;

            EventManager.Instance.Report([
                new Event {
                    Type = "app.http_request_failure",
                    Properties = {
                        { "host", host },
                        { "service", service },
                        { "url", url },
                        { "http_request_failure_type", failure_type },
                        { "http_status_code", status_code.HasValue ? (PropertyValue)status_code.Value : null },
                        { "exception_message", e.Message },
                        { "exception_type", e.GetType().FullName },
                    }
                },
            ]);

            // Report to Sentry (only for these filtered errors)
            if (!c.SentryWorthy)
                return;

            try {
                // Optional tags are set only when present, so Sentry never gets a null service or
                // status code.
                SentrySdk.CaptureException(e, scope => {
                    scope.SetTag("error_source", "http_request");
                    scope.SetTag("http_failure_type", failure_type);
                    scope.SetTag("http_host", host);
                    if (service != null)
                        scope.SetTag("http_service", service);
                    if (status_code.HasValue)
                        scope.SetTag("http_status_code", status_code.Value.ToString());
                    scope.SetExtra("url", url);
                });
            }
            catch {
                // Sentry may not be initialized
            }
        }

        /// <summary>
        /// Skips the report when EventManager is null and swallows every exception. This makes it
        /// callable before Init or after Shutdown.
        /// </summary>
        public void ReportUnhandledException(ExceptionInfo ei, bool is_fatal = false) {
            try {
                if (EventManager.Instance is not null)
                    EventManager.Instance.Report([
                        new Event {
                            Type = "app.unhandled_exception",
                            Properties = {
                                { "exception", ei.ToString() },
                                { "is_fatal", is_fatal },
                            }
                        }
                    ]);
            }
            catch {
                // Analytics should never fail
            }
        }

        /// <summary>
        /// Reports the exception as non-fatal. ReportUnhandledException catches its own errors, so
        /// the Sentry capture still runs when analytics fails. This calls SentrySdk directly rather
        /// than SentryIntegration, so the try block is what protects against an uninitialized SDK.
        /// </summary>
        private void ev_exception(string msg, System.Exception e) {
            try {
                var ei = new ExceptionInfo(e, null);
                ReportUnhandledException(ei, is_fatal: false);

                // Also report to Sentry for LoggedException
                SentrySdk.CaptureException(e, scope => {
                    scope.SetTag("error_source", "logged_exception");
                    scope.SetExtra("log_message", msg);
                });
            }
            catch {
                // Analytics should never fail
            }
        }

        private void ev_critical(string msg) {
            try {
                if (EventManager.Instance is not null)
                    EventManager.Instance.Report([
                        new Event {
                            Type = "app.critical_error",
                            Properties = {
                                { "message", msg },
                            }
                        }
                    ]);

                // Report critical errors to Sentry
                SentrySdk.CaptureMessage(msg, SentryLevel.Fatal);
            } catch {
                // Analytics should never fail
            }
        }

        /// <summary>
        /// The manager is nulled first, so handlers that check for null become no-ops. The handlers
        /// are then detached, and Sentry is closed last after it flushes pending events.
        /// </summary>
        public void Shutdown() {
            if (EventManager.Instance is not null) {
                EventManager.Instance.Dispose();
                EventManager.Instance = null;
            }

            Database.GlobalError -= ev_db_global_error;
            Base.Log.LoggedException -= ev_exception;
            Base.Log.LoggedCritical -= ev_critical;
            Base.HttpFailure.RequestFailure -= ev_http_req_failure;

            // Flush pending Sentry events before app closes
            try {
                SentryIntegration.Close();
            } catch {
                // Sentry may not be initialized
            }
        }

        /// <summary>
        /// Only the file name of the database path is sent. The analytics report is outside the try
        /// block, so only the Sentry step is guarded.
        /// </summary>
        static void ev_db_global_error(Database db, System.Exception e) {
            EventManager.Instance.Report([
                new Event {
                    Type = "app.leveldb.error",
                    Properties = {
                        { "path", Path.GetFileName(db.Path) },
                        { "exception", e.ToString() },
                        { "message", e.Message },
                    }
                }
            ]);

            // Report LevelDB errors to Sentry
            try {
                SentrySdk.CaptureException(e, scope => {
                    scope.SetTag("error_source", "leveldb");
                    scope.SetTag("db_path", Path.GetFileName(db.Path));
                });
            } catch {
                // Sentry may not be initialized
            }
        }

        /// <summary>
        /// Extra properties are copied first, then the built-in keys overwrite any duplicates.
        /// </summary>
        public static void NotifyAppLaunched(string? language = null) {
            var props = new Dictionary<string, PropertyValue>();
            foreach (var kv in ExtraMachineInfoProps) {
                props[kv.Key] =  kv.Value;
            }
            // CPU and GPU entries whose JSON object is empty are dropped; screen entries are all
            // kept.
            props["cpus_json"] = JSON.JsonEncode(new JList(CpuInfo.GetCpuInfos().Select(x => x.ToJSON()).Where(x => x.Count > 0)), strict: false);
            props["gpus_json"] = JSON.JsonEncode(new JList(GpuInfo.GetGpuInfos().Select(x => x.ToJSON()).Where(x => x.Count > 0)), strict: false);
            props["screens_json"] = JSON.JsonEncode(new JList(ScreenInfo.GetScreenInfos().Select(x => x.ToJSON())), strict: false);
            props["total_ram"] = MachineInfo.TotalRAMBytes;
            props["os_build"] = Environment.OSVersion.Version.ToString();
            var supported = IsLongPathsSupported();
            // Omitted entirely when the setting can't be determined.
            if (supported is not null) {
                props["long_paths_supported"] = supported.Value;
            }

            // Loopback addresses are excluded.
            props["local_ips"] = IPAddresses.GetAll().Where(x => !IPAddress.IsLoopback(x)).Select(x => x.ToString()).ToList();
            props["machine_name"] = Base.Utils.MachineName;

            if (language != null) {
                props["language"] = language;
            }

            EventManager.Instance.Report([
                new Event {
                    Type = "app.launched",
                    Properties = props,
                }
            ]);
        }

        /// <summary>
        /// Reads the LongPathsEnabled value from the registry. A stored 0 gives false and 1 gives
        /// true. Any other integer, a missing key or value, a non-integer value, or any exception
        /// gives null; Registry throws on platforms without a Windows registry.
        /// </summary>
        public static bool? IsLongPathsSupported() {
            try {
                using RegistryKey? key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\FileSystem");
                if (key != null) {
                    object? valueObj = key.GetValue("LongPathsEnabled");
                    if (valueObj is int value) {
                        return value switch {
                            0 => false,
                            1 => true,
                            _ => null
                        };
                    }
                }
            } catch {
            }

            return null;
        }
    }
}
