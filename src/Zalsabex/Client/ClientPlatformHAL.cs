/*
 * Builds a zipped support package and wires up client analytics. ClientSupport gathers system
 * text, log files, settings and registry files from per-application data directories into one zip,
 * along with text and files supplied by delegates that other code registers. The upload push
 * command that Init registers calls DumpSupportPackage on a pool thread, streams the zip to an
 * uploader and then deletes it. ClientAnalytics.Init creates the shared EventManager, sets its
 * super properties and hooks four global failure events. Those handlers turn database, exception,
 * critical-log and HTTP failures into reported events until Shutdown disposes the manager and
 * unhooks them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Base.IO;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.Zip;
using static Zalsabex.AppEnvironment;
using Zalsabex.Client;
using Base;
using Zalsabex.Analytics;
using System.Threading;
using Zalsabex;
using Zalsabex.Exceptions;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Client
{
    /// <summary>
    /// All state is the two static delegate lists at the bottom of the class, so every registered
    /// contributor is included in every package for the life of the process.
    /// </summary>
    public static class ClientSupport
    {
        /// <summary>
        /// Each delegate yields (title, body) pairs. Every dump calls it again, so the text can
        /// change between packages. A null delegate is rejected at registration rather than failing
        /// later in the middle of a dump.
        /// </summary>
        public static void AddClientInfoDelegate(Func<IEnumerable<Tuple<string, string>>> getclientinfo)
        {
            ArgumentNullException.ThrowIfNull(getclientinfo);
            _getclientinfo.Add(getclientinfo);
        }

        /// <summary>
        /// Each delegate yields (folder, file name, bytes) triples. They are written as zip entries
        /// named folder/file name once both parts have been passed through CleanPath.
        /// </summary>
        public static void AddClientFilesDelegate(Func<IEnumerable<Tuple<string, string, byte[]>>> getclientfile)
        {
            ArgumentNullException.ThrowIfNull(getclientfile);
            _getclientfiles.Add(getclientfile);
        }

        /// <summary>
        /// Returns the path of a new zip under the shared Temp directory, and the caller owns it
        /// and must delete it. Failures while gathering content leave a readable package with an
        /// error entry. Only failures in creating or finishing the zip itself delete the file and
        /// rethrow.
        /// </summary>
        public static string DumpSupportPackage(bool pullraatserver = true)
        {
            // The first call takes no arguments and gives the shared root for Temp. The other
            // three give per-application roots whose Logs, Settings and Database/Registry
            // subfolders are collected.
            var sharedDir = AppEnvironment.GetLocalApplicationDataDirectory();
            var roondir = AppEnvironment.GetLocalApplicationDataDirectory("Zalsabex", "Zalsabex" + AppEnvironment.AppNameModifier);

            var rsdir = AppEnvironment.GetLocalApplicationDataDirectory("VelneNia", "VelneNia" + AppEnvironment.AppNameModifier);
            
            var rrdir = AppEnvironment.GetLocalApplicationDataDirectory("RAATServer", "RAATServer" + AppEnvironment.AppNameModifier);

            // The Temp folder has to exist before File.OpenWrite, which does not create missing
            // directories.
            LongPathDirectory.CreateDirectory(Path.Combine(sharedDir, "Temp"));


            // A fresh GUID per call keeps concurrent or repeated dumps from writing to the same
            // file.
            string zipfile = Path.Combine(Path.Combine(sharedDir, "Temp"), "Logs-" + Guid.NewGuid().ToString() + ".zip");
            try
            {
                using FileStream fs = File.OpenWrite(zipfile);
                // Both using declarations dispose at the end of this try block, and the zip stream
                // closes the file stream with it. The central directory is therefore written
                // before the path is returned, and a failure while finishing the zip still reaches
                // the outer catch.
                using var zip = new ZipOutputStream(fs);
                // Any exception escaping the gathering steps jumps to the catch below. Entries
                // already written stay in the zip and later steps are skipped.
                try
                {
                    // The text entry is built in a fixed order: the base system info string, then
                    // one titled section per registered client-info pair, then the platform's
                    // additional info when it could be obtained.
                    string systeminfo = Zalsabex.Exceptions.ExceptionUtils.SysInfoToString();
                    var sinfo = _GetAdditionalSystemInfo();
                    
                    foreach (var f in _getclientinfo)
                    {
                        foreach (var t in f())
                        {
                            // Each section is the title, a dashed rule, the body and a blank line.
                            // For example, the pair ("Audio", "ok") appends a newline, "Audio", a
                            // newline, the rule, a newline, "ok" and two newlines.
                            systeminfo += "\n" + t.Item1 + "\n--------------------------------------------------------------------------------------\n" + t.Item2 + "\n\n";
                        }
                    }

                    // Null means the platform call threw and the error was already logged, so the
                    // section is omitted.
                    if (sinfo != null)
                        systeminfo = systeminfo + "\n" + sinfo;

                    var bsinfo = Encoding.UTF8.GetBytes(systeminfo);
                    var e = new ZipEntry("system_info.txt");
                    zip.PutNextEntry(e);
                    zip.Write(bsinfo, 0, bsinfo.Length);
                    
                    // The platform layer writes its own entries straight into the same open zip
                    // stream, between the system info and the log folders.
                    PlatformToolsAccess.ClientSupportPlatform.AddBundleEntries(zip);

                    string thisapp = Path.Combine(roondir, "Logs");
                    // A missing folder is skipped without error. Each file has its own try/catch,
                    // so one unreadable log drops only that file and the rest are still collected.
                    if(Directory.Exists(thisapp))
                    {
                        foreach (var file in Directory.GetFiles(thisapp))
                        {
                            try
                            {
                                if(file.Length > 0 && file[0] != '_')
                                {
                                    // Sharing Read, Write and Delete lets a log that another
                                    // writer still holds open, or is rotating, be copied as it
                                    // stands.
                                    using (FileStream stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                                    {
                                        e = new ZipEntry("ZalsabexLogs/" + Path.GetFileName(file));
                                        zip.PutNextEntry(e);
                                        stream.CopyTo(zip);
                                    }
                                }
                            }
                            catch(Exception )
                            {

                            }
                        }
                    }


                    thisapp = Path.Combine(rsdir, "Logs");
                    if (Directory.Exists(thisapp))
                    {
                        foreach (var file in Directory.GetFiles(thisapp))
                        {
                            try
                            {
                                if (file.Length > 0 && file[0] != '_')
                                {
                                    using (FileStream stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                                    {
                                        e = new ZipEntry("VelneNiaLogs/" + Path.GetFileName(file));
                                        zip.PutNextEntry(e);
                                        stream.CopyTo(zip);
                                    }
                                }
                            }
                            catch (Exception )
                            {

                            }
                        }
                    }


                    // The third application's logs and settings are collected only when
                    // pullraatserver is true. Init passes its own flag through to this method.
                    if (pullraatserver)
                    {
                        thisapp = Path.Combine(rrdir, "Logs");
                        if (Directory.Exists(thisapp))
                        {
                            foreach (var file in Directory.GetFiles(thisapp))
                            {
                                try
                                {
                                    if (file.Length > 0 && file[0] != '_')
                                    {
                                        using (FileStream stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                                        {
                                            e = new ZipEntry("RAATServerLogs/" + Path.GetFileName(file));
                                            zip.PutNextEntry(e);
                                            stream.CopyTo(zip);
                                        }
                                    }
                                }
                                catch (Exception )
                                {

                                }
                            }
                        }
                    }
                    // Delegate files are written after the log folders. An exception thrown by a
                    // delegate is not caught per file, so it ends gathering through the outer
                    // inner catch.
                    foreach(var f in _getclientfiles)
                    {
                        foreach (var cf in f())
                        {
                            // Both parts are cleaned separately, and a forward slash joins them to
                            // form the zip entry path.
                            var folder = ZalsabexPushCommonHelpers.CleanPath(cf.Item1);
                            var filename = ZalsabexPushCommonHelpers.CleanPath(cf.Item2);

                            e = new ZipEntry(folder + "/" + filename);
                            zip.PutNextEntry(e);
                            zip.Write(cf.Item3, 0, cf.Item3.Length);
                        }
                    }

                    // Settings files are copied without a name filter, and any file that cannot be
                    // opened is skipped.
                    thisapp = Path.Combine(roondir, "Settings");
                    if (Directory.Exists(thisapp))
                    {
                        foreach (var file in Directory.GetFiles(thisapp))
                        {
                            try
                            {
                                using (FileStream stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                                {
                                    e = new ZipEntry("ZalsabexSettings/" + Path.GetFileName(file));
                                    zip.PutNextEntry(e);
                                    stream.CopyTo(zip);
                                }
                            }
                            catch (Exception )
                            {

                            }
                            
                        }
                    }

                    //dump the registry
                    string reg_dir = Path.Combine(roondir, "Database", "Registry");
                    if (Directory.Exists(reg_dir))
                    {
                        // Files are walked recursively, so nested registry folders keep their
                        // structure inside the zip.
                        foreach (var file in Utils.IterateFilesRecursively(reg_dir))
                        {
                            try
                            {
                                using (FileStream stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                                {
                                    // Removing reg_dir plus one separator character leaves the
                                    // relative path, and backslashes become zip-style slashes. For
                                    // example, reg_dir\a\b.log becomes the registry prefix
                                    // followed by a/b.log.
                                    e = new ZipEntry("ZalsabexRegistry/" + file.Substring(reg_dir.Length + 1).Replace("\\", "/"));
                                    zip.PutNextEntry(e);
                                    stream.CopyTo(zip);
                                }
                            }
                            catch (Exception )
                            {
                            }
                        }
                    }

                    thisapp = Path.Combine(rsdir, "Settings");
                    if (Directory.Exists(thisapp))
                    {
                        foreach (var file in Directory.GetFiles(thisapp))
                        {
                            try
                            {
                                using (FileStream stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                                {
                                    e = new ZipEntry("VelneNiaSettings/" + Path.GetFileName(file));
                                    zip.PutNextEntry(e);
                                    stream.CopyTo(zip);
                                }
                            }
                            catch (Exception )
                            {

                            }
                            
                        }
                    }

                    //dump the registry
                    reg_dir = Path.Combine(rsdir, "Database", "Registry");
                    if (Directory.Exists(reg_dir))
                    {
                        foreach (var file in Utils.IterateFilesRecursively(reg_dir))
                        {
                            try
                            {
                                using (FileStream stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                                {
                                    e = new ZipEntry("VelneNiaRegistry/" + file.Substring(reg_dir.Length + 1).Replace("\\", "/"));
                                    zip.PutNextEntry(e);
                                    stream.CopyTo(zip);
                                }
                            }
                            catch (Exception )
                            {
                            }
                        }
                    }

                    // This second pullraatserver check mirrors the log step, so a package without
                    // the third application's logs also lacks its settings.
                    if (pullraatserver)
                    {
                        thisapp = Path.Combine(rrdir, "Settings");
                        if (Directory.Exists(thisapp))
                        {
                            foreach (var file in Directory.GetFiles(thisapp))
                            {
                                try
                                {
                                    using (FileStream stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Write | FileShare.Delete))
                                    {
                                        e = new ZipEntry("RAATServerSettings/" + Path.GetFileName(file));
                                        zip.PutNextEntry(e);
                                        stream.CopyTo(zip);
                                    }
                                }
                                catch (Exception )
                                {

                                }
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    // The exception text goes into the zip itself, so whoever receives the package
                    // can see why some content is missing.
                    ZipEntry ze = new ZipEntry("ERROR_GETTING_FILES.txt");
                    zip.PutNextEntry(ze);
                    byte[] b = Encoding.UTF8.GetBytes(ex.ToString());
                    zip.Write(b, 0, b.Length); 
                }

            // The return value is fixed here, but the streams are disposed on the way out of the
            // try, before the caller receives the path.
            return zipfile;
            }
            catch
            {
                //if there is an error try to clean up and rethrow the error
                try
                {
                    // Cleanup is best effort. A failed delete is ignored so that the original
                    // exception is the one rethrown.
                    File.Delete(zipfile);
                }
                catch
                {

                }
                // The bare throw keeps the original stack trace.
                throw;
            }
        }
        /// <summary>
        /// Converts any platform failure into a logged error and a null result, so the missing
        /// extra info never stops a dump.
        /// </summary>
        private static string _GetAdditionalSystemInfo()
        {
            try
            {
                return PlatformToolsAccess.ClientSupportPlatform.GetAdditionalSystemInfo();
            }
            catch (Exception ex)
            {
                Log.WriteError("[clientsupport] " + ex);
                return null;
            }
        }

        /// <summary>
        /// Must run before any package is built so the code page setting applies. The
        /// pullraatserver value is captured by the command handler and used on every upload.
        /// </summary>
        public static void Init(bool pullraatserver)
        {
            // Makes SharpZipLib encode entry names as UTF-8, so non-ASCII log or settings file
            // names stay readable in the zip.
            ZipStrings.CodePage = Encoding.UTF8.CodePage;

            // The JSON argument must carry 'url'. The 'description' field in the help text is not
            // read by this handler.
            PushCommands.Instance.Register("zalsabex", "upload_logs_and_settings2",
            @"Upload logs to Zalsabex account.
            In: {
                'url'         : string,  // url to send file to
                'description' : string?
            }",
            j =>
            {
                // Queuing to the thread pool lets the command handler return at once. The async
                // lambda's whole body is inside try/catch, so failures are logged rather than
                // escaping on a pool thread.
                System.Threading.ThreadPool.QueueUserWorkItem(async (a) =>
                {
                    try
                    {
                        // The upload name combines the upload id with a UTC round-trip timestamp
                        // stripped of '-' and ':', leaving a name made of digits plus 'T', '.' and
                        // 'Z'.
                        var up = new RemoteSupportUploader(string.Format("Logs-{0}-{1}.zip", DeviceMap.Instance.UploadId, DateTime.UtcNow.ToString("o").Replace("-", "").Replace(":", "")), j.GetString("url") );
                        // The upload is started before the package is built. The zip is then
                        // streamed to Finish and removed in the finally even if Finish throws.
                        await up.Start();                       
                        string zipfile = DumpSupportPackage(pullraatserver);
                        try
                        {
                            using (FileStream fs = File.OpenRead(zipfile))
                            {
                                await up.Finish(fs);
                            }
                        }
                        finally
                        {
                            File.Delete(zipfile);
                        }

                    }
                    catch (Exception ex)
                    {
                        Log.WriteError("[clientsupport] " + ex);
                    }
                });

            });

            // Platform-specific commands are registered after the shared upload command.
            PlatformToolsAccess.ClientSupportPlatform.RegisterCommands();
        }

        /// <summary>
        /// Plain static lists with no locking. Add calls that run during a dump would change a list
        /// while it is being enumerated.
        /// </summary>
        private static List<Func<IEnumerable<Tuple<string, string>>>> _getclientinfo = new List<Func<IEnumerable<Tuple<string, string>>>>();
        private static List<Func<IEnumerable<Tuple<string, string, byte[]>>>> _getclientfiles = new List<Func<IEnumerable<Tuple<string, string, byte[]>>>>();
    }

    /// <summary>
    /// The analytics pipeline relies on the static EventManager.Instance. Init sets it, Shutdown
    /// clears it, and the event handlers and NotifyAppLaunched use it in between.
    /// </summary>
    public class ClientAnalytics
    {
        /// <summary>
        /// The single instance whose methods are subscribed to the global failure events.
        /// </summary>
        public static readonly ClientAnalytics Instance = new ClientAnalytics();

        /// <summary>
        /// Entries here are the lowest-priority app.launched properties. Caller extras and the
        /// built launch properties overwrite any key they share.
        /// </summary>
        public static Dictionary<string, PropertyValue> ExtraMachineInfoProps { get; private set; } = new Dictionary<string,PropertyValue>();

        /// <summary>
        /// Adapts a Dictionary&lt;string, PropertyValue&gt; to the IAppLaunchedSink interface.
        /// </summary>
        private sealed class PropertySink : IAppLaunchedSink
        {
            /// <summary>
            /// The dictionary is shared, not copied, so every Set call writes into the caller's map
            /// and overwrites an existing key.
            /// </summary>
            private readonly Dictionary<string, PropertyValue> _props;
            public PropertySink(Dictionary<string, PropertyValue> props) { _props = props; }
            public void SetString(string key, string value) { _props[key] = value; }
            public void SetInteger(string key, long value) { _props[key] = value; }
            public void SetBoolean(string key, bool value) { _props[key] = value; }
            public void SetStrings(string key, List<string> value) { _props[key] = value; }
        }

        /// <summary>
        /// Supplies app.launched event data from live System Data providers
        /// (CpuInfo.GetCpuInfos, System.Environment.OSVersion, MachineModel,
        /// LongPathsSupported, MachineInfo.TotalRAMBytes, Directory.Exists,
        /// File.ReadAllText).
        /// </summary>
        private sealed class MachineAppLaunchedSource : IAppLaunchedSource
        {
            /// <summary>
            /// Each property is recomputed on every access. The sequences are lazy LINQ queries
            /// that run when the builder enumerates them.
            /// </summary>
            public string OsBuild
            {
                get
                {
                    return Environment.OSVersion.Version.ToString();
                }
            }

            public IEnumerable<JDictionary> Cpus
            {
                get
                {
                    // Each CPU record is converted to a JSON dictionary only when enumerated.
                    return CpuInfo.GetCpuInfos().Select(x => x.ToJSON());
                }
            }

            public IEnumerable<JDictionary> Gpus
            {
                get
                {
                    return PlatformToolsAccess.ClientAnalyticsPlatform.Gpus;
                }
            }

            /// <summary>
            /// True only where the sysfs DMI directory exists, which is normally on Linux. ReadDmi
            /// reads names from the same directory.
            /// </summary>
            public bool HasDmi
            {
                get
                {
                    return Directory.Exists("/sys/class/dmi/id");
                }
            }

            public string MachineModel
            {
                get
                {
                    return PlatformToolsAccess.ClientAnalyticsPlatform.MachineModel;
                }
            }

            public string MachineName
            {
                get
                {
                    return AppEnvironment.MachineName;
                }
            }

            public IEnumerable<string> NonLoopbackIps
            {
                get
                {
                    return Eldelin.IPAddresses.GetAll().Where(x => !System.Net.IPAddress.IsLoopback(x)).Select(x => x.ToString());
                }
            }

            public IEnumerable<JDictionary> Screens
            {
                get
                {
                    return ScreenInfo.GetScreenInfos().Select(x => x.ToJSON());
                }
            }

            public long TotalRamBytes
            {
                get
                {
                    return MachineInfo.TotalRAMBytes;
                }
            }

            public bool? LongPathsSupported
            {
                get
                {
                    return ClientAnalytics.IsLongPathsSupported();
                }
            }

            /// <summary>
            /// Throws if the named DMI file is missing or unreadable, because File.ReadAllText does
            /// not return a default.
            /// </summary>
            public string ReadDmi(string name)
            {
                return File.ReadAllText("/sys/class/dmi/id/" + name, Encoding.UTF8);
            }
        }

        /// <summary>
        /// Must run before NotifyAppLaunched and before any failure should be reported. Calling it
        /// twice replaces EventManager.Instance without disposing the earlier one and subscribes
        /// the handlers a second time.
        /// </summary>
        public void Init(string rootdir, Func<bool> sendAllowed = null)
        {
            PT.Start("CreateDirectory");
            // The Orbit folder is created first because the EventManager is constructed on that
            // path.
            Directory.CreateDirectory(Path.Combine(rootdir, "Database", "Orbit"));
            PT.End();
            PT.Start("new EventManager");
            // SendAllowed may stay null when no delegate is supplied.
            EventManager.Instance = new EventManager(Path.Combine(rootdir, "Database", "Orbit"), null)
            {
                SendAllowed = sendAllowed,
            };
            PT.End();

            PT.Start("set superproperties");
            EventManager.Instance.SetSuperProperty("app", AppEnvironment.AppName);
            EventManager.Instance.SetSuperProperty("platform", AppEnvironment.Platform);
            EventManager.Instance.SetSuperProperty("os_version", AppEnvironment.OSVersion);
            EventManager.Instance.SetSuperProperty("is_64_bit", Environment.Is64BitProcess);
            EventManager.Instance.SetSuperProperty("machine_id", Eldelin.MachineId.GetMachineId().ToString());
            // A fresh GUID on each Init gives every run its own id, while machine_id stays the
            // same across runs.
            EventManager.Instance.SetSuperProperty("run_id", Guid.NewGuid().ToString());
            // The version and branch properties are set only when the machine version value is
            // non-zero.
            if (Eldelin.Debug.Version.MachineValue != 0)
            {
                EventManager.Instance.SetSuperProperty("version", Eldelin.Debug.Version.MachineValue.ToString());
                EventManager.Instance.SetSuperProperty("branch", Eldelin.Debug.Version.Branch);
            }
            if (AppEnvironment.IsDevEnvironment)
            {
                EventManager.Instance.SetSuperProperty("is_dev", true);
            }
            if (!string.IsNullOrWhiteSpace(AppEnvironment.AppNameModifier))
            {
                EventManager.Instance.SetSuperProperty("app_modifier", AppEnvironment.AppNameModifier);
            }
            PT.End();

            // These four subscriptions are undone by Shutdown. They must stay paired, or handlers
            // on the static events would keep running against a cleared manager.
            LevelDb.Database.GlobalError += ev_db_global_error;
            Log.LoggedException += ev_exception;
            Log.LoggedCritical += ev_critical;
            Base.HttpFailure.RequestFailure += ev_http_req_failure;
        }

        /// <summary>
        /// Reports and logs only failures that the classifier marks as analytics-worthy, with the
        /// URL and message redacted before they leave the process.
        /// </summary>
        private void ev_http_req_failure(string url, Exception e)
        {
            // The classifier supplies the worthiness flag, failure type, optional status code and
            // whether the failure counts as an app error.
            var c = Base.HttpFailureClassifier.Classify(e);
            if (!c.AnalyticsWorthy)
                return;

            // The redacted URL goes into the event, and the message is sanitized for URLs and then
            // scrubbed.
            var redacted = Base.LogRedaction.UrlForLog(url);
            var detail = Base.LogRedaction.Scrub(Base.EasyHttp.SanitizeUrl(e.Message));
            // new Uri throws for a string that is not an absolute URI, and that exception
            // propagates to whoever raised the failure event.
            var host = new Uri(url).Host;

            // Our own Orbit endpoint failing is background noise and recursive by construction.
            if (host.Contains("events.telemetry.example"))
                return;

            // If the host is an IP address return since we only want DNS names.
            if (System.Net.IPAddress.TryParse(host, out _))
                return;

            // Only Zalsabex's API gateway encodes the service in the path.
            string service = null;
            // The lazy group captures the first path segment only when another slash follows it.
            // For example, a gateway path /library/items gives "library", while a bare /library
            // gives no match and service stays null.
            var m = Regex.Match(url, @"https:\/\/api.gateway.example\/(.*?)\/.*");
            if (m.Success)
                service = m.Groups[1].ToString();

            var failureType = c.FailureType;
            var statusCode = c.StatusCode;

            // A missing status code becomes a null property rather than being left out of the
            // event.
            EventManager.Instance.Report(new[]
            {
                new Event
                {
                    Type = "app.http_request_failure",
                    Properties =
                    {
                        { "host", host },
                        { "service", service },
                        { "url", redacted },
                        { "http_request_failure_type", failureType },
                        { "http_status_code", statusCode.HasValue ? (PropertyValue)statusCode.Value : null },
                        { "exception_message", detail },
                        { "exception_type", e.GetType().FullName },
                    }
                }
            });

            // Only the query string is removed from the URL in the log line. Service and status
            // code appear only when present.
            var msg = "[http] request failure: " + failureType
                + (statusCode.HasValue ? $" ({statusCode})" : "")
                + " host=" + host
                + (service != null ? " service=" + service : "")
                + " url=" + Eldelin.Utils.UrlWithoutQueryForLog(url)
                + " exception=" + e.GetType().FullName;
            // App errors are logged as warnings. Everything else goes to debug so that ordinary
            // network trouble does not fill the log.
            if (c.IsAppError)
                Log.WriteWarning(msg);
            else
                Log.WriteDebug(msg);
        }

        /// <summary>
        /// Does nothing before Init or after Shutdown, and swallows every exception so reporting a
        /// failure can never raise a new one in the caller.
        /// </summary>
        public void ReportUnhandledException(ExceptionInfo ei, bool is_fatal = false)
        {
            try
            {
                // The exception text is scrubbed before it is stored in the event.
                if (EventManager.Instance != null)
                {
                    EventManager.Instance.Report(new[]
                    {
                        new Event
                        {
                            Type = "app.unhandled_exception",
                            Properties =
                            {
                                { "exception", LogRedaction.Scrub(ei.ToString()) },
                                { "is_fatal", is_fatal },
                            }
                        }
                    });
                }
            }
            catch
            {
                // Surely we can't have an exception here (right).
            }
        }

        /// <summary>
        /// Every exception written to the log is reported as non-fatal. The log message itself is
        /// not included.
        /// </summary>
        private void ev_exception(string msg, Exception e)
        {
            try
            {
                // The ExceptionInfo wrapper is built inside the try, so a failure while building
                // it is swallowed too.
                var ei = new ExceptionInfo(e);
                ReportUnhandledException(ei);
            }
            catch
            {
                // Surely we can't have an exception here (right).
            }
        }

        /// <summary>
        /// Reports the critical log message as it was given, and only while a manager exists.
        /// </summary>
        private void ev_critical(string msg)
        {
            try
            {
                if (EventManager.Instance != null)
                {
                    EventManager.Instance.Report(new[]
                    {
                        new Event
                        {
                            Type = "app.critical_error",
                            Properties =
                            {
                                { "message", msg },
                            }
                        }
                    });
                }
            }
            catch
            {
                // Surely we can't have an exception here (right).
            }
        }

        /// <summary>
        /// Disposes and clears the manager before unhooking, so a handler that fires in between
        /// sees null and skips reporting.
        /// </summary>
        public void Shutdown()
        {
            if (EventManager.Instance != null)
            {
                EventManager.Instance.Dispose();
                EventManager.Instance = null;
            }

            // Unsubscribing only works because the same instance methods were subscribed in Init.
            LevelDb.Database.GlobalError -= ev_db_global_error;
            Log.LoggedException -= ev_exception;
            Log.LoggedCritical -= ev_critical;
            Base.HttpFailure.RequestFailure -= ev_http_req_failure;
        }

        /// <summary>
        /// The depth is per thread, so a database error raised while the same thread is reporting
        /// an earlier one is detected, while errors on other threads are still reported.
        /// </summary>
        [ThreadStatic] private static int _dberrordepth;

        /// <summary>
        /// Only the outermost error on a thread is reported. For example, if reporting error A
        /// triggers error B, the depth goes to 1 for A and 2 for B, so B is skipped and the depth
        /// returns to 0.
        /// </summary>
        private static void ev_db_global_error(LevelDb.Database db, Exception e)
        {
            try
            {
                // The increment is inside the try and the finally always decrements, so the
                // counter stays balanced even when reporting throws.
                _dberrordepth++;

                // Only the file name of the database path is sent, not the full directory.
                if (_dberrordepth == 1)
                {
                    if (EventManager.Instance != null)
                    {
                        EventManager.Instance.Report(new[]
                        {
                            new Event
                            {
                                Type = "app.leveldb.error",
                                Properties =
                                {
                                    { "path", Path.GetFileName(db.Path) },
                                    { "exception", e.ToString() },
                                    { "message", e.Message },
                                }
                            }
                        });
                    }
                }
            }
            catch (Exception e2)
            {
                Log.WriteWarning("[ae] could not report a leveldb error: " + e2.Message);
            }
            finally
            {
                // Restores the depth so the next error on this thread is reported again.
                _dberrordepth--;
            }
        }

        /// <summary>
        /// Requires Init to have run. A null EventManager.Instance makes the final Report call
        /// throw.
        /// </summary>
        public static void NotifyAppLaunched(string language = null, IDictionary<string, PropertyValue> extra = null)
        {
            var props = new Dictionary<string, PropertyValue>();
            // Layering order is machine extras first, then caller extras, then values written by
            // Build, with each later layer overwriting keys it shares with earlier ones.
            foreach (var kvp in ExtraMachineInfoProps)
                props[kvp.Key] = kvp.Value;
            if (extra != null)
                foreach (var kvp in extra)
                    props[kvp.Key] = kvp.Value;

            // Build reads machine data from the live source and writes every property through the
            // sink into props.
            AppLaunchedProperties.Build(
                new MachineAppLaunchedSource(),
                new PropertySink(props),
                language,
                PlatformToolsAccess.AppLaunchedPlatform);

            // A single app.launched event carries the whole merged map.
            EventManager.Instance.Report(new[] {new Event {Type="app.launched", Properties=props}});            
        }

        /// <summary>
        /// Returns the platform's nullable value unchanged. The launch source reads it through this
        /// method.
        /// </summary>
        public static bool? IsLongPathsSupported()
        {
            return PlatformToolsAccess.ClientAnalyticsPlatform.LongPathsSupported;
        }
    }
}
