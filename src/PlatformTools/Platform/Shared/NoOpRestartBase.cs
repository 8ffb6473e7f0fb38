/*
 * Default restart hooks that do nothing, so no app is restarted or started after shutdown.
 */
using Zalsabex;

namespace PlatformTools.Platform.Shared;

public abstract class NoOpRestartBase : IRestart
{
    public virtual void RestartAppAfterShutdown(bool forceKillOnTimeout, string[] args) { }
    public virtual void StartSpecificAppAfterShutdown(string[] args) { }
}
