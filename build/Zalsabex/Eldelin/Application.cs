/*
 * Starts the desktop client. It first swaps in any staged "_new" files and restarts, then passes
 * command-line requests to an already running copy over IPC, exiting if that copy answers.
 * Otherwise it takes the main app lock and becomes the main instance. As the main instance it
 * starts background work (realtime setup, image caches, and the backend through
 * InitializeBackend), loads the UI project into an engine and window, and may turn on a local API
 * before entering the GUI main loop. HasBadAudioDriver decides whether the window is shown twice
 * around its first buffer swap, and RestartVelneNiaIfNeeded with ServerRestartNeeded restarts a
 * running VelneNia process whose folder holds staged update files.
 */
using System;
using System.Linq;

using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using System.Management;

using Sentry;

using Zalsabex;
using Zalsabex.Exceptions;
using Zalsabex.Client.Desktop;
using Zalsabex.Broker.Api;
using Eldelin.Client;

namespace Eldelin {
	public static class Application {

		/// <summary>
		/// Holds the main app lock for the life of the process, so later launches fail to take it
		/// and must talk to this copy over IPC instead.
		/// </summary>
		private static Zalsabex.AppLock.MultiProcessLock _applock;

		private static NvOptimusEnablementExporter __nexporter = new NvOptimusEnablementExporter();
		private static AmdPowerXpressRequestHighPerformanceExporter __aexporter = new AmdPowerXpressRequestHighPerformanceExporter();

