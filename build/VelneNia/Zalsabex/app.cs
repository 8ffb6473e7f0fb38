/*
 * Supervises a child appliance process from a system tray icon. Main takes a single-instance lock,
 * sets up logging and the process reaper, and builds the tray menu, then Init starts an IPC server
 * and two background threads before the WinForms message loop runs. The goer thread launches
 * TeldeVel.exe, waits for it to exit and relaunches it after a delay. The pinger thread sends
 * sequence-numbered messages over IPC and kills the child after four misses in a row. Both threads
 * share the current child in _p under _plock, ping replies reach ping() through _pingmsgs and
 * _are, and status text reaches the UI thread through a hidden form's BeginInvoke.
 */
#pragma warning disable BNSP

using System;
using System.Threading;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Drawing;
using Microsoft.Win32;

using Eldelin;
using Base;

namespace Zalsabex {
    public class App {
        /// <summary>
        /// Process id, cached once and written into log lines only.
        /// </summary>
        static readonly int _pid = Environment.ProcessId;
        /// <summary>
        /// Gap between watchdog checks. pinger sleeps this long after each check, so one cycle
        /// takes this time plus however long ping() waited.
        /// </summary>
        const int PING_SECONDS = 5;
        /// <summary>
        /// Upper bound for one ping() call to wait for a matching reply before it counts as a miss.
        /// </summary>
        const int PING_RESPONSE_TIMEOUT_SECONDS = 5;
        // Settle window before re-launching the appliance after an exit or
        // the "corrupt build" path.
        const int RESTART_DELAY_SECONDS = 2;
        /// <summary>
        /// Child currently being run by goer, or null between runs. goer, pinger, ActionQuit and
        /// ActionQuitForRelaunch all read or replace it under _plock.
        /// </summary>
        ChildProcess _p;
        /// <summary>
        /// Guards _p and _pingmsgs, which are touched by the goer, pinger and IPC callback threads.
        /// </summary>
        object _plock = new object();
        /// <summary>
        /// Held in a static field so the single-instance lock stays referenced for as long as the
        /// process runs.
        /// </summary>
        static Zalsabex.AppLock.MultiProcessLock _applock;

        /// <summary>
        /// Set by the constructor to the single App that Main creates.
        /// </summary>
        public static App Instance;
        string[] _argv;

        /// <summary>
        /// Set by ev_ipc_command after each queued message. ping() waits on it, and as an
        /// auto-reset event it clears itself once it releases the waiter.
        /// </summary>
        AutoResetEvent _are = new AutoResetEvent(false);
        /// <summary>
        /// Incoming non-QUIT IPC messages, held until ping() drains them while looking for its
        /// reply.
        /// </summary>
        Queue<string> _pingmsgs = new Queue<string>();
        
        /// <summary>
        /// With a 5 s sleep plus about 5.1 s of waiting per missed ping, four misses in a row take
        /// roughly 40 s before the child is killed.
        /// </summary>
        const int MAX_MISSED_PINGS = 4;
        // Monotonically-increasing sequence number embedded in each watchdog ping.
        long _pingseq;

        /// <summary>
        /// WinForms controls and the message loop need a single-threaded apartment on the main
        /// thread.
        /// </summary>
        [STAThread]
        static public void Main(string[] argv) {
            // Run first, so that the startup steps that follow already have unhandled-exception
            // handling in place.
            Exceptions.UnhandledExceptionManager.EnsureInitialized();

            // Must come before the lock and debug setup, because Eldelin.Debug.InitAsync below
            // reads AppEnvironment.AppName.
            AppEnvironment.SetApplicationName("ZalsabexGoer", "VelneNia");

            // One plain attempt first. On failure, RAATServer processes are killed and a second
            // attempt is made with GetAppLockOrExit, and the result of whichever attempt succeeded
            // is kept in _applock.
            var appLock = AppLock.GetAppLock(AppLock.AppLockType.VelneNia);
            if (!appLock.IsSuccess) {
                Log.WriteDebug("failed to get applock, killing existing RAATServer processes and retrying");
            
                Process[] processes = Process.GetProcessesByName("RAATServer");
                foreach (var process in processes) {
                    try {
                        // A process may have already exited or may refuse to die, so kill errors
                        // are ignored and the retry below still runs.
                        process.Kill();
                    } catch (Exception) { }
                }

                _applock = AppLock.GetAppLockOrExit(AppLock.AppLockType.VelneNia);
            }
            else {
                _applock = appLock.Value;
            }

            Eldelin.Debug.InitAsync(AppEnvironment.AppName);

            global::PT.Start("process reaper");
            // Installed before goer creates any ChildProcess, because every child is started with
            // EnableProcessReaper set.
            ChildProcess.ProcessReaper = new StandaloneProcessReaper();
            Eldelin.DebugBits.Init();
            global::PT.End();

            // Runs before the App constructor, so the launch-at-login default is already written
            // when GuiInit reads LaunchAtLogin to set the menu checkbox.
            GuiSystemInit();
            // GuiSystemRun calls Init and then blocks in the WinForms message loop.
            GuiSystemRun(new App(argv), argv);
        }
        
