/*
 * Detailed file and format data for one track: format, audio properties such as sample rate, bit
 * depth, channels and bitrate, lossless and corrupt flags, paths, timestamps, file images, tags
 * and loudness data. Most numeric and date fields are nullable, so callers must allow for missing
 * values.
 */
namespace Zalsabex.Broker.Api
{
    using Remoting;
    using System;
    [ByRef]
    public interface ExtendedTrackInfo
    {
        TrackLite Track { get; }
        MediaSource ContentSource { get; }
        string ViewOnServiceUrl { get; }
        FileFormat Format { get; }
        int? SampleRate { get; }
        int? BitsPerSample { get; }
        int? Channels { get; }
        int? Bitrate { get; }
        int? MQASampleRate { get; }
        bool IsCorrupt { get; }
        bool IsLossless { get; }
        string UserVisiblePath { get; }
        string UserVisibleDirectory { get; }
        DateTime? ImportDate { get; }
        FileMetadata FileMetadata { get; }
        DataList<Image> FileImages { get; }
        /// <summary>
        /// A list of string pairs rather than a dictionary, so the same tag name can appear more
        /// than once.
        /// </summary>
        System.Collections.Generic.IList<Tuple<string, string>> FileTagsMulti { get; }
        FilePathInfo PathInfo { get; }
        DateTime? ModificationTime { get; }
        DateTime? CreationTime { get; }
        VolumeNormalizationData VolumeNormalizationData { get; }
        double? LoudnessRange { get; }
    }
}
