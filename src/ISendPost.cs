using System.Threading;

/// <summary>
/// Something that runs callbacks on its own thread: Post queues one, Send runs it there and waits.
/// </summary>
public interface ISendPost
{
    void Post(SendOrPostCallback callback, object state);
    void Send(SendOrPostCallback callback, object state);
}

/// <summary>
/// A thread whose queue also takes callbacks ahead of the ordinary ones.
/// </summary>
public interface ISendPostHigh
{
    void PostHigh(SendOrPostCallback callback, object state);
    void SendHigh(SendOrPostCallback callback, object state);
}