        /// <summary>
        /// Handle returned by IPC.CreateServer, kept in a field so the server stays referenced.
        /// </summary>
        private IDisposable _ipc;

        /// <summary>
        /// Runs on the STA main thread, so the tray menu and the hidden form's window handle belong
        /// to the thread that later pumps messages.
        /// </summary>
        public App(string[] argv) {
            _argv = argv;
            Instance = this;

            GuiInit();
        }

        /// <summary>
        /// The IPC server is created before either thread starts, so replies to the very first ping
        /// already have a receiver.
        /// </summary>
        private void Init( ) {
            Log.WriteInfo("ZalsabexGoer: init pid={0} argv=[{1}]", _pid, string.Join(" ", _argv ?? Array.Empty<string>()));
            // Only logs, so that a managed shutdown can be told apart from a kill in the logs.
            AppDomain.CurrentDomain.ProcessExit += (_, __) => {
                Log.WriteInfo("ZalsabexGoer: ProcessExit — managed shutdown (pid={0})", _pid);
            };

            InitPing();

            // start thread to watch zalsabex
            var tgoer = new Thread(goer);
            // Background threads do not keep the process alive once the message loop ends or
            // AppEnvironment.Exit is called.
            tgoer.IsBackground = true;
            tgoer.Start();

            // start thread to ping the watch dog.
            var tpinger = new Thread(pinger);
            tpinger.IsBackground = true;
            tpinger.Start();
        }

        private void pinger() {
            // Count of consecutive missed pings. It resets on any successful ping and after each
            // kill.
            int a = 0;

            while (true) {
                bool has_process;
                lock(_plock) {
                    // goer sets _p before it starts the child, so pings begin as soon as the
                    // ChildProcess object exists, not only once the process is running.
                    has_process = _p != null;
                }
                
                if (has_process) {
                    if (!ping()) {
                        a++;
                        Log.WriteWarning("ZalsabexGoer: watchdog ping miss {0}/{1} (last seq={2})", a, MAX_MISSED_PINGS, _pingseq);
                        InvokeOnMainThread(delegate() { SetStatus("Not responding"); });
                        if (a >= MAX_MISSED_PINGS) {
                            Log.WriteCritical("ZalsabexGoer: killing child after {0} missed pings (last seq={1}, ping_interval={2}s, response_timeout={3}s)",
                                a, _pingseq, PING_SECONDS, PING_RESPONSE_TIMEOUT_SECONDS);
                            // The ?. operator skips the kill if goer has already cleared _p.
                            // Killing the child makes goer's WaitForExit return, so goer cleans up
                            // and relaunches.
                            try { _p?.Kill(); } catch (Exception ke) { Log.WriteError("ZalsabexGoer: child Kill() threw: {0}", ke.Message); }
                            // Cleared so that a new child must miss another four pings before it
                            // is killed.
                            a = 0;
                        }
                    } else {
                        if (a > 0) Log.WriteInfo("ZalsabexGoer: watchdog recovered after {0} missed pings", a);
                        InvokeOnMainThread(delegate() { SetStatus("Running"); });
                        a = 0;
                    }
                }
            
                // The sleep is fixed and does not depend on how long ping() took, so checks come
                // about 5–10 s apart.
                Thread.Sleep(PING_SECONDS * 1000);
            }
        }

        /// <summary>
        /// Handler given to IPC.CreateServer, called with each incoming message. QUIT shuts the app
        /// down at once, and every other message is queued as a possible ping reply.
        /// </summary>
        void ev_ipc_command(string message) {
            if (message == "QUIT") {
                ActionQuit();
                return;
            }

            lock(_plock) {
                _pingmsgs.Enqueue(message);
                // Enqueue and Set happen together under the lock, so ping() never sees the signal
                // before the message is in the queue.
                _are.Set();
            }
        }

