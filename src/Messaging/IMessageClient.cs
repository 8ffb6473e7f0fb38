using System;

namespace Messaging
{
    /// <summary>
    /// Receives the responses to one request; isfinal is set on the last of them.
    /// </summary>
    public delegate void MessageResponseCallback(IMessage m, bool isfinal);

    /// <summary>
    /// Handles one incoming request; the responses go back through cx.
    /// </summary>
    public delegate void MessageDispatchCallback(IRequestContext cx, IMessage m);

    /// <summary>
    /// Sends requests to the other end of a connection (or in process) and hands their responses
    /// to the given callback.
    /// </summary>
    public interface IMessageClient
    {
        void SendRequest(IMessage m);
        void SendRequest(IMessage m, MessageResponseCallback cb);
        void SendRequest<T>(IMessage m, Action<T> cb) where T : class, IMessage;
    }
}
