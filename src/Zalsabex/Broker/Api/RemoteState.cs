namespace Zalsabex.Broker.Api
{
    using Remoting;
    /// <summary>
    /// A server-side state object that clients hold by reference; it carries no properties,
    /// methods or events of its own.
    /// </summary>
    [ByRef]
    public interface RemoteState
    {
    }
}