        /// <summary>
        /// Only pinger calls this, so _pingseq is advanced by one thread only. A reply matches when
        /// the text after its first '#' equals the current number, for example "GOER-PING#7"
        /// matches seq 7. Older replies are dequeued and dropped.
        /// </summary>
        private bool ping() {
            // Sequence prefix will make it effectively impossible to
            // ever think we get a ping back when the two processes
            // are old.
            var msg = "GOER-PING#" + (++_pingseq).ToString();

            // If the send itself fails, there is no wait and the call counts as a miss.
            if (SendPing(msg)) {
                // Budget starts at 5000 ms. Each pass subtracts the time spent waiting and then
                // another 100 ms. With no reply, WaitOne(5000) uses it all, and one 100 ms sleep
                // follows before the loop ends.
                for (var ms = PING_RESPONSE_TIMEOUT_SECONDS*1000;
                     ms > 0;
                     ms -= 100)
                {
                    var sw = new Stopwatch();
                    sw.Start();

                    // Returns on a signal or on timeout, and the queue is checked either way, so a
                    // reply queued just before the wait is not missed.
                    _are.WaitOne((int)ms);
                    ms -= (int)sw.ElapsedMilliseconds;
                    // Any exception while draining the queue is swallowed, and the wait continues
                    // with the remaining budget.
                    try {
                        lock(_plock) {
                            while (_pingmsgs.Count > 0) {
                                var m2 = _pingmsgs.Dequeue();
                                // A message with no '#' gives IndexOf -1, so the whole string is
                                // compared with the number.
                                if (m2.Substring(m2.IndexOf('#')+1) == _pingseq.ToString()) {
                                    return true;
                                }
                            }
                        }
                    }
                    catch (Exception) {}
                    Thread.Sleep(100);
                }
            }

            // Reached when the send failed or the budget ran out without a matching reply.
            return false;
        }

        /// <summary>
        /// Body of the watch thread. Pending update files are installed before the first launch,
        /// then the loop launches TeldeVel, waits for it, cleans up, checks for updates again and
        /// pauses before the next launch.
        /// </summary>
        private void goer() {
            if (UpdateExists()) {
                ActionQuitForRelaunch();
                return;
            }

            // run a thread that checks whether zalsabex has a pending update,
            // we need to restart zalsabex if so
            Thread thread = new Thread(RestartZalsabexIfNeeded);
            thread.IsBackground = true;
            thread.Start();

            while (true) {
                InvokeOnMainThread(delegate() { SetStatus("Initializing"); });
                lock (_plock) {
                    // A fresh ChildProcess is created for every launch, because the previous one
                    // is disposed and cleared after it exits.
                    _p = new ChildProcess();
                }
                int exitCode = -1;
                try {
                    // FindAppliance returns its last candidate even when no file exists there, so
                    // a missing binary usually shows up as an exception from Start, which is
                    // caught below.
                    string appPath = FindAppliance();
                    if (appPath == null) {
                        InvokeOnMainThread(delegate() { SetStatus("Corrupt Build"); });
                        Thread.Sleep(RESTART_DELAY_SECONDS*1000);
                        continue;
                    }

                    _p.StartInfo.FileName = appPath;
                    _p.StartInfo.EnableProcessReaper = true;
                    // For example, argv {"-a","-b"} and empty extra args give "-a -b ", and the
                    // Trim below makes that "-a -b". An empty argv gives " ", which trims to "".
                    _p.StartInfo.Arguments = string.Join(" ", _argv) + " " + GetExtraArgs();
                    _p.StartInfo.Arguments = _p.StartInfo.Arguments.Trim();
                    _p.StartInfo.UseShellExecute = false;
                    _p.StartInfo.CreateNoWindow = true;
                    Log.WriteDebug("VelneNia, before attempting to start TeldeVel binary at path: {0}", appPath);
                    // Start time is recorded only to log how long the child lived.
                    var childStarted = DateTime.UtcNow;
                    _p.Start();
                    Log.WriteDebug("VelneNia, after starting TeldeVel");

                    InvokeOnMainThread(delegate() { SetStatus("Started"); });

                    // Blocks until the child ends, whether it exits on its own, is killed by
                    // pinger after missed pings, or is killed by one of the quit actions.
                    _p.WaitForExit();
                    exitCode = _p.ExitCode;
                    var childLifetimeSecs = (int)(DateTime.UtcNow - childStarted).TotalSeconds;
                    // The exit code is logged together with Base.ExitCodes.Classify's label for
                    // it, and ExitCodeFallback is passed along to that call.
                    Log.WriteInfo("ZalsabexGoer: child exited code={0} ({1}) after {2}s of life",
                        exitCode,
                        Base.ExitCodes.Classify(exitCode, ExitCodeFallback),
                        childLifetimeSecs);
                } catch (System.Exception e) {
                    // A failed start leaves exitCode at -1, so the status below becomes "Error".
                    Log.WriteException("Caught exception starting TeldeVel: ", e);
                }

                // Kill and Dispose errors are ignored, since the child has normally already
                // exited. Setting _p to null stops pinger from pinging during the restart delay.
                lock (_plock) {
                    if (_p != null) {
                        try { _p.Kill(); } catch {}
                        try { _p.Dispose(); } catch {}
                        _p = null;
                    }
                }

                // Checked after every child exit, so update files staged while the child ran are
                // installed before the next launch. ActionQuitForRelaunch ends with
                // AppEnvironment.Exit(0).
                if (UpdateExists()) {
                    ActionQuitForRelaunch();
                }

                // Only a clean 0 counts as "Not running". Any other code, including -1 after a
                // start exception, shows as "Error".
                if (exitCode == 0) {
                    InvokeOnMainThread(delegate() { SetStatus("Not running"); });
                }
                else {
                    InvokeOnMainThread(delegate() { SetStatus("Error"); });
                }
                Thread.Sleep(RESTART_DELAY_SECONDS*1000);
            }
        }

