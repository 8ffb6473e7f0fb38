/*
 * Central playlist service. It exposes the playlist and folder collections and the root folder,
 * capability flags for optional features, and operations to fetch, create, edit, insert into,
 * reorder, copy, move and delete playlists and folders. Operations report through a ResultCallback
 * instead of returning values; several overloads take no callback, and some default it to null.
 * Insertions take an InsertionPoint together with a relative_to_item. Changed signals updates to
 * the service.
 */
using System;
using Base;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;

namespace Zalsabex.Broker.Api
{
	[ByRef]
	public partial interface Playlists
	{
		DataList<Playlist> AllPlaylists               { get; }
		DataList<Playlist> LocalPlaylists             { get; }
		DataList<PlaylistFolder> AllPlaylistFolders   { get; }
		PlaylistFolder RootFolder   				  { get; }
		/// <summary>
		/// Capability flags; the newer smart playlist behavior has its own SupportsSmartPlaylistsV2
		/// flag, separate from SupportsSmartPlaylists.
		/// </summary>
		bool SupportsPlaylistParameters				  { get; }
		bool SupportsPlaylistImprover				  { get; }
		
		bool SupportsSmartPlaylists					  { get; }
		bool SupportsSmartPlaylistsV2				  { get; }

		bool SupportsPlaylistInsertionParameters	  { get; }

		bool SupportsPlaylistCoverImages              { get; }

		/// <summary>
		/// Two lookups, one from an existing PlaylistBase and one from a bare Sooid, both
		/// delivering the full Playlist through the callback.
		/// </summary>
		void GetPlaylist(PlaylistBase playlist, ResultCallback<Playlist> cb_result);
		
		void GetPlaylist(Sooid playlistId, ResultCallback<Playlist> cb_result);
		
		void GetPlaylistFolder(Sooid playlistFolderId,
			ResultCallback<PlaylistFolder> cb_result);
		
		/// <summary>
		/// The callback defaults to null, so callers may omit it when they do not need the new
		/// Playlist.
		/// </summary>
		void CreatePlaylistFromParameters(PlaylistParameters parameters, ResultCallback<Playlist> cb_result = null);
		
		/// <summary>
		/// Edits an existing playlist from a PlaylistParameters object, the counterpart of
		/// CreatePlaylistFromParameters.
		/// </summary>
		void UpdatePlaylist(Playlist playlist, PlaylistParameters parameters, ResultCallback cb_result);
		
		/// <summary>
		/// All four Create overloads share profile, name, description and
		/// overwrite_on_duplicate_name, and differ only in the seed content: none, a zone, media
		/// ids or another playlist.
		/// </summary>
		void CreatePlaylist(Profile profile, string name, string description, bool overwrite_on_duplicate_name, ResultCallback<Playlist> cb_result = null);
		
		void CreatePlaylistFromZone(Profile profile, string name, string description, bool overwrite_on_duplicate_name, Zone zone, ResultCallback<Playlist> cb_result = null);
		
		void CreatePlaylistFromMediaIds(Profile profile, string name, string description, bool overwrite_on_duplicate_name, IEnumerable<long> mediaids, ResultCallback<Playlist> cb_result = null);
		
		void CreatePlaylistFromPlaylist(Profile profile, string name, string description, bool overwrite_on_duplicate_name, Playlist playlist, ResultCallback<Playlist> cb_result = null);
		
		/// <summary>
		/// Takes no callback, so this call itself reports no completion or failure to the caller.
		/// </summary>
		void RemoveItems(Playlist playlist, IEnumerable<PlaylistItem> items);

		/// <summary>
		/// Insert methods come in pairs: one without a callback, and one that also delivers a
		/// PlaylistInsertionResult. For playlists, the callback overload also takes a Profile.
		/// </summary>
		void InsertMedia(Playlist playlist, IEnumerable<long> mediaids, InsertionPoint insertionpoint, PlaylistItem relative_to_item);
		
		void InsertMedia(Playlist playlist, IEnumerable<long> mediaids, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result);
		
		void InsertAlbums(Playlist playlist, IEnumerable<AlbumBase> albums, InsertionPoint insertionpoint, PlaylistItem relative_to_item);
		
		void InsertAlbums(Playlist playlist, IEnumerable<AlbumBase> albums, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result);
		
		void InsertTracks(Playlist playlist, IEnumerable<TrackBase> tracks, InsertionPoint insertionpoint, PlaylistItem relative_to_item);
		
		void InsertTracks(Playlist playlist, IEnumerable<TrackBase> tracks, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result);
		
		void InsertWorks(Playlist playlist, IEnumerable<WorkBase> works, InsertionPoint insertionpoint, PlaylistItem relative_to_item);
		
		void InsertWorks(Playlist playlist, IEnumerable<WorkBase> works, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result);
		
		void InsertPerformances(Playlist playlist, IEnumerable<PerformanceBase> performances, InsertionPoint insertionpoint, PlaylistItem relative_to_item);
		
		void InsertPerformances(Playlist playlist, IEnumerable<PerformanceBase> performances, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result);

		void InsertPerformers(Playlist playlist, IEnumerable<PerformerBase> performers, InsertionPoint insertionpoint, PlaylistItem relative_to_item);
		
