/*
 * Default hook that registers no process push commands unless a subclass overrides it.
 */
using Zalsabex;

namespace PlatformTools.Platform.Shared;

public abstract class NoOpPushCommandsBase : IProcessPushCommands
{
    public virtual void RegisterProcessCommands(PushCommands commands) { }
}
