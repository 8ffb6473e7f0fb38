/*
 * Opens an app bundle through NSWorkspace on the main thread and blocks the caller for up to 30
 * seconds while it waits for the completion handler. The result maps to Success, Refused or
 * NoResponseInTime.
 */
using System;
using Base;
using Foundation;
using AppKit;
using Zalsabex;
using Zalsabex.LaunchRetry;

namespace PlatformTools.Platform.MacOS
{
    public sealed class MacLaunchServices : ILaunchServices
    {
        public bool IsMainThread => NSThread.IsMain;

        public Outcome OpenOnce(string bundlePath, string[] arguments, bool activate, int attempt)
        {
            var answer = new System.Threading.Tasks.TaskCompletionSource<string>();

            // If this runs on the main thread, the queued block cannot run until the wait below
            // ends, so the call would time out; IsMainThread lets callers check first.
            NSApplication.SharedApplication.BeginInvokeOnMainThread(() => {
                try {
                    var config = NSWorkspaceOpenConfiguration.Create();
                    config.Arguments = arguments;
                    config.Activates = activate;
                    config.AddsToRecentItems = false;

                    NSWorkspace.SharedWorkspace.OpenApplication(NSUrl.FromFilename(bundlePath), config, (app, error) => {
                        if (error == null) {
                            Log.WriteDebug($"[LaunchServices] started {bundlePath}, pid {app?.ProcessIdentifier}");
                        }
                        // A null result means success; otherwise the error text is carried back to
                        // the waiting thread.
                        answer.TrySetResult(error is null ? null : error.LocalizedDescription);
                    });
                }
                catch (Exception ex) {
                    // Exceptions raised while setting up the launch are reported as refusals with
                    // their message.
                    answer.TrySetResult(ex.Message);
                }
            });

            if (!answer.Task.Wait(TimeSpan.FromSeconds(30))) {
                Log.WriteWarning($"[LaunchServices] no answer for {bundlePath} after 30s");
                return Outcome.NoResponseInTime;
            }

            if (answer.Task.Result is null)
                return Outcome.Success;

            Log.WriteWarning($"[LaunchServices] refused to start {bundlePath} (attempt {attempt}): {answer.Task.Result}");
            return Outcome.Refused;
    }
}
}
