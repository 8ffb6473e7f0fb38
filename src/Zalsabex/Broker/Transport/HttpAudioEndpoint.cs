namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// Audio served over HTTP to a device that pulls it: a response with no encoded output queued
    /// yet waits this long before looking again.
    /// </summary>
    public static class HttpAudioEndpoint
    {
        public const int KWaitIntervalMilliseconds = 50;
    }
}
