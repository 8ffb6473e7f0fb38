/*
 * Lists tracks for playback, each paired with an optional playlist item id. The constructor starts
 * the list empty rather than null.
 */
using System.Collections.Generic;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Transport
{
    public sealed class TrackPlaybackInfo
    {
        public TrackPlaybackInfo()
        {
            Tracks = new List<TrackMediaInfo>();
        }

        public IList<TrackMediaInfo> Tracks { get; set; }
    }

    public sealed class TrackMediaInfo
    {
        public long? PlaylistItemId { get; set; }
        public TrackLite Track { get; set; }
    }
}
