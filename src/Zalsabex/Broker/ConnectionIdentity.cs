using Zalsabex.Concurrency;

namespace Zalsabex.Broker;

/// <summary>
/// Provides access to the identity of the current connection, allowing you to distinguish between different connections in shared state.
/// </summary>
public static class ConnectionIdentity
{
    /// <summary>
    /// The owner token of the current SharedState of MediaThread serves as the connection's
    /// identity object.
    /// </summary>
    public static object Current => SharedState<MediaThread>.CurrentOwnerToken;
}
