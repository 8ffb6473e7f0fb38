/*
 * Declares the zalsabex.broker.core.messaging group, which holds a switch for the core's own
 * message loading and polling and holds the poll interval.
 */
using Zalsabex.BitsManagement;

namespace Zalsabex.BitsManagement.Contracts.Declarations;

[BitGroup("zalsabex.broker.core.messaging")]
public interface IMessagingBits : ITypedBitGroup
{
    [Bit("[INFERRED] Start the messaging module's own work at startup: load the cached messages and fetch new messages on a timer. When it is off, the core does not load the cache or poll, but a client that connects still asks for messages once, and those are fetched and shown.")]
    public bool Enable => true;

    /// <summary>
    /// 480 minutes is 8 hours between polls, and no Clamp bounds this value.
    /// </summary>
    [Bit("sets the time between polls of the server for new messages for the in-app messaging system.")]
    [Unit("minutes")]
    public int RefreshIntervalMinutes => 480;
}
