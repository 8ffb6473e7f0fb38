/*
 * Starts the bundled relaunch helper with this process's id as the first argument.
 * RestartAppAfterShutdown also passes the main bundle path; StartSpecificAppAfterShutdown passes
 * only the caller's arguments after the id.
 */
using System;
using Base;
using Foundation;
using Zalsabex;

namespace PlatformTools.Platform.MacOS
{
    public sealed class MacRestart : IRestart
    {
        public void RestartAppAfterShutdown(bool forceKillOnTimeout, string[] args)
        {
            string path = AppEnvironment.PathForResource("relaunch", false);
            if (path == null)
                throw new InvalidOperationException("Could not find resource 'relaunch'");

            // For example, args ["-x"] become [pid, bundlePath, "-x"].
            string[] relaunch_args = new string [args.Length + 2];
            relaunch_args[0] = NSProcessInfo.ProcessInfo.ProcessIdentifier.ToString();
            relaunch_args[1] = NSBundle.MainBundle.BundlePath;
            for (int i = 0; i < args.Length; ++i)
                relaunch_args[i + 2] = args[i];

            NSTask.LaunchFromPath(path, relaunch_args);
        }

        public void StartSpecificAppAfterShutdown(string[] args)
        {
            string path = AppEnvironment.PathForResource("relaunch", false);
            if (path == null)
                throw new InvalidOperationException("Could not find resource 'relaunch'");

            // For example, args ["a", "b"] become [pid, "a", "b"], with no bundle path.
            string[] relaunch_args = new string [args.Length + 1];
            relaunch_args[0] = NSProcessInfo.ProcessInfo.ProcessIdentifier.ToString();
            for (int i = 0; i < args.Length; ++i)
                relaunch_args[i + 1] = args[i];

            NSTask.LaunchFromPath(path, relaunch_args);
        }
    }
}