        /// <summary>
        /// Runs once at startup on its own thread. Each running Zalsabex process is checked with
        /// ZalsabexRestartNeeded, and at most one is killed and reopened. An exception for one
        /// process is logged and the loop moves on to the next.
        /// </summary>
        void RestartZalsabexIfNeeded() {
            Log.WriteDebug("RestartZalsabexIfNeeded 1");

            // check if zalsabex is running latest version, if it isn't we kill it and open it again
            Process[] processes = Process.GetProcessesByName("Zalsabex");
            foreach (var rp in processes) {
                Log.WriteDebug("RestartZalsabexIfNeeded 2, name: {0}, id: {1}", rp.ProcessName, rp.Id);
                
                try {
                    // ZalsabexRestartNeeded returns false whenever the Zalsabex app lock cannot be
                    // taken, so this only goes ahead while a Zalsabex process exists but the lock
                    // is free.
                    if (ZalsabexRestartNeeded(rp)) {
                        Log.WriteDebug("RestartZalsabexIfNeeded, killing Zalsabex and restarting");
                        
                        rp.Kill();

                        // we should block until Zalsabex's process has exited and released the app lock, we need the app lock to restart Zalsabex
                        if (!rp.HasExited) {
                            rp.WaitForExit();
                        }

                        // assuming the Zalsabex process has exited, we should get the app lock shortly
                        if (!AppLock.TestAppLock(AppLock.AppLockType.Zalsabex)) {
                            Log.WriteDebug("RestartZalsabexIfNeeded, Zalsabex process has been killed but we still couldn't get the Zalsabex app lock, waiting for it to be available before trying to restart Zalsabex");

                            // Pre-decrement allows at most 19 checks 100 ms apart, about 2 s in
                            // all. ActionOpenZalsabex is called whether or not the lock was freed,
                            // and if the lock is still held it only sends SHOW over IPC.
                            int attemptsRemaining = 20;
                            while (--attemptsRemaining > 0) {
                                if (AppLock.TestAppLock(AppLock.AppLockType.Zalsabex)) {
                                    Log.WriteDebug("RestartZalsabexIfNeeded, got Zalsabex applock, trying to restart it now");
                                    break;
                                }
                                
                                Log.WriteDebug("RestartZalsabexIfNeeded, did not get Zalsabex applock, remaining attempts: {0}", attemptsRemaining);
                                Thread.Sleep(100);
                            }
                        }

                        ActionOpenZalsabex();
                        // Stops after the first restart, so a single reopen covers all matching
                        // processes.
                        break;
                    }
                }
                catch (Exception ex) {
                    Log.WriteWarning("got exception trying to forcefully restart Zalsabex: {0}", ex);
                }
            }
        }
        
        /// <summary>
        /// Reached from the tray Quit item and from an incoming QUIT message. The child is killed
        /// under the lock, so goer's WaitForExit returns, but the process exits here anyway.
        /// </summary>
        public void ActionQuit() {
            lock (_plock) {
                if (_p != null) {
                    try { _p.Kill(); } catch {}
                }
            }

            // If Zalsabex is pointed at this machine (locally-connected Zalsabex == this
            // server's broker id), tell it to quit too.
            var roonconfigdir = AppEnvironment.GetLocalApplicationDataDirectory("Zalsabex", "Zalsabex" + AppEnvironment.AppNameModifier);
            var serverconfigdir = AppEnvironment.GetLocalApplicationDataDirectory("VelneNia", "VelneNia" + AppEnvironment.AppNameModifier);

            // Broker choice that Zalsabex last saved, read from its registry store under its local
            // application data folder.
            var roonbrokerid = new EldelinRegistry(System.IO.Path.Combine(roonconfigdir, "Database", "Registry"), "Client", "brokerchoice_lastchoice").String;
            // This server's own unique id, read from the VelneNia registry store in the same way.
            var serverbrokerid = new EldelinRegistry(System.IO.Path.Combine(serverconfigdir, "Database", "Registry"), "Core", "uniqueid").String;

            Log.WriteInfo("Zalsabex is connected to broker " + roonbrokerid + " at roondir " + roonconfigdir);
            Log.WriteInfo("Local VelneNia has an brokerid of " + serverbrokerid + " at serverdir " + serverconfigdir);

            // Zalsabex is told to quit only when it is set to LOCAL or its broker matches this
            // server's id, so a Zalsabex attached to another server keeps running.
            if (roonbrokerid == "LOCAL" || roonbrokerid == serverbrokerid) {
                Log.WriteInfo("Sending QUIT to Zalsabex");
                IPC.SendMessage("Zalsabex-main-host" + AppEnvironment.AppNameModifier, "QUIT");
            }

            // The tray icon is disposed before exit so that it does not linger in the notification
            // area.
            GuiQuit();
            AppEnvironment.Exit(0);
        }

