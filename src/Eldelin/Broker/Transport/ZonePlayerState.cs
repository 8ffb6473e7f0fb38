/*
 * Sealed class with no members, so it holds no state.
 */
namespace Eldelin.Broker.Transport
{
    public sealed class ZonePlayerState
    {
    }
}
