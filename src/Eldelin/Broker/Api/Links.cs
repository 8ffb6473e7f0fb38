using System;
using Eldelin.Broker.Remoting;

namespace Eldelin.Broker.Api
{
    [ByVal]
    public sealed class PerformerLink : PerformerBase
    {
        public PerformerLink()
        {
        }
        public PerformerLink(Broker broker, long s)
        {
            PerformerId = s;
            Broker = broker;
        }
        public long PerformerId { get; set; }
        public Broker Broker { get; set; }
        /// <summary>
        /// The source is recomputed on every read from the lowest byte of PerformerId. A Tidal
        /// artist type byte gives Tidal, and any type byte not listed in GetMediaSource gives
        /// Local.
        /// </summary>
        public MediaSource Source
        {
            get
            {
                return Utils.GetMediaSource(PerformerId);
            }
        }
    }

    [ByVal]
    public sealed class PlaylistLink : PlaylistBase
    {
        public PlaylistLink()
        {
        }
        public PlaylistLink(Broker broker, Sooid s)
        {
            // Unlike the long-based links, this one stores a Sooid, and Source reads its Type
            // directly.
            PlaylistId = s;
            Broker = broker;
        }
        public Sooid PlaylistId { get; set; }
        public Broker Broker { get; set; }
        public MediaSource Source
        {
            get
            {
                return Utils.GetMediaSource(PlaylistId);
            }
        }
    }

    [ByVal]
    public sealed class MixLink : MixBase
    {
        public MixLink()
        {
        }
        public MixLink(Broker broker, Sooid s)
        {
            MixId = s;
            Broker = broker;
        }
        public Sooid MixId { get; set; }
        public Broker Broker { get; set; }
        public MediaSource Source
        {
            get
            {
                return Utils.GetMediaSource(MixId);
            }
        }
    }

    [ByVal]
    public sealed class TagLink : TagBase
    {
        public TagLink()
        {
        }
        public TagLink(Broker broker, Sooid s)
        {
            TagId = s;
            Broker = broker;
        }
        public Sooid TagId { get; set; }
        public Broker Broker { get; set; }
        public MediaSource Source
        {
            get
            {
                return Utils.GetMediaSource(TagId);
            }
        }
    }

    [ByVal]
    public sealed class HistoryPlayLink : HistoryPlayBase
    {
        public HistoryPlayLink()
        {
        }
        /// <summary>
        /// t must not be null, because it is dereferenced straight away. BrokerId and TrackBase are
        /// copied as they are, so the link shares the same TrackBase object as the source play.
        /// </summary>
        public HistoryPlayLink(HistoryPlay t)
        {
            HistoryPlayId = t.HistoryPlayId;
            Broker = t.Broker;
            TrackBase = t.TrackBase;
            BrokerId = t.BrokerId;
        }
        public Guid BrokerId { get; set; }
        public long HistoryPlayId { get; set; }
        public Broker Broker { get; set; }
        public TrackBase TrackBase { get; set; }
    }
    [ByVal]
    public sealed class TrackLink : TrackBase
    {
        public TrackLink()
        {
        }
        public TrackLink(Broker broker, long s)
        {
            TrackId = s;
            Broker = broker;
        }
        /// <summary>
        /// Only the id and the broker are copied from the lite track; none of its other data is
        /// carried over.
        /// </summary>
        public TrackLink(TrackLite t)
        {
            TrackId = t.TrackId;
            Broker = t.Broker;
        }
        public long TrackId { get; set; }
        public Broker Broker { get; set; }
        public MediaSource Source
        {
            get
            {
                return Utils.GetMediaSource(TrackId);
            }
        }
    }

    [ByVal]
    public sealed class PlaylistItemLink : PlaylistItemBase
    {
        public PlaylistItemLink()
        {
        }
        public PlaylistItemLink(PlaylistItem t)
        {
            PlaylistItemId = t.PlaylistItemId;
            // The track is reduced to a TrackLink, so t.Track must not be null, because that
            // constructor dereferences it. Playlist, by contrast, is kept as a reference to the
            // full object.
            Track = new TrackLink(t.Track);
            Playlist = t.Playlist;
        }
        public long PlaylistItemId { get; set; }
        public TrackBase Track { get; set; }
        public Playlist Playlist { get; set; }
    }
    [ByVal]
    public sealed class WorkLink : WorkBase
    {
        public WorkLink()
        {
        }
        public WorkLink(Broker broker, long s)
        {
            WorkId = s;
            Broker = broker;
        }
        public long WorkId { get; set; }
        public Broker Broker { get; set; }
        public MediaSource Source
        {
            get
            {
                return Utils.GetMediaSource(WorkId);
            }
        }
    }

    [ByVal]
    public sealed class AlbumLink : AlbumBase
    {
        public AlbumLink()
        {
        }
        public AlbumLink(Broker broker, long s)
        {
            AlbumId = s;
            Broker = broker;
        }
        public long AlbumId { get; set; }
        public Broker Broker { get; set; }
        public MediaSource Source
        {
            get
            {
                return Utils.GetMediaSource(AlbumId);
            }
        }
    }
}
