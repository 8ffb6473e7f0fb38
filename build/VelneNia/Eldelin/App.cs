/*
 * Runs a tray-resident supervisor that keeps the TeldeVel.exe child running and restarts it
 * whenever it exits. Main reports errors through Sentry, takes the Goer app lock, sets up the
 * tray, and then runs the WinForms message loop. Init starts two background threads. The goer
 * thread launches the child, waits for it to exit, applies any pending "_new" executables, and
 * loops. The pinger thread sends numbered IPC pings every few seconds and kills an unresponsive
 * child. Ping replies arrive through ev_ipc_command into a queue and an event, and _plock guards
 * both of these and the shared child handle _p. Worker threads change the tray status only through
 * InvokeOnMainThread.
 */
using Base;
using Zalsabex.AppLock;
using Zalsabex.DebugUtils;
using Zalsabex.Exceptions;
using Zalsabex.IPC;
using Zalsabex.Restart;
using Sentry;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using PT = Zalsabex.PerformanceTimer.G;
using Process = System.Diagnostics.Process;

namespace Eldelin
{
    public class App
    {
        /// <summary>
        /// Sleep between watchdog rounds; pinger waits this long after every round, including
        /// rounds where no child exists.
        /// </summary>
        const int PING_SECONDS = 5;
        /// <summary>
        /// Upper bound on how long ping() waits for the matching reply after a successful send.
        /// </summary>
        const int PING_RESPONSE_TIMEOUT_SECONDS = 5;
        const int RESTART_DELAY_SECONDS = 2;

        /// <summary>
        /// The TeldeVel child currently being supervised, or null between runs; it is created,
        /// cleared and killed under _plock because goer, pinger, the IPC callback and the quit
        /// actions all reach it.
        /// </summary>
        ChildProcess _p;
        /// <summary>
        /// Goer app lock obtained in Main and kept in a static field for the life of the process.
        /// </summary>
        static MultiProcessLock _applock;
        /// <summary>
        /// Set by the constructor to the single App built in Main.
        /// </summary>
        public static App Instance;
        string[] _argv;
        /// <summary>
        /// Misses must be consecutive, because any answered ping resets the count. When the send
        /// itself fails, four rounds take about 4 × 5 s = 20 s. When pings are sent but unanswered,
        /// each round also waits about 5 s for a reply, so the total approaches 40 s.
        /// </summary>
        const int MAX_MISSED_PINGS = 4;  // watchdog: kill child after N missed pings (~20s)

        /// <summary>
        /// STAThread is required for the WinForms tray, form and message loop that this thread
        /// runs.
        /// </summary>
        [STAThread]
        public static void Main( string[] argv )
        {
            UnhandledExceptionManager.EnsureInitialized();

            try
            {
                // The whole Sentry setup sits inside one try, so a failure here only loses error
                // reporting. The before-send hook stamps every outgoing event with app, platform
                // and OS tags.
                SentrySdk.Init(options =>
                {
                    options.Dsn = "https://SENTRY_PUBLIC_KEY@monitoring.example/0";
                    options.AutoSessionTracking = false;
                    options.IsGlobalModeEnabled = true;
                    // The environment tag comes from Utils.IsDevEnvironment and is set once at
                    // init.
                    options.Environment = Utils.IsDevEnvironment ? "development" : "production";
                    options.Release = "velnenia-goer";
                    options.SetBeforeSend((e, _) =>
                    {
                        e.SetTag("app", "VelneNiaGoer");
                        e.SetTag("component", "goer");
                        e.SetTag("platform", Utils.Platform ?? "unknown");
                        e.SetTag("os_version", Utils.OSVersion ?? "unknown");
                        // Lower-cased so the tag reads "true" or "false" rather than "True" or
                        // "False".
                        e.SetTag("is_64_bit", Environment.Is64BitProcess.ToString().ToLower());
                        try
                        {
                            // This lookup has its own try, so a failure drops only the machine_id
                            // tag and the event is still returned and sent.
                            e.SetTag("machine_id", MachineId.GetMachineId().ToString());
                        }
                        catch { }
                        return e;
                    });
                });

                // Catch exceptions on unobserved Tasks — a common source
                // of silent crashes in async code
                TaskScheduler.UnobservedTaskException += (sender, e) =>
                {
                    // Capture failures are swallowed so the handler itself never throws.
                    try { SentrySdk.CaptureException(e.Exception); }
                    catch { }
                };
            }
            catch
            {
                // Sentry init failed — the app must still start
            }

            // Runs before Debug.InitAsync, which is handed Utils.AppName.
            Utils.SetApplicationName("ZalsabexGoer","VelneNia");

            // The first attempt does not exit on failure. If it fails, RAATServer processes are
            // killed and GetAppLockOrExit makes a second attempt.
            var applockResult = AppLock.GetAppLock(AppLockType.Goer);

            if (!applockResult.IsSuccess)
            {
                // kill existing RAATServer processes, because:
                // - their intended purpose is to attach themselves to a ZalsabexGoer instance
                // - a RAATServer process can hold the applock if it loses communication with a ZalsabexGoer process
                Log.WriteDebug("failed to get applock, killing existing RAATServer processes and retrying");
                foreach (var proc in Process.GetProcessesByName("RAATServer"))
                {
                    try
                    {
                        // Each kill is tried on its own, so a process that has already exited or
                        // cannot be killed does not stop the rest.
                        proc.Kill();
                    }
                    catch
                    {
                    }
                }

                _applock = AppLock.GetAppLockOrExit(AppLockType.Goer);
            }
            else
            {
                _applock = applockResult.Value;
            }

            // Started without awaiting; startup carries on at once.
            Debug.InitAsync( Utils.AppName );

            // PT.Start and PT.End time the reaper setup and DebugBits.Init together.
            PT.Start("process reaper");
            // Assigned before goer creates any ChildProcess, since every child it starts sets
            // EnableProcessReaper.
            ChildProcess.ProcessReaper = new StandaloneProcessReaper();
            
            DebugBits.Init();
            PT.End();
            // Static setup runs first. The App constructor then builds the tray, and GuiSystemRun
            // starts the worker threads and blocks in the message loop.
            GuiSystemInit();
            GuiSystemRun(new App(argv), argv);
        }

