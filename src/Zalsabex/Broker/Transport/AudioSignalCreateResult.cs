/*
 * Holds named status values for audio signal creation failures, and the result of creating a
 * signal: the signal plus its format and subtitle strings.
 */
namespace Zalsabex.Broker.Transport;

public static class AudioSignalStatus
{
    public static Base.Status MediaTooSlow = new Base.Status("MediaTooSlow");
    public static Base.Status CorruptMedia = new Base.Status("CorruptMedia");
    public static Base.Status IOError = new Base.Status("IOError");
    public static Base.Status NotLoggedIn = new Base.Status("NotLoggedIn");
}

public sealed class AudioSignalCreateResult
{
    public Zalsabex.Audio.IAudioSignal Signal { get; set; }
    public string Format { get; set; }
    public string Subtitle { get; set; }
}
