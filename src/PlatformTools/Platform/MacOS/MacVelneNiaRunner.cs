using System;
using System.IO;
using Base;
using Zalsabex;

namespace PlatformTools.Platform.MacOS
{
    public sealed class MacVelneNiaRunner : IVelneNiaRunner
    {
        /// <summary>
        /// Always succeeds; the path is built without checking that the file exists.
        /// </summary>
        public bool TryGetServerPaths(out string prodVelneNiaPath, out string applianceExecutable)
        {
            // The server bundle is a sibling of our startup directory:
            // "<startup>/../VelneNia.app/Contents/MacOS/VelneNia".
            string[] h = { AppEnvironment.ApplicationStartupPath, "..", "VelneNia.app", "Contents", "MacOS", "VelneNia" };
            prodVelneNiaPath  = Path.Combine(h);
            applianceExecutable = "TeldeVel";

            return true;
        }

        /// <summary>
        /// The window is static, so every instance shares one 60-second pending-launch record.
        /// </summary>
        static readonly PendingLaunchWindow _pendingLaunch = new PendingLaunchWindow(TimeSpan.FromSeconds(60));

        public bool? TryStartProduction(string path, bool isDev)
        {
            // Null tells the caller this runner did not handle a dev start.
            if (isDev)
                return null;

            return StartViaLaunchServices(path);
        }

        public bool LaunchRecentlyRequested => _pendingLaunch.IsPending(DateTime.UtcNow);
        public void ForgetPendingLaunch()   => _pendingLaunch.Forget();

        static bool StartViaLaunchServices(string executablePath)
        {
            string bundle = RunningExecutableIdentity.BundlePathForExecutable(executablePath);

            bool? launched = null;

            _pendingLaunch.Request(DateTime.UtcNow, () =>
                LaunchServicesLauncher.Open(bundle, CommandLine.Args, result => {
                    launched = result;
                    // A failed launch clears the window, so LaunchRecentlyRequested turns false at
                    // once.
                    if (!result)
                        _pendingLaunch.Forget();
                }, false));

            // If the result callback has not run by the time Request returns, launched is still
            // null and the start counts as successful.
            return launched ?? true;
        }
    }
}