        /// <summary>
        /// Guards _p and _pingmsgs, which are touched by the goer and pinger threads, the IPC
        /// callback and the quit actions.
        /// </summary>
        object _plock = new object();
        /// <summary>
        /// Auto-reset, so each Set from the IPC callback wakes one WaitOne in ping() and then
        /// clears itself.
        /// </summary>
        AutoResetEvent _are = new AutoResetEvent(false);
        /// <summary>
        /// Every IPC message except QUIT lands here and is treated by ping() as a possible reply.
        /// </summary>
        Queue<string> _pingmsgs = new Queue<string>();

        /// <summary>
        /// The constructor only records argv and builds the GUI; threads are started later by Init.
        /// </summary>
        public App( string[] argv )
        {
            _argv = argv;
            Instance = this;
            GuiInit();
        }

        /// <summary>
        /// The IPC server is created before the pinger thread starts, so replies to the first ping
        /// have somewhere to arrive. Both worker threads are background threads, so they do not
        /// keep the process alive.
        /// </summary>
        void Init()
        {
            Log.WriteInfo("ZalsabexGoer: init pid={0} argv=[{1}]", _pid, string.Join(" ", _argv ?? Array.Empty<string>()));
            AppDomain.CurrentDomain.ProcessExit += (_, __) =>
            {
                Log.WriteInfo("ZalsabexGoer: ProcessExit — managed shutdown (pid={0})", _pid);
            };
            InitPing();

            var th = new Thread(goer);
            th.IsBackground = true;
            th.Start();

            var thPinger = new Thread(pinger);
            thPinger.IsBackground = true;
            thPinger.Start();
        }

        /// <summary>
        /// Runs forever on a background thread. It pings only while _p is non-null and counts
        /// consecutive misses. It reports "Not responding" on each miss and "Running" on each
        /// answered ping. After MAX_MISSED_PINGS misses in a row it kills the child, which makes
        /// goer's WaitForExit return and its loop relaunch.
        /// </summary>
        void pinger()
        {
            int missedCount = 0;
            while (true)
            {
                bool hasProcess;
                lock (_plock)
                    hasProcess = _p != null;

                if (hasProcess)
                {
                    // Example: misses go 1, 2, 3, 4. On the fourth miss the child is killed and
                    // the count returns to 0, while a reply after the second miss resets it to 0
                    // straight away.
                    if (!ping())
                    {
                        // no response to the ping
                        ++missedCount;
                        Log.WriteWarning("ZalsabexGoer: watchdog ping miss {0}/{1} (last seq={2})", missedCount, MAX_MISSED_PINGS, _pingseq);
                        InvokeOnMainThread(() => { SetStatus("Not responding"); });

                        if (missedCount >= MAX_MISSED_PINGS)
                        {
                            Log.WriteCritical(
                                "ZalsabexGoer: killing child after {0} missed pings (last seq={1}, ping_interval={2}s, response_timeout={3}s)",
                                missedCount, _pingseq, PING_SECONDS, PING_RESPONSE_TIMEOUT_SECONDS);
                            // Killing here wakes the goer thread, which is blocked in
                            // _p.WaitForExit.
                            if (_p != null)
                            {
                                try { _p.Kill(); }
                                catch (Exception ex) { Log.WriteError("ZalsabexGoer: child Kill() threw: {0}", ex.Message); }
                            }
                            // The count is reset so the relaunched child starts with a clean
                            // count.
                            missedCount = 0;
                        }
                    }
                    else
                    {
                        if (missedCount > 0)
                            Log.WriteInfo("ZalsabexGoer: watchdog recovered after {0} missed pings", missedCount);
                        InvokeOnMainThread(() => { SetStatus("Running"); });
                        missedCount = 0;
                    }
                }

                Thread.Sleep(PING_SECONDS * 1000);
            }
        }

