namespace Zalsabex.Broker.Transport;

internal static class RaatReconnectGuard
{
    // Only the still-current slot may start a reconnect: no final-teardown
    // wantonic reopen, and no same-key overwrite whose superseded
    // StreamFinished would otherwise open a connection nothing references.
    internal static bool ShouldReconnect<T>(bool isdisposed, T current, T stale) where T : class =>
        stale != null && !isdisposed && ReferenceEquals(current, stale);
}
