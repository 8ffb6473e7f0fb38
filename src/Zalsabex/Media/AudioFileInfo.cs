/*
 * Stream format of a decoded audio source, extended with its container FileFormat and an optional
 * total frame count, which MediaDecoderStream reports as DurationSamples.
 */
namespace Zalsabex.Media;

public class AudioFileInfo : Zalsabex.Audio.StreamFormat
{
    public readonly Zalsabex.Media.FileFormat Format;
    public readonly long? FrameCount;

    public AudioFileInfo(
        Zalsabex.Media.FileFormat format,
        int samplerate,
        int bitspersample,
        int channels,
        Zalsabex.Audio.StreamChannelLayout layout,
        long? framecount ) : base( channels, bitspersample, samplerate, layout, false )
    {
        Format = format;
        FrameCount = framecount;
    }

    public override string ToString()
    {
        // The text omits Format.
        return string.Format( "StreamParams[SampleRate={0}, BitsPerSample={1}, Channels={2}, Layout={3} FrameCount={4}]", SampleRate, BitsPerSample, Channels, ChannelLayout, FrameCount );
    }
}
