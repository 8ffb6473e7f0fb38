/*
 * Declares the outcome codes reported for network scans, share listing and logins, and a share
 * record that carries only the share's name.
 */
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    public enum ScanStatus
    {
     	Idle, InProgress, NetworkError, UnexpectedError
    }

    public enum ShareListStatus
    {
     	NotAttempted, InProgress, Success,
     	NetworkError, ProtocolError, AuthError, GuestAuthError, UnexpectedError
    }

    /// <summary>
    /// Holds the same outcomes as ShareListStatus, plus ServerNotFoundError and ShareNotFoundError.
    /// </summary>
    public enum CIFSLoginStatus
    {
     	NotAttempted, InProgress, Success,
     	NetworkError, ProtocolError, AuthError, GuestAuthError,
     	ServerNotFoundError, ShareNotFoundError, UnexpectedError
    }

    [ByVal]
    public sealed class CIFSShare
    {
        public string ShareName { get; set; }
    }

}
