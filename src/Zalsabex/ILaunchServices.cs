/*
 * Declares a main-thread check and a single bundle launch attempt that returns a retry outcome.
 */
namespace Zalsabex
{
    // $[CORE APP EXTERNALS]
    public interface ILaunchServices
    {
        bool IsMainThread { get; }
        LaunchRetry.Outcome OpenOnce(string bundlePath, string[] arguments, bool activate, int attempt);
    }
}
