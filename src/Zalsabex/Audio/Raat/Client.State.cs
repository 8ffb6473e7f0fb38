/*
 * Names the connection states that a client reports on state changes.
 */
namespace Zalsabex.Audio.Raat
{
    public enum ClientState
    {
        Connecting,
        Connected,
        ConnectionFailed,
        Disconnected
    }
}
