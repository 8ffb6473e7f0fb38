using System;

namespace Zalsabex.Audio
{

    public delegate void IAudioSignal_InfoDelegate (IAudioSignal sender, string name, string value);

    public interface IAudioSignal : IDisposable
    {
        /*
         * Return the audio format this signal produces.
         */
        StreamFormat Format { get; }

        /// <summary>
        /// When false, Seek should not be called.
        /// </summary>
        bool CanSeek { get; }

        /*
         * Returns the current position (in sample frames) within the stream.
         */
        long FramePosition { get; }

        /// <summary>
        /// Null when the length is not known, as with a live stream.
        /// </summary>
        Nullable<long> FrameCount { get; }

        /*
         * Seek (move) within the stream.  Sets position in terms of frames.
         */
        void Seek (long whichframe);

        /*
         * Read audio frames into buffer (at position offset).
         */
        int Read (byte [] buffer, int offset, int frames);

        /// <summary>
        /// Raised with a name and value pair describing the signal.
        /// </summary>
        event IAudioSignal_InfoDelegate Info;
    }
}
