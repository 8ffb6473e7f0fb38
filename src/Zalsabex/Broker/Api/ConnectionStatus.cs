namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Keep the numbers as they are.
    /// </summary>
    public enum ConnectionStatus : int
    {
        Connecting = 0,
        Authenticating = 1,
        ConnectionFailed = 2,
        NotConnected = 3,
        InvalidVersion = 4,
        Reconnecting = 5,
        Connected = 6,
    }
}
