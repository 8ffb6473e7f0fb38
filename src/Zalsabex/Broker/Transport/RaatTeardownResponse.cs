/*
 * Outcome codes for Raat teardown; unlike sync, it has no Timeout or NotSupported.
 */
namespace Zalsabex.Broker.Transport
{
    public enum RaatTeardownResponse
    {
        Success,
        InvalidState,
        InvalidArgument,
        UnexpectedError
    }
}
