using System;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByRef]
	public partial interface Playlist : PlaylistBase
	{
		string Name			 { get; }
		string SortKey		 { get; }
		// Type can be File for a file on the server
		// Different playlists may have alternative UI behavior based upon these types
		PlaylistType Type    { get; }
		// IsReadOnly is true for built in Eldelin playlists
		bool IsReadOnly      { get; }
		// IsDeletable is true for Soolooos and User playlists
		// It is false for iTunes Favorites
		bool IsDeletable     { get; }
		/// <summary>
		/// Nullable counts: null means the count is not known, which is distinct from an empty
		/// playlist.
		/// </summary>
		int? ItemCount		 { get; }
		// Additional description of the playlist
		string Description 	 { get; }
		// Curator of the Eldelin curated playlist
		string CuratedBy	 { get; }
		string ExternalLink	 { get; }
		// Genres for a curated playlist
		DataList<string> Genres { get; }
		// Profile this playlist belongs to
		Profile Profile      { get; }
		DateTime? ModificationTime { get; }
		Guid?	LocationId   { get; }
		bool IsExportSupported { get; }
		bool IsDownloadSupported { get; }
		bool ContainsLibraryItems { get; }

		// Additional browsing parameters for playlists with a lot of items
		int? AlbumCount		 { get; }
		int? MainPerformerCount { get; }
		int? TrackCount		 { get; }		
		int? LengthSeconds   { get; }
		DataList<Image> Images { get; }
		Image CoverImage     { get; }
		bool IsAvailable     { get; }
		bool IsPlayable      { get; }		
		DataList<TagLite> Tags { get; }
		DataList<string> SampleArtistNames { get; }
		Sooid? PlaylistFolderId { get; }
		bool HasUnplayableItems { get; }
		PlaylistImproverHelper ImproverHelper { get; }
		bool IsImproverActive { get; }

		AlbumQueryCriteria AlbumCriteria { get; }
		TrackQueryCriteria TrackCriteria { get; }

		/// <summary>
		/// Capability flag that is checked before VirtualItemsQuery is called.
		/// </summary>
		bool SupportsVirtualItemsQuery {
			get;
		}

		bool SupportsVirtualItemsQueryV2 {
			get;
		}

		/// <summary>
		/// Returns results through the callback; the profile id scopes the query to one listener.
		/// </summary>
		void VirtualItemsQuery(Sooid profileid, PlaylistItemQueryCriteria criteria, VirtualQueryParameters queryparams, ResultCallback<VirtualPlaylistItemQuery> cb_result);

		void GetItems(ResultCallback<Query<PlaylistItem>> cb_result);

		void GetItems(Sooid profileid, PlaylistItemQueryCriteria criteria, ResultCallback<Query<PlaylistItem>> cb_result);

		event Action<Playlist> Changed;
		event Action<Playlist> Deleted;

		/// <summary>
		/// Returns the items to queue when playback starts from the given item.
		/// </summary>
		void GetItemsForPlayback(PlaylistItem item, ResultCallback<IList<PlaylistItem>> cb_result);
	}
}
