/*
 * Describes what to play: each constructor fills a different subset of fields, leaving the rest at
 * their defaults. The subset is an entity id with its source hint, a query criteria object, or a
 * folder or playlist with item criteria. MediaId holds a track, album, performance, work or
 * performer id depending on the constructor used, so it is only meaningful together with what else
 * was set. BrokerId, IsComposer, IncludeAllPerformances and AnalyticsProps are set by no
 * constructor and must be assigned afterwards.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Transport
{
	public sealed class TrackPlaybackSpec
	{
		public TrackPlaybackSpec()
		{
		}

		public TrackPlaybackSpec(TrackBase track, long? playlistitemid = null)
		{
			// TrackFastPath is set for anything that is not a full Track, and for local Tracks;
			// the as-cast leaves it null when the object is not a TrackLite.
			if (!(track is Track) || track.Source == MediaSource.Local)
			{
				TrackFastPath = (track as TrackLite);
			}
			// track must be non-null; its id, its source and the optional playlist item id are
			// copied whatever the fast-path decision was.
			MediaId = new long?(track.TrackId);
			PlaylistItemId = playlistitemid;
			SourceHint = new MediaSource?(track.Source);
		}

		public TrackPlaybackSpec(AlbumBase album, bool favoritesonly = false, bool includehidden = false)
		{
			MediaId = new long?(album.AlbumId);
			FavoritesOnly = favoritesonly;
			IncludeHidden = includehidden;
			SourceHint = new MediaSource?(album.Source);
		}

		public TrackPlaybackSpec(PerformanceBase performance, bool includehidden = false)
		{
			MediaId = new long?(performance.PerformanceId);
			IncludeHidden = includehidden;
			SourceHint = new MediaSource?(performance.Source);
		}

		public TrackPlaybackSpec(WorkBase work, bool includehidden = false)
		{
			MediaId = new long?(work.WorkId);
			IncludeHidden = includehidden;
			SourceHint = new MediaSource?(work.Source);
		}

		public TrackPlaybackSpec(PerformerBase performer, bool includehidden = false)
		{
			MediaId = new long?(performer.PerformerId);
			IncludeHidden = includehidden;
			SourceHint = new MediaSource?(performer.Source);
		}

		/// <summary>
		/// Criteria constructors set no MediaId or SourceHint, so both stay null and only the
		/// criteria identify what to play.
		/// </summary>
		public TrackPlaybackSpec(AlbumQueryCriteria criteria)
		{
			AlbumCriteria = criteria;
		}

		public TrackPlaybackSpec(TrackQueryCriteria criteria)
		{
			TrackCriteria = criteria;
		}

		public TrackPlaybackSpec(PerformerQueryCriteria criteria)
		{
			PerformerCriteria = criteria;
		}

		public TrackPlaybackSpec(WorkQueryCriteria criteria)
		{
			WorkCriteria = criteria;
		}

		public TrackPlaybackSpec(Folder folder, FolderItemQueryCriteria criteria)
		{
			Folder = folder;
			FolderItemCriteria = criteria;
		}

		public TrackPlaybackSpec(Playlist playlist, PlaylistItemQueryCriteria criteria)
		{
			Playlist = playlist;
			PlaylistItemCriteria = criteria;
		}

		public TrackLite TrackFastPath { get; set; }

		public MediaSource? SourceHint { get; set; }

		public Guid BrokerId { get; set; }

		public long? MediaId { get; set; }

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

		public bool IncludeAllPerformances { get; set; }

		public Dictionary<string, string> AnalyticsProps { get; set; }
	}
}
