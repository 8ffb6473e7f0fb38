/*
 * Default for platforms without IPC: sending a message and creating a server both throw
 * PlatformNotSupportedException instead of returning false or a server.
 */
using System;
using Zalsabex;
using static Zalsabex.IPC;

namespace PlatformTools.Platform.Shared;

public abstract class UnsupportedIpcBase : IIpc
{
    public virtual bool SendMessage(string ipc_id, string message)
    {
        throw new PlatformNotSupportedException();
    }

    public virtual IDisposable CreateServer(string ipc_id, MessageHandler cb)
    {
        throw new PlatformNotSupportedException();
    }
}
