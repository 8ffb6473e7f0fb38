/*
 * Starts the desktop client and then keeps the main thread in the engine's GUI loop. Main works
 * through a fixed order: it dispatches canary child runs, swaps in staged update files and may
 * relaunch, and reads command-line switches. It then forwards requests to an already running copy
 * over IPC, takes the single-instance lock, starts the backend, caches and realtime work on the
 * thread pool, loads the UI project, and can start the local API. InitializeBackend runs on a pool
 * thread and waits for the analytics task that Main starts before it creates the broker. When
 * SimplifiedBuildMigration.Start returns false, RestartVelneNiaIfNeeded and ServerRestartNeeded
 * run on a background thread to decide whether a running VelneNia process must be killed and
 * started again after an update.
 */
using Base;
using Zendazo;
using Zendazo.Api;
using QuameRio;
using Zalsabex.BitsManagement.Contracts;
using PlatformTools;
using Zalsabex;
using Zalsabex.Analytics;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using Zalsabex.Exceptions;
using Eldelin;
using Zalsabex.Storage;
using Eldelin;
using CalriRio;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Sqlite.Canary;
using WinUtils;
using Debug = Eldelin.Debug;

namespace Zalsabex
{
    public static class Application
    {
        /// <summary>
        /// Holds the single-instance lock for the rest of the process. Main sets it once, either
        /// from the first attempt or from the retry made after RAATServer processes are killed.
        /// </summary>
        private static AppLock.MultiProcessLock _applock;

        /// <summary>
        /// Name of the modal a drop opens; the drop handler declines any new drop while a modal
        /// with this name is active.
        /// </summary>
        private const string ImportDropDialog = "win_dragdrop";

        /// <summary>
        /// Passed to ApplicationCommon.Init as its first argument during startup.
        /// </summary>
        private static readonly string[] _objcruntimes = new string[] { "Cocoa", "OpenGL" };
        private static NvOptimusEnablementExporter __nexporter = new NvOptimusEnablementExporter();
        private static AmdPowerXpressRequestHighPerformanceExporter __aexporter = new AmdPowerXpressRequestHighPerformanceExporter();