        public void ActionOpenZalsabex() {
            Log.WriteWarning("ActionOpenZalsabex()");

            // A false result means Zalsabex already holds its lock and is running, so it is brought
            // forward over IPC instead of being started a second time.
            if (AppLock.TestAppLock(AppLock.AppLockType.Zalsabex) == false) {
                Log.WriteWarning("ActionOpenZalsabex(), inside ipc block");
                IPC.SendMessage("Zalsabex-main-host" + AppEnvironment.AppNameModifier, "SHOW");
                return;
            }

            // FindRemote returns null when no Zalsabex binary was found, and in that case nothing
            // is launched.
            var zalsabex = FindRemote();
            Log.WriteWarning("ActionOpenZalsabex(), path: {0}", zalsabex);
            if (zalsabex == null)
                return;

            try {
                var p = new Process();
                p.StartInfo.FileName = zalsabex;
                // Zalsabex is started with this process's CommandLine.Args. A start failure is
                // logged and not rethrown.
                p.StartInfo.Arguments = string.Join(" ", CommandLine.Args);
                p.StartInfo.UseShellExecute = false;
                p.StartInfo.CreateNoWindow = true;
                p.Start();
                Log.WriteDebug("Started Zalsabex at path " + zalsabex);
            }
            catch (Exception ex) {
                Log.WriteDebug("Failed to start Zalsabex at path " + zalsabex);
                Log.WriteError(ex.ToString());
            }
        }

        /// Kills the child appliance, asks Zalsabex to relaunch, and schedules this
        /// app to be restarted once it has shut down.
        void ActionQuitForRelaunch() {
            // The child is killed under the lock so that it stops holding the files the relaunch
            // will replace. RELAUNCH goes to the same IPC host name that ActionQuit and
            // ActionOpenZalsabex use.
            lock (_plock) {
                if (_p != null) {
                    try { _p.Kill(); } catch {}
                }
            }
            IPC.SendMessage("Zalsabex-main-host" + AppEnvironment.AppNameModifier, "RELAUNCH");
            GuiQuit();
            // Empty extra args: anything passed here would end up in the
            // restarted server's argv.
            Restart.RestartAppAfterShutdown(Array.Empty<string>());
            AppEnvironment.Exit(0);
        }

        /// <summary>
        /// Method passed to Base.ExitCodes.Classify for labelling exit codes, supplied by
        /// ExitSignalLabels.Label.
        /// </summary>
        static System.Func<int, string> ExitCodeFallback => ExitSignalLabels.Label;

        /// <summary>
        /// Changes a menu item, so it must run on the UI thread. Every shown caller reaches it
        /// through InvokeOnMainThread.
        /// </summary>
        public void SetStatus(string msg) {
            _statusitem.Text = "VelneNia Status: " + msg;
        }

        /// <summary>
        /// Tries three locations in order: next to this executable, the matching folder in a source
        /// tree, then a fixed relative debug path. The last candidate is returned without checking
        /// that it exists.
        /// </summary>
        string FindAppliance() {
            var forpackage = Path.Combine(Path.GetDirectoryName(AppEnvironment.ApplicationStartupExePath), "TeldeVel.exe");

            Log.WriteDebug("VelneNia, looking for TeldeVel, trying: {0}", forpackage);

            // handle running from source first
            if (!File.Exists(forpackage) && AppEnvironment.SourceRoot != null) {
                // Strips SourceRoot plus one separator, so the executable path must lie under
                // SourceRoot. For example, root "/src" and exe "/src/Client/Server/bin/x.exe" give
                // "Client/Server/bin/x.exe", which becomes "Client/Appliance/bin/x.exe".
                var sourcepath = AppEnvironment.ApplicationStartupExePath.Substring(AppEnvironment.SourceRoot.Length + 1);
                sourcepath = sourcepath.Replace("Client/Server", "Client/Appliance");
                forpackage = Path.Combine(AppEnvironment.SourceRoot, Path.GetDirectoryName(sourcepath), "TeldeVel.exe");
            }

            Log.WriteDebug("VelneNia, looking for TeldeVel, trying: {0}", forpackage);

            // handle source build last
            if (!File.Exists(forpackage)) {
                // Relative to ApplicationStartupPath, which is the layout used when running a
                // local debug build.
                forpackage = Path.Combine(AppEnvironment.ApplicationStartupPath, "../../../Appliance/bin/debug/TeldeVel.exe");
            }

            Log.WriteDebug("VelneNia, looking for TeldeVel, trying: {0}", forpackage);

            return forpackage;
        }

