using System;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex
{
    public static class LaunchServicesLauncher
    {
        //launch an app bundle through the platform's launch service, retrying a refused open
        public static void Open(string bundlePath, string[] arguments, Action<bool> completed = null, bool activate = false)
        {
            LaunchDispatch.Run(
                PlatformToolsAccess.LaunchServices.IsMainThread,
                () => OpenWithRetry(bundlePath, arguments, activate),
                completed,
                (work) => Task.Run(work)
            );
        }

        private static bool OpenWithRetry(string bundlePath, string[] arguments, bool activate)
        {
            // The attempt counter is 1-based, because it is incremented before each call.
            int attempt = 0;
            bool launched = LaunchRetry.Run(
                //a launch the target receives but never answers is treated as handed off: trying again would only start a second hidden copy, on top of one that is running. See ILaunchServices.OpenOnce.
                () => PlatformToolsAccess.LaunchServices.OpenOnce(bundlePath, arguments, activate, ++attempt),
                //each retry runs off the UI thread, so sleeping here blocks nothing
                Thread.Sleep
            );
            if (!launched) Base.Log.WriteError("[LaunchServices] refused to start " + bundlePath + ", giving up");
            return launched;
        }
    }
}