        [STAThread]
        public static void Main(string[] argv)
        {
            // Called before every other step, including the canary-child check, so it applies to
            // the whole process.
            UnhandledExceptionManager.EnsureInitialized();
            // A non-null directory in the arguments marks this process as a canary child. It runs
            // CanaryChildEntry and exits with that return code, so none of the client startup
            // below happens.
            if (CanaryChildArgument.GetDirectory(argv) != null)
            {
                Environment.Exit(CanaryChildArgument.Run(argv, CanaryChildEntry));
            }
            // Runs before the perf timers, the app lock and any IPC. If a staged exe or VERSION
            // file was swapped in, this call starts the installed exe and exits, and Main goes no
            // further.
            MaybeUpdateAndRestart();

            if (CommandLine.Get("perftimers") != null) { PT.Enabled = true; }
            var uptime_sw = Stopwatch.StartNew();
            PT.Start("Time to first swap");
            PT.Start("Application.Main");

            PT.Start("SetMinThreads");
            // Raises the pool's minimum worker and completion-port thread counts to 128, so the
            // many Task.Run calls during startup get threads without the pool's gradual ramp-up
            // delay.
            ThreadPool.SetMinThreads(128, 128);
            PT.End();

            PT.Start("ApplicationCommont.Init()");
            ApplicationCommon.Init(_objcruntimes, "Zalsabex", "Zalsabex");
            Debug.Product = "Zalsabex";
            PT.End();
            ApplicationCommon.RemoveLegacySentryCache();

            // detect local broker before AppEnvironment.Init()
            var connected_to_local_broker = false;
            try
            {
                // The file is <local app data>\Database\Registry\Client\brokerchoice_lastchoice.
                // Content starting with "LOCAL" (ordinal, so case-sensitive) counts as a local
                // broker. A missing file or any read error leaves the flag false.
                string last_broker_choice_path = Path.Combine(
                    Path.Combine(AppEnvironment.GetLocalApplicationDataDirectory(), "Database", "Registry", "Client"),
                    "brokerchoice_lastchoice");
                if (File.Exists(last_broker_choice_path))
                {
                    string content = File.ReadAllText(last_broker_choice_path);
                    Log.WriteDebug("[desktopclient/main] found last broker choice: " + content);
                    connected_to_local_broker = content.StartsWith("LOCAL", StringComparison.Ordinal);
                }
            }
            catch (Exception x)
            {
                Log.WriteException("[desktopclient/main] failed attempting to detect a connection to a local broker: ", x);
            }
            // Within this class the flag is only passed to SimplifiedBuildMigration.Start below.
            Log.WriteWarning("!!!! are we connected to a local broker? {0} !!!!", connected_to_local_broker);

            PT.Start("check argv");
            var fullscreen = CommandLineFlags.IsSet(argv, "fullscreen");
            var maximize = CommandLineFlags.IsSet(argv, "maximize");
            var minimize = CommandLineFlags.IsSet(argv, "minimize");
            // Hidden mode takes precedence, so the -nofocus message is not logged when both modes
            // are on.
            var hidden = HiddenWindow.Enabled;
            if (hidden)
            {
                Log.WriteInfo("[desktopclient/main] {0}: window will render without being shown",
                    HiddenWindow.ModeName);
            }
            else if (NoFocusWindow.Enabled)
            {
                Log.WriteInfo("[desktopclient/main] -nofocus: window will show without taking focus");
            }

            SizeF? windowsize = null;
            try
            {
                // A malformed -window-size value makes Parse throw; only the message is logged and
                // the process exits with code 2.
                windowsize = WindowSizeArg.Parse(CommandLine.Get("window-size"));
            }
            catch (Exception x)
            {
                Log.WriteError("[desktopclient/main] {0}", x.Message);
                AppEnvironment.Exit(2);
            }
            // An explicit size always wins over the hidden default. Pinned stays null only when no
            // size was given and the window is visible.
            if (!windowsize.HasValue && hidden)
            {
                // No window is shown to render into. Default to the 1600x1000 reference logical
                // size so captures are deterministic and match the default non-hidden window.
                windowsize = new SizeF(1600, 1000);
            }
            WindowSizeArg.Pinned = windowsize;
            if (windowsize.HasValue)
            {
                Log.WriteInfo("[desktopclient/main] window size pinned to {0}x{1}",
                    windowsize.Value.Width, windowsize.Value.Height);
            }

            // When Start returns false, the VelneNia check runs on a background thread alongside
            // the rest of startup and does not keep the process alive on its own. The second
            // argument is true unless -minimize was given.
            if (!SimplifiedBuildMigration.Start(connected_to_local_broker, !minimize))
            {
                var restart_rs_thread = new Thread(RestartVelneNiaIfNeeded);
                restart_rs_thread.IsBackground = true;
                restart_rs_thread.Start();
            }

            var togglefullscreen = CommandLineFlags.IsSet(argv, "togglefullscreen");

            /*If another instance of Zalsabex is run and passed a track to play, send this to the main process and exit */
            string firstArg = argv.FirstOrDefault(x => x.Length > 0 && x[0] != '-' && x[0] != '/' && !x.EndsWith(".exe", StringComparison.OrdinalIgnoreCase));
            // firstArg is the first argument that is non-empty, does not start with '-' or '/',
            // and does not end in ".exe" (any case). For argv {"Zalsabex.exe", "-minimize",
            // "C:\Music\a.flac"} it is the .flac path. If the PLAYFILE message is delivered this
            // copy returns; otherwise startup goes on.
            if (firstArg != null && StorageUtils.IsAudioFile(firstArg))
            {
                if (IPC.SendMessage(string.Concat(AppEnvironment.AppName, "-main-host", AppEnvironment.AppNameModifier), "PLAYFILE:" + firstArg))
                {
                    return;
                }
            }

            // -quit is forwarded and this copy returns whether or not the message was delivered,
            // so it never starts the UI.
            if (CommandLineFlags.IsSet(argv, "quit"))
            {
                IPC.SendMessage(AppEnvironment.AppName + "-main-host" + AppEnvironment.AppNameModifier, "QUIT");
                return;
            }
            // Maximize, fullscreen and toggle-fullscreen return only when delivery succeeded; if
            // no running copy took the message, this copy keeps starting up.
            if (maximize)
            {
                if (IPC.SendMessage(AppEnvironment.AppName + "-main-host" + AppEnvironment.AppNameModifier, "MAXIMIZE"))
                {
                    return;
                }
            }
            if (fullscreen)
            {
                if (IPC.SendMessage(AppEnvironment.AppName + "-main-host" + AppEnvironment.AppNameModifier, "FULLSCREEN"))
                {
                    return;
                }
            }
            if (togglefullscreen)
            {
                if (IPC.SendMessage(AppEnvironment.AppName + "-main-host" + AppEnvironment.AppNameModifier, "TOGGLEFULLSCREEN"))
                {
                    return;
                }
            }

            // Runs on every launch that was not handed off to another copy above.
            ApplicationCommon.SetRegistryKeysForOpeningZalsabexWithURIAndAppName("zalsabex", "Zalsabex");

            var uris = new List<Uri>();
            // Only absolute URIs whose scheme is "zalsabex" (any case) are handled; every other
            // argument is skipped.
            foreach (string arg in argv)
            {
                Uri uri = null;
                if (Uri.TryCreate(arg, UriKind.Absolute, out uri) && string.Equals(uri.Scheme, "zalsabex", StringComparison.OrdinalIgnoreCase))
                {
                    Log.WriteInfo("Started Zalsabex with a Zalsabex protocol of " + AppUrlLogRedaction.ForLog(uri.ToString()));
                    NameValueCollection query = HttpUtility.ParseQueryString(uri.Query);
                    // The desktop login workaround intentionally uses URL query params as a small IPC payload.
                    if (uri.ToString().StartsWith("zalsabex://login", StringComparison.Ordinal) && query.Get("state") != null)
                    {
                        // The state value replaces AppNameModifier in the channel name, so
                        // state=abc targets AppName + "-main-host" + "abc". This copy returns
                        // after sending, whether or not delivery succeeded.
                        IPC.SendMessage(AppEnvironment.AppName + "-main-host" + query.Get("state"), $"URI:{uri}");
                        return;
                    }
                    IPC.SendMessage(AppEnvironment.AppName + "-main-host" + AppEnvironment.AppNameModifier, $"URI:{uri}");
                    // Other zalsabex URIs are both forwarded and kept, so they still reach this
                    // copy if no other copy is running.
                    uris.Add(uri);
                }
            }

            // SHOW is sent after all forwarding. A successful send means another copy received it,
            // so this copy returns before taking the app lock.
            if (IPC.SendMessage(AppEnvironment.AppName + "-main-host" + AppEnvironment.AppNameModifier, "SHOW"))
            {
                return; // we're an old copy of ourselves that has been told to show the window instead of launched
            }

            // When the first attempt fails, every RAATServer process is killed, with each failure
            // ignored, and the second attempt goes through GetAppLockOrExit.
            var app_lock_result = AppLock.GetAppLock(AppLock.AppLockType.Zalsabex);
            if (!app_lock_result.IsSuccess)
            {
                Log.WriteDebug("failed to get applock, killing existing RAATServer processes and retrying");
                foreach (var to_kill in Process.GetProcessesByName("RAATServer"))
                {
                    try
                    {
                        to_kill.Kill();
                    }
                    catch
                    {
                        // ignore
                    }
                }
                _applock = AppLock.GetAppLockOrExit(AppLock.AppLockType.Zalsabex);
            }
            else
            {
                _applock = app_lock_result.Value;
            }

            PT.End();

            var killed_processes = new List<Process>();
            // -killallcores or --killallcores kills every VelneNia and TeldeVel process. A process
            // whose Kill throws is skipped and is not added to the wait list.
            if (argv.Any(x => x == "-killallcores" || x == "--killallcores"))
            {
                var processes = Process.GetProcesses();
                foreach (var p in processes)
                {
                    try
                    {
                        if (p.ProcessName == "VelneNia")
                        {
                            p.Kill();
                            killed_processes.Add(p);
                        }
                        if (p.ProcessName == "TeldeVel")
                        {
                            p.Kill();
                            killed_processes.Add(p);
                        }
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }
            // Kill returns before the process has ended. Waiting only after all kills were issued
            // lets the processes shut down in parallel, and startup goes on only once each one is
            // gone.
            foreach (var p in killed_processes)
            {
                p.WaitForExit();
            }

            PT.Start("Bits.UpdateIfuncached");
            try
            {
                // Any exception from the canary bits request is discarded, so startup continues.
                RequestCanaryBits();
            }
            catch
            {
            }
            Eldelin.QuillApiGate.FetchStartupBits(
                "zalsabex.base.",
                "zalsabex.internet_discovery.");

            PT.Restart("applicationcommon.checkforrestore");
            ApplicationCommon.CheckForRestore(argv, "");

            PT.Restart("applicationcommon.init2");
            // The returned task goes to InitializeBackend, which waits on it before it creates the
            // broker.
            Task analytics_task = ApplicationCommon.Init2(argv, true, Eldelin.Debug.Product);

            // Runs on the pool while the UI loads. Main waits for it after BrooLoader.Load
            // returns, whether or not the load succeeded.
            var realtime_task = Task.Run(delegate
            {
                RealTime.Initialize();
            });

            PT.Restart("brokermessagescore.init()");
            BrokerMessagesCore.Init();

            PT.Restart("Initialize broker + audio");
            // Runs on the pool, so broker creation overlaps the UI project load below.
            var brokertask = Task.Run(() => InitializeBackend(analytics_task));

            string path = Path.Combine(AppEnvironment.ApplicationStartupPath, "RAATServer.exe");
            // Repeats the RAATServer swap from MaybeUpdateAndRestart with errors dropped silently.
            // Running RAATServer processes are killed first so the exe can be moved. The old
            // backup is deleted, the current exe becomes "_old" and "_new" takes its place. A
            // failed step does not stop the next one.
            if (File.Exists(path + "_new"))
            {
                foreach (var p in Process.GetProcessesByName("RAATServer"))
                {
                    try
                    {
                        p.Kill();
                    }
                    catch
                    {
                        // ignore
                    }
                }
                try { File.Delete(path + "_old"); }
                catch
                {
                    /* ignore */
                }
                try { File.Move(path, path + "_old"); }
                catch
                {
                    /* ignore */
                }
                try { File.Move(path + "_new", path); }
                catch
                {
                    /* ignore */
                }
            }

            string installpath = AppEnvironment.ApplicationStartupExePath;
            // After the same three-step swap of the running exe, the app schedules its own restart
            // and exits with code 0, so nothing after this runs in that case.
            if (File.Exists(installpath + "_new"))
            {
                try { File.Delete(installpath + "_old"); }
                catch { }
                try { File.Move(installpath, installpath + "_old"); }
                catch { }
                try { File.Move(installpath + "_new", installpath); }
                catch { }

                Restart.RestartAppAfterShutdown();
                Environment.Exit(0);
            }

            // Both image caches are set up on the pool, under Cache\brooimages with 512 and
            // Cache\brooimages_blur with 256. Main waits for this task after the project load.
            var cache_future_task = Task.Run(delegate {
                ImageCacheIndex.Initialize(
                    Path.Combine(AppEnvironment.GetLocalApplicationDataDirectory(), "Cache", "brooimages"),
                    512);
                BlurredImageCache.Initialize(
                    Path.Combine(AppEnvironment.GetLocalApplicationDataDirectory(), "Cache", "brooimages_blur"),
                    256);
            });

            PT.Restart("pick broox file");
            var prop_selectedlang = new EldelinSettings("selected_language");
            string broolang = null;
            // Returns the project file to load and, through the out parameter, the language it
            // picked. The engine delegates below read that value and write a changed choice back
            // to the selected_language setting.
            string broox = ApplicationCommon.PickLanguageBrooX(prop_selectedlang, out broolang);

            QuameRio.Engine.GetDefaultLanguage = () => broolang;
            QuameRio.Engine.SaveDefaultLanguage = name => { prop_selectedlang.String = name; };

            PT.Restart("Set app will spin main loop");
            // Set before BrooLoader.Load creates the window.
            WindowHelper.ApplicationWillCreateWindow = true;
            System.Windows.Forms.Application.EnableVisualStyles();

#pragma warning disable 0219
            // The switches are read in this order, so when both -oldflickable and -newflickable
            // are given, the later one wins and UseOldFlickable ends up false.
            if (CommandLine.Get("flickabledebug") != null) {
                Log.WriteInfo("[flickable] enabling debug mode because of -flickabledebug");
                Flickable2.DebugMode = true;
            }
            if (CommandLine.Get("oldflickable") != null) {
                Log.WriteInfo("[flickable] using old flickable because of -oldflickable");
                FlickableBuilder.UseOldFlickable = true;
            }
            if (CommandLine.Get("newflickable") != null) {
                Log.WriteInfo("[flickable] using new flickable because of -newflickable");
                FlickableBuilder.UseOldFlickable = false;
            }
#pragma warning restore 0219

            Engine engine = null;
            Window window = null;
            LoadContext loadcontext = null;
            Task atlas_task = null;
            try
            {
                Debug.WriteInfo("Loading broo project: {0}", broox);
                (bool loaded, Task atlas_task) load_result;
                bool loaded = false;
                string error = null;
                PT.Restart("brooloader load");
                try
                {
                    // Startup goes on only when the success flag is true and the atlas task is
                    // non-null; either one failing leads to the fatal path below.
                    load_result = BrooLoader.Load(CommandLine.Get("rendertrace") != null, broox, "Zalsabex.Core.dll", "ui", out engine, out window, out loadcontext, out error);
                    loaded = load_result.loaded;
                    atlas_task = load_result.atlas_task;
                    Debug.WriteInfo("Loaded broo project: {0}, atlas: ui", broox);
                }
                catch (Exception x)
                {
                    Debug.WriteWarning(x.ToString());
                    // Walks to the innermost exception so the message shown is the root cause
                    // rather than a wrapper's. An OpenGL failure gets its text from
                    // ApplicationCommon.ErrorForOpenGL instead.
                    while (x.InnerException != null)
                        x = x.InnerException;
                    if (x is BadOpenGLException)
                        error = ApplicationCommon.ErrorForOpenGL(x);
                    else
                        error = x.Message;
                }

                PT.Restart("waiting for realtime task");
                // Both background tasks are finished before the load result is judged, so neither
                // is still running when the fatal path exits.
                realtime_task.Wait();

                PT.Restart("waiting for broo cache task");
                cache_future_task.Wait();

                PT.End();
                PT.Start("After brooloader");

                // A failed load ends the process with code 4. The error text comes from the
                // loader's out parameter or from the caught exception.
                if (!loaded || atlas_task == null)
                {
                    // We weren't able to load our broo project.
                    Log.WriteWarning("Fatal error attempting to load broo project.  Loaded: {0}, atlas_task == null? {1}", loaded, atlas_task == null);
                    if (hidden)
                    {
                        // No modal dialog in hidden (screenshot/harness) mode; it would block the
                        // automation.  Log the error and exit the capture deterministically.
                        Log.WriteError("[desktopclient/main] fatal startup error (hidden mode, no dialog): {0}", error);
                    }
                    else
                    {
                        System.Windows.Forms.MessageBox.Show(error, "Fatal Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    }
                    AppEnvironment.Exit(4);
                }

                if (CommandLine.Get("layouttrace") != null)
                {
                    engine.LayoutTrace = true;
                }

                // The gate's flags are read once here. The log below reports a persisted enable
                // that is ignored because the feature bit is off and no command-line override
                // applies.
                bool cli_api = Eldelin.QuillApiGate.CliApiFlag;
                bool cli_headless = Eldelin.QuillApiGate.CliHeadlessFlag;
                bool cli_override = Eldelin.QuillApiGate.CliOverride(HiddenWindow.Enabled);
                bool persisted_enable = Eldelin.QuillApiGate.SettingEnabled;
                bool enable_bit_on = Eldelin.QuillApiGate.EnableBitOn;
                if (persisted_enable && !enable_bit_on && !cli_override)
                {
                    Log.WriteInfo("[client/quill-api] feature bit zalsabex.client.quillapi off; persisted enable=1 ignored");
                }

                // The hooks are stored in RootBase.ApiHooksInstaller and are also run directly
                // right after InitApi when the API starts here. If the engine has no API adapter,
                // the installer returns without setting anything.
                Action hooks_installer = () =>
                {
                    var api = EngineApiExtensions.GetApiAdapter(engine);
                    if (api == null)
                        return;
                    // Both handlers read RootBase.Instance at call time. Before the root exists, a
                    // deep link yields false and the status reads "unknown" with logged_in false
                    // and user_id null.
                    api.DeepLinkHandler = url => RootBase.Instance?.HandleDeepLink(url) ?? false;
                    api.AuthStatusProvider = () =>
                    {
                        var accounts = RootBase.Instance?.Broker?.Accounts;
                        var account = accounts?.Account;
                        return new Dictionary<string, object>
                        {
                            ["status"] = accounts?.AccountStatus.ToString() ?? "unknown",
                            ["logged_in"] = accounts?.AccountStatus == AccountStatus.LoggedIn,
                            ["user_id"] = account?.UserId,
                        };
                    };

                    // The checks run in order: the desktop root must exist, the broker must be
                    // signed in, no earlier import dialog may be open, and DropPaths must accept
                    // the paths. The first check that fails supplies the decline reason.
                    api.Router.DropFilesHandler = paths =>
                    {
                        var root = RootDesktop.Instance;
                        if (root == null)
                            return DropOutcome.Declined("the client UI has not finished starting");
                        var broker = root.Broker;
                        // A signed-out broker cannot take a drop; decline it.
                        if (broker == null || broker.Accounts?.AccountStatus != AccountStatus.LoggedIn)
                            return DropOutcome.Declined("not signed in, so Zalsabex ignores drops");
                        if (api.Router.ActiveModalName() == ImportDropDialog)
                            return DropOutcome.Declined("the import dialog from an earlier drop is still open, dismiss it first");
                        if (!root.DropPaths(paths, false))
                            return DropOutcome.Declined("the app refused the payload or nothing consumed it");
                        return DropOutcome.Ok();
                    };

                    // Turning the interception on routes SSO URLs to the API; turning it off clears it.
                    api.SSOInterceptToggle = enabled =>
                    {
                        if (enabled)
                        {
                            RootBase.SSOUrlInterceptor = url => api.EmitSSOUrl(url);
                        }
                        else
                        {
                            RootBase.SSOUrlInterceptor = null;
                        }
                    };
                    // The hidden client keeps the interceptor on by default.
                    if (HiddenWindow.Enabled)
                    {
                        api.SetSSOIntercept(true);
                    }
                };
                RootBase.ApiHooksInstaller = hooks_installer;

                // Everything from here through hooks_installer() runs only when ShouldStart
                // returns true for the current hidden-window mode. Only the "=" form of the value
                // switches is read; a bare form only triggers the warning.
                if (Eldelin.QuillApiGate.ShouldStart(HiddenWindow.Enabled))
                {
                    // `-api-port 9330` in addition to `-api-port=9330`: bare value switches are
                    // genuinely ambiguous without knowing every switch's arity, so warn instead.
                    QuillLaunchArgs.WarnValueSwitchesWithoutEquals(
                        CommandLine.Args, m => Log.WriteWarning(m));
                    // An explicit "-api-port=N" wins. Without it, a saved port is used only if it
                    // parses and lies in 1..65535, otherwise 9330 stays. For example, a saved
                    // "70000" fails the range check and the port stays 9330.
                    int api_port = 9330;
                    string port_arg = QuillLaunchArgs
                        .ValueGivenWithEquals(CommandLine.Args, "api-port");
                    if (port_arg == null)
                    {
                        var saved_port = new EldelinSettings("quill_api_port").String;
                        if (!string.IsNullOrEmpty(saved_port)
                            && int.TryParse(saved_port, out int saved)
                            && saved > 0 && saved < 65536)
                            api_port = saved;
                    }
                    else
                    {
                        int.TryParse(port_arg, out api_port);
                    }
                    string token_arg = QuillLaunchArgs
                        .ValueGivenWithEquals(CommandLine.Args, "api-token");
                    // The token is the "-api-token=" value if given, else a non-empty saved token,
                    // else null. InitApi's fifth argument is true exactly when the resulting token
                    // is non-empty.
                    string api_token = token_arg;
                    if (api_token == null)
                    {
                        var saved_token = new EldelinSettings("quill_api_token").String;
                        if (!string.IsNullOrEmpty(saved_token))
                            api_token = saved_token;
                    }

                    // Visible runs persist explicit -api/-api-port/-api-token flags so they
                    // survive an ordinary restart; hidden captures stay ephemeral.
                    if (!HiddenWindow.Enabled)
                    {
                        // The port is stored as the parsed number rather than the raw text, so
                        // "-api-port=09330" is saved as "9330". Hidden runs skip all three writes.
                        if (cli_api || cli_headless)
                            new EldelinSettings("quill_api_enabled").String = "1";
                        if (!string.IsNullOrEmpty(token_arg))
                            new EldelinSettings("quill_api_token").String = token_arg;
                        if (!string.IsNullOrEmpty(port_arg))
                            new EldelinSettings("quill_api_port").String = api_port.ToString();
                    }

                    EngineApiExtensions.InitApi(engine, api_port, api_token,
                        HiddenWindow.Enabled,
                        !string.IsNullOrEmpty(api_token),
                        null);

                    // Installs the hooks now that InitApi has run for this engine.
                    hooks_installer();
                }

                // Enable the localization dictionary in the background.
                Task.Run(delegate {
                    // Runs on its own task, so a failure is only logged and never reaches the
                    // startup catch below.
                    try { LocalizationDict.Instance.Enabled = true; }
                    catch (Exception x) { Log.WriteException("Exception enabling localization dictionary", x); }
                });
            }
            catch (Exception x)
            {
                Debug.WriteError("Error during startup: " + x);
                // The bare throw keeps the original stack trace after the error is logged.
                throw;
            }
            PT.End();

            Debug.WriteInfo("Kicking off event loop");

            // The launch event is posted to the engine's DeviceTarget rather than run here. The
            // language sent is the saved selection trimmed, or "american" when none was saved.
            engine.DeviceTarget.Post(() =>
            {
                ClientAnalytics.NotifyAppLaunched(
                    prop_selectedlang.Exists ? prop_selectedlang.String.Trim() : "american");
            });

            Debug.WriteInfo("Kicking off event loop");
            PT.Start("call GuiMainLoop");
            engine.GuiMainLoop();
        }

        /// <summary>
        /// Builds the broker configuration, registers the device map entry under the config's
        /// unique id, and waits for create_deps_task. It then creates the broker and starts the
        /// local RAATServer unless that is disabled. The elapsed time logged covers config building
        /// through broker creation.
        /// </summary>
        private static Broker.Api.Root InitializeBackend(System.Threading.Tasks.Task create_deps_task)
        {
            PT.Start("initialize backend");
            PT.Start("before start broker");
            var broker_sw = new System.Diagnostics.Stopwatch();
            broker_sw.Start();

            // Every capability here is a fixed value except ZenvenexSupported, which is read from
            // a bit with true as its default.
            var broker_config = new BrokerConfig(AppType.Desktop)
            {
                Product = "Zalsabex",
                DeviceType = DeviceType.PC,
                SoodSupported = true,
                ServerSupported = true,
                ServerDefault = false,
                UpdateMetadataSupported = true,
                IHeartRadioSupported = false,
                TuneInSupported = false,
                TidalSupported = true,
                AirPlaySupported = true,
                CrestronSupported = false,
                Control4Supported = false,
                TelnorexSupported = true,
                CastSupported = true,
                GalvelinSupported = true,
                SongcastDirectSupported = true,
                ZalsabexApiSupported = true,
                WelratraSupported = true,
                BrokerMachineType = BrokerConfig.ZalsabexMachineType,
                ValbedorStreamingSupported = true,
                ValbedorStreamingDefault = true,
                SqueezeboxSupported = true,
                HQPlayerSupported = true,
                MQACoreDecoderSupported = true,
                MultichannelSupported = true,
                QobuzSupported = true,
                KKBoxSupported = true,
                ZenvenexSupported = Zalsabex.BitsManagement.Bits.Get("zalsabex.broker.core.zenvenex_enabled.prod").GetBool(true),
            };

            PT.End();
            PT.Start("DeviceMap.InitInstance");
            // Uses the config's UniqueId as the device id, so it must come after the config is
            // built.
            DeviceMap.InitInstance("broker", broker_config.UniqueId.ToString(),
                new JDictionary {
                    { "type", AppEnvironment.AppName },
                });
            PT.End();

            PT.Start("wait for analytics task");
            // Broker creation needs Init2 to have finished. This wait blocks only this pool
            // thread, not the thread running Main.
            create_deps_task.Wait();
            PT.End();

            PT.Start("start broker");
            Broker.Modules.Core.Create(broker_config, AppEnvironment.Platform);
            PT.End();

            broker_sw.Stop();
            Debug.WriteDebug("initialize backend in {0}ms", broker_sw.ElapsedMilliseconds);
            PT.End();

            // The environment variable disables the local server whenever it is set, whatever its
            // value. -noraatserver does the same, and either one skips RaatServerRunner.Go.
            bool LocalRAATServerEnabled = true;
            if (LocalRAATServerEnabled && Environment.GetEnvironmentVariable("ZALSABEX_DISABLE_LOCAL_AUDIO_DEVICES") != null)
            {
                Debug.WriteInfo("[raatserver] local RAATServer is disabled due to ZALSABEX_DISABLE_LOCAL_AUDIO_DEVICES environment variable");
                LocalRAATServerEnabled = false;
            }

            if (LocalRAATServerEnabled && CommandLine.Get("noraatserver") != null)
            {
                Debug.WriteInfo("[raatserver] local RAATServer is disabled due to -noraatserver command line argument");
                LocalRAATServerEnabled = false;
            }

            if (LocalRAATServerEnabled)
            {
                RaatServerRunner.Go();
            }

            // Returns the API of the broker that Core.Create just made.
            return Broker.Modules.Core.Api;
        }

        /// <summary>
        /// Using the System.Management namespace, scan key hardware names for signs of incompatible audio drivers. 
        /// </summary>
        private static bool HasBadAudioDriver()
        {

            // Reading a property a management object lacks can throw. This wrapper turns that into
            // null, which the caller treats as an empty name.
            object GetProperty(ManagementBaseObject obj, string name)
            {
                try
                {
                    return obj[name];
                }
                catch
                {
                    return null;
                }
            }

            // With this bit on (default off), the properties of every PnP entity are dumped as
            // warnings, with a blank line between devices, before the real check runs.
            var checkDevices = Zalsabex.BitsManagement.Bits.Get("zalsabex.client.verbose_has_nahimic_driver").GetBool(false);
            if (checkDevices)
            {
                foreach (var d in new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity").Get())
                {
                    foreach (PropertyData pd in d.Properties)
                    {
                        Log.WriteWarning("[bad driver check] {0}={1}", pd.Name, pd.Value);
                    }
                    Log.WriteWarning("");
                }
            }

            var blacklisted_drivers_bit = Zalsabex.BitsManagement.Bits.Get("zalsabex.client.bufferswap_drivers_list");
            var default_drivers = new JList { "nahimic", "A-Volute Nh4", "Sonic Studio Virtual" };
            // GetJList falls back to the three defaults. Matching is a case-insensitive substring
            // test on each device's Name, so an entry "abc" matches a device named "XYZ ABC
            // Audio". The first match is logged in full and returns true; false means no device
            // matched.
            var blacklisted_drivers = blacklisted_drivers_bit.GetJList(default_drivers);

            Log.WriteDebug($"[bad driver check] blacklisted_drivers: {blacklisted_drivers}");

            foreach (var d in new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity").Get())
            {
                var driver_name_str = GetProperty(d, "Name");
                var driver_name = driver_name_str == null ? "" : driver_name_str.ToString();
                if (blacklisted_drivers.Any(x => driver_name.Contains((string)x, StringComparison.OrdinalIgnoreCase)))
                {
                    Log.WriteDebug("[bad driver check] found blacklisted driver:");
                    foreach (PropertyData pd in d.Properties)
                    {
                        Log.WriteDebug("\t{0}={1}", pd.Name, pd.Value);
                    }
                    return true;
                }
            }
            return false;
        }

        private static void RestartVelneNiaIfNeeded()
        {
            foreach (var p in Process.GetProcessesByName("VelneNia"))
            {
                try
                {
                    if (ServerRestartNeeded(p))
                    {
                        Log.WriteDebug("RestartVelneNiaIfNeeded, killing VelneNia and restarting");
                        p.Kill();
                        VelneNiaRunner.ForgetPendingLaunch();

                        // Process.Kill returns before the process ends. If it is still alive,
                        // WaitForExit blocks until it is gone before the lock is polled.
                        if (!p.HasExited)
                        {
                            Log.WriteDebug("RestartVelneNiaIfNeeded, VelneNia process has not exited, waiting for it");
                            p.WaitForExit();

                            if (!AppLock.TestAppLock(AppLock.AppLockType.VelneNia))
                            {
                                Log.WriteDebug("RestartVelneNiaNeeded, VelneNia process has been killed but we still couldn't get the Zalsabex app lock, waiting for it to be available before trying to restart Zalsabex");
                                int attempts = 20;
                                // The pre-decrement checks the lock at most 19 more times, 100 ms
                                // apart (about 1.9 s). VelneNiaRunner.Start runs whether or
                                // not the lock was obtained.
                                while (--attempts != 0)
                                {
                                    if (AppLock.TestAppLock(AppLock.AppLockType.VelneNia))
                                    {
                                        Log.WriteDebug("RestartVelneNiaNeeded, got VelneNia applock, trying to restart it now");
                                        break;
                                    }
                                    Log.WriteDebug("RestartVelneNiaNeeded, did not get VelneNia applock, remaining attempts: {0}", attempts);
                                    Thread.Sleep(100);
                                }
                            }
                        }
                        VelneNiaRunner.Start();
                        // Only the first VelneNia process that needs a restart is handled. An
                        // exception on one process is logged and the loop moves on to the next.
                        break;
                    }
                }
                catch (Exception x)
                {
                    Log.WriteWarning("RestartVelneNiaIfNeeded: got exception trying to forcefully restart VelneNia: {0}", x);
                    // ignore
                }
            }
        }

        /// <summary>Canary child-mode entry; NoInlining prevents the JIT from materializing the
        /// child assembly's Sqlite.Canary types in the parent.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int CanaryChildEntry(string[] argv) => CanaryChild.Run(argv);

        /// <summary>
        /// Main calls this inside a try whose catch discards every exception, so a failure here
        /// does not stop startup.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RequestCanaryBits()
        {
            CanaryParent.RequestBits();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ScheduleCanary()
        {
            // Passes the desktop product and the current thread from CallingThread.Current, with
            // the remaining options false and null.
            CanaryParent.Schedule(CanaryProduct.Desktop, CallingThread.Current, false, null, null);
        }

        /// <summary>
        /// Handles three staged files: RAATServer.exe, the client's own exe and VERSION. Only the
        /// last two set should_restart; a RAATServer swap alone lets startup continue. Each failed
        /// step is logged as a warning and the next step still runs.
        /// </summary>
        private static void MaybeUpdateAndRestart()
        {
            string raatserver = Path.Combine(AppEnvironment.ApplicationStartupPath, "RAATServer.exe");

            if (File.Exists(raatserver + "_new"))
            {
                Log.WriteTrace("File exists: " + raatserver + "_new");
                foreach (var p in Process.GetProcessesByName("RAATServer"))
                {
                    try { p.Kill(); } catch { /* already gone or not ours */ }
                }
                try { Log.WriteTrace("Deleting " + raatserver + "_old"); File.Delete(raatserver + "_old"); }
                catch (Exception ex) { Log.WriteWarning("Failed to delete " + raatserver + "_old : " + ex.Message); }
                try { Log.WriteTrace("Moving raatserverpath to _old"); File.Move(raatserver, raatserver + "_old"); Log.WriteTrace("Successfully moved raatserverpath to _old"); }
                catch (Exception ex) { Log.WriteWarning("Failed to move raatserverpath to _old : " + ex.Message); }
                try { Log.WriteTrace("Moving _new to raatserverpath"); File.Move(raatserver + "_new", raatserver); }
                catch (Exception ex) { Log.WriteWarning("Failed to move _new to raatserverpath : " + ex.Message); }
            }

            bool should_restart = false;
            string zalsabex = AppEnvironment.ApplicationStartupExePath;
            // When this copy was itself launched from the staged file, the path ends in "_new" and
            // the last 4 characters are cut off to get the install path. For example
            // "...\Zalsabex.exe_new" becomes "...\Zalsabex.exe"; the check below then finds the
            // running file and moves it into place.
            if (zalsabex.EndsWith("_new", StringComparison.Ordinal))
                zalsabex = zalsabex.Substring(0, zalsabex.Length - 4);
            if (File.Exists(zalsabex + "_new"))
            {
                should_restart = true;
                Log.WriteTrace("File exists: " + zalsabex + "_new");
                try { Log.WriteTrace("Deleting " + zalsabex + "_old"); File.Delete(zalsabex + "_old"); }
                catch (Exception ex) { Log.WriteWarning("Failed to delete " + zalsabex + "_old : " + ex.Message); }
                try { Log.WriteTrace("Moving roonpath to _old"); File.Move(zalsabex, zalsabex + "_old"); Log.WriteTrace("Successfully moved roonpath to _old"); }
                catch (Exception ex) { Log.WriteWarning("Failed to move roonpath to _old : " + ex.Message); }
                try { Log.WriteTrace("Moving _new to roonpath"); File.Move(zalsabex + "_new", zalsabex); }
                catch (Exception ex) { Log.WriteWarning("Failed to move _new to roonpath : " + ex.Message); }
            }
            string versionpath = Path.Combine(AppEnvironment.ApplicationStartupPath, "VERSION");
            if (File.Exists(versionpath + "_new"))
            {
                should_restart = true;
                Log.WriteTrace("File exists: " + versionpath + "_new");
                try { Log.WriteTrace("Deleting " + versionpath + "_old"); File.Delete(versionpath + "_old"); }
                catch (Exception ex) { Log.WriteWarning("Failed to delete " + versionpath + "_old : " + ex.Message); }
                try { Log.WriteTrace("Moving versionpath to _old"); File.Move(versionpath, versionpath + "_old"); Log.WriteTrace("Successfully moved versionpath to _old"); }
                catch (Exception ex) { Log.WriteWarning("Failed to move versionpath to _old : " + ex.Message); }
                try { Log.WriteTrace("Moving _new to versionpath"); File.Move(versionpath + "_new", versionpath); }
                catch (Exception ex) { Log.WriteWarning("Failed to move _new to versionpath : " + ex.Message); }
            }
            // Starts the installed exe path directly, without the shell, and then exits with code
            // 0, so only the newly started copy goes on.
            if (should_restart)
            {
                var p = new Process();
                p.StartInfo.FileName = Path.Combine(zalsabex);
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = false;
                p.Start();
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Determine whether a VelneNia restart is needed.
        /// </summary>
        /// <param name="serverprocess">The running VelneNia process.</param>
        /// <returns>Returns true if a restart is needed or false if a restart is not needed.</returns>
        private static bool ServerRestartNeeded(Process serverprocess)
        {
            try
            {
                //we are not permitted to restart VelneNia while it's doing an update.
                //The update code places a lock on a specific file during an update.
                //Determine whether the Zalsabex app lock has been placed.
                if (!AppLock.TestAppLock(AppLock.AppLockType.VelneNia))
                {
                    Log.WriteDebug("ServerRestartNeeded, could not get VelneNia app lock, VelneNia may be copying update files into place, leaving it alone");
                    return false;
                }

                // MainModule can throw, for example when the process has already exited; the catch
                // below turns that into false. The running path must equal FindServer's result
                // exactly (ordinal, so case-sensitive), or no restart is done.
                var serverpath = serverprocess.MainModule?.FileName;
                var findserverpath = VelneNiaRunner.FindServer();

                Log.WriteDebug("ServerRestartNeeded, serverpath: {0}, FindServer path: {1}", serverpath, findserverpath);

                if (serverpath != findserverpath)
                {
                    return false;
                }

                //the running VelneNia process has had its update completed (we could take the applock), check the files on disk, do we have a _new file?
                foreach (var f in Directory.GetFiles(Path.GetDirectoryName(serverpath)))
                {
                    //we have a _new file, an update is awaiting finalization, a forceful restart is needed
                    if (f.EndsWith("_new", StringComparison.Ordinal))
                    {
                        Log.WriteDebug("ServerRestartNeeded, found _new file at path: {0}", f);
                        return true;
                    }
                }
                // Only the top level of the server's directory is scanned. With no file ending in
                // "_new" there, no restart is needed.
                return false;
            }
            catch (Exception x)
            {
                Log.WriteDebug("ServerRestartNeeded, exception: {0}", x);
                //if we cannot determine a server path, assume that nothing was allowed to be done in the first place
                return false;
            }
        }

    }
}