        /// <summary>
        /// Looks first for Zalsabex.exe under the local application data folder, then in a sibling
        /// source-tree folder when SourceRoot is set. found is cleared to null when the chosen
        /// candidate is missing.
        /// </summary>
        string FindRemote() {
            string forpackage = Path.Combine(AppEnvironment.GetLocalApplicationDataDirectory("", "Zalsabex"), "Application", "Zalsabex.exe");
            var found = forpackage;

            // handle running from source first
            if (!File.Exists(forpackage) && AppEnvironment.SourceRoot != null) {
                // Same source-tree mapping as FindAppliance, but "Client/Server" is replaced with
                // "Client/Zalsabex".
                var sourcepath = AppEnvironment.ApplicationStartupExePath.Substring(AppEnvironment.SourceRoot.Length + 1);
                sourcepath = sourcepath.Replace("Client/Server", "Client/Zalsabex");
                found = Path.Combine(AppEnvironment.SourceRoot, Path.GetDirectoryName(sourcepath), "Zalsabex.exe");
            }

            if (!File.Exists(found))
                found = null;
            // Prefer a staged update binary (Zalsabex.exe_new) when one is present.
            if (File.Exists(found + "_new"))
                found += "_new";

            return found;
        }

        /// <summary>
        /// Appended to the child's arguments in goer. An empty result only adds a space, which Trim
        /// removes.
        /// </summary>
        string GetExtraArgs() {
            return "";
        }

        /// An app update writes <name>_new files next to the live ones;
        /// they are swapped in here, killing processes that still hold them.
        bool UpdateExists() {
            // Works through three files next to this executable: this server, TeldeVel.exe and
            // RAATServer.exe. Each step is in its own try, so a failed delete or move is only
            // logged. found_update becomes true whenever a _new file existed, even if the swap did
            // not complete.
            bool found_update = false;

            // accessing this from inside calririo is a mess, so because we
            // already have hardcore process logic here, we just hack a quick
            // path here. we don't need to link the calririo.dll just for this

            // check for velnenia updates
            {
                string serverpath = AppEnvironment.ApplicationStartupExePath;
                if (File.Exists(serverpath+"_new")) {
                    Log.WriteTrace("File exists: " + serverpath + "_new");

                    try {
                        Log.WriteTrace("Deleting " + serverpath + "_old");
                        // The old backup is removed first, because File.Move throws if the
                        // destination already exists.
                        File.Delete(serverpath + "_old");
                    }
                    catch (Exception e) {
                        Log.WriteWarning("Failed to delete " + serverpath + "_old : " + e.Message);
                    }

                    try {
                        Log.WriteTrace("Moving velneniapath to _old");
                        // The live file is renamed rather than overwritten. Windows allows a
                        // running executable to be renamed, which is how this process can replace
                        // its own binary.
                        File.Move(serverpath, serverpath + "_old");
                    }
                    catch (Exception e) {
                        Log.WriteWarning("Failed to move velneniapath to _old : " + e.Message);
                    }

                    try {
                        Log.WriteTrace("Moving _new to velneniapath");
                        File.Move(serverpath + "_new", serverpath);
                    }
                    catch (Exception e) {
                        Log.WriteWarning("Failed to move _new to velneniapath : " + e.Message);
                    }
                    found_update = true;
                }
            }

            // check for zalsabex appliance updates
            {
                var appliancepath = Path.Combine(Path.GetDirectoryName(AppEnvironment.ApplicationStartupExePath), "TeldeVel.exe");
                if (File.Exists(appliancepath+"_new")) {
                    Log.WriteTrace("File exists: " + appliancepath + "_new");

                    // check if the appliance and raatserver is in use, and try to kill it
                    Process[] processes = Process.GetProcessesByName("TeldeVel");
                    foreach (var p in processes) {
                        try {
                            p.Kill();
                        }
                        catch (Exception e){
                        }
                    }

                    try {
                        Log.WriteTrace("Deleting " + appliancepath + "_old");
                        File.Delete(appliancepath + "_old");
                    }
                    catch (Exception e) {
                        Log.WriteWarning("Failed to delete " + appliancepath + "_old : " + e.Message);
                    }

                    try {
                        Log.WriteTrace("Moving teldevelpath to _old");
                        File.Move(appliancepath, appliancepath + "_old");
                    }
                    catch (Exception e) {
                        Log.WriteWarning("Failed to move teldevelpath to _old : " + e.Message);
                    }

                    try {
                        Log.WriteTrace("Moving _new to teldevelpath");
                        File.Move(appliancepath + "_new", appliancepath);
                    }
                    catch (Exception e) {
                        Log.WriteWarning("Failed to move teldevelpath to _old : " + e.Message);
                    }
                    found_update = true;
                }
            }

            // check for raat server updates
            {
                var raatserverpath = Path.Combine(Path.GetDirectoryName(AppEnvironment.ApplicationStartupExePath), "RAATServer.exe");
                if (File.Exists(raatserverpath+"_new")) {
                    Log.WriteTrace("File exists: " + raatserverpath + "_new");

                    // check if the appliance and raatserver is in use, and try to kill it
                    Process[] processes = Process.GetProcessesByName("RAATServer");
                    foreach (var p in processes) {
                        try {
                            p.Kill();
                        }
                        catch (Exception e) { 
                        }
                    }

                    try {
                        Log.WriteTrace("Deleting " + raatserverpath + "_old");
                        File.Delete(raatserverpath + "_old");
                    }
                    catch (Exception e) {
                        Log.WriteWarning("Failed to delete " + raatserverpath + "_old : " + e.Message);
                    }

                    try {
                        Log.WriteTrace("Moving raatserverpath to _old");
                        File.Move(raatserverpath, raatserverpath + "_old");
                        Log.WriteTrace("Successfully moved raatserverpath to _old");
                    }
                    catch (Exception e) {
                        Log.WriteWarning("Failed to move raatserverpath to _old : " + e.Message);
                    }

                    try {
                        Log.WriteTrace("Moving _new to raatserverpath");
                        File.Move(raatserverpath + "_new", raatserverpath);
                    }
                    catch (Exception e) {
                        Log.WriteWarning("Failed to move _new to raatserverpath : " + e.Message);
                    }
                    found_update = true;
                }
            }

            return found_update;
        }

