namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Values have gaps (3 and 5 are unused); keep the numbers as they are.
    /// </summary>
    public enum ConnectionStatus : int
    {
        Connecting = 0,
        Authenticating = 1,
        ConnectionFailed = 2,
        InvalidVersion = 4,
        Connected = 6,
    }
}
