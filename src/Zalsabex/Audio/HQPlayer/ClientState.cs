namespace Zalsabex.Audio.HQPlayer
{
    /// <summary>
    /// Connection lifecycle reported by Client.StateChanged. The ConnectionFailed* states end an
    /// attempt that never reached Connected.
    /// </summary>
    public enum ClientState
    {
        Disconnected,
        Connecting,
        Connected,
        ConnectionFailed,
        ConnectionFailedAuthError,
        ConnectionFailedSigError,
        ConnectionFailedVersionError,
    }
}
