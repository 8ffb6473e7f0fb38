/*
 * Prepares the client process at startup and provides the helpers it uses: choosing the UI string
 * file, reading the locale, registering URL handlers in the Windows registry, applying a staged
 * database restore, and swapping in updated executables. Init checks the OS version, sets the
 * branding, working directory and PATH, configures HTTP and TLS, and verifies Media Foundation.
 * Init2 then creates the data directories, subscribes to update notifications, installs the
 * unhandled-exception handler and starts a background thread that logs memory statistics every 15
 * seconds. Init2 passes on Branding, which only Init assigns, so calling Init2 first gives the
 * updater a null branding. Fatal startup problems end the process with distinct exit codes: 11 for
 * an old OS, 15 for missing Media Foundation, 8 for directory setup and 5 for unhandled
 * exceptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Runtime.CompilerServices;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using Microsoft.Win32;
using Base;
using Base.IO;
using Zalsabex;
using Zalsabex.BitsManagement;
using Zalsabex.Exceptions;
using Eldelin;
using Eldelin;
using Debug = Eldelin.Debug;

namespace Zalsabex.Client
{
    /// <summary>
    /// Static startup helper; the only static state it keeps is the branding, the last seen update
    /// status and the previous GC and uptime samples that the stats thread reads and writes.
    /// </summary>
    public static class ApplicationCommon
    {
        /// <summary>
        /// P/Invoke declarations for Media Foundation, used only by CheckForMediaFoundation.
        /// </summary>
        static class Native
        {
            public const uint MF_SDK_VERSION = 0x002;
            public const uint MF_API_VERSION = 0x070;
            public const int MFSTARTUP_FULL = 0x0;
            /// <summary>
            /// `&lt;&lt;` binds tighter than `|`, so this is (0x002 &lt;&lt; 16) | 0x070 = 0x20070:
            /// the SDK version in the high 16 bits and the API version in the low 16.
            /// </summary>
            public const uint MF_VERSION = (MF_SDK_VERSION << 16 | MF_API_VERSION);

            /// <summary>
            /// With PreserveSig = false the runtime turns a failing HRESULT into an exception
            /// instead of returning it, which is what lets CheckForMediaFoundation detect failure
            /// with a catch.
            /// </summary>
            [DllImport("mfplat", PreserveSig = false)]
            public static extern void MFStartup(uint version, int dwFlags);
        }


        /// <summary>
        /// Called with -1 from Init, which in Win32 attaches the process to its parent's console so
        /// output shows in the launching terminal.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        static extern bool AttachConsole(int dwProcessId);

        
        /// <summary>
        /// Returns the bare file name of the UI string file and sets broolang to the language it
        /// belongs to. The language from the setting is tried first, then "american", and an
        /// exception is thrown if neither is found. For example, a setting of "german" with only
        /// ui_german.brooxgz present returns "ui_german.brooxgz" and sets broolang to "german".
        /// </summary>
        public static string PickLanguageBrooX(Eldelin.EldelinSettings setting, out string broolang)
        {
            // The timer is closed in the finally block, so it ends even when the lookup throws.
            PT.Start("find broox");
			try {
	            if (setting.Exists)
	            {
	                string broo = LocateBrooX(setting.String);
	                if (broo != null)
	                {
	                    broolang = setting.String;
	                    return broo;
	                }
	            }
				
	            // failed for whatever reason.  fall back to default.
	            {
	                // The fallback runs whenever the setting is absent or its file cannot be
	                // found. When the setting was already "american", this repeats the same
	                // search.
	                string broo = LocateBrooX("american");
	                if (broo != null)
	                {
	                    broolang = "american";
	                    return broo;
	                }
	            }
	            // Reached only when no search path holds either the plain or the gz form of the
	            // requested file or of ui.broox.
	            throw new Exception("failed to find broox file");
			}
			finally {
				PT.End();
			}
        }

        /// <summary>
        /// Maps a language name to a file name and returns the first match found in the resource
        /// search paths, or null. "english" and "american" both map to ui.broox; any other name
        /// becomes ui_&lt;name&gt;.broox.
        /// </summary>
        static string LocateBrooX(string broolang)
        {
            if (broolang == "english")
                broolang = "ui.broox";
            else if (broolang == "american")
                broolang = "ui.broox";
            else
                broolang = "ui_" + broolang + ".broox";

            // The compressed form appends "gz" to the whole name, so "ui.broox" becomes
            // "ui.brooxgz".
            string broogz = broolang + "gz";
			
            // Directories are searched in order. Within one directory the plain file wins over the
            // gz file. The name is returned without its directory, so the caller has to resolve it
            // against the search paths again.
            foreach (string d in AppEnvironment.ResourceSearchPaths)
            {
                
                if (File.Exists(Path.Combine(d, broolang)))
                    return broolang;
                if (File.Exists(Path.Combine(d, broogz)))
                    return broogz;                            
            } 
            
            return null;
        }

        /// <summary>
        /// Uses the "locale" setting when it holds anything besides whitespace, with the spaces
        /// trimmed (" fr-FR " becomes "fr-FR"). Otherwise it uses the current thread's UI culture
        /// name, such as "en-US".
        /// </summary>
        public static string GetLocale()
        {
            string s = Eldelin.EldelinSettings.Get("locale").String;
            if (s.Trim() != "")
                return s.Trim();
            return Thread.CurrentThread.CurrentUICulture.Name;
        }

        /// <summary>
        /// Assigned only in Init; it stays null until Init runs.
        /// </summary>
        static string _branding;
        public static string Branding
        {
            get
            {
                return _branding;
            }
        }

        
        /// <summary>
        /// Treats any exception from MFStartup as "not installed". The exception can be a load
        /// failure of mfplat or a failing HRESULT surfaced through PreserveSig = false.
        /// </summary>
        static bool CheckForMediaFoundation()
        {
            // check Media Foundation Installation
            try
            {
                Native.MFStartup(Native.MF_VERSION, Native.MFSTARTUP_FULL);
                return true;
            }
            catch
            {
                return false;
            }
        }

        static System.Threading.Timer _stats_timer;
        /// <summary>
        /// Starts ten minutes after the class is initialised, so the first memory-usage analytics
        /// event cannot be sent before then. After that, events are spaced five minutes apart.
        /// </summary>
        static DateTime _last_stats_analytics = DateTime.Now.AddMinutes(10);
        /// <summary>
        /// A value of -1 marks "no previous sample", so the first stats tick reports a zero pause
        /// delta instead of dividing by an unknown interval.
        /// </summary>
        static double _prev_uptime_ms = -1;
        static double _prev_total_gc_pause_ms = -1;

        /// <summary>
        /// Substring(8) drops the 8-character "Windows " prefix, and the part before the first dot
        /// is parsed as the major version. For "Windows 10.0.19045" the major version is 10, so the
        /// check passes. A major version below 10 shows the error and exits with code 11.
        /// </summary>
        public static void CheckOS()
        {
            /* check minimum windows versions that Zalsabex supports ("Windows 8.1" is 8; a version
               with no number, "Windows (Unknown)", is none known to be too old) */
            if (Int32.TryParse(AppEnvironment.OSVersion.Substring(8).Split('.')[0], out int major) && major < 10)
            {
                var error_string = "This device is not compatible with Zalsabex 2.0. For more information, visit https://help.vendor.example/app2";
                // The dialog may be suppressed, but the exit below runs either way.
                if (!QuameRio.HiddenWindow.ShouldSuppressDialog(error_string))
                    MessageBox.Show(error_string, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                AppEnvironment.Exit(11);
            }
        }

        /// <summary>
        /// Builds the user-facing text for an OpenGL startup failure, with the exception message
        /// appended after a blank line.
        /// </summary>
        public static string ErrorForOpenGL(Exception e)
        {
            return "OpenGL 3.0 or higher is required. The video drivers on this system do not support OpenGL 3.0.\n\nThis may be fixable by upgrading your drivers, not using a remote desktop solution, or upgrading your video card.\n\n" + e.Message;
        }


        /// <summary>
        /// Update-status handler, subscribed in Init2 when updates are supported. On the
        /// Installing-to-Pending step it replaces the server executable and then the remote
        /// executable with their staged "_new" copies. Each replacement happens only while the
        /// matching application lock is held; if a lock cannot be taken, that replacement is
        /// skipped without logging.
        /// </summary>
        static void ev_updates_changed(Updates updates)
        {
            // Ignores repeat notifications with an unchanged status, so the swap below runs at
            // most once per transition into Pending.
            if (updates.Status == _last_update_status)
                return;
            // The executables are only swapped on the step from Installing to Pending, so a
            // repeated or different transition never renames files.
            if (updates.Status == Updates.UpdateStatus.Pending && _last_update_status == Updates.UpdateStatus.Installing)
            {
                // This has to be done in 2 parts or we get into trouble
                // remote doesn't launch with 'open' url correctly, because dir is locked (by us) when spawning subprocess
                // remote launch sometimes launches with the old branding, if you cause an update (with preload) and then quickly launch

                // Note, in system if we have an "ongoing interaction (remote lock", we do not allow exiting
                // so when doing update from pairing process, we can get into a position where we cant kill ourselves
                // (hanging when you connect to zalsabex server TL-1186 and CX-1488)

                AppLock.MultiProcessLock? lk = null;
                try
                {
                    // try and obtain the server application lock
                    {
                        // Holding the server's lock guards against renaming the executable while
                        // that application holds it. A failed acquisition leaves lk null, so the
                        // finally block has nothing to release.
                        var result = AppLock.GetAppLock(AppLock.AppLockType.VelneNia);
                        if (result.IsSuccess)
                        {
                            lk = result.Value;
                            // String.Replace changes every occurrence, including directory names.
                            // For example, "C:\Apps\Zalsabex\Zalsabex.exe" becomes
                            // "C:\Apps\VelneNia\VelneNia.exe", and the staged file is expected at
                            // that path plus "_new".
                            string path_rs = AppEnvironment.ApplicationStartupExePath.Replace("Zalsabex", "VelneNia");
                            // Runs before the swap and receives the executable's directory and the
                            // pending version's machine value.
                            Updater.ClearOldVersions(Path.GetDirectoryName(path_rs), updates.PendingVersion.MachineValue);
                            Log.WriteTrace("[applicationcommon/updater] removing " + path_rs + " and replacing with " + path_rs + "_new");
                            // File.Move fails if the target exists, so the current executable is
                            // deleted first; a failure here is logged by the catch below.
                            if (File.Exists(path_rs))
                                File.Delete(path_rs);
                            // If the "_new" file is missing after the delete, this throws. The
                            // catch only logs a warning, leaving the server without an executable
                            // at path_rs.
                            File.Move(path_rs + "_new", path_rs);
                        }
                    }
                }
                catch (Exception e)
                {
                    Log.WriteWarning("failed to replace executable for Zalsabex Server: " + e.Message);
                }
                finally
                {
                    // The lock is released whether or not the swap succeeded. Resetting lk to null
                    // lets the second block reuse the variable and rely on the same null check.
                    if (lk != null)
                    {
                        lk.Value.Close();
                        lk = null;
                    }
                }

                try
                {
                    // try and obtain the remote application lock
                    {
                        var result = AppLock.GetAppLock(AppLock.AppLockType.Zalsabex);
                        if (result.IsSuccess)
                        {
                            lk = result.Value;
                            // Both replacements map the running executable's path, whether it is
                            // the server, the remote or a TeldeVel process, onto the remote
                            // executable's path.
                            string path_r = AppEnvironment.ApplicationStartupExePath.Replace("VelneNia", "Zalsabex").Replace("TeldeVel", "Zalsabex");

                            // Same sequence as the server block: clear old versions, delete the
                            // current executable, then move the staged copy into place.
                            Updater.ClearOldVersions(Path.GetDirectoryName(path_r), updates.PendingVersion.MachineValue);
                            Log.WriteTrace("[applicationcommon/updater] removing " + path_r + " and replacing with " + path_r + "_new");
                            if (File.Exists(path_r))
                                File.Delete(path_r);
                            File.Move(path_r + "_new", path_r);
                        }
                    }
                }
                catch (Exception e)
                {
                    // yes ugh - remote update..
                    Log.WriteWarning("failed to clear old version for Zalsabex Remote: " + e.Message);
                }
                finally
                {
                    if (lk != null)
                    {
                        lk.Value.Close();
                        lk = null;
                    }
                }
            }

            // Recorded on every change, including transitions that did no swap, so the next call
            // compares against the latest status.
            _last_update_status = updates.Status;
        }

        /// <summary>
        /// Starts as UpToDate, so a swap needs an Installing notification first and then a Pending
        /// one.
        /// </summary>
        static Updates.UpdateStatus _last_update_status = Updates.UpdateStatus.UpToDate;

        /// <summary>
        /// Makes the MuiCache entry for this executable, named "&lt;exe path&gt;.FriendlyAppName"
        /// under HKEY_CLASSES_ROOT, equal appname. The value is written only when it differs,
        /// including when it is absent. Nothing happens if the executable path is empty or the
        /// MuiCache key cannot be opened.
        /// </summary>
        private static void CorrectFriendlyAppNameToBe(string appname)
        {
            string exeFilePath = CurrentExecutablePath();
            if (exeFilePath != null && exeFilePath != "")
            {
                string friendlyappname = exeFilePath + ".FriendlyAppName";
                string subkey = @"Local Settings\Software\Microsoft\Windows\Shell\MuiCache\";
                Log.WriteInfo("[URI] Checking that FriendlyAppName == " + appname);
                RegistryKey current_key = Registry.ClassesRoot.OpenSubKey(subkey, true);
                if (current_key != null)
                {
                    // Null when the value does not exist; null never equals a non-null appname, so
                    // a missing entry is created.
                    string value = (string) current_key.GetValue(friendlyappname);
                    if (value != appname)
                    {
                        Log.WriteInfo("[URI] ChangingFriendlyAppName from:" + value + " to " + appname);
                        current_key.SetValue(friendlyappname, appname);
                    }
                    current_key.Close();
                }
            }
        }
        
        private static string CurrentExecutablePath()
        {
            return Application.ExecutablePath;
        }
        
        private static string CurrentExecutablePathWithArgumentIncluded()
        {
            // Produces the shell command, for example "C:\X\Zalsabex.exe" "%1". Windows
            // substitutes %1 with the launched URL, and the quotes keep paths and URLs containing
            // spaces as single arguments.
            return "\"" + CurrentExecutablePath() + "\" \"%1\"";
        }
        
        /// <summary>
        /// Deletes HKCU\Software\Classes\&lt;uri&gt; with all subkeys, then rebuilds it as a URL
        /// protocol handler: a description default value, the empty "URL Protocol" marker value,
        /// and shell\open\command pointing at this executable. Passing false to DeleteSubKeyTree
        /// keeps a missing tree from throwing.
        /// </summary>
        private static void DeleteAndCreateRegistryKeysForOpeningZalsabexWithURL(string uri, string appName)
        {
            Log.WriteInfo("Deleting and creating Windows registry keys for URI scheme: " + appName + ", " + uri);
            string exeFilePath = CurrentExecutablePath();
            if (exeFilePath != null && exeFilePath != "")
            {
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\" + uri, false);
                RegistryKey rootKey;
                rootKey = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + uri);
                rootKey.SetValue("", "URL: " + appName + " Protocol");
                // The presence of this value, even empty, is what Windows checks to treat the key
                // as a URL protocol.
                rootKey.SetValue("URL Protocol", "");
                RegistryKey shellKey = rootKey.CreateSubKey("shell");
                RegistryKey openKey = shellKey.CreateSubKey("open");
                RegistryKey commandKey = openKey.CreateSubKey("command");
                commandKey.SetValue("", CurrentExecutablePathWithArgumentIncluded());
                rootKey.Close();
                shellKey.Close();
                openKey.Close();
                commandKey.Close();
            }
        }

        /// <summary>
        /// Prefix match, so "-forceurlhandlers" and any argument beginning with it return true.
        /// </summary>
        private static bool CommandLineForceUrlHandlers()
        {
            foreach (var s in CommandLine.Args)
            {
                if (s.StartsWith("-forceurlhandlers", StringComparison.Ordinal))
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// Three outcomes. If the command key is missing or its default value is empty, the whole
        /// scheme tree is rebuilt. If the value points somewhere else, only the command value is
        /// rewritten. If it already matches, only a log line is written. Registry errors inside the
        /// try are logged and not rethrown.
        /// </summary>
        public static void SetRegistryKeysForOpeningZalsabexWithURIAndAppName(string uri, string appName)
        {
            // Runs outside the try, so an exception thrown while updating MuiCache propagates to
            // the caller.
            CorrectFriendlyAppNameToBe(appName);
            Log.WriteInfo("Registering for URI scheme: " + appName + ", " + uri);
            RegistryKey registryKey = null;
            try
            {
                // Opened writable because the default value may be overwritten below.
                registryKey = Registry.CurrentUser.OpenSubKey(@"Software\Classes\" + uri + @"\shell\open\command", true);
                if (registryKey == null)
                {
                    DeleteAndCreateRegistryKeysForOpeningZalsabexWithURL(uri, appName);
                    return;
                }
                
                string currentValue = (string) registryKey.GetValue("");
                if (currentValue == null || currentValue == "")
                {
                    // Closed before the tree containing it is deleted and rebuilt. The finally
                    // block still calls Close on the same object.
                    registryKey.Close();
                    DeleteAndCreateRegistryKeysForOpeningZalsabexWithURL(uri, appName);
                    return;
                }

                // Compared as exact strings, so a different executable location or quoting style
                // counts as a change and is overwritten.
                string newValue = CurrentExecutablePathWithArgumentIncluded();
                if (!String.IsNullOrEmpty(newValue) && currentValue != newValue)
                {
                    Log.WriteInfo($"Changing Windows registry URI scheme executable path from: {currentValue} to: {newValue}");
                    registryKey.SetValue("", newValue);
                }
                else
                {
                    Log.WriteInfo($"URI scheme executable path remains {currentValue}");
                }
            }
            catch (Exception ex)
            {
                Log.WriteException($"Error: Failed to create or change Windows registry keys for URI scheme: {appName}, {uri}", ex);
            }
            finally
            {
                registryKey?.Close();
            }
        }

        /// <summary>
        /// First-stage startup, with a fixed order. Branding and the OS check come first. The
        /// working directory and PATH are set before the application name. Debug initialisation
        /// starts asynchronously and is waited on only at the end, so it overlaps with the HTTP
        /// setup, the Media Foundation check and the TLS setting.
        /// </summary>
        public static void Init(IList<string> objcruntimes, string appname, string apptitle)
        {
            // Command-line flags enable the timers first. The Bits checks further down can switch
            // them on as well but never off.
            if (CommandLine.Get("perftimers") != null)
                PT.Enabled = true;
            if (CommandLine.Get("stattimers") != null)
                ST.Enabled = true;
					
			PT.Start("Main");
			PT.Start("ApplicationCommon.Init");

            PT.Start("Command line checks");
            _branding = "zalsabex";
            CheckOS();
            PT.End();
			
            PT.Start("misc init stuff");

            if (CommandLine.Get("winconsole") != null)
                AttachConsole(-1 );

            if (AppEnvironment.PrivateBinPaths.Length > 0)
                Directory.SetCurrentDirectory(AppEnvironment.PrivateBinPaths[0]);
            AppEnvironment.AddPrivateBinPathsToPATH();
            PT.End();
            // per-app information:
            PT.Start("SetApplicationName");
            AppEnvironment.SetApplicationName(appname, apptitle);
            PT.End();
            PT.Start("Debug.Init");
            // Returns a task that the last step of Init waits on. Any failure surfaces there,
            // wrapped in an AggregateException by Task.Wait.
            var ssl_task = Debug.InitAsync(appname);
            PT.End();

            if (Bits.Get("zalsabex.base.enable_perf_timers").GetBool(false))
                PT.Enabled = true;
            if (Bits.Get("zalsabex.base.enable_stat_timers").GetBool(false))
                ST.Enabled = true;
            if (PT.Enabled)
                PT.DisplayThreshold = Bits.Get("zalsabex.base.perf_timers_displaythreshold_ms").GetInt(15);
            
            try
            {
                // A failure to build the DNS provider is logged and startup continues with
                // whatever provider EasyHttp already had.
                EasyHttp.DnsProvider = new ZalsabexDnsProvider();
            }
            catch (Exception e)
            {
                Log.WriteException("roondns init", e);
            }

            EasyHttp.UrlRewriters.Add(new ApiGatewayUrlRewriter());

            // HttpWebRequest is the backing API unless this bit is explicitly true.
            if (Bits.Get("zalsabex.broker.core.easyhttp_use_net_httpclient_api.prod").GetBool(false))
            {
                Log.WriteDebug("Init DefaultBackingApi: HttpClient");
                EasyHttp.SetDefaultBackingApi(EasyHttp.BackingApi.HttpClient);
            }
            else
            {
                Log.WriteDebug("Init DefaultBackingApi: HttpWebRequest");
                EasyHttp.SetDefaultBackingApi(EasyHttp.BackingApi.HttpWebRequest);
            }

            EasyHttp.DisableAutoRedirect = true;

            if (Bits.Get("zalsabex.broker.core.extra_easyhttp_logging").GetBool(false))
            {
                EasyHttp.DebugLoggingEnabled = true;
            }

            // Without Media Foundation the process always exits with code 15. The dialog and the
            // help page are skipped only when the hidden window suppresses them.
            if (!CheckForMediaFoundation())
            {
                if (!QuameRio.HiddenWindow.ShouldSuppressDialog("Required audio codecs missing (Media Foundation)"))
                {
                    MessageBox.Show(null as IWin32Window, "Required Audio Codecs Missing!\n\nAudio codecs required for importing and playing some file types are missing.\n\nTo resolve this issue or learn more, visit http://help.vendor.example/codecs", "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // UseShellExecute hands the URL to the shell, which opens it in the default
                    // browser. Disposing the Process object does not close that browser.
                    using (Process process = new Process())
                    {
                        process.StartInfo.FileName = "https://help.vendor.example/codecs";
                        process.StartInfo.UseShellExecute = true;
                        process.Start();
                    }
                }

                AppEnvironment.Exit(15);
            }

            PT.Start("set tls12");
            // Assignment replaces any other enabled protocols, leaving only TLS 1.2 for
            // ServicePointManager-based requests.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            // Closes the TLS timer and opens one around the wait, so the time spent blocking on
            // debug initialisation is measured on its own.
            PT.Restart("wait for ssl task");
            ssl_task.Wait();
            PT.End();
        }

        /// <summary>
        /// Deletes the local-data "SentryCache" directory on a thread-pool task that is not
        /// awaited. Any error is swallowed, so a locked or partly deleted cache leaves startup
        /// unaffected.
        /// </summary>
        public static void RemoveLegacySentryCache()
        {
            var cache_dir = Path.Combine(AppEnvironment.GetLocalApplicationDataDirectory(), "SentryCache");
            Task.Run(() => {
                try
                {
                    // use LongPathDirectory so we catch deeper paths as well
                    if (LongPathDirectory.Exists(cache_dir))
                        LongPathDirectory.Delete(cache_dir, recursive: true);
                }
                catch
                {
                }
            }).Forget();
        }

        /// <summary>
        /// Resets and lays out the per-user data tree under rootdir, removes obsolete directories,
        /// and moves old crash entries into Database/Cx. It then returns the analytics
        /// initialisation running on the thread pool. Exceptions from the synchronous part reach
        /// the caller; Init2 turns them into exit code 8.
        /// </summary>
        public static Task InitDirectories(string rootdir)
        {
            // if -purgeall flag is set, delete cache directories.
            if (CommandLine.Get("purgeall") != null ||
                CommandLine.Get("purgecache") != null ||
                CommandLine.Get("vacuum") != null)
            {
                Debug.WriteInfo("[client] deleting cache and tmp directories because of -purgeall");
                try { Directory.Delete(Path.Combine(rootdir, "Temp"), true); }
                catch { }
                try { Directory.Delete(Path.Combine(rootdir, "Cache"), true); }
                catch { }
                try { Directory.Delete(Path.Combine(rootdir, "Database/Cache"), true); }
                catch { }
            }

            // remove /tmp, since this directory may contain remnants from older versions
            PT.Start("delete temp");
            // Temp is deleted on every start, with or without a purge flag.
            try { Directory.Delete(Path.Combine(rootdir, "Temp"), true); }
            catch { }

            // check whether to delete .cache dir from cli
            if (EldelinSettings.Get("clear_cache_dir").Exists) {
                // The one-shot setting is removed before the delete is attempted, so a failed
                // delete is not retried on the next launch.
                EldelinSettings.Get("clear_cache_dir").Delete();
                try { Directory.Delete(Path.Combine(rootdir, "Cache"), true); }
                catch { }
            }
            
            PT.End();
            
            PT.Start("Create directories");
            // CreateDirectory leaves existing directories alone and creates any missing parents,
            // so these calls are idempotent on later starts.
            Directory.CreateDirectory(rootdir);
            Directory.CreateDirectory(Path.Combine(rootdir, "Temp"));
            Directory.CreateDirectory(Path.Combine(rootdir, "Logs"));
            Directory.CreateDirectory(Path.Combine(rootdir, "Cache"));
            Directory.CreateDirectory(Path.Combine(rootdir, "Database"));
            Directory.CreateDirectory(Path.Combine(rootdir, @"Database/Core"));
            Directory.CreateDirectory(Path.Combine(rootdir, @"Database/Orbit"));
            Directory.CreateDirectory(Path.Combine(rootdir, @"Database/Cache"));
            Directory.CreateDirectory(Path.Combine(rootdir, @"Database/Cx"));
            PT.End();

            // remove directory used before 2.0 or is no longer used
            PT.Start("Delete directories");
            try { Directory.Delete(Path.Combine(rootdir, @"Database/Registry/ClientBookmarks"), true); }
            catch { }
            try { Directory.Delete(Path.Combine(rootdir, @"Database/Music"), true); }
            catch { }
            try { Directory.Delete(Path.Combine(rootdir, @"Database/Backgrounds"), true); }
            catch { }
            try { Directory.Delete(Path.Combine(rootdir, @"Database/Plugins"), true); }
            catch { }
            try { Directory.Delete(Path.Combine(rootdir, @"Database/Store"), true); }
            catch { }
            if (Directory.Exists(Path.Combine(rootdir, @"Crashes")))
            {
                string crashsrc = Path.Combine(rootdir, @"Crashes");
                string crashdst = Path.Combine(rootdir, @"Database/Cx");
                // Directory.Move also moves plain files, so every entry, file or directory, is
                // moved. A name that already exists in Database/Cx makes Move throw, and that
                // exception is not caught here.
                foreach (var srcitem in Directory.GetFileSystemEntries(crashsrc))
                    Directory.Move(srcitem, Path.Combine(crashdst, Path.GetFileName(srcitem)));
                // The non-recursive delete succeeds only if every entry was moved out above.
                Directory.Delete(crashsrc);
            }
            PT.End();

            // The caller receives this task. Its faults appear only when the task is awaited or
            // inspected.
            return Task.Run(() => ClientAnalytics.Instance.Init(rootdir, null));
        }

        /// <summary>
        /// Applies a database restore staged in ".restore_on_launch" under local app data. Each
        /// top-level directory in the staging folder replaces the same-named live directory, and
        /// the replaced one is moved aside into ".restore_old". When no staging folder exists, it
        /// returns at once. Any failure after that is logged as critical and rethrown.
        /// </summary>
        public static void CheckForRestore(string[] argv, string lockname = "")
        {
            Debug.WriteInfo("Is 64 bit? " + Environment.Is64BitProcess);

            const string RestoreDir = ".restore_on_launch";
            const string RestoreOldDir = ".restore_old";
            string applocalpath = AppEnvironment.GetLocalApplicationDataDirectory();
            string restoreoldpath = Path.Combine(applocalpath, RestoreOldDir);
            string restorepath = Path.Combine(applocalpath, RestoreDir);

            try {
                // if no restore, nothing to do, this is the *expected* case
                if (!Directory.Exists(restorepath))
                    return;

                // WIPE cache
                try { Directory.Delete(Path.Combine(applocalpath, "Cache"), true); }
                catch { }
                // The cache and search index are wiped on every restore, whatever the staging
                // folder contains. Failures here are ignored.
                try { Directory.Delete(Path.Combine(applocalpath, "SearchIndex"), true); }
                catch { }
                try
                {
                    // Old copies left by an earlier restore are cleared first, so the Move calls
                    // below never collide with existing names.
                    if (Directory.Exists(restoreoldpath))
                    {
                        Directory.Delete(restoreoldpath, true);
                    }
                }
                catch (Exception ex)
                {
                    throw new Exception("FAILED TO DELETE OLD RESTORE DIR: " + restoreoldpath, ex);
                }

                try
                {
                    Directory.CreateDirectory(restoreoldpath);
                }
                catch (Exception ex)
                {
                    throw new Exception("FAILED TO CREATE OLD RESTORE DIR: " + restoreoldpath, ex);
                }

                // at this point, we are being asked to wipe all database files and replace them
                // (this occurs when the user uses the developer menu to restore the database from the login page)
                foreach(var restoredir in Directory.GetDirectories(restorepath))
                {
                    string relpath = Path.GetFileName(restoredir);
                    string dstdir = Path.Combine(applocalpath, relpath);
                    string dstdirold = Path.Combine(restoreoldpath, relpath);
                    try
                    {
                        // go ahead and remove exising, and if anything fails, allow the exception to propagate up
                        if (Directory.Exists(dstdir))
                        {
                            // The live directory is moved aside before the staged one moves in,
                            // because Directory.Move fails when the destination already exists.
                            Directory.Move(dstdir, dstdirold);
                        }
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(
                            string.Format("FAILED TO MOVE EXISTING DIR TO RESTOREOLDDIR: {0} => {1}",
                            dstdir, dstdirold), ex);
                    }

                    try
                    {
                        Directory.Move(restoredir, dstdir);
                    }
                    catch (Exception ex)
                    {
                        throw new Exception(
                            string.Format("FAILED TO MOVE EXISTING RESTORE DIR INTO PLACE: {0} => {1}",
                            restoredir, dstdir), ex);
                    }
                }
                
                // should be empty now.  remove the restore directory, as well as restore.old.
                Directory.Delete(restorepath, true);

                Directory.Delete(restoreoldpath, true);
            }
            catch (Exception exFATAL)
            {
                Base.Log.WriteCritical("Failed to restore backup. Your database may be in a corrupt state. This can most likley be recovered by Zalsabex Support. {0}", exFATAL.ToString());
                throw;
            }
        }

        /// <summary>
        /// Second-stage startup. It runs the synchronous part of InitDirectories, exiting with code
        /// 8 on failure, then hooks the updater, installs the unhandled-exception handler, logs the
        /// arguments, sets the process reaper and starts the stats thread. It returns the
        /// analytics-initialisation task from InitDirectories.
        /// </summary>
        public static Task Init2(string[] argv, bool supportupdates, string appname = null)
		{
			PT.Start("init dirs");
			string applocalpath = AppEnvironment.GetLocalApplicationDataDirectory();
			Task task_initdirs = null;
			try {
				// Only exceptions thrown synchronously land in this catch; faults inside the
				// returned task are left to whoever awaits it.
				task_initdirs = InitDirectories(applocalpath);
			} catch (Exception exFATAL) {
				var msg = "Could not create required database directories";
                Log.WriteError("{0}: {1}", msg, exFATAL.ToString());
                if (!QuameRio.HiddenWindow.ShouldSuppressDialog(msg))
                    MessageBox.Show(msg, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				AppEnvironment.Exit(8);
			}
			PT.End();


            if (supportupdates)
            {
                PT.Start("support updates");
                // Branding is set by Init, so Init must have run first for a non-null value to
                // reach the updater.
                Zalsabex.Updates.Instance.SetBranding(Branding);
                Zalsabex.Updates.Instance.IsSupported = true;
                // From here on, every status change runs ev_updates_changed, which swaps
                // executables on the Installing-to-Pending step.
                Zalsabex.Updates.Instance.Changed += ev_updates_changed;
                PT.End();
            }

            PT.Start("unhandled exception handler");
            AddUnhandledExceptionHandler();
            PT.End();

            if (argv != null)
            {
                foreach (var arg in argv)
                    Debug.WriteInfo("Command Line Argument: {0}", arg);
            }

            // Help text only: these lines print the known flags in a development environment and
            // parse nothing.
            if (AppEnvironment.IsDevEnvironment)
            {
                Debug.WriteInfo("Available command-line arguments:");
                Debug.WriteInfo  ("    -app=<directory>                                                : Use the specified directory for the application data");
                Debug.WriteInfo  ("    -accountserver=<url>                                            : Point to specific server for account service");
                Debug.WriteInfo  ("    -storeserver=<url>                                              : Point to specific server for store service");
                Debug.WriteInfo  ("    -metadataserver=<url>                                           : Point to specific server for metadata service");
                Debug.WriteInfo  ("    -identifierserver=<url>                                         : Point to specific server for identifier");
                Debug.WriteInfo  ("    -profiledataserver=<url>                                        : Point to specific server for profile data");
                Debug.WriteInfo  ("    -nohttpcache                                                    : Do not use old http cache (songkick)");
                Debug.WriteInfo  ("    -strict                                                         : Force strict distbroker protocol compat checking");
                Debug.WriteInfo  ("    -nonstrict                                                      : Force non-strict distbroker protocol compat checking");
                Debug.WriteInfo  ("    -nodev                                                          : Force Force is-dev-environment checks to return false");
                Debug.WriteInfo  ("                                                                      :   NOTE: required to see a PRODUCTION server (ROCK/Nucleus) from a dev build --");
                Debug.WriteInfo  ("                                                                      :   discovery silently drops brokers whose is_dev flag differs. -nonstrict is NOT enough.");
                Debug.WriteInfo  ("    -scalefactor=<n>                                                : Override the detected UI scale factor (e.g. 1.5). Must be > 0 and finite");
                Debug.WriteInfo   ("    -forceurlhandlers                                               : Re-register the OS URL/protocol handlers on startup");
                Debug.WriteInfo  ("    -fullscreen | -maximize | -minimize | -quit | -togglefullscreen : Control an already-running Zalsabex (also accepted as /fullscreen etc.)");
                Debug.WriteInfo  ("    -novelnenia                                                   : The Zalsabex remote will not open a Zalsabex Server process");
                Debug.WriteInfo  ("    -soodscan                                                       : Enable sood's ip subnet scanning in dev environment");
                Debug.WriteInfo  ("    -logtoconsole                                                   : Log to stdout instead of <appdir>/Logs (e.g. ~/.Zalsabex-dev/Logs)");
                Debug.WriteInfo  ("    -colorconsole                                                   : As -logtoconsole, with ANSI colour by log level");
                Debug.WriteInfo  ("    -noanalysis                                                     : Disable audio analysis");
                Debug.WriteInfo  ("    -noadditionalimages                                             : Disable additional image retrieval");
                Debug.WriteInfo  ("    -nometadata                                                     : Disable metadata retrieval");
                Debug.WriteInfo  ("    -skipimagedownload                                              : Disable image download during metadata retrieval");
                Debug.WriteInfo  ("    -noupdatemetadata                                               : Disable updating metadata");
                Debug.WriteInfo  ("    -noupdateimages                                                 : Disable updating artwork");
                Debug.WriteInfo  ("    -nobg                                                           : Equivalent to -noupdatemetadata -noupdateimages -noadditionalimages. Good for quieting spew in dev");
                Debug.WriteInfo  ("    -forceupdatemetadata                                            : Force a metadata update for tracks last updated prior to app launch time");
                Debug.WriteInfo  ("    -purgeall                                                       : Purge all music databases from Broker before loading the library");
                Debug.WriteInfo  ("    -purgecache                                                     : Purge all cache directories at startup");
                Debug.WriteInfo  ("    -purgetransport                                                 : Purge all transport databases from Broker at startup");
                Debug.WriteInfo  ("    -killallcores                                                   : Kill all TeldeVels at startup");
                Debug.WriteInfo  ("    -apptype=mobile,appliance,desktop                               : Emulate a different app type");
                Debug.WriteInfo  ("    -locale=<locale>                                                : Set the application's runtime locale. for example -locale=en-US");
                Debug.WriteInfo  ("    -perftimers                                                     : Enable performance timers");
                Debug.WriteInfo  ("    -exitafterload                                                  : Exit immediately after initial collection load (for profiling)");
                Debug.WriteInfo  ("    -version=<machine:display:branch>                               : Override the version number");
                Debug.WriteInfo  ("    -country=<ISO code>                                             : Override default country with country specified");
                Debug.WriteInfo  ("    -forcelocation=ISO code,state,city,zip code,latitude,longitude  : Override default country with country specified");
                Debug.WriteInfo  ("    -dumpgenres                                                     : Dump genre hierarchy");
                Debug.WriteInfo  ("    -swimtrace                                                      : Debugging info about swim");
                Debug.WriteInfo  ("    -collectiondump=<collection.pelravia>[,collection.pelravia]               : Create storage backend simulating dumped collection");
                Debug.WriteInfo  ("    -collectiondumpfilter=foo                                       : Filter collectiondump files based on foo");
                Debug.WriteInfo  ("    -identifiertrace                                                : Retrieve and print trace from identifier service");
                Debug.WriteInfo  ("    -clumpingtrace                                                  : Retrieve and print trace from clumping");
                Debug.WriteInfo  ("    -workmungetrace                                                 : Retrieve and print trace from workmunge");
                Debug.WriteInfo  ("    -disableworkmunge                                               : Disable work munging in the broker (for dev only)");
                Debug.WriteInfo  ("    -allworksinteresting                                            : Flag to make all works interesting");
                Debug.WriteInfo  ("    -instrumentationtrace                                           : Retrieve and print trace from instrumentation");
                Debug.WriteInfo  ("    -dbtrace                                                        : Retrieve and print trace from music library database");
                Debug.WriteInfo  ("    -sqlitestorage                                                  : Migrate the library from LevelDB to SQLite (broker_5.sqlite) at login. One-way: to go back, restore a backup made before the migration and start without -sqlitestorage.");
                Debug.WriteInfo  ("    -songcasttrace                                                  : Retrieve and print trace from songcast audio infrastructure");
                Debug.WriteInfo  ("    -squeezeboxtrace                                                : Retrieve and print trace from squeezebox audio infrastructure");
                Debug.WriteInfo  ("    -airplaydebug                                                   : Retrieve and print trace from airplay audio infrastructure");
                Debug.WriteInfo  ("    -sonosdebug                                                     : Retrieve and print trace from welratra audio infrastructure");
                Debug.WriteInfo  ("    -sonosdiscovery                                                 : Retrieve and print trace from welratra discovery infrastructure");
                Debug.WriteInfo  ("    -kefdebug                                                       : Retrieve and print trace from galvelin audio infrastructure");
                Debug.WriteInfo  ("    -kefdiscovery                                                   : Retrieve and print trace from galvelin discovery infrastructure");
                Debug.WriteInfo  ("    -roontrace                                                      : Retrieve and print trace from zalsabex audio infrastructure");
                Debug.WriteInfo  ("    -valbedortrace                                                  : Retrieve and print trace from valbedor audio infrastructure");
                Debug.WriteInfo  ("    -raattrace                                                      : Retrieve and print trace from raat audio infrastructure");
                Debug.WriteInfo  ("    -protocol=123                                                   : Override distributed broker protocol version# (for testing)");
                Debug.WriteInfo  ("    -forceloadfailure                                               : Force the broker to fail to load the library (for testing)");
                Debug.WriteInfo  ("    -slowload                                                       : Force the broker to load the library slowly  (for testing)");
                Debug.WriteInfo  ("    -slowbackup=seconds                                             : Make backup snapshotting take <seconds> longer than normal (for testing)");
                Debug.WriteInfo  ("    -slowsplitdbmigration=milliseconds                              : Make each step of the migration process take <milliseconds> longer than normal (for testing)");
                Debug.WriteInfo  ("    -forceloadstorage                                               : Force the broker to load all configured storage backends at startup");
                Debug.WriteInfo  ("    -authextensions                                                 : Automatically authorize extensions (for debugging");
                Debug.WriteInfo  ("    -nosonos                                                        : Disable Welratra");
                Debug.WriteInfo  ("    -nokef                                                          : Disable Galvelin");
                Debug.WriteInfo  ("    -novalbedor                                                     : Disable Valbedor");
                Debug.WriteInfo  ("    -nosqueezebox                                                   : Disable Squeezebox");
                Debug.WriteInfo  ("    -noairplay                                                      : Disable AirPlay");
                Debug.WriteInfo  ("    -onlyraatip=X                                                   : Only connect to RR devices at IP X");
                Debug.WriteInfo  ("    -query-perf                                                     : Start query simulations to measure performance base on size of query, changed items and rebuild threshold");
                Debug.WriteInfo  ("    -logfiles=<number>                                              : Number of log files to preserve (default 20)");
                Debug.WriteInfo  ("    -searchindexreplay                                              : Save a log of search index adds/removes");
                Debug.WriteInfo  ("    -storagetrace                                                   : Print every file/playlist found in watched folders");
                Debug.WriteInfo  ("    -globalproxyurl=<url>                                           : Use the specified URL as a proxy server for all web requests");
                Debug.WriteInfo  ("    -bitsupdateinterval=<number>                                    : Update the bits every <milliseconds>");
            }

            PT.Start("process reaper");
            // Installs the process-wide reaper that ChildProcess uses for spawned processes.
            ChildProcess.ProcessReaper = new Eldelin.StandaloneProcessReaper();
            Eldelin.DebugBits.Init();
            PT.End();

            // Periodically kick the stats timer

            new Thread(()=>{ 
                // The first stats line is written one second after start, then every 15 seconds.
                // IsBackground means this endless loop does not keep the process alive at exit.
                Thread.Sleep(1000);
                while (true)
                {
					// appname defaults to null. With null, the memory-usage analytics branch never
					// fires, because only "VelneNia" and "Zalsabex" pass its check.
					_PrintStatsAndSendAnalytics(appname);
                    Thread.Sleep(15000);
                }
            }){IsBackground=true}.Start();

			return task_initdirs;
		}

        /// <summary>
        /// Lazily yields one (folder, file name, UTF-8 bytes) tuple per device log. The dump runs
        /// only when the sequence is enumerated. A device with a null serial is named by its unique
        /// id, such as "Vendor Model ID.txt".
        /// </summary>
        static IEnumerable<Tuple<string, string, Byte[]>> GetZalsabexReadyLogs()
        {
            // Each device log becomes one file under "ZalsabexReadyLogs", named by vendor, model
            // and serial, or unique id when serial is null.
            foreach (var log in Zalsabex.Audio.Raat.LogDump.DumpAll(3000))
            {
                yield return Tuple.Create("ZalsabexReadyLogs", $"{log.Device.Vendor} {log.Device.Model} {(log.Device.Serial ?? log.Device.UniqueId)}.txt",
                    Encoding.UTF8.GetBytes(log.Log));
            }
        }

        /// <summary>
        /// Registers the device-log delegate before ClientSupport.Init, so the delegate is in place
        /// when initialisation runs.
        /// </summary>
        public static void Init3()
        {
            ClientSupport.AddClientFilesDelegate(GetZalsabexReadyLogs);
            ClientSupport.Init(pullraatserver: true);
        }

		public static void InitDone(bool objc) {
			// When -globalproxyurl is given, every WebRequest without an explicit proxy is routed
			// through that URL. Without the flag, the default proxy is left as it was.
			string s = CommandLine.Get("globalproxyurl");
			if (s != null)
				WebRequest.DefaultWebProxy = new WebProxy(s);
		}


        /// <summary>
        /// Called every 15 seconds by the Init2 thread. Logs process memory, handle, thread and
        /// GC-pause figures, and sends memory analytics at most every five minutes when the bit
        /// allows it. Any exception is logged as a warning, so the loop keeps running.
        /// </summary>
        static void _PrintStatsAndSendAnalytics(string appname)
        {
			try {
	            Process prc = Process.GetCurrentProcess();
	            // Integer division truncates to whole megabytes, so 1,572,864 bytes reports as 1
	            // MB.
	            long vsize_mb = prc.VirtualMemorySize64 / (1024 * 1024);
	            long wss_mb = prc.WorkingSet64 / (1024 * 1024); // "physical"
	            long memmanaged_mb = GC.GetTotalMemory(false) / (1024 * 1024);
	            long memdevicecommitted_mb = 0;
	            long memnativeestimate_mb = wss_mb - memmanaged_mb;
	            var gc_info = GC.GetGCMemoryInfo();
	            var memgctimepercent = gc_info.PauseTimePercentage;
	            memdevicecommitted_mb = gc_info.TotalCommittedBytes / (1024 * 1024);
	            // This overwrites the earlier working-set-minus-managed estimate. Native memory
	            // becomes working set minus GC-committed bytes; for example, 800 MB physical with
	            // 500 MB committed gives 300 MB native.
	            memnativeestimate_mb = wss_mb - memdevicecommitted_mb;

	            // % of time spent in GC pause since the last tick. Differential
	            // because GetTotalPauseDuration is cumulative — divide by wall-clock interval, not absolute.
	            double uptime_ms = (DateTime.Now - prc.StartTime).TotalMilliseconds;
	            double totalpause_ms = GC.GetTotalPauseDuration().TotalMilliseconds;
	            long pausedelta_ms = 0;
	            double pausewindowpercent = 0;
	            // Needs a previous sample and a forward-moving uptime. DateTime.Now can step
	            // backwards, and a zero or negative interval would divide badly. Example: the
	            // previous tick had 60,000 ms uptime and 300 ms total pause, and this tick has
	            // 75,000 ms and 450 ms. That gives a 150 ms delta and 150 × 100 / 15,000 = 1% of
	            // the window.
	            if (_prev_total_gc_pause_ms >= 0 && uptime_ms > _prev_uptime_ms) {
	                pausedelta_ms = (long)(totalpause_ms - _prev_total_gc_pause_ms);
	                pausewindowpercent = (totalpause_ms - _prev_total_gc_pause_ms) * 100.0 / (uptime_ms - _prev_uptime_ms);
	            }
	            // The samples are stored even when the guard above failed, so the next tick
	            // measures against this one.
	            _prev_total_gc_pause_ms = totalpause_ms;
	            _prev_uptime_ms = uptime_ms;
	            // The live share of committed memory; for example, 350 MB managed out of 500 MB
	            // committed gives 70. It stays 0 when nothing is committed, which avoids dividing
	            // by zero.
	            long livepercent = memdevicecommitted_mb > 0 ? (memmanaged_mb * 100 / memdevicecommitted_mb) : 0;
	            Debug.WriteInfo("[stats] {0}mb Virtual; {1}mb Physical = {3}mb GC-committed ({2}mb Managed-live = {8}% of committed) + {4}mb Native; {5} Handles, {6} Threads, {7}% of runtime in GC pauses, {9}ms GC pause in last window ({10}% of window)",
	                vsize_mb, wss_mb, memmanaged_mb, memdevicecommitted_mb, memnativeestimate_mb, prc.HandleCount, prc.Threads.Count, memgctimepercent, livepercent, pausedelta_ms, Math.Round(pausewindowpercent, 2));
	            if (WebUiRoute.CacheCount > 0)
	                Debug.WriteInfo("[stats] webui cache: {0} entr{1}, {2:0.0}mb of {3}mb", WebUiRoute.CacheCount, WebUiRoute.CacheCount == 1 ? "y" : "ies", WebUiRoute.CacheBytes / (1024.0 * 1024.0), WebUiRoute.CacheLimitBytes / (1024 * 1024));
	            if (ByteBuffer.EnableCensus)
	                Debug.WriteInfo("[stats] bytebuffer census: {0} outstanding", ByteBuffer.CensusOutstanding);
	            ThreadUtil.DumpDebugStats();

	            // Both the time gate and the Bits flag must pass. The next-send time is pushed
	            // forward only inside the appname check, so other app names leave it unchanged.
	            if (DateTime.Now > _last_stats_analytics && Bits.Get("zalsabex.broker.stats.memory_usage_analytics_enabled").GetBool(false))
	            {
	                if (appname == "VelneNia" || appname == "Zalsabex")
	                {
	                    // once 5 mins has elapsed, schedule our next event to be in 5 more mins from now.
	                    _last_stats_analytics = DateTime.Now.AddMinutes(5);

	                    // The event type separates server ("core") from remote ("client"). The
	                    // four properties use the same megabyte values as the log line above.
	                    Analytics.EventManager.Instance.Report(
	                            new Analytics.Event() {
	                                Type = appname == "VelneNia" ? "core.stats.memory_usage" : "client.stats.memory_usage",
	                                Properties = {
	                                    { "physical_memory_mb", wss_mb },
	                                    { "managed_memory_mb", memmanaged_mb },
	                                    { "gc_committed_mb", memdevicecommitted_mb },
	                                    { "native_memory_mb", memnativeestimate_mb }
	                                }
	                            });
	                }
	            }
			} catch (Exception ex) {
				Debug.WriteWarning("while printing stats: " + ex);
			}
        }


        /// <summary>
        /// An empty method with no effect.
        /// </summary>
        private static void _PrintiOSStats()
        {
        }


        /// <summary>
        /// Always returns null in this code.
        /// </summary>
        public static Eldelin.Version ZalsabexOSGetVendorVersion()
        {
            return null;
        }

        /// <summary>
        /// Routes unhandled exceptions to a delegate that logs the type and message, logs the
        /// exception info, reports it to analytics and exits with code 5. The null-conditional
        /// accesses keep the log line from throwing when the exception is null.
        /// </summary>
        public static void AddUnhandledExceptionHandler()
        {
			UnhandledExceptionManager.Init(new UnhandledExceptionManagerHooks(), new UnhandledExceptionEventDelegate((Exception exception, ExceptionInfo ei) =>
			{
				Log.WriteError($"FATAL: unhandled {exception?.GetType().Name}: {exception?.Message} -- exiting with code 5");
				Log.WriteInfo("\n" + ei);
                ClientAnalytics.Instance.ReportUnhandledException(ei, true);
				AppEnvironment.Exit(5);
			}));
        }
    }
}
