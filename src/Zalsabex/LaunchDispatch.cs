using System;

namespace Zalsabex
{
    public static class LaunchDispatch
    {
        /// <summary>
        /// Runs the launch and reports the result to completed, which may be null. When
        /// onMainThread is set, both happen on whatever thread toBackground supplies.
        /// </summary>
        public static void Run(bool onMainThread, Func<bool> launch, Action<bool> completed, Action<Action> toBackground)
        {
            if (onMainThread)
            {
                //the launch has the potential for long running UI behavior, move off the calling thread to ensure responsiveness
                //the calling thread is currently the UI thread
                toBackground(() => Report(launch(), completed));
            }
            else
            {
                Report(launch(), completed);
            }
        }

        private static void Report(bool launched, Action<bool> completed)
        {
            if (completed != null) completed(launched);
        }
    }
}
