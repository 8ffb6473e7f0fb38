/*
 * Process entry point for the headless appliance server. Main first sets up unhandled-exception
 * handling. It then either runs a migration canary child and exits with its code, or calls Run for
 * normal startup. Run sets process-wide options, takes the application lock and refreshes Bits
 * settings. It starts ApplicationCommon.Init2 as a task and builds a BrokerConfig while that task
 * runs, then waits for it before creating and initializing the broker core. The rest of startup,
 * held in the go delegate, is posted to the Windows Forms synchronization context and runs only
 * once Application.Run has started the message loop on the main thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

using Base;

using Zalsabex.BitsManagement;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Client;
using Eldelin;
using Sqlite.Canary;

namespace Zalsabex
{


    /// <summary>
    /// Static entry class whose only state is the process id and the application lock held in the
    /// two fields below.
    /// </summary>
    public static class Application
    {
        /// <summary>
        /// Read once when the class is initialized. The ProcessExit handler logs this stored value.
        /// </summary>
        private static readonly int _pid = Environment.ProcessId;

        /// <summary>
        /// Set once in Run from AppLock.GetAppLockOrExit. Holding it in a static field keeps the
        /// lock object reachable for the life of the process, instead of leaving it in a local that
        /// could be collected after its last use.
        /// </summary>
        private static AppLock.MultiProcessLock _applock;

        /// <summary>
        /// Main is where processing begins.
        /// </summary>
        [STAThread]
        public static void Main(string[] argv)
        {
            // Runs before the canary branch, so the exception setup is in place for both the
            // canary child and normal startup.
            Zalsabex.Exceptions.UnhandledExceptionManager.EnsureInitialized();
            // A non-null canary directory in the arguments means this process runs as the canary
            // child. Environment.Exit ends the process with the child's return value, so Run below
            // is never reached on that path.
            if (CanaryChildArgument.GetDirectory(argv) != null)
            {
                Environment.Exit(CanaryChildArgument.Run(argv, CanaryChildEntry));
            }

            Run(argv);
        }

        /// <summary>
        /// Runs the migration canary child. Own frame so Sqlite.Canary resolves only on this path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int CanaryChildEntry(string[] argv)
        {
            // Its return value becomes the process exit code through the Environment.Exit call in
            // Main.
            return Sqlite.Canary.CanaryChild.Run(argv);
        }

        /// <summary>
        /// Requests the canary's Bits streams. Own frame so Sqlite.Canary resolves only on
        /// this path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void RequestCanaryBits()
        {
            Sqlite.Canary.CanaryParent.RequestBits();
        }

        /// <summary>
        /// Schedules the migration canary. Own frame so Sqlite.Canary resolves only on this path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ScheduleCanary()
        {
            // The delegate passed here builds the gate report on demand. It asks the broker for
            // the gate result of the current store, then copies the verdict and three byte counts
            // field by field into a CanaryMigrationGate, since the two report types are distinct.
            CanaryParent.Schedule(
                CanaryProduct.ApplianceWindows,
                CallingThread.Current,
                false,
                () =>
                {
                    Broker.SqliteMigration.GateReport report = Broker.SqliteMigration.GateForCurrentStore();
                    CanaryMigrationGate gateReport = new CanaryMigrationGate();
                    gateReport.Verdict = report.Verdict;
                    gateReport.LevelDbBytes = report.LevelDbBytes;
                    gateReport.RequiredBytes = report.RequiredBytes;
                    gateReport.AvailableBytes = report.AvailableBytes;
                    return gateReport;
                },
                CoreAnalyticsV2.TryReport);
        }

        // Full method in its own frame.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Run(string[] argv)
        {
            // Disable dialog boxes that get implicitly opened on os crashes/unhandled exceptions, this prevents zalsabex client from showing a dialog saying zalsabex server quit unexpectedly
            WindowsCrashDialog.DisableWindowsCrashDialog();

            // Appliance is headless: suppress the Updater install/confirmation dialogs.
            Eldelin.Updater.ConfigIsHeadless = true;

            // Raises the thread pool's floor to 128 worker and 128 I/O completion threads, so the
            // pool can grow to that many threads on demand without its usual gradual thread
            // injection.
            ThreadPool.SetMinThreads(128, 128);

            bool is_roonbox = false;

            Zalsabex.Client.ApplicationCommon.Init(null, "VelneNia", "Zalsabex");
            Debug.Product = "VelneNia";

            // Request the canary's Bits streams; a fault here must not stop startup.
            try
            {
                RequestCanaryBits();
            }
            catch { }

            // True when the /zalsabex/sys directory exists or a roonbox command-line option is
            // present; either one alone is enough. The flag later turns on automatic audio
            // devices, the fast analysis default, the internal-storage folder name and the
            // device-map entry.
            is_roonbox = Directory.Exists("/zalsabex/sys") || CommandLine.Get("roonbox") != null;

            // Only logs. It adds no cleanup, and the lambda ignores both event arguments.
            AppDomain.CurrentDomain.ProcessExit += (_, _) => Log.WriteInfo("TeldeVel: ProcessExit — managed shutdown (pid={0})", _pid);

            Zalsabex.Client.ApplicationCommon.RemoveLegacySentryCache();

            _applock = AppLock.GetAppLockOrExit(AppLock.AppLockType.TeldeVel);

            // The value is discarded; the line performs the property read at this point in startup
            // and nothing more.
            _ = AppEnvironment.IsDevEnvironment;

            // None of these nine values is assigned later in this method, so each reaches the
            // BrokerConfig as null. The hardware-model checks further down therefore compare null
            // against a string.
            string vendor_sw_display_version = null;
            int? vendor_sw_machine_version = null;
            string firmware_display_version = null;
            int? roonos_machine_version = null;
            string roonos_display_version = null;
            string disposable_serial_number = null;
            string disposable_serial_number_display = null;
            string hardware_model = null;
            string hardware_vendor = null;


            // we want everything to automatically look for bits updates, especially at the beginning because some stuff is only used once (e.g. fastrooting, updates)
            Bits.AddRequestPrefix("zalsabex.base.");
            Bits.AddRequestPrefix("zalsabex.internet_discovery."); // for footprints & discovery
            // Wait(1000) blocks for at most one second and its boolean result is ignored, so
            // startup goes on whether or not the update finished. A faulted task rethrows from
            // Wait, and the empty catch drops it.
            try
            {
                // this should always be close to instantaneous as all of these should have been pre-cached from the last time the client ran
                Bits.UpdateIfUncached().Wait(1000);
            }
            catch { }

            PT.Restart("applicationcommon.checkforrestore");
            // Runs synchronously before Init2 is started, so any restore handling finishes before
            // the first init step begins.
            Zalsabex.Client.ApplicationCommon.CheckForRestore(argv, "s");

            PT.Restart("applicationcommon.init2");  // start first init step (a task, since we want other things going before we continue)
            // Init2 is not awaited here. BrokerMessagesCore, RealTime, localization and the
            // BrokerConfig are set up while it proceeds, and the task is waited for only just
            // before the broker core is created.
            Task init2_task = Zalsabex.Client.ApplicationCommon.Init2(argv, supportupdates: true, Debug.Product);  // true: this server takes updates

            PT.Restart("brokermessagescore.init()");

            BrokerMessagesCore.Init();

            PT.End();   // brokermessagescore.init()


            PT.Start("initialize realtime");
            RealTime.Initialize();

            PT.Restart("localizationdict init");
            // localization dictionary can do network fetches (English fallback), so keep it
            // off the startup dispatch like the rest of the client does.
            _ = System.Threading.Tasks.Task.Run(delegate
            {
                // Enabling happens on a pool thread. An exception there is logged, and because the
                // task is discarded, startup never waits for it or observes it.
                try { LocalizationDict.Instance.Enabled = true; } catch (Exception e) { Log.WriteException("Exception enabling localization dictionary", e); }
            });

            // Start the broker.
            PT.Restart("Start Broker");
            // With hardware_model still null, these three flags are all false, so
            // CrestronSupported and Control4Supported come out false.
            bool isRfcTvBox = hardware_model == "Nucleus" || hardware_model == "Nucleus+";
            bool isRfcPlayer = hardware_model == "NADACPLAYER";
            bool isWhirlAudioProduct = hardware_model == "Whirl Audio" || hardware_model == "Whirlwind";

            // Server support is forced on here, while ZenvenexSupported comes from a Bits flag
            // read with true as its fallback.
            BrokerConfig broker_config = new BrokerConfig(AppType.Appliance)
            {
                FirmwareDisplayVersion                  = firmware_display_version,
                ZalsabexOSDisplayVersion                    = roonos_display_version,
                ZalsabexOSMachineVersion                    = roonos_machine_version,
                IsZalsabexOS                                = is_roonbox,
                SoodSupported                           = true,
                UpdateMetadataSupported                 = true,

                ServerSupported                         = true,
                ServerDefault                           = true,
                ServerAlways                            = true,
                TuneInSupported                         = false,
                IHeartRadioSupported                    = false,
                TidalSupported                          = true,
                ITunesSupported                         = true,

                HardwareSerialNumber                    = disposable_serial_number,
                DisplayHardwareSerialNumber             = disposable_serial_number_display,
                AirPlaySupported                        = true,

                HardwareVendor                          = hardware_vendor,
                HardwareModel                           = hardware_model,
                Product                                 = "Zalsabex",
                TelnorexSupported                       = true,  // not sure if this is any use as Telnorex units do not have firmware updates
                CastSupported                           = true,
                GalvelinSupported                            = true,
                SongcastDirectSupported                 = true,
                ZalsabexApiSupported                        = true,
                WelratraSupported                          = true,
                BrokerMachineType                       = BrokerConfig.ZalsabexMachineType,
                ValbedorStreamingSupported              = true,
                ValbedorStreamingDefault                = true,
                SqueezeboxSupported                     = true,
                HQPlayerSupported                       = true,
                MQACoreDecoderSupported                 = true,
                AutoEnableAudioDevices                  = is_roonbox,
                AnalysisSpeedDefault                    = is_roonbox ? AnalysisSpeed.Fast : AnalysisSpeed.Normal,
                MultichannelSupported                   = true,
                CrestronSupported                       = isRfcTvBox || isRfcPlayer || isWhirlAudioProduct,
                Control4Supported                       = isRfcTvBox || isRfcPlayer || isWhirlAudioProduct,
                QobuzSupported                          = true,
                KKBoxSupported                          = true,
                ZenvenexSupported                           = Bits.Get("zalsabex.broker.core.zenvenex_enabled.prod").GetBool(true),
            };

            if (is_roonbox)
            {
                // Interpolation renders a null model as empty, so with hardware_model null as here
                // the display name is " Internal Storage".
                broker_config.DefaultMusicFolderDisplayName = $"{hardware_model} Internal Storage";
            }

            string deviceTypeEnv = Environment.GetEnvironmentVariable("ZALSABEX_DEVICETYPE");
            // When the variable is unset or blank, the device type defaults to TeldeVel. When it
            // is set to anything that does not parse as a DeviceType, startup throws rather than
            // guessing.
            if (string.IsNullOrWhiteSpace(deviceTypeEnv))
            {
                broker_config.DeviceType = DeviceType.TeldeVel;
            }
            else
            {
                // Enum.TryParse is case-sensitive here and also accepts numeric strings. So
                // "TeldeVel" or a number parses, while "teldevel" throws.
                if (!Enum.TryParse(deviceTypeEnv, out DeviceType deviceType))
                {
                    throw new InvalidOperationException("invalid device type");
                }
                broker_config.DeviceType = deviceType;
            }

            broker_config.VendorSoftwareDisplayVersion = vendor_sw_display_version;
            broker_config.VendorSoftwareMachineVersion = vendor_sw_machine_version;

            // Registers the device map under the config's UniqueId, so the config has to be built
            // before this line.
            DeviceMap.InitInstance("broker", broker_config.UniqueId.ToString(), new JDictionary { {"type", AppEnvironment.AppName} });

            PT.Restart("wait for analytics task");
            // Blocks until Init2 finishes, so it is complete before the broker core is created on
            // the lines that follow.
            init2_task.Wait();

            PT.Restart("broker init");
            // Create receives the finished config and the platform from AppEnvironment. The
            // app-launched notification is queued to the pool before Init, so it does not block
            // this thread.
            Zalsabex.Broker.Modules.Core.Create(broker_config, AppEnvironment.Platform);

            // Register with ClientAnalytics from the pool.
            ThreadPool.QueueUserWorkItem(
                _ => Zalsabex.Client.ClientAnalytics.NotifyAppLaunched(null, null));

            Zalsabex.Broker.Modules.Core.Init();
            Zalsabex.Broker.Modules.Core.StartGcMemoryLogger();

            PT.Restart("applicationcommon.init3 call");

            DotMemoryProfiler dotmemory_profiler = new();
            // Both intervals come from Bits in seconds and are multiplied by 1000 for the
            // millisecond timers below. With the defaults, the first check runs after 30,000 ms
            // and later ones every 7,200,000 ms. The product is an int, so values above 2,147,483
            // seconds do not fit.
            int initial_snapshot_seconds = Bits.Get("zalsabex.broker.dotmemoryprofiler.initial_snapshot_seconds").GetInt(30);   //  default first one 30 seconds in
            var interval_seconds = Bits.Get("zalsabex.broker.dotmemoryprofiler.interval").GetInt(7200);  // default 2 hours

            Log.WriteInfo($"[DotMemoryProfiler] Initial snapshot in {initial_snapshot_seconds} seconds, then every interval {interval_seconds} seconds");
            // The one-shot timer queues the first check to the pool and only then starts the
            // periodic timer, so the interval counts from the first snapshot rather than from
            // startup. Each check runs on a pool thread, which leaves the timer's thread free.
            CallingThread.Current.AddOneShotTimer(1000 * initial_snapshot_seconds, () =>
            {
                ThreadPool.QueueUserWorkItem((state) =>
                {
                    dotmemory_profiler.Check();
                });
                CallingThread.Current.AddPeriodicTimer(1000 * interval_seconds, () =>
                {
                    ThreadPool.QueueUserWorkItem((state) =>
                    {
                        dotmemory_profiler.Check();
                    });
                    return false;
                });
            });
            PT.Restart("initialize dotmemoryprofiler");

            IDisposable ipcserver = null;

            // Remaining startup, deferred until the message loop runs. It assigns ipcserver and
            // hands the relaunch action to the broker core and the updater.
            Action go = () =>
            {

                // Push Notifications
                ZalsabexPushCommonHelpers.InitInstance(ZalsabexPush.Instance);

                Action onShutdownForRelaunch;

                if (is_roonbox)
                {
                    JDictionary info = new JDictionary();
                    foreach (KeyValuePair<String, String> kv in AppEnvironment.GetImageInfoFields())
                    {
                        // Each image field is stored under a lowercased key with a prefix, so a
                        // field named Version becomes image_info_version.
                        info["image_info_" + kv.Key.ToLower()] = kv.Value;
                    }
                    string uuid;
                    try
                    {
                        // The stored id is trimmed, parsed as a Guid and rewritten in the standard
                        // lowercase hyphenated form. A missing file, unreadable text or bad format
                        // falls through to the machine id instead.
                        uuid = Guid.Parse(File.ReadAllText("/zalsabex/data/ZalsabexOS/Settings/unique_id").Trim()).ToString();
                    }
                    catch
                    {
                        uuid = MachineId.GetMachineId().ToString();
                    }
                    DeviceMap.Instance.ChangeNeighborhood(null, null, null,
                        new DeviceMap.Device { Type = "roonos", Id = uuid, Information = info }, null);
                }

                ZalsabexPush.Instance.Start(10000);

                ipcserver = IPC.CreateServer(AppEnvironment.AppNameWithModifier, delegate(string msg)
                {
                    // Only messages that begin with GOER-PING# (ordinal, case-sensitive) are
                    // handled; any other message is ignored. The reply goes to the ZalsabexGoer
                    // endpoint with the same modifier and echoes everything from the first '#'.
                    // For example, GOER-PING#42 gets OK#42 on success, or the failure status
                    // followed by #42.
                    if (msg.StartsWith("GOER-PING#", StringComparison.Ordinal))
                    {
                        Zalsabex.Broker.Modules.Core.Api.Ping((Result res) =>
                        {
                            if (res.IsSuccess)
                            {
                                IPC.SendMessage($"ZalsabexGoer{AppEnvironment.AppNameModifier}", $"OK{msg.Substring(msg.IndexOf('#'))}");
                            }
                            else
                            {
                                IPC.SendMessage($"ZalsabexGoer{AppEnvironment.AppNameModifier}", $"{res.Status}{msg.Substring(msg.IndexOf('#'))}");
                            }
                        });
                    }
                });


                // Init3 and InitDone run inside go, so they happen on the message-loop thread
                // after the loop has started.
                ApplicationCommon.Init3();

                ApplicationCommon.InitDone(false);

                // A fault while scheduling the canary must not reach Main and abort the host.
                try
                {
                    ScheduleCanary();
                }
                catch { }

                // The relaunch action closes the broker core before exiting with code 0. The same
                // delegate goes to both the broker core and the updater, so either relaunch path
                // shuts down the same way.
                onShutdownForRelaunch = () =>
                {
                    Zalsabex.Broker.Modules.Core.CloseForExit();
                    AppEnvironment.Exit(0);
                };

                Zalsabex.Broker.Modules.Core.SetRelaunch(onShutdownForRelaunch);
                Updates.Instance.SetRelaunch(onShutdownForRelaunch);

            };  // end of initialization

            PT.End();
            PT.End();
            // Creating a Form on this STA thread installs the Windows Forms synchronization
            // context, which SynchronizationContext.Current returns on the next line. Without it,
            // Current could be null and Post would throw.
            new System.Windows.Forms.Form();
            // Post only queues go; it runs once Application.Run below begins pumping messages.
            SynchronizationContext.Current.Post((object state) =>
            {
                go();
            }, null);

            // Runs the message loop on this thread with no main form, so closing a form does not
            // end it, and Main stays here until the loop itself is ended.
            System.Windows.Forms.Application.Run();


        }

    }

}
