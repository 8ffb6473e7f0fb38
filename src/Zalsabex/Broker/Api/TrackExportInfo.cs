using System;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Describes an entry in the set of tracks to export.
    /// </summary>
    [ByVal]
    public sealed class TrackExportInfo
    {
        /// <summary>
        /// Starts with an empty duplicate list so the server can append without a null check.
        /// </summary>
        public TrackExportInfo()
        {
            // Nested entries are the same type, so a duplicate may in turn carry its own
            // DuplicateTracks list; keep this list empty on duplicates to avoid deep trees.
            DuplicateTracks = new List<TrackExportInfo>();
        }

        /// <summary>
        /// Id of the track to be exported.
        /// </summary>
        public Sooid TrackId { get; set; }

        /// <summary>
        /// Track object. Here to simplify client implementations.
        /// </summary>
        public TrackLite Track { get; set; }

        /// <summary>
        /// Indicates if the given track will be exported in its original format, or will be transcoded.
        /// </summary>
        public FileFormat Format { get; set; }

        /// <summary>
        /// Path to which the track will be exported.
        /// </summary>
        public string FilePath { get; set; }

        /// <summary>
        /// Location of the track in generated content.
        /// </summary>
        public string HttpPath { get; set; }

        /// <summary>
        /// If the server detects multiple track with similar attributes and the same format, only one of them will be returned in the main list.
        /// However, the other(s) will be listed as DuplicateTracks. This way, it is easy for the client to detect those duplicate and
        /// keep them in order via explicit selection in the client UI if they need them.
        /// </summary>
        public IList<TrackExportInfo> DuplicateTracks { get; set; }

        /// <summary>
        /// File-based tags to include at export time.
        /// </summary>
        public IList<System.Tuple< string, string>> FileTags { get; set; }

        /// <summary>
        /// The original sample-rate of this track if it is an MQA file
        /// </summary>
        public int? MQAOriginalSampleRate { get; set; }
    }
}
