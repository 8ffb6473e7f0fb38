/*
 * Holds fixed request settings and reads a receiver's Audio-Latency header, reporting "none" when
 * it is absent.
 */
namespace Zalsabex.Audio.AirPlay;

public static class AirPlayProtocol
{
    public const string DefaultUserAgent = "iTunes/12.6 (Macintosh; OS X 10.12.4)";
    public const int RequestTimeoutMs = 15000;

    internal static string ReportedAudioLatency(IDictionary<string, string> headers) =>
        headers.TryGetValue("Audio-Latency", out var value) ? value : "none";
}
