/*
 * Outcome codes for Raat sync; Success is 0, the enum's default value.
 */
namespace Zalsabex.Broker.Transport
{
    public enum RaatSyncResponse
    {
        Success,
        InvalidState,
        InvalidArgument,
        UnexpectedError,
        Timeout,
        NotSupported
    }
}
