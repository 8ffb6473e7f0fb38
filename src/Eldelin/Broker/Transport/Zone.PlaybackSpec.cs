using System;
using System.Collections.Generic;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Transport
{
    /// <summary>
    /// TrackPlaybackSpec is used to request playback from arbitrary sources of tracks (and other media).
    /// It's used when making playback requests via Zone.Request.
    /// </summary>
    public sealed class TrackPlaybackSpec
    {
		public TrackPlaybackSpec()
		{
		}

        public TrackPlaybackSpec(TrackBase track, long? playlistitemid = null)
        {
            // The fast path is kept for anything that isn't a full Track, and for full Tracks from
            // the Zalsabex source. A non-TrackLite value leaves it null through the as-cast.
            if (!(track is Track) || track.Source == MediaSource.Zalsabex)
                TrackFastPath = track as TrackLite;

            // track must not be null, since it is dereferenced directly here.
            MediaId = track.TrackId;
            PlaylistItemId = playlistitemid;
            SourceHint = track.Source;
        }

        /// <summary>
        /// These entity constructors set MediaId and SourceHint; the criteria constructors below
        /// leave both null and set only the one criteria object they take.
        /// </summary>
        public TrackPlaybackSpec(AlbumBase album, bool favoritesonly = false, bool includehidden = false)
        {
            MediaId = album.AlbumId;
            FavoritesOnly = favoritesonly;
            IncludeHidden = includehidden;
            SourceHint = album.Source;
        }

        public TrackPlaybackSpec(PerformanceBase performance, bool includehidden = false)
        {
            MediaId = performance.PerformanceId;
            IncludeHidden = includehidden;
            SourceHint = performance.Source;
        }

        public TrackPlaybackSpec(WorkBase work, bool includehidden = false)
        {
            MediaId = work.WorkId;
            IncludeHidden = includehidden;
            SourceHint = work.Source;
        }

        public TrackPlaybackSpec(PerformerBase performer, bool includehidden = false)
        {
            MediaId = performer.PerformerId;
            IncludeHidden = includehidden;
            SourceHint = performer.Source;
        }

        public TrackPlaybackSpec(AlbumQueryCriteria criteria)
        {
            this.AlbumCriteria = criteria;
        }

        public TrackPlaybackSpec(TrackQueryCriteria criteria)
        {
            this.TrackCriteria = criteria;
        }

        public TrackPlaybackSpec(PerformerQueryCriteria criteria)
        {
            this.PerformerCriteria = criteria;
        }

        public TrackPlaybackSpec(WorkQueryCriteria criteria)
        {
            this.WorkCriteria = criteria;
        }

        /// <summary>
        /// Folder and playlist requests carry the container along with the criteria that select
        /// items within it.
        /// </summary>
        public TrackPlaybackSpec(Folder folder, FolderItemQueryCriteria criteria)
        {
            this.Folder = folder;
            this.FolderItemCriteria = criteria;
        }

        public TrackPlaybackSpec(Playlist playlist, PlaylistItemQueryCriteria criteria)
        {
            this.Playlist = playlist;
            this.PlaylistItemCriteria = criteria;
        }

        public TrackLite TrackFastPath { get; set; }
        public MediaSource? SourceHint { get; set; }
        /// <summary>
        /// Never set by any constructor; it stays Guid.Empty unless assigned by the caller.
        /// </summary>
        public Guid BrokerId { get; set; }
        public long? MediaId { get; set; }

        // For playlist items, None of the criteria fields may be set, favoritesonly must be false
        // and playlistitemid must be a valid id.
        public long? PlaylistItemId { get; set; }
        public AlbumQueryCriteria AlbumCriteria { get; set; }
        public PerformerQueryCriteria PerformerCriteria { get; set; }
        public TrackQueryCriteria TrackCriteria { get; set; }
        public WorkQueryCriteria WorkCriteria { get; set; }
        public FolderItemQueryCriteria FolderItemCriteria { get; set; }
        public PlaylistItemQueryCriteria PlaylistItemCriteria { get; set; }

        public Playlist Playlist { get; set; }
        public Folder Folder { get; set; }

        public bool FavoritesOnly { get; set; }
        public bool IncludeHidden { get; set; }
        public bool IsComposer { get; set; }

        /// <summary>
        /// Only relevant for Works.  Forces the inclusion of non-canonical performances.
        /// </summary>
        public bool IncludeAllPerformances { get; set; }

		/// <summary>
		/// Kept with the request, sent/used by analytics
		/// </summary>
		public Dictionary<string, string> AnalyticsProps { get; set; }
    }
}
