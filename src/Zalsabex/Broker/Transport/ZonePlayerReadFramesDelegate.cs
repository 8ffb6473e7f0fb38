namespace Zalsabex.Broker.Transport
{
    // It is okay to return less than the full request, the audio driver will simply come back in a bit to get the rest.
    // If stream_frame != -1, erase any samples after that position

    /// <summary>
    /// Delegate for reading frames out of a crossfader.
    /// The delegate will be called on the zone player's audio processing thread.
    /// </summary>
    /// <param name="buf">Buffer to receive frames</param>
    /// <param name="off">Offset into buffer</param>
    /// <param name="frames">Number of frames requested</param>
    /// <param name="stream_frame">If !=-1, set positionmade to this frame (used for seeks)</param>
    public delegate int ZonePlayerReadFramesDelegate(byte[] buf, int off, int frames, long stream_frame);
}