		[STAThread]
		public static void Main(string[] argv) {
			UnhandledExceptionManager.EnsureInitialized();
			// Runs before any other startup work, because a staged executable or VERSION file
			// makes it start a new process and exit at once.
			MaybeUpdateAndRestart();

			if(EldelinCommandLine.Get("perftimers") != null) {
				PT.Enabled = true;
			}
			var uptime_sw = Stopwatch.StartNew();
			PT.Start("Time to first swap");
			PT.Start("Application.Main");

			PT.Start("SetMinThreads");
			// Lets the thread pool create up to 128 worker and 128 I/O threads on demand without
			// throttling, since startup launches several blocking tasks at the same time.
			ThreadPool.SetMinThreads(128, 128);
			PT.End();

			PT.Start("ApplicationCommont.Init()");
			ApplicationCommon.Init(new string[] { "Cocoa", "OpenGL" }, "Zalsabex", "Zalsabex");
			Debug.Product = "Zalsabex";
			PT.End();

			// Error reporting setup is wrapped so that a failure here never stops startup.
			try {
				string sentry_dsn = Bits.Get("zalsabex.client.sentry.dsn").GetString("https://SENTRY_PUBLIC_KEY@monitoring.example/4");
				SentryIntegration.Init(Debug.Product, sentry_dsn, "client");
				// Task exceptions that nothing observes are sent to the error reporter, and a
				// failing report is ignored.
				TaskScheduler.UnobservedTaskException += (object sender, UnobservedTaskExceptionEventArgs e) => {
					try { SentrySdk.CaptureException(e.Exception); } catch { }
				};
			}
			catch { }

			bool is_local = false;
			try {
				// The file stores the last broker choice. Content starting with "LOCAL"
				// (case-sensitive, ordinal) marks a local broker, while a missing or unreadable
				// file leaves is_local false.
				var lastfile = Path.Combine(Path.Combine(Base.Utils.GetLocalApplicationDataDirectory(), "Database", "Registry", "Client"), "brokerchoice_lastchoice");
				if(File.Exists(lastfile)) {
					var lastchoice = File.ReadAllText(lastfile);
					Base.Log.WriteDebug($"[desktopclient/main] found last broker choice: {lastchoice}");
					is_local = lastchoice.StartsWith("LOCAL", StringComparison.Ordinal);
				}
			}
			catch(Exception ex) {
				Base.Log.WriteException("[desktopclient/main] failed attempting to detect a connection to a local broker: ", ex);
			}

			Base.Log.WriteWarning("!!!! are we connected to a local broker? {0} !!!!", is_local);

			PT.Start("check argv");
			// Flags match case-insensitively with either a "-" or "/" prefix, so both
			// "-FullScreen" and "/fullscreen" set fullscreen.
			bool fullscreen = argv.Select(x => x.ToLower()).Any(x => x == "-fullscreen" || x == "/fullscreen");
			bool maximize = argv.Select(x => x.ToLower()).Any(x => x == "-maximize" || x == "/maximize");
			bool minimize = argv.Select(x => x.ToLower()).Any(x => x == "-minimize" || x == "/minimize");
			// When the migration reports false, a background thread checks whether a running
			// VelneNia process needs a restart. Being a background thread, it does not keep the
			// process alive.
			if(!SimplifiedBuildMigration.Start(is_local, !minimize)) {
				new Thread(RestartVelneNiaIfNeeded) { IsBackground = true }.Start();
			}
			bool togglefullscreen = argv.Select(x => x.ToLower()).Any(x => x == "-togglefullscreen" || x == "/togglefullscreen");

			// Picks the first argument that is not a flag and does not end in ".exe" as a file to
			// open. For example, "-minimize song.flac" yields "song.flac".
			string fn = argv.FirstOrDefault(x => x.Length > 0 && x[0] != '-' && x[0] != '/' && !x.ToLowerInvariant().EndsWith(".exe", StringComparison.Ordinal));
			if(fn != null) {
				var ext = Path.GetExtension(fn).ToLower();

				// An audio file is handed to a running main instance. The process only exits if
				// the send succeeded; otherwise it goes on and starts up itself.
				if(Zalsabex.Storage.StorageUtils.IsAudioFile(fn) && Zalsabex.IPC.SendMessage(Base.Utils.AppName + "-main-host" + Base.Utils.AppNameModifier, "PLAYFILE:" + fn)) {
					return;
				}
			}

			if(argv.Select(x => x.ToLower()).Any(x => x == "-quit" || x == "/quit")) {
				Zalsabex.IPC.SendMessage(Base.Utils.AppName + "-main-host" + Base.Utils.AppNameModifier, "QUIT");
				return;
			}

			// Each window request below is sent to a running instance and ends this process only
			// when the send succeeded; without a running instance startup continues and the flag
			// is applied to the new window.
			if(maximize && Zalsabex.IPC.SendMessage(Base.Utils.AppName + "-main-host" + Base.Utils.AppNameModifier, "MAXIMIZE")) {
				return;
			}
			if(fullscreen && Zalsabex.IPC.SendMessage(Base.Utils.AppName + "-main-host" + Base.Utils.AppNameModifier, "FULLSCREEN")) {
				return;
			}

			if(togglefullscreen && Zalsabex.IPC.SendMessage(Base.Utils.AppName + "-main-host" + Base.Utils.AppNameModifier, "TOGGLEFULLSCREEN")) {
				return;
			}

			ApplicationCommon.SetRegistryKeysForOpeningZalsabexWithURIAndAppName("zalsabex", "Zalsabex");

			var uris = new List<Uri>();
			foreach(var arg in argv) {
				Uri uri = null;
				// Only absolute URIs whose scheme is "zalsabex" (in any case) are handled; other
				// arguments are skipped.
				if(Uri.TryCreate(arg, UriKind.Absolute, out uri) && string.Equals(uri.Scheme, "zalsabex", StringComparison.OrdinalIgnoreCase)) {
					Base.Log.WriteInfo($"Started Zalsabex with a Zalsabex protocol of {uri}");
					NameValueCollection queryParameters = HttpUtility.ParseQueryString(uri.Query);
					// A login URI carrying a "state" parameter goes to the instance whose name
					// ends with that state value, and this process exits without starting.
					if(uri.ToString().StartsWith("zalsabex://login", StringComparison.Ordinal) && queryParameters.Get("state") != null) {
						Zalsabex.IPC.SendMessage(Base.Utils.AppName + "-main-host" + queryParameters.Get("state"), $"URI:{uri}");
						return;
					}
					// Other zalsabex URIs are both sent to any running copy and kept, so they are
					// opened here if this copy ends up as the main instance.
					Zalsabex.IPC.SendMessage(Base.Utils.AppName + "-main-host" + Base.Utils.AppNameModifier, $"URI:{uri}");
					uris.Add(uri);
				}
			}

			// A successful SHOW means another copy is already the main instance, so this process
			// only brings it forward and ends.
			if(Zalsabex.IPC.SendMessage(Base.Utils.AppName + "-main-host" + Base.Utils.AppNameModifier, "SHOW")) {
				return;
			}

			// If the lock is taken, RAATServer processes are killed first and the lock is
			// requested once more; GetAppLockOrExit handles the case where it still cannot be
			// taken.
			var applock_result = Zalsabex.AppLock.GetAppLock(Zalsabex.AppLock.AppLockType.Main);
			if(!applock_result.IsSuccess) {
				Base.Log.WriteDebug("failed to get applock, killing existing RAATServer processes and retrying");
				foreach(var process in Process.GetProcessesByName("RAATServer")) {
					try { process.Kill(); } catch { }
				}
				_applock = Zalsabex.AppLock.GetAppLockOrExit(Zalsabex.AppLock.AppLockType.Main);
			}
			else {
				_applock = applock_result.Value;
			}
			PT.End();

			var exitingprocs = new List<Process>();

			// Unlike the flags above, these options are matched case-sensitively and accept "-" or
			// "--".
			if(argv.Any(x => x == "-killallcores" || x == "--killallcores")) {
				foreach(var proc in Process.GetProcesses()) {
					try {
						if(proc.ProcessName == "VelneNia") {
							proc.Kill();
							exitingprocs.Add(proc);
						}

						if(proc.ProcessName == "TeldeVel") {
							proc.Kill();
							exitingprocs.Add(proc);
						}
					}
					catch { }
				}
			}

			// Waits until every process killed above has exited before startup goes on.
			foreach(var proc in exitingprocs) {
				proc.WaitForExit();
			}
			PT.Start("Bits.UpdateIfuncached");
			Bits.AddRequestPrefix("zalsabex.base.");
			Bits.AddRequestPrefix("zalsabex.internet_discovery.");
			try {
				// Blocks for at most one second on the settings refresh; a timeout or error lets
				// startup continue with the cached values.
				Bits.UpdateIfUncached().Wait(1000);
			}
			catch { }

			PT.Restart("applicationcommon.checkforrestore");
			ApplicationCommon.CheckForRestore(argv, "");

			PT.Restart("applicationcommon.init2");
			// The returned task is passed to InitializeBackend, which waits for it before creating
			// the broker core.
			var analytics_task = ApplicationCommon.Init2(argv, true, Debug.Product);

			var realtime_task = Task.Run(() => {
				Zalsabex.RealTime.Initialize();
			});

			PT.Restart("brokermessagescore.init()");
			BrokerMessagesCore.Init();

			PT.Restart("Initialize broker + audio");
			// The backend starts on the thread pool so that it overlaps with loading the UI below.
			System.Threading.Tasks.Task<Root> brokertask = Task.Run(() => InitializeBackend(analytics_task));

			// If we're upgrading, kill off the RAATServer running and update the path
			string raatserverpath = Path.Combine(Base.Utils.ApplicationStartupPath, "RAATServer.exe");
			// Repeats the staged-file swap made by MaybeUpdateAndRestart, in case a "_new" server
			// binary appeared since then.
			if(File.Exists(raatserverpath + "_new")) {
				foreach(var process in Process.GetProcessesByName("RAATServer")) {
					try { process.Kill(); } catch { }
				}

				try { File.Delete(raatserverpath + "_old"); } catch { }
				try { File.Move(raatserverpath, raatserverpath + "_old"); } catch { }
				try { File.Move(raatserverpath + "_new", raatserverpath); } catch { }
			}

			// Restart in case we're trying to restart a new version
			string roonpath = Base.Utils.ApplicationStartupExePath;
			// A staged executable is moved into place and a restart after shutdown is requested,
			// then this process exits with code 0.
			if(File.Exists(roonpath + "_new")) {
				try { File.Delete(roonpath + "_old"); } catch { }
				try { File.Move(roonpath, roonpath + "_old"); } catch { }
				try { File.Move(roonpath + "_new", roonpath); } catch { }

				Zalsabex.Restart.RestartAppAfterShutdown();
				Environment.Exit(0);
			}

			// The two image caches start in the background; the loader step below waits for this
			// task before going on.
			var cache_task = Task.Run(() => {
				QuameRio.ImageCacheIndex.Initialize(PathUtils.Combine(new string[] { Base.Utils.GetLocalApplicationDataDirectory(), "Cache", "brooimages" }), 512);
				QuameRio.BlurredImageCache.Initialize(Path.Combine(Base.Utils.GetLocalApplicationDataDirectory(), "Cache", "brooimages_blur"), 256);
			});

			PT.Restart("pick broox file");
			var prop_selectedlang = new EldelinSettings("selected_language");
			string broolang = null;
			// Picks the language UI file and writes the chosen language into broolang, which the
			// engine then reads through GetDefaultLanguage.
			var broo_file_name = ApplicationCommon.PickLanguageBrooX(prop_selectedlang, ref broolang);

			// Both delegates capture these locals, so a language saved by the engine is written
			// through the same settings object that was read.
			QuameRio.Engine.GetDefaultLanguage = () => broolang;
			QuameRio.Engine.SaveDefaultLanguage = (string name) => prop_selectedlang.String = name;

			PT.Restart("Set app will spin main loop");
			WinUtils.WindowHelper.ApplicationWillCreateWindow = true;
			System.Windows.Forms.Application.EnableVisualStyles();

			if(EldelinCommandLine.Get("flickabledebug") != null) {
				Base.Log.WriteInfo("[flickable] enabling debug mode because of -flickabledebug");
				QuameRio.Flickable2.DebugMode = true;
			}
			// When both -oldflickable and -newflickable are given, the later check wins and the
			// new flickable is used.
			if(EldelinCommandLine.Get("oldflickable") != null) {
				Base.Log.WriteInfo("[flickable] using old flickable because of -oldflickable");
				QuameRio.FlickableBuilder.UseOldFlickable = true;
			}
			if(EldelinCommandLine.Get("newflickable") != null) {
				Base.Log.WriteInfo("[flickable] using new flickable because of -newflickable");
				QuameRio.FlickableBuilder.UseOldFlickable = false;
			}

			QuameRio.Engine engine = null;
			QuameRio.Window window = null;
			QuameRio.LoadContext loadcontext = null;
			Task atlas_task = null;
			try {
				Debug.WriteInfo("Loading broo project: {0}", broo_file_name);
				bool is_loaded = false;
				string error = null;

				PT.Restart("brooloader load");
				// A load exception is logged in full, then unwrapped to its innermost cause so the
				// message shown to the user names the real failure; OpenGL failures get their own
				// message.
				try {
					(is_loaded, atlas_task) = Zendazo.BrooLoader.Load(EldelinCommandLine.Get("rendertrace") != null, broo_file_name, "Zalsabex.Client.Desktop.bindings.dll", "ui", ref engine, ref window, ref loadcontext, ref error);
					Debug.WriteInfo("Loaded broo project: {0}, atlas: ui", broo_file_name);
				}
				catch(Exception e) {
					Debug.WriteWarning(e.ToString());
					while(e.InnerException != null) {
						e = e.InnerException;
					}

					if(e is QuameRio.BadOpenGLException) {
						error = ApplicationCommon.ErrorForOpenGL(e);
					}
					else {
						error = e.Message;
					}
				}

				PT.Restart("waiting for realtime task");
				// These waits run whether or not the load succeeded, so both background tasks have
				// finished before any exit below.
				realtime_task.Wait();

				PT.Restart("waiting for broo cache task");
				cache_task.Wait();

				PT.End();
				PT.Start("After brooloader");
				// A failed load or a missing atlas task shows the error in a message box and exits
				// with code 4.
				if(!is_loaded || atlas_task == null) {
					Base.Log.WriteWarning("Fatal error attempting to load broo project.  Loaded: {0}, atlas_task == null? {1}", is_loaded, atlas_task == null);
					MessageBox.Show(error, "Fatal Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					Base.Utils.Exit(4);
				}

				if(EldelinCommandLine.Get("layouttrace") != null) {
					engine.LayoutTrace = true;
				}

				bool api_arg = EldelinCommandLine.Get("api") != null;
				bool headless = EldelinCommandLine.Get("headless") != null;
				// An explicit -api or -headless always turns the API on. Otherwise the API needs
				// both the feature bit and a persisted "1". For example, a persisted "1" with the
				// bit off and no flags leaves it off and logs why.
				bool api_requested = api_arg | headless;
				bool api_persisted = new EldelinSettings("quill_api_enabled").String == "1";
				bool api_bit = Bits.Get("zalsabex.client.quillapi").GetBool(false);
				if(api_persisted && !api_bit && !api_requested) {
					Base.Log.WriteInfo("[client/quill-api] feature bit zalsabex.client.quillapi off; persisted enable=1 ignored");
				}
				// The & binds tighter than ||, so this reads api_requested || (api_bit &&
				// api_persisted).
				if(api_requested || api_bit & api_persisted) {
					bool intercept_sso = headless;
					int api_port = 9330;
					string port_arg = EldelinCommandLine.Get("api-port");
					if(port_arg == null) {
						string saved_port = new EldelinSettings("quill_api_port").String;
						// A saved port is used only when it parses to 1 through 65535. For
						// example, "8080" is used, while "0" or "70000" keeps the default 9330.
						if(!string.IsNullOrEmpty(saved_port) && int.TryParse(saved_port, out int parsed_port) && parsed_port > 0 && parsed_port < 65536) {
							api_port = parsed_port;
						}
					}
					else {
						// A port given on the command line takes priority over the saved port.
						int.TryParse(port_arg, out api_port);
					}

					string token_arg = EldelinCommandLine.Get("api-token");
					string api_token = token_arg;
					if(api_token == null) {
						string saved_token = new EldelinSettings("quill_api_token").String;
						if(!string.IsNullOrEmpty(saved_token)) {
							api_token = saved_token;
						}
					}

					// Command-line choices are persisted, so a later start without flags still
					// enables the API when the feature bit is on. The token and port are saved
					// only when given on the command line.
					if(api_arg | headless) {
						new EldelinSettings("quill_api_enabled").String = "1";
					}
					if(!string.IsNullOrEmpty(token_arg)) {
						new EldelinSettings("quill_api_token").String = token_arg;
					}
					if(!string.IsNullOrEmpty(port_arg)) {
						new EldelinSettings("quill_api_port").String = api_port.ToString();
					}

					Zendazo.Api.EngineApiExtensions.InitApi(engine, api_port, intercept_sso, api_token);
					Zendazo.Api.ApiAdapter api = Zendazo.Api.EngineApiExtensions.GetApiAdapter(engine);
					if(api != null) {
						api.DeepLinkHandler = (string url) => RootBase.Instance?.HandleDeepLink(url) ?? false;
						// Builds a status map that also works before the broker exists. In that
						// case status is "unknown", logged_in is false, and email, name and
						// user_id are null.
						api.AuthStatusProvider = () => {
							var accounts = RootBase.Instance?.Broker?.Accounts;
							var account = accounts?.Account;
							var status = new Dictionary<string, object>();
							status["status"] = accounts?.AccountStatus.ToString() ?? "unknown";
							status["logged_in"] = accounts != null && accounts.AccountStatus == Zalsabex.Broker.Api.AccountStatus.LoggedIn;
							status["email"] = account?.Email;
							// The name is "First Last" only when a first name is present;
							// otherwise it is null.
							status["name"] = account != null && account.FirstName != null ? account.FirstName + " " + account.LastName : null;
							status["user_id"] = account?.UserId;
							return status;
						};
						// Enabling routes SSO URLs from the shared RootBase interceptor to the
						// API, and disabling clears that interceptor.
						api.SSOInterceptToggle = (bool enabled) => {
							if(enabled) {
								RootBase.SSOUrlInterceptor = (string url) => api.EmitSSOUrl(url);
								return;
							}
							RootBase.SSOUrlInterceptor = null;
						};
						// Headless mode turns SSO interception on right away instead of waiting
						// for a toggle request.
						if(intercept_sso) {
							api.SetSSOIntercept(true);
						}
					}
				}

				// Localization is enabled off the main thread; a failure is only logged.
				Task.Run(() => {
					try {
						Base.LocalizationDict.Instance.Enabled = true;
					}
					catch(Exception e) {
						Base.Log.WriteException("Exception enabling localization dictionary", e);
					}
				});
			}
			catch(Exception ex) {
				Debug.WriteError("Error during startup: " + ex?.ToString());
				// Startup errors are logged and then rethrown, so the process does not go on to
				// the main loop.
				throw;
			}
			PT.End();

			Debug.WriteInfo("Kicking off event loop");
			// The posted delegate runs on the engine's device target. It opens the saved URIs,
			// shows the window, and then starts the broker core on the thread pool.
			engine.DeviceTarget.Post(delegate () {
				var root = (RootDesktopClient)RootBase.Instance;
				PT.Start("root.ShowWindow");
				foreach(var uri in uris) {
					root.OpenFile(uri.ToString());
				}
				try {
					bool force_bufferswap_on_primary_screen = Bits.Get("zalsabex.client.force_bufferswap_on_primary_screen").GetBool(false);

					// With a matching driver, or when the bit forces it, the window is first shown
					// at the default restore position. It is moved back to the saved restore
					// position only after the first buffer swap.
					if(HasBadAudioDriver() || force_bufferswap_on_primary_screen) {
						(char mode, QuameRio.PointF p, QuameRio.SizeF s) = root.DefaultRestorePosition;
						root.ShowWindow(mode, p, s, fullscreen, maximize, minimize);

						(char restore_mode, QuameRio.PointF restore_pos, QuameRio.SizeF restore_size) = root.GetRestorePosition();
						Base.Log.WriteDebug("[bad driver check] Restore pos after buffer swap: mode={0}, p={1}, s={2}", restore_mode, restore_pos, restore_size);

						// This frame callback waits 50 ms each time, returns false once a buffer
						// has been swapped and the saved position is restored, and returns true
						// while still waiting.
						engine.DeviceTarget.RegisterFrameCall((ts) => {
							Base.Log.WriteDebug($"[bad driver check] SwappedBufferOnce={engine.DeviceTarget.SwappedBufferOnce}");

							Thread.Sleep(50);
							if(engine.DeviceTarget.SwappedBufferOnce) {
								Base.Log.WriteDebug($"\tRestoring position after buffer swap");
								root.ShowWindow(restore_mode, restore_pos, restore_size, fullscreen, maximize, minimize);
								return false;
							}

							return true;
						});
					}
					else {
						root.ShowWindow(fullscreen, maximize, minimize);
					}
				}
				catch(Exception e) {
					Base.Log.WriteWarning("[bad driver check] error parsing audio devices for restore position: {0}", e);
					// If the driver check throws, the window is shown the plain way, the same as
					// when no matching driver is found.
					root.ShowWindow(fullscreen, maximize, minimize);
				}
				PT.End();
				ThreadPool.QueueUserWorkItem((obj) => {
					Zalsabex.Broker.Modules.Core.Init();
				});
			});

			Debug.WriteInfo("Kicking off event loop");

			PT.Start("call GuiMainLoop");
			// Runs the GUI loop on this STA thread until the application ends, and the posted
			// delegate above runs from it.
			engine.GuiMainLoop();
		}

		/// <summary>
		/// Runs on the thread pool. It builds the broker configuration, registers the device, waits
		/// for create_deps_task, then creates the broker core and may start the local RAATServer.
		/// It returns the core's Api.
		/// </summary>
		private static Root InitializeBackend(Task create_deps_task) {
			PT.Start("initialize backend");
			PT.Start("before start broker");
			Stopwatch sw = new Stopwatch();
			sw.Start();

			// Feature support is fixed here, except that Zenvenex support comes from a feature bit
			// that defaults to true.
			var brokerconfig = new Zalsabex.Broker.Api.BrokerConfig(AppType.Desktop) {
				Product = Debug.Product,
				DeviceType = Zalsabex.Broker.Api.DeviceType.Computer,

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

				BrokerMachineType = Zalsabex.Broker.Api.BrokerConfig.ZalsabexMachineType,
				ValbedorStreamingSupported = true,
				ValbedorStreamingDefault = true,

				SqueezeboxSupported = true,

				HQPlayerSupported = true,
				MQACoreDecoderSupported = true,
				MultichannelSupported = true,
				QobuzSupported = true,
				KKBoxSupported = true,
				ZenvenexSupported = Bits.Get("zalsabex.broker.core.zenvenex_enabled.prod").GetBool(true)
			};
			PT.End();

			PT.Start("DeviceMap.InitInstance");
			var device_info = new Base.JDictionary { { "type", Base.Utils.AppName } };
			Zalsabex.DeviceMap.InitInstance("broker", brokerconfig.UniqueId.ToString(), device_info);
			PT.End();

			PT.Start("wait for analytics task");
			// The broker core is created only after this task finishes, so everything Init2 sets
			// up is ready before Core.Create runs.
			create_deps_task.Wait();
			PT.End();

			PT.Start("start broker");
			Zalsabex.Broker.Modules.Core.Create(brokerconfig, Base.Utils.Platform);
			PT.End();

			sw.Stop();
			Debug.WriteDebug("initialize backend in {0}ms", sw.ElapsedMilliseconds);
			PT.End();

			bool launchcore = true;
			// Either the environment variable or the -noraatserver argument stops the local server
			// from being launched; each case logs its reason.
			if(launchcore && Environment.GetEnvironmentVariable("ZALSABEX_DISABLE_LOCAL_AUDIO_DEVICES") != null) {
				Debug.WriteInfo("[raatserver] local RAATServer is disabled due to ZALSABEX_DISABLE_LOCAL_AUDIO_DEVICES environment variable");
				launchcore = false;
			}
			if(launchcore && EldelinCommandLine.Get("noraatserver") != null) {
				Debug.WriteInfo("[raatserver] local RAATServer is disabled due to -noraatserver command line argument");
				launchcore = false;
			}

			if(launchcore) {
				RaatServerRunner.Go();
			}

			return Zalsabex.Broker.Modules.Core.Api;
		}

		/// <summary>
		/// Returns true if the name of an installed device matches an entry of the configured
		/// list of drivers that need the window to be restored after its first buffer swap.
		/// </summary>
		private static bool HasBadAudioDriver() {
			// Reads a WMI property and returns null instead of throwing when the property cannot
			// be read.
			Func<ManagementBaseObject, string, object> GetProperty = (obj, name) => { try { return obj[name]; } catch { return null; } };

			// With this bit on, every property of every PnP device is logged before the check, so
			// the device names can be compared with the list.
			if(Bits.Get("zalsabex.client.verbose_has_nahimic_driver").GetBool(false)) {
				var var_search = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity");
				foreach(ManagementBaseObject var in var_search.Get()) {
					foreach(PropertyData var_prop in var.Properties) {
						Base.Log.WriteWarning("[bad driver check] {0}={1}", var_prop.Name, var_prop.Value);
					}
					Base.Log.WriteWarning("");
				}
			}

			// The driver list comes from a feature bit, with a built-in list of three entries as
			// the default.
			var blacklisted_drivers_list = Bits.Get("zalsabex.client.bufferswap_drivers_list").GetJList(new Base.JList { "nahimic", "A-Volute Nh4", "Sonic Studio Virtual" });
			Base.Log.WriteDebug($"[bad driver check] blacklisted_drivers: {blacklisted_drivers_list}");

			var win_search = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity");
			// Matching is a case-insensitive substring test of each device's Name against every
			// list entry. For example, entry "ABC" matches a device named "abc device (x)", and a
			// device with no name never matches.
			foreach(ManagementBaseObject managementObj in win_search.Get()) {
				object driver_name = GetProperty(managementObj, "Name");
				// Any blacklisted driver listed in the blacklisted_drivers_list is considered bad;
				// if a blacklisted driver is installed, the check returns true.
				if(blacklisted_drivers_list.Select(x => ((string)x).ToLower()).Any(x => driver_name != null && driver_name.ToString().ToLower().Contains(x))) {
					Base.Log.WriteDebug("[bad driver check] found blacklisted driver:");
					foreach(PropertyData prop in managementObj.Properties) {
						Base.Log.WriteDebug("\t{0}={1}", prop.Name, prop.Value);
					}
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Handles at most one process: after the first restart the loop breaks. Exceptions for one
		/// process are logged and the next process is tried.
		/// </summary>
		private static void RestartVelneNiaIfNeeded() {
			foreach(var process in Process.GetProcessesByName("VelneNia")) {
				try {
					// The process is killed and waited on. If the server lock is still held, the
					// lock is polled before VelneNiaRunner starts a new server whether or not the
					// lock was obtained.
					if(ServerRestartNeeded(process)) {
						Base.Log.WriteDebug("RestartVelneNiaIfNeeded, killing VelneNia and restarting");
						process.Kill();
						if(!process.HasExited) {
							Base.Log.WriteDebug("RestartVelneNiaIfNeeded, VelneNia process has not exited, waiting for it");
							process.WaitForExit();
							if(!Zalsabex.AppLock.TestAppLock(Zalsabex.AppLock.AppLockType.Server)) {
								Base.Log.WriteDebug("RestartVelneNiaNeeded, VelneNia process has been killed but we still couldn't get the Zalsabex app lock, waiting for it to be available before trying to restart Zalsabex");
								// The pre-decrement gives 19 polls, 100 ms apart, so the wait
								// lasts about 1.9 seconds at most before the server is started
								// anyway.
								var attempt = 20;
								while(--attempt != 0) {
									if(Zalsabex.AppLock.TestAppLock(Zalsabex.AppLock.AppLockType.Server)) {
										Base.Log.WriteDebug("RestartVelneNiaNeeded, got VelneNia applock, trying to restart it now");
										break;
									}
									Base.Log.WriteDebug("RestartVelneNiaNeeded, did not get VelneNia applock, remaining attempts: {0}", attempt);
									Thread.Sleep(100);
								}
							}
						}
						Zalsabex.VelneNiaRunner.Start();
						break;
					}
				}
				catch(Exception e) {
					Base.Log.WriteWarning("RestartVelneNiaIfNeeded: got exception trying to forcefully restart VelneNia: {0}", e);
				}
			}
		}

		/// <summary>
		/// Swaps each staged "name_new" file into place: the old "name_old" is deleted, the current
		/// file becomes "name_old", and "name_new" takes its name. Each step is separate, so one
		/// failure is logged and the later steps still run.
		/// </summary>
		private static void MaybeUpdateAndRestart() {
			// Start off by checking to see if we have a new raatserver.
			string raatserverpath = Path.Combine(Base.Utils.ApplicationStartupPath, "RAATServer.exe");
			// Swapping the server binary alone does not trigger a restart; only the executable or
			// VERSION swaps below do.
			if(File.Exists(raatserverpath + "_new")) {
				Base.Log.WriteTrace("File exists: " + raatserverpath + "_new");
				foreach(var process in Process.GetProcessesByName("RAATServer")) {
					try { process.Kill(); } catch { }
				}

				try {
					Base.Log.WriteTrace("Deleting " + raatserverpath + "_old");
					File.Delete(raatserverpath + "_old");
				}
				catch(Exception e) {
					Base.Log.WriteWarning("Failed to delete " + raatserverpath + "_old : " + e.Message);
				}

				try {
					Base.Log.WriteTrace("Moving raatserverpath to _old");
					File.Move(raatserverpath, raatserverpath + "_old");
					Base.Log.WriteTrace("Successfully moved raatserverpath to _old");
				}
				catch(Exception e) {
					Base.Log.WriteWarning("Failed to move raatserverpath to _old : " + e.Message);
				}

				try {
					Base.Log.WriteTrace("Moving _new to raatserverpath");
					File.Move(raatserverpath + "_new", raatserverpath);
				}
				catch(Exception e) {
					Base.Log.WriteWarning("Failed to move _new to raatserverpath : " + e.Message);
				}
			}

			bool restart = false;

			// Restart in case we're trying to upgrade to a new installation
			string roonpath = Base.Utils.ApplicationStartupExePath;
			// If this copy runs from a "_new" file, the suffix is removed so the swap and restart
			// target the real name. For example, "X.exe_new" becomes "X.exe".
			if(roonpath.EndsWith("_new", StringComparison.Ordinal)) {
				roonpath = roonpath.Substring(0, roonpath.Length - 4);
			}
			if(File.Exists(roonpath + "_new")) {
				restart = true;

				Base.Log.WriteTrace("File exists: " + roonpath + "_new");
				try {
					Base.Log.WriteTrace("Deleting " + roonpath + "_old");
					File.Delete(roonpath + "_old");
				}
				catch(Exception e) {
					Base.Log.WriteWarning("Failed to delete " + roonpath + "_old : " + e.Message);
				}

				try {
					Base.Log.WriteTrace("Moving roonpath to _old");
					File.Move(roonpath, roonpath + "_old");
					Base.Log.WriteTrace("Successfully moved roonpath to _old");
				}
				catch(Exception e) {
					Base.Log.WriteWarning("Failed to move roonpath to _old : " + e.Message);
				}

				try {
					Base.Log.WriteTrace("Moving _new to roonpath");
					File.Move(roonpath + "_new", roonpath);
				}
				catch(Exception e) {
					Base.Log.WriteWarning("Failed to move _new to roonpath : " + e.Message);
				}
			}

			string versionpath = Path.Combine(Base.Utils.ApplicationStartupPath, "VERSION");
			// A staged VERSION file is swapped the same way and also triggers a restart.
			if(File.Exists(versionpath + "_new")) {
				restart = true;

				Base.Log.WriteTrace("File exists: " + versionpath + "_new");
				try {
					Base.Log.WriteTrace("Deleting " + versionpath + "_old");
					File.Delete(versionpath + "_old");
				}
				catch(Exception e) {
					Base.Log.WriteWarning("Failed to delete " + versionpath + "_old : " + e.Message);
				}

				try {
					Base.Log.WriteTrace("Moving versionpath to _old");
					File.Move(versionpath, versionpath + "_old");
					Base.Log.WriteTrace("Successfully moved versionpath to _old");
				}
				catch(Exception e) {
					Base.Log.WriteWarning("Failed to move versionpath to _old : " + e.Message);
				}

				try {
					Base.Log.WriteTrace("Moving _new to versionpath");
					File.Move(versionpath + "_new", versionpath);
				}
				catch(Exception e) {
					Base.Log.WriteWarning("Failed to move _new to versionpath : " + e.Message);
				}
			}

			// Starts the swapped executable as a new process and exits this one, so startup
			// continues only in the new copy.
			if(restart) {
				var process = new Process();
				process.StartInfo.FileName = Path.Combine(roonpath);
				process.StartInfo.UseShellExecute = false;
				process.StartInfo.CreateNoWindow = false;
				process.Start();
				System.Environment.Exit(0);
			}
		}

		/// <summary>
		/// Returns true only when three conditions hold: the server lock is free, the running
		/// process is the server that FindServer picks, and that server's folder holds a file
		/// ending in "_new". Any exception counts as false.
		/// </summary>
		private static bool ServerRestartNeeded(Process serverprocess) {
			try {
				// A held server lock means the server may be copying updates into place, so it is
				// left alone.
				if(!Zalsabex.AppLock.TestAppLock(Zalsabex.AppLock.AppLockType.Server)) {
					Base.Log.WriteDebug("ServerRestartNeeded, could not get VelneNia app lock, VelneNia may be copying update files into place, leaving it alone");
					return false;
				}
				var serverpath = serverprocess.MainModule?.FileName;
				var latestserverpath = VelneNiaRunner.FindServer();
				Base.Log.WriteDebug("ServerRestartNeeded, serverpath: {0}, FindServer path: {1}", serverpath, latestserverpath);
				// A process that runs from a different path than the current server is not
				// restarted.
				if(serverpath != latestserverpath) {
					return false;
				}
				// Any staged file in the server's folder counts. For example, a file named
				// "foo.dll_new" makes this return true.
				foreach(var file in Directory.GetFiles(Path.GetDirectoryName(serverpath))) {
					if(file.EndsWith("_new", StringComparison.Ordinal)) {
						Base.Log.WriteDebug("ServerRestartNeeded, found _new file at path: {0}", file);
						return true;
					}
				}
				return false;
			}
			catch(Exception e) {
				Base.Log.WriteDebug("ServerRestartNeeded, exception: {0}", e);
				return false;
			}
		}
	}
}
