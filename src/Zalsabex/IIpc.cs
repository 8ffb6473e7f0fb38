/*
 * Declares sending a message to an IPC id and creating a disposable server backed by a handler.
 */
using System;
namespace Zalsabex
{
    public interface IIpc
    {
        bool SendMessage(string ipc_id, string message);
        IDisposable CreateServer(string ipc_id, IPC.MessageHandler cb);
    }
}
