/*
 * Holds whether a TOC identification succeeded and the track tags it produced.
 */
using System.Collections.Generic;
using Zalsabex;

namespace Eldelin.Metadata.Identifier
{
    public class IdentifyTocResult
    {
        public IList<MusicTags> TrackTags { get; private set; }
        public bool Success { get; private set; }
        public IdentifyTocResult(bool success) : this(success, new MusicTags[] { }) {}
        public IdentifyTocResult(bool success, IEnumerable<MusicTags> track_tags)
        {
            // Copies the sequence, so later changes to the caller's collection do not reach
            // TrackTags; a null argument throws.
            TrackTags = new List<MusicTags>(track_tags);
            Success = success;
        }
    }
}
