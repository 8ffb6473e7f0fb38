namespace MusicDb
{
    /// <summary>
    /// Where a streamed track's waveform came from. Messaging_Unknown stands for a name this build
    /// does not know; the name itself is kept with the message's unknown fields.
    /// </summary>
    public enum StreamingWaveformSource
    {
        StreamAnalysis,
        CloudCache,
        LocalDecode,
        Messaging_Unknown
    }
}