        bool ZalsabexRestartNeeded(Process roonprocess) {
            try {
                // could not get the Zalsabex applock, meaning Zalsabex is running and may be transitioning
                // update files into place. restarting it now could disrupt that update
                if (AppLock.TestAppLock(AppLock.AppLockType.Zalsabex) == false) {
                    Log.WriteDebug("ZalsabexRestartNeeded, could not get Zalsabex app lock, Zalsabex may be copying update files into place, leaving it alone");
                    return false;
                }

                // MainModule can throw for a process this one may not inspect. A null roonpath
                // makes StartsWith throw. Both cases end in the catch below and give false.
                var roonpath = roonprocess.MainModule?.FileName;
                var findremotepath = FindRemote();

                Log.WriteDebug("ZalsabexRestartNeeded, roonpath: {0}, FindRemote path: {1}", roonpath, findremotepath);

                // Zalsabex counts as updatable only when the path FindRemote picks begins with the
                // running executable's path. For example, "...\Zalsabex.exe_new" begins with
                // "...\Zalsabex.exe".
                if (findremotepath == null || !findremotepath.StartsWith(roonpath, StringComparison.Ordinal))
                    return false;

                // Any file ending in "_new" in the running executable's folder counts as a pending
                // update, not only Zalsabex.exe_new.
                var files = Directory.GetFiles(Path.GetDirectoryName(roonpath));
                foreach (var file in files) {
                    if (file.EndsWith("_new", StringComparison.Ordinal)) {
                        Log.WriteDebug("ZalsabexRestartNeeded, found _new file at path: {0}", file);
                        return true;
                    }
                }
            }
            catch (Exception ex) {
                Log.WriteDebug("ZalsabexRestartNeeded, exception: {0}", ex);
            }

            return false;
        }
    

        /// <summary>
        /// Registers ev_ipc_command as the handler for messages sent to this app's modified name,
        /// which is where QUIT and ping replies arrive.
        /// </summary>
        void InitPing() {
            _ipc = IPC.CreateServer(AppEnvironment.AppNameWithModifier, ev_ipc_command);
        }

        /// <summary>
        /// Sent to "VelneNia" plus the name modifier. A false result from IPC.SendMessage makes
        /// ping() count a miss without waiting.
        /// </summary>
        bool SendPing(string msg) { return IPC.SendMessage("VelneNia" + AppEnvironment.AppNameModifier, msg); }

