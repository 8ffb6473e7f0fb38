using Zalsabex.Broker.Remoting;
using System;
using Base;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Describes the incoming stream at the head of the signal path. A null numeric value means the
    /// value is unknown for this source.
    /// </summary>
    [ByRef]
    public interface SourceSignalPathElement
    {
        // The native format of the incoming file (contains all container and codec information, i.e. "FLAC", "MP3 CBR 320kHz")
        string Format { get; }

        // Sample rate of the incoming file, in Hz
        int? SampleRate { get; }

        // Bits per sample of the incoming file
        int? BitsPerSample { get; }

        // Channel count of the incoming file
        int? Channels { get; }

        // Whether the incoming source is DTS
        bool IsDts { get; }

        // The bit rate of the incoming file
        int? BitRate { get; }

        // Sample rate of the original MQA master, in Hz. Not all MQA files are authenticated, so this is not necessarily MQA.
        int? MQASampleRate { get; }

        // Content source of the current track (null if not known / not supported)
        MediaSource? ContentSource { get; }

        // Current audio media input (null if not known / not supported)
        AudioInputMedia AudioInputMedia { get; }

        /// <summary>
        /// Raised when the playing track or input changes any of these values.
        /// </summary>
        event Action<SourceSignalPathElement> Changed;
    }
}
