/*
 * Installs downloaded updates on Windows by running the installer silently and returning its exit
 * code, and serializes update work across processes with a system-wide named event. A caller
 * acquires the lock, whose handle stays in a static field until released, so IsUpdateLockHeld
 * reflects only this process's own hold. The platform query string gains a "64" suffix in 64-bit
 * processes.
 */
namespace Zalsabex.AppEnvironmentPlatform.Windows
{
    using System;
    using System.IO;
    using System.Diagnostics;
    using System.Threading;
    using Base;
    using DalriVik;
    using Zalsabex.AppEnvironmentPlatform.Shared;

    public sealed class WindowsUpdateInstaller : UpdateInstallerBase
    {
        /// <summary>
        /// Holds the named event while this process owns the update lock; null means the lock is
        /// not held.
        /// </summary>
        static EventWaitHandle _updatelock = null;

        public override string QueryPlatform(string platform)
        {
            // For example "windows" becomes "windows64" in a 64-bit process and stays "windows"
            // otherwise.
            return platform + (Environment.Is64BitProcess ? "64" : "");
        }
        public override bool SweepsOldVersions { get { return true; } }

        public override bool IsUpdateLockHeld { get { return _updatelock != null; } }
        public override Base.Result AcquireUpdateLock() { return GetUpdateLock(out _updatelock); }
        public override void ReleaseUpdateLock()
        {
            if (_updatelock != null)
            {
                // Closing the last handle to the named event removes it, so another process can
                // then create it anew and get the lock.
                _updatelock.Close();
                _updatelock = null;
            }
        }

        public override int Install(Eldelin.UpdateType type, string pathOnDisk, string product, out Exception refusal)
        {
            int exit_code = -1;
            refusal = null;
            {
                using (Process installproc = new Process())
                {
                    installproc.StartInfo.FileName = pathOnDisk;
                    installproc.StartInfo.Arguments = "/S /NOSHORTCUTS /AUTOUPDATE";
                    // Shell execution is turned off because output redirection requires it.
                    installproc.StartInfo.UseShellExecute = false;
                    installproc.StartInfo.RedirectStandardOutput = true;
                    installproc.StartInfo.RedirectStandardError = true;
                    installproc.Start();

                    {
                        // Each redirected stream goes to ProcessStreams.DumpProcessStream with a
                        // callback that trims trailing whitespace and tags each line with its
                        // stream name in the trace log.
                        ProcessStreams.DumpProcessStream(installproc.StandardError.BaseStream, ((s) => { Log.WriteTrace("[base/updater stderr] " + s.TrimEnd()); }));
                        ProcessStreams.DumpProcessStream(installproc.StandardOutput.BaseStream, ((s) => { Log.WriteTrace("[base/updater stdout] " + s.TrimEnd()); }));
                    }

                    installproc.WaitForExit();
                    // The installer's exit code is returned as is; refusal stays null on this
                    // path.
                    exit_code = installproc.ExitCode;
                }
                return exit_code;
            }
        }

        static private class Utils
        {
            /// <summary>
            /// Reads lines on a queued work item until ReadLine returns null at end of stream; any
            /// exception just ends the loop silently.
            /// </summary>
            public static void DumpProcessStream(TextReader s, Action<string> printer)
            {
                ThreadUtil.QueueUserWorkItem((_) =>
                {
                    try
                    {
                        while (true)
                        {
                            string l = s.ReadLine();
                            if (l == null) break; // eof
                            printer?.Invoke(l);
                        }
                    }
                    catch
                    {
                    }
                }, null, null);
            }
        }
        public static Base.Result GetUpdateLock(out EventWaitHandle ewh)
        {
            int attempts = 5;
            Log.WriteTrace("[base/updater] Checking if another process is already downloading or installing an update");
            ewh = null;
            // The pre-decrement makes the body run four times, not five: attempts goes 4, 3, 2, 1
            // and the loop stops at 0, so about 400 ms of sleeps pass before Pending is returned.
            while (--attempts != 0)
            {
                bool createdNew;
                // The Global prefix makes the name visible across sessions, and only processes
                // with the same AppNameModifier contend for it; createdNew is true only when no
                // other process has a handle open to this name.
                ewh = new EventWaitHandle(false, EventResetMode.ManualReset, "Global\\Zalsabex#Update" + AppEnvironment.AppNameModifier, out createdNew);
                if (createdNew)
                {
                    Log.WriteTrace("[base/updater] there does not appear to be another download or install in process");
                    return Base.Status.Success;
                }
                else
                {
                    // This process's handle to the existing event is dropped at once so it does
                    // not keep that event alive, then the next attempt follows after 100 ms.
                    ewh.Dispose();
                    ewh = null;
                    Thread.Sleep(100);
                }
            }
            return Base.Status.Pending;
        }
    }
}
