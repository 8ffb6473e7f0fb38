namespace Messaging
{
    /// <summary>
    /// Raised once when the connection a request came on goes away.
    /// </summary>
    public delegate void RequestContextDiedDelegate(IRequestContext cx);

    /// <summary>
    /// The answering end of one request: its responses go back to the requester, isfinal marking
    /// the last of them (SendResponse(m) sends a final one).
    /// </summary>
    public interface IRequestContext
    {
        void SendResponse(IMessage m, bool isfinal);
        void SendResponse(IMessage m);
        event RequestContextDiedDelegate Died;
    }
}