        /// <summary>
        /// Callback from the IPC server created in InitPing. QUIT shuts everything down at once;
        /// any other message is queued, and _are is signalled while the lock is still held.
        /// </summary>
        void ev_ipc_command( string message )
        {
            if (message == "QUIT")
            {
                ActionQuit();
                return;
            }

            lock (_plock)
            {
                _pingmsgs.Enqueue(message);
                _are.Set();
            }
        }

        /// <summary>
        /// Increments once per ping. Only a reply carrying the current number counts, so late
        /// answers to earlier pings are discarded.
        /// </summary>
        long _pingseq;
        IDisposable _ipc;

        /// <summary>
        /// Sends "GOER-PING#n" and waits for a queued message whose text after the first '#' equals
        /// n. For example, after sending "GOER-PING#7", a queued reply ending "#6" is dropped and
        /// one ending "#7" returns true. The method returns false when the send fails or the time
        /// budget runs out.
        /// </summary>
        bool ping()
        {
            string mypingmsg = "GOER-PING#" + (++_pingseq).ToString();

            if (SendPing(mypingmsg))
            {
                // The budget starts at 5000 ms. Each pass subtracts the time actually spent
                // waiting, and the loop step subtracts another 100. If the first wake comes after
                // 300 ms, 4700 ms are left after the wait and 4600 ms for the next pass.
                for (int imSec = PING_RESPONSE_TIMEOUT_SECONDS * 1000; imSec > 0;imSec -= 100)
                {
                    var sw = new Stopwatch();
                    sw.Start();
                    // Returns on a signal or on timeout, and the queue is drained in both cases.
                    _are.WaitOne(imSec); // ping response signal or timeout
                    imSec-=(int)sw.ElapsedMilliseconds;
                    try
                    {
                        lock (_plock)
                        {
                            // The whole queue is emptied, so messages that do not match are thrown
                            // away rather than kept for later pings.
                            while ( _pingmsgs.Count != 0 )
                            {
                                string pingmsg = _pingmsgs.Dequeue();
                                // If a message has no '#', IndexOf gives -1 and Substring(0)
                                // compares the whole message.
                                int seqPos = pingmsg.IndexOf("#", StringComparison.Ordinal);
                                string pingseq = pingmsg.Substring(seqPos+1);
                                if ( pingseq == _pingseq.ToString())
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    catch ( Exception )
                    {
                    }
                    // Short pause before the next pass; the loop's step already accounts for it.
                    Thread.Sleep(100);
                }
            }

            return false;
        }

        /// <summary>
        /// Body of the goer thread. It checks for updates once before any launch, starts the
        /// one-time Zalsabex restart check, and then loops. Each pass creates a child, runs it to
        /// exit, cleans up, checks for updates again, posts a status, and pauses 2 s.
        /// </summary>
        void goer()
        {
            // Pending "_new" executables are swapped in before the first launch, and the process
            // restarts itself so the new binaries run.
            if (UpdateExists())
            {
                ActionQuitForRelaunch();
                return;
            }
            // Runs once per process start, in parallel with the supervision loop.
            new Thread(RestartZalsabexIfNeeded) { IsBackground = true }.Start();

            for (;;)
            {
                InvokeOnMainThread(() =>
                {
                    SetStatus("Initializing");
                });

                // Created under the lock because pinger and the quit actions read _p.
                lock (_plock)
                    _p = new ChildProcess();

                // Stays -1 when the start throws, so the status shown afterwards is "Error".
                int exitcode = -1;
                try
                {
                    string path = FindAppliance();
                    if (path == null)
                    {
                        InvokeOnMainThread(() => { SetStatus("Corrupt Build"); });
                        Thread.Sleep(2000);
                        continue;
                    }
                    _p.StartInfo.FileName = path;
                    _p.StartInfo.EnableProcessReaper = true;
                    // Example: argv ["-a", "b"] with the empty extra args gives "-a b " before
                    // Trim and "-a b" after it.
                    _p.StartInfo.Arguments = (string.Join(" ", _argv) + " " + GetExtraArgs()).Trim();
                    _p.StartInfo.UseShellExecute = false;
                    _p.StartInfo.CreateNoWindow = true;
                    Log.WriteDebug("VelneNia, before attempting to start TeldeVel binary at path: {0}", path);

                    var startTime = DateTime.UtcNow;
                    _p.Start();
                    Log.WriteDebug("VelneNia, after starting TeldeVel");
                    InvokeOnMainThread(() => { SetStatus("Started"); });

                    // Blocks this thread until the child exits, whether it exits on its own or is
                    // killed by pinger, ActionQuit or the update kill.
                    _p.WaitForExit();
                    exitcode = _p.ExitCode;
                    var lifeSeconds = (int)(DateTime.UtcNow - startTime).TotalSeconds;
                    Log.WriteInfo("ZalsabexGoer: child exited code={0} ({1}) after {2}s of life", exitcode, ExitCodes.Classify(exitcode), lifeSeconds);
                }
                catch (Exception ex)
                {
                    Log.WriteException("Caught exception starting TeldeVel: ", ex);
                    // Reporting failures are ignored so the loop always reaches cleanup.
                    try { SentrySdk.CaptureException(ex); }
                    catch { }
                }

                // The kill covers the exception path, where the child may still be running.
                // Setting _p to null stops pinger from pinging a dead process.
                lock (_plock)
                {
                    if (_p != null)
                    {
                        try { _p.Kill(); }
                        catch { }
                        try { _p.Dispose(); }
                        catch { }
                        _p = null;
                    }
                }

                // An update delivered while the child ran is applied here; ActionQuitForRelaunch
                // ends with Utils.Exit(0).
                if (UpdateExists())
                {
                    ActionQuitForRelaunch();
                }

                // Exit code 0 shows "Not running"; any other value, including the -1 left by a
                // failed start, shows "Error".
                if (exitcode == 0)
                {
                    InvokeOnMainThread(() => { SetStatus("Not running"); });
                }
                else
                {
                    InvokeOnMainThread(() => { SetStatus("Error"); });
                }

                // Two-second pause before the next launch, during which the last status stays
                // visible.
                Thread.Sleep(2000);
            }
        }

        /// <summary>
        /// Walks every running process named "Zalsabex". For the first one that
        /// ZalsabexRestartNeeded accepts, it kills that process and waits for it to exit. It then
        /// polls briefly for the Zalsabex lock and calls ActionOpenZalsabex.
        /// </summary>
        void RestartZalsabexIfNeeded()
        {
            Log.WriteDebug("RestartZalsabexIfNeeded 1");
            foreach (var roonprocesscheck in Process.GetProcessesByName("Zalsabex"))
            {
                Log.WriteDebug("RestartZalsabexIfNeeded 2, name: {0}, id: {1}", roonprocesscheck.ProcessName, roonprocesscheck.Id);

                try
                {
                    // After the first matching Zalsabex process is restarted, the loop stops, so at
                    // most one instance is restarted per run.
                    if (ZalsabexRestartNeeded(roonprocesscheck))
                    {
                        Log.WriteDebug("RestartZalsabexIfNeeded, killing Zalsabex and restarting");
                        roonprocesscheck.Kill();
                        // The exit is awaited so the lock test below sees the process gone.
                        if (!roonprocesscheck.HasExited)
                        {
                            roonprocesscheck.WaitForExit();
                        }

                        if (!AppLock.TestAppLock(AppLockType.Zalsabex))
                        {
                            Log.WriteDebug("RestartZalsabexIfNeeded, Zalsabex process has been killed but we still couldn't get the Zalsabex app lock, waiting for it to be available before trying to restart Zalsabex");

                            // Up to 19 checks 100 ms apart (about 2 s); ActionOpenZalsabex is
                            // called afterwards whether or not the lock became free.
                            var retryCount = 20;
                            while(--retryCount != 0)
                            {
                                if (AppLock.TestAppLock(AppLockType.Zalsabex))
                                {
                                    Log.WriteDebug("RestartZalsabexIfNeeded, got Zalsabex applock, trying to restart it now");
                                    break;
                                }
                                else
                                {
                                    Log.WriteDebug("RestartZalsabexIfNeeded, did not get Zalsabex applock, remaining attempts: {0}", retryCount);
                                }
                                Thread.Sleep(100);
                            }
                        }

                        // ActionOpenZalsabex tests the lock again: if it is still held, a SHOW
                        // message is sent, and otherwise the executable found by FindRemote is
                        // started.
                        ActionOpenZalsabex();

                        break;
                    }
                }
                catch (Exception ex)
                {
                    // An exception for one process is logged, and the loop moves on to the next
                    // process.
                    Log.WriteWarning("got exception trying to forcefully restart Zalsabex: {0}", ex);
                }
            }
        }

        /// <summary>
        /// Called from the tray Quit item and from an IPC "QUIT", the latter on the IPC callback's
        /// thread. It kills the child, decides whether to stop Zalsabex too, removes the tray icon,
        /// and exits with code 0.
        /// </summary>
        public void ActionQuit()
        {
            lock (_plock)
            {
                if (_p != null)
                {
                    try { _p.Kill(); }
                    catch { }
                }
            }

            // If Zalsabex is connected to nothing but us, also shut it down.
            var roondir = Utils.GetLocalApplicationDataDirectory("Zalsabex", "Zalsabex" + Utils.AppNameModifier);
            var velneniadir = Utils.GetLocalApplicationDataDirectory("VelneNia", "VelneNia" + Utils.AppNameModifier);
            // The client's last broker choice and this server's unique id are read from the two
            // registry databases under local application data.
            var roonbrokerid = new EldelinRegistry(Path.Combine(roondir, "Database", "Registry"), "Client", "brokerchoice_lastchoice").String;
            var mybrokerid = new EldelinRegistry(Path.Combine(velneniadir, "Database", "Registry"), "Core", "uniqueid").String;
            Log.WriteInfo("Zalsabex is connected to broker " + roonbrokerid + " at roondir " + roondir);
            Log.WriteInfo("Local VelneNia has an brokerid of " + mybrokerid + " at serverdir " + velneniadir);
            
            // Zalsabex is only told to quit when its chosen broker is local or is this server's own
            // id, so a Zalsabex attached to another server keeps running.
            if ( roonbrokerid == "LOCAL" || roonbrokerid == mybrokerid )
            {
                Log.WriteInfo("Sending QUIT to Zalsabex");
                // The same "Zalsabex-main-host" plus modifier endpoint also receives SHOW and
                // RELAUNCH.
                IPC.SendMessage("Zalsabex-main-host" + Utils.AppNameModifier, "QUIT");
            }

            // Disposing the NotifyIcon removes the tray icon before the process exits.
            GuiQuit();
            Utils.Exit(0);
        }

        /// <summary>
        /// Reached from the tray "Open Zalsabex" item and from RestartZalsabexIfNeeded.
        /// </summary>
        public void ActionOpenZalsabex()
        {
            Log.WriteWarning("ActionOpenZalsabex()");
            // A failed lock test means Zalsabex is already running and holds its lock, so it is
            // asked over IPC to show itself instead of being started again.
            if (!Zalsabex.AppLock.AppLock.TestAppLock(Zalsabex.AppLock.AppLockType.Zalsabex))
            {
                Log.WriteWarning("ActionOpenZalsabex(), inside ipc block");
                IPC.SendMessage("Zalsabex-main-host" + Utils.AppNameModifier, "SHOW");
            }
            else
            {
                var path = FindRemote();
                Log.WriteWarning("ActionOpenZalsabex(), path: {0}", path);

                // FindRemote returns null when no Zalsabex.exe is found, and then nothing is
                // started.
                if (path == null)
                    return;

                // start away!
                try
                {
                    var _p = new Process();
                    _p.StartInfo.FileName = path;
                    // Uses this process's CommandLine.Args rather than the argv kept in _argv.
                    _p.StartInfo.Arguments = string.Join(" ", CommandLine.Args);
                    _p.StartInfo.UseShellExecute = false;
                    _p.StartInfo.CreateNoWindow = true;
                    // The started process is neither awaited nor tracked; only start failures are
                    // logged.
                    _p.Start();
                    Log.WriteDebug("Started Zalsabex at path " + path);
                }
                catch (Exception ex)
                {
                    Log.WriteDebug("Failed to start Zalsabex at path " + path);
                    Log.WriteError(ex.ToString());
                }
            }
        }

        /// <summary>
        /// Runs on the goer thread once UpdateExists has swapped files. It kills the child, tells
        /// Zalsabex RELAUNCH, removes the tray icon, schedules its own restart and exits.
        /// </summary>
        void ActionQuitForRelaunch()
        {
            lock (_plock)
            {
                if (_p != null)
                {
                    try { _p.Kill(); }
                    catch { }
                }
            }
            // RELAUNCH is sent so Zalsabex can react to the update before this process restarts
            // itself.
            IPC.SendMessage("Zalsabex-main-host" + Utils.AppNameModifier, "RELAUNCH");
            GuiQuit();
            // The restarted instance receives an empty argument list, not the current argv.
            Restart.RestartAppAfterShutdown(Array.Empty<string>());
            Utils.Exit(0);
        }

        /// <summary>
        /// Changes a WinForms menu item, so worker threads reach it only through
        /// InvokeOnMainThread.
        /// </summary>
        public void SetStatus( string msg )
        {
            _statusitem.Text = $"VelneNia Status: {msg}";
        }

        /// <summary>
        /// Tries three candidates in order: TeldeVel.exe beside this exe; the same relative folder
        /// in the source tree with Client/Server mapped to Client/Appliance, when SourceRoot is
        /// set; and a relative debug build path. The last candidate is returned whether or not it
        /// exists.
        /// </summary>
        string FindAppliance()
        {
            var path = Path.Combine(Path.GetDirectoryName(Utils.ApplicationStartupExePath),"TeldeVel.exe");
            Log.WriteDebug("VelneNia, looking for TeldeVel, trying: {0}", path);
            if (!File.Exists(path) && Utils.SourceRoot != null)
            {
                // Example: SourceRoot "C:/src" and exe "C:/src/Client/Server/bin/VelneNia.exe"
                // give "Client/Server/bin/VelneNia.exe". That becomes
                // "Client/Appliance/bin/VelneNia.exe", and the result is
                // "C:/src/Client/Appliance/bin/TeldeVel.exe".
                var path2 = Utils.ApplicationStartupExePath.Substring( Utils.SourceRoot.Length+1 );
                path2 = path2.Replace("Client/Server","Client/Appliance");
                path = Path.Combine(Utils.SourceRoot, Path.GetDirectoryName(path2), "TeldeVel.exe");
            }
            Log.WriteDebug("VelneNia, looking for TeldeVel, trying: {0}", path);
            if (!File.Exists(path))
            {
                // Resolved relative to the startup directory, three levels up and into
                // Appliance/bin/debug.
                path = Path.Combine(Utils.ApplicationStartupPath,"../../../Appliance/bin/debug/TeldeVel.exe");
            }
            Log.WriteDebug("VelneNia, looking for TeldeVel, trying: {0}", path);
            return path;
        }

        /// <summary>
        /// Returns the path of Zalsabex.exe under local application data or, when SourceRoot is
        /// set, the sibling Client/Zalsabex folder. It returns null when neither exists. A file
        /// with the same name plus "_new" is preferred whenever it exists.
        /// </summary>
        string FindRemote()
        {
            // normal case, cannot change
            var path = Path.Combine(Utils.GetLocalApplicationDataDirectory("", "Zalsabex"), "Application", "Zalsabex.exe");

            // shortcut for our dev environment - saves having to start Zalsabex manually
            if (!File.Exists(path) && Utils.SourceRoot != null)
            {
                var path2 = Utils.ApplicationStartupExePath.Substring(Utils.SourceRoot.Length+1);
                path2 = path2.Replace("Client/Server","Client/Zalsabex");
                path = Path.Combine(Utils.SourceRoot, Path.GetDirectoryName(path2), "Zalsabex.exe");
            }
            if (!File.Exists(path))
            {
                path = null;
            }
            if (File.Exists(path+"_new"))
            {
                path += "_new";
            }
            return path;
        }

        /// <summary>
        /// Always empty, so the child's arguments are just this process's argv.
        /// </summary>
        string GetExtraArgs()
        {
            return "";
        }

        /// <summary>
        /// Applies the same three-step swap for VelneNia, TeldeVel and RAATServer whenever
        /// "&lt;exe&gt;_new" exists: delete "&lt;exe&gt;_old", rename "&lt;exe&gt;" to
        /// "&lt;exe&gt;_old", and rename "&lt;exe&gt;_new" to "&lt;exe&gt;". Each step's failure is
        /// logged and the next step is still tried. The method returns true if any "_new" file was
        /// seen, even when some moves failed.
        /// </summary>
        bool UpdateExists()
        {
            bool updated = false;
            {
                // Update VelneNia executable

                var velneniapath = Utils.ApplicationStartupExePath;
                if (File.Exists(velneniapath + "_new"))
                {
                    Log.WriteTrace("File exists: " + velneniapath + "_new");
                    try
                    {
                        // Make a "_old" version of our startup path that we can revert to if something goes wrong
                        Log.WriteTrace("Deleting " + velneniapath + "_old");
                        // The old backup is deleted first because File.Move throws when the
                        // destination already exists.
                        File.Delete(velneniapath + "_old");
                    }
                    catch (Exception e)
                    {
                        Log.WriteWarning("Failed to delete " + velneniapath + "_old : " + e.Message);
                    }
                    try
                    {
                        Log.WriteTrace("Moving velneniapath to _old");
                        File.Move(velneniapath, velneniapath + "_old");
                    }
                    catch (Exception e)
                    {
                        Log.WriteWarning("Failed to move velneniapath to _old : " + e.Message);
                    }
                    try
                    {
                        // Use our new version as the next startup
                        Log.WriteTrace("Moving _new to velneniapath");
                        File.Move(velneniapath + "_new", velneniapath);
                    }
                    catch (Exception e)
                    {
                        Log.WriteWarning("Failed to move _new to velneniapath : " + e.Message);
                    }
                    updated = true;
                }
            }
            {
                // Update TeldeVel executable

                var teldevelpath = Path.Combine(Path.GetDirectoryName(Utils.ApplicationStartupExePath),
                                                     "TeldeVel.exe");
                if (File.Exists(teldevelpath + "_new"))
                {
                    Log.WriteTrace("File exists: " + teldevelpath + "_new");
                    // Appliance might be running, kill it off so we can update its excutable
                    foreach (var proc in Process.GetProcessesByName("TeldeVel"))
                    {
                        try
                        {
                            proc.Kill();
                        }
                            // ReSharper disable EmptyGeneralCatchClause
                        catch
                        // ReSharper restore EmptyGeneralCatchClause
                        {
                        }
                    }
                    try
                    {
                        // Make a "_old" version of our startup path that we can revert to if something goes wrong

                        Log.WriteTrace("Deleting " + teldevelpath + "_old");
                        File.Delete(teldevelpath + "_old");
                    }
                    catch (Exception e)
                    {
                        Log.WriteWarning("Failed to delete " + teldevelpath + "_old : " + e.Message);
                    }
                    try
                    {
                        Log.WriteTrace("Moving teldevelpath to _old");
                        File.Move(teldevelpath, teldevelpath + "_old");
                    }
                    catch (Exception e)
                    {
                        Log.WriteWarning("Failed to move teldevelpath to _old : " + e.Message);
                    }
                    try
                    {
                        Log.WriteTrace("Moving _new to teldevelpath");
                        File.Move(teldevelpath + "_new", teldevelpath);
                    }
                    catch (Exception e)
                    {
                        Log.WriteWarning("Failed to move _new to teldevelpath : " + e.Message);
                    }
                    updated = true;
                }
            }
            {
                // Update RAATServer executable

                var raatserverpath = Path.Combine(Path.GetDirectoryName(Utils.ApplicationStartupExePath), "RAATServer.exe");
                if (File.Exists(raatserverpath + "_new"))
                {
                    Log.WriteTrace("File exists: " + raatserverpath + "_new");
                    // RAATServer might be running, kill it off so we can update its excutable
                    foreach (var proc in Process.GetProcessesByName("RAATServer"))
                    {
                        try
                        {
                            proc.Kill();
                        }
                            // ReSharper disable EmptyGeneralCatchClause
                        catch
                        // ReSharper restore EmptyGeneralCatchClause
                        {
                        }
                    }
                    try
                    {
                        // Make a "_old" version of our startup path that we can revert to if something goes wrong
                        Log.WriteTrace("Deleting " + raatserverpath + "_old");
                        File.Delete(raatserverpath + "_old");
                    }
                    catch (Exception e)
                    {
                        Log.WriteWarning("Failed to delete " + raatserverpath + "_old : " + e.Message);
                    }
                    try
                    {
                        Log.WriteTrace("Moving raatserverpath to _old");
                        File.Move(raatserverpath, raatserverpath + "_old");
                        Log.WriteTrace("Successfully moved raatserverpath to _old");
                    }
                    catch (Exception e)
                    {
                        Log.WriteWarning("Failed to move raatserverpath to _old : " + e.Message);
                    }
                    try
                    {
                        // Use our new version as the next startup
                        Log.WriteTrace("Moving _new to raatserverpath");
                        File.Move(raatserverpath + "_new", raatserverpath);
                    }
                    catch (Exception e)
                    {
                        Log.WriteWarning("Failed to move _new to raatserverpath : " + e.Message);
                    }
                    updated = true;
                }
            }

            return updated;
        }

        /// <summary>
        /// Returns true only when three conditions hold. The Zalsabex lock test must succeed.
        /// FindRemote's path must start with the running process's exe path, for example running
        /// ".../Zalsabex.exe" with FindRemote ".../Zalsabex.exe_new". And some file ending in
        /// "_new" must exist in that folder. Any exception is logged and yields false.
        /// </summary>
        bool ZalsabexRestartNeeded(Process roonprocess)
        {
            try
            {
                if (!AppLock.TestAppLock(AppLockType.Zalsabex))
                {
                    Log.WriteDebug("ZalsabexRestartNeeded, could not get Zalsabex app lock, Zalsabex may be copying update files into place, leaving it alone");
                    return false;
                }

                // A null main module makes StartsWith below throw, and the catch turns that into
                // false.
                var runningZalsabexPath = roonprocess.MainModule?.FileName;
                var roonpath = FindRemote();
                Log.WriteDebug("ZalsabexRestartNeeded, roonpath: {0}, FindRemote path: {1}", runningZalsabexPath, roonpath);

                if (roonpath is not null && roonpath.StartsWith(runningZalsabexPath, StringComparison.Ordinal))
                {
                    // Any file ending in "_new" next to the running Zalsabex, not just
                    // Zalsabex.exe_new, triggers a restart.
                    var directoryFiles = Directory.GetFiles(Path.GetDirectoryName(runningZalsabexPath));
                    foreach (var path in directoryFiles)
                    {
                        if (path.EndsWith("_new", StringComparison.Ordinal))
                        {
                            Log.WriteDebug("ZalsabexRestartNeeded, found _new file at path: {0}", path);
                            return true;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.WriteDebug("ZalsabexRestartNeeded, exception: {0}", e);
            }
            return false;
        }

        /// <summary>
        /// Captured once when the type is initialised and used only in log lines.
        /// </summary>
        static readonly int _pid = System.Diagnostics.Process.GetCurrentProcess().Id;

        /// <summary>
        /// The handle is kept in _ipc. Messages sent to this name reach ev_ipc_command, which is
        /// where ping replies and QUIT arrive.
        /// </summary>
        void InitPing()
        {
            _ipc = IPC.CreateServer(Utils.AppNameWithModifier, ev_ipc_command);
        }

        /// <summary>
        /// A false result makes ping() fail at once, without waiting for a reply.
        /// </summary>
        bool SendPing( string msg )
        {
            return IPC.SendMessage("VelneNia" + Utils.AppNameModifier, msg);
        }

        #region Win32GUI

        /// <summary>
        /// Never shown. CreateHandle is called in the constructor because BeginInvoke needs a
        /// window handle before it can post work to the UI thread.
        /// </summary>
        public class MyForm : Form {
            public MyForm()
            {
                CreateHandle();
            }
        }


        MyForm _win;
        NotifyIcon _systrayicon;
        ContextMenuStrip _systraymenu;
        ToolStripMenuItem _statusitem;
        ToolStripMenuItem _launchitem;
        /// <summary>
        /// Backed by the "VelneNia" value under the current user's Run key. The getter returns true
        /// only when that value equals the current exe path exactly, and any exception, such as a
        /// missing key, reads as false.
        /// </summary>
        public static bool LaunchAtLogin 
        {
            [SupportedOSPlatform("windows")]
            get {

                string velneniapath = Utils.ApplicationStartupExePath;
                try
                {
                    return (string)Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run").GetValue("VelneNia") == velneniapath;
                }
                catch { };
                return false;
            }
            [SupportedOSPlatform("windows")]
            set {

                string velneniapath = Utils.ApplicationStartupExePath;
                // True writes the current exe path. False deletes the value, and a missing value
                // is not an error. Failures go only to the console.
                if ( value )
                {
                    try
                    {
                        Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true).SetValue( "VelneNia", velneniapath );
                        return;
                    }
                    catch ( Exception e)
                    {
                        Console.WriteLine(e.ToString());
                    }
                }
                else
                {   
                    try
                    {
                        Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Run", true).DeleteValue("VelneNia", false);
                        return;
                    }
                    catch ( Exception e)
                    {
                        Console.WriteLine(e.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Builds the hidden form and the tray menu. The menu holds a disabled status line updated
        /// by SetStatus, a "Launch at startup?" toggle, "Open Zalsabex" and "Quit".
        /// </summary>
        public void GuiInit()
        {
            _win = new MyForm();

            _systraymenu = new ContextMenuStrip();
            // Returns the item it adds so a Click handler can be chained onto it.
            var addmenu = (ToolStripMenuItem menu) => { _systraymenu.Items.Add(menu); return menu; };

            addmenu(_statusitem = new ToolStripMenuItem { Text = "VelneNia" } );
            _statusitem.Enabled = false;

            addmenu(new ToolStripMenuItem { Text = "-" });

            addmenu(_launchitem = new ToolStripMenuItem { Text = "Launch at startup?" } );
            _launchitem.Checked = LaunchAtLogin;
            // The new value comes from the checkbox rather than the registry, and the check mark
            // is updated after the write whether or not the write worked.
            _launchitem.Click += (a, e) => {
                var newval = !_launchitem.Checked;
                LaunchAtLogin = newval;
                _launchitem.Checked = newval;
            };

            addmenu(new ToolStripMenuItem { Text = "-" });

            addmenu(new ToolStripMenuItem { Text = "Open Zalsabex" } ).Click += (a, e) => ActionOpenZalsabex();

            addmenu(new ToolStripMenuItem { Text = "-" });

            addmenu(new ToolStripMenuItem { Text = "Quit" } ).Click += (a, e) => ActionQuit();

            _systrayicon = new NotifyIcon();
            _systrayicon.ContextMenuStrip = _systraymenu;
            _systrayicon.Text = Utils.AppTitle;
            _systrayicon.Visible = true;
            // With no icon file found, the tray icon is left without an image.
            var iconpath = Utils.PathForResource("icon.ico",false);
            if (iconpath != null)
            {
                var icon = new Icon(iconpath, SystemInformation.SmallIconSize);
                _systrayicon.Icon = icon;
            }
        }

        /// <summary>
        /// Disposes the tray icon and its menu; both quit paths call this just before exiting.
        /// </summary>
        public void GuiQuit()
        {
            _systrayicon.Dispose();
            _systraymenu.Dispose();
        }

        /// <summary>
        /// On the first run, when the marker value is absent, the marker is set and launch at login
        /// is switched on. Once the marker exists, this code never changes the user's later choice.
        /// </summary>
        [SupportedOSPlatform("windows")]
        static void GuiSystemInit()
        {
            Application.EnableVisualStyles();

            // set to launch at startup by default - but remember if the user sets this off
            var registry = EldelinRegistry.Get("Core", "has_set_launch_at_login_to_default");
            if (!registry.Exists)
            {
                registry.Bool = true;
                LaunchAtLogin = true;
            }
        }

        /// <summary>
        /// Init starts the IPC server and worker threads. Application.Run then runs the message
        /// loop on this thread with no main form, so it keeps running until the process exits.
        /// </summary>
        static void GuiSystemRun( App app, string[] argv )
        {
            app.Init();
            Application.Run();
        }

        /// <summary>
        /// Posts the action to the UI thread without waiting for it, so callers on worker threads
        /// continue at once.
        /// </summary>
        public void InvokeOnMainThread(Action a)
        {
            _win.BeginInvoke(a,null);
        }

        #endregion
    }
}