        /// <summary>
        /// Backed by the "VelneNia" value under the current user's Run key. It reads as true only
        /// when the stored value equals the current executable path exactly, so a different or
        /// quoted path reads as false. A missing key throws inside the try and also reads as false.
        /// </summary>
        public static bool LaunchAtLogin {
            get {
                string runvalstring = AppEnvironment.ApplicationStartupExePath;
                try {
                    string currentlyset = (string)Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run").GetValue("VelneNia");
                    return currentlyset == runvalstring;
                }
                catch {
                }
                return false;
            }

            set {
                string runvalstring = AppEnvironment.ApplicationStartupExePath;
          
                // Errors in either branch are only written to the console and never reach the
                // caller. DeleteValue with false does not throw when the value is already absent.
                if (value) {
                    try {
                        Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true).SetValue("VelneNia", runvalstring); 
                    }
                    catch (Exception e) {
                        Console.WriteLine(e.ToString());
                    }
                }
                else {
                    try {
                        Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Run", true).DeleteValue("VelneNia", false);
                    }
                    catch (Exception e) {
                        Console.WriteLine(e.ToString());
                    }
                }
            }
        }

        ContextMenuStrip _systraymenu;
        ToolStripMenuItem _statusitem;
        ToolStripMenuItem _launchitem;
        NotifyIcon _systrayicon;
        /// <summary>
        /// Hidden form that is never shown. It exists only so worker threads have a window handle
        /// to marshal calls through.
        /// </summary>
        MyForm _win;

        public void GuiInit() {
            _win = new MyForm();

            _systraymenu = new ContextMenuStrip();

            var items = _systraymenu.Items;
            // Disabled item whose text SetStatus rewrites. It shows the status only and cannot be
            // clicked.
            items.Add(_statusitem = new ToolStripMenuItem {Text = "VelneNia", Enabled = false});

            items.Add(new ToolStripMenuItem {Text = "-",});
            // The checkbox starts from the registry value. GuiSystemInit has already written the
            // first-run default by this point.
            items.Add(_launchitem = new ToolStripMenuItem {Text = "Launch at startup?", Checked = LaunchAtLogin, });
            _launchitem.Click += delegate(object o, EventArgs args) {
                var turnon = !_launchitem.Checked;
                LaunchAtLogin = turnon;
                _launchitem.Checked = turnon;
            };

            items.Add(new ToolStripMenuItem {Text = "-", });

            items.Add(new ToolStripMenuItem {Text = "Open Zalsabex", });
            ((ToolStripMenuItem)items[items.Count - 1]).Click += delegate(object o, EventArgs args) { 
                ActionOpenZalsabex();
            };

            items.Add(new ToolStripMenuItem { Text = "-", });

            items.Add(new ToolStripMenuItem {Text = "Quit", });
            ((ToolStripMenuItem)items[items.Count - 1]).Click += delegate(object o, EventArgs args) { 
                ActionQuit();
            };

            _systrayicon = new NotifyIcon();
            _systrayicon.ContextMenuStrip = _systraymenu;
            _systrayicon.Text = AppEnvironment.AppTitle;
            _systrayicon.Visible = true;

            // The icon is optional. If the resource is not found, the tray entry is created
            // without one.
            string filepath = AppEnvironment.PathForResource("icon.ico", false);
            if (filepath != null) {
                var icon = new Icon(filepath, SystemInformation.SmallIconSize);
                _systrayicon.Icon = icon;
            }
        }

        /// <summary>
        /// Disposing the NotifyIcon removes it from the notification area before the process exits.
        /// </summary>
        public void GuiQuit() {
            _systrayicon.Dispose();
            _systraymenu.Dispose();
        }

        static void GuiSystemInit() {
            // Must run before any control is created, and it does, because it comes before the App
            // constructor.
            Application.EnableVisualStyles();

            // set up launch on login when
            // it's never been set before, default to on.
            var launchatlogin = EldelinRegistry.Get("Core", "has_set_launch_at_login_to_default");
            // The marker in EldelinRegistry is written once, so later runs respect the user's own
            // choice instead of forcing launch-at-login back on.
            if (launchatlogin.Exists == false) {
                launchatlogin.Bool = true;
                LaunchAtLogin = true;
            }
        }

        static void GuiSystemRun(App app, string[] argv) {
            // Init starts the worker threads before the loop runs. Their BeginInvoke calls queue
            // on the form and run once Application.Run begins pumping.
            app.Init();
            Application.Run();
        }


        /// <summary>
        /// BeginInvoke posts the call and returns at once, so worker threads never block on the UI
        /// thread. It relies on the handle that MyForm creates in its constructor.
        /// </summary>
        public void InvokeOnMainThread(Action a) { _win.BeginInvoke(a); }

        public class MyForm : Form {
            public MyForm() {
                // Force window-handle creation on the UI thread so InvokeOnMainThread
                // can use BeginInvoke from worker threads without racing handle creation.
                CreateHandle();
            }
        }
    }
}

#pragma warning restore BNSP