		void InsertPerformers(Playlist playlist, IEnumerable<PerformerBase> performers, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result);

		/// <summary>
		/// Composers are passed as PerformerBase, the same type as performers, so only the method
		/// chosen separates composer inserts from performer inserts.
		/// </summary>
		void InsertComposers(Playlist playlist, IEnumerable<PerformerBase> composers, InsertionPoint insertionpoint, PlaylistItem relative_to_item);
		
		void InsertComposers(Playlist playlist, IEnumerable<PerformerBase> composers, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result);
		
		void InsertPlaylists(Playlist playlist, IEnumerable<Playlist> playlists, InsertionPoint insertionpoint, PlaylistItem relative_to_item);
		
		/// <summary>
		/// Unlike its pair, this overload also takes a Profile as well as the callback.
		/// </summary>
		void InsertPlaylists(Profile profile, Playlist playlist, IEnumerable<Playlist> playlists, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result);
		
		/// <summary>
		/// Runs a duplicate check described by the parameters object and delivers a
		/// PlaylistDuplicateCheckResult.
		/// </summary>
		void CheckDuplicate(PlaylistDuplicateCheckParameters parameters, ResultCallback<PlaylistDuplicateCheckResult> cb_result);

		/// <summary>
		/// Takes all insertion options in one PlaylistInsertionParameters object instead of the
		/// per-type Insert overloads.
		/// </summary>
		void InsertMediaUnified(Playlist playlist, PlaylistInsertionParameters parameters, ResultCallback<PlaylistInsertionResult> cb_result);		

		/// <summary>
		/// Move between playlists has no callback overload, while Copy has one that returns a
		/// PlaylistInsertionResult.
		/// </summary>
		void MoveItemsFromPlaylist(Playlist from_playlist, Playlist to_playlist, IEnumerable<PlaylistItem> items, InsertionPoint insertionpoint, PlaylistItem relative_to_item);
		
		void CopyItemsFromPlaylist(Playlist from_playlist, Playlist to_playlist, IEnumerable<PlaylistItem> items, InsertionPoint insertionpoint, PlaylistItem relative_to_item);

		void CopyItemsFromPlaylist(Playlist from_playlist, Playlist to_playlist, IEnumerable<PlaylistItem> items, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback<PlaylistInsertionResult> cb_result);

		/// <summary>
		/// Moves items within the given playlist; the completion callback is optional and defaults
		/// to null.
		/// </summary>
		void MoveItems(Playlist playlist, IEnumerable<PlaylistItem> items, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback cb_done = null);

		void MoveItem(Playlist playlist, PlaylistItem item, InsertionPoint insertionpoint, PlaylistItem relative_to_item, ResultCallback cb_done = null);

		void SetProfile(Playlist playlist, Profile profile, ResultCallback cb_done);
		
		void Delete(Playlist playlist, ResultCallback cb_result);
		
		/// <summary>
		/// Two Rename overloads: one states whether a name clash overwrites, and the other leaves
		/// that choice out.
		/// </summary>
		void Rename(Playlist playlist, string name, bool overwrite_on_duplicate_name, ResultCallback cb_result = null);
		
		void Rename(Playlist playlist, string name, ResultCallback cb_result = null);
		
		void SetDescription(Playlist playlist, string new_description, ResultCallback cb_result = null);

		/// <summary>
		/// Takes a profile id and a count and delivers the resulting playlists through the
		/// callback.
		/// </summary>
		void GetTopPlaylists(Sooid profileid, int count, ResultCallback<DataList<Playlist>> cb_result);
		
		void GetRootPlaylistFolder(ResultCallback<PlaylistFolder> cb_result);
		
		void NewFolder(string name, Sooid parentid, ResultCallback<PlaylistFolder> cb_result);
		
		/// <summary>
		/// This overload also lets the caller supply the new folder's own id.
		/// </summary>
		void NewFolder(string name, Sooid folderid, Sooid parentid, ResultCallback<PlaylistFolder> cb_result);
		
		/// <summary>
		/// Folder operations work on ids rather than PlaylistFolder objects and deliver a
		/// PlaylistFolder through the callback.
		/// </summary>
		void DeleteFolder(Sooid folderid, ResultCallback<PlaylistFolder> cb_result);
		
		void MoveFolder(Sooid folderid, Sooid destinationid, ResultCallback<PlaylistFolder> cb_result);
		
		void RenameFolder(Sooid folderid, string new_name, ResultCallback<PlaylistFolder> cb_result);

		/// <summary>
		/// destination_sooid names the target, and the moved Playlist comes back through the
		/// callback.
		/// </summary>
		void MovePlaylist(Playlist playlist, Sooid destination_sooid, ResultCallback<Playlist> cb_result);

		/// <summary>
		/// Generate and Release are paired calls for a playlist's improver, and each confirms
		/// through its callback.
		/// </summary>
		void GeneratePlaylistImprover(Playlist playlist, ResultCallback cb_result);
		void ReleasePlaylistImprover(Playlist playlist, ResultCallback cb_result);

		// Active is set when the UI for the playlist is up and wanting playlist UI indicators
		void NotifyPlaylistActive(Sooid profileid, Sooid playlistid);

		event Action<Playlists> Changed;
	}
}
