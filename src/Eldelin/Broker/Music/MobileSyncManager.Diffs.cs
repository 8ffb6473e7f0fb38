/*
 * Works out what changed since a mobile client last synced, for three sections: listen-later
 * items, playlist folders and playlists. Each diff method matches live objects against the
 * client's saved state by id, then fills the response's added, updated and removed lists. It then
 * replaces that section of the client state with what was just sent, so the next sync diffs
 * against it. Removed ids start as every id in the old state, and each one still present is struck
 * off. Each method returns true when any of its three lists is non-empty.
 */
using Eldelin.Broker.Api;
using Eldelin.Broker.Audioscrobbler;
using Zalsabex;
using Eldelin.Msg.Metadata;
using Eldelin.Broker.Metadata;
using Eldelin.Broker.Mobile;
using Eldelin.Broker.Remoting;
using Eldelin.Broker.Storage;
using Eldelin.Messaging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Eldelin.Broker.Music;

public partial class MobileSyncManager: IDisposable
{
	private async Task<bool> GetListenLaterDiff(MobileSyncRequest req, MobileSyncClientState clientstate, MobileSyncResponse response)
	{
		IEnumerable<ProfileListenLaterData> profileListenLaters = _library.ProfileDb.LoadProfileListenLaterData();
		// Cleared entries are dropped, and so are entries whose profile id, wrapped as a Sooid,
		// does not resolve through GetProfile. The query is lazy, so GetProfile runs twice for
		// each kept entry.
		IEnumerable<Api.ListenLaterItem> items = profileListenLaters.Where((ProfileListenLaterData x) => x.State != ProfileListenState.Cleared).Where((ProfileListenLaterData x) => _library.Env.GetProfile((Sooid?)new Sooid(63, x.ProfileId)) != null).Select((ProfileListenLaterData x) => _library.RealizeListenLaterItem(_library.Env.GetProfile((Sooid?)new Sooid(63, x.ProfileId)), x, true));
		// RealizeListenLaterItem may yield null; those items, and any that ListenLaterList does
		// not accept, are filtered out.
		items = items.Where((Api.ListenLaterItem x) => x != null && LibraryApi.ListenLaterList.Accepts(x));
		if (!req.supportsShows)
		{
			// For clients without show support, an item is dropped if its album or its track's
			// album is a show.
			items = items.Where((Api.ListenLaterItem x) => x.Album == null || x.Album.Type != AlbumType.Show);
			items = items.Where((Api.ListenLaterItem x) => x.Track == null || x.Track.Album == null || x.Track.Album.Type != AlbumType.Show);
		}
		// ToList materialises the newest-first order, so both loops below walk the same list
		// instead of re-running the query.
		items = items.OrderByDescending((Api.ListenLaterItem x) => x.Timestamp).ToList();
		await CheckYield();
		// Starts as every entry the client holds; the entries matched below are taken out, and
		// those left over are reported as removed.
		List<ObjectIdProfile> removedListenLateritems = ((clientstate.listenLaterItems != null) ? clientstate.listenLaterItems.Select((MobileSyncClientStateListenLater x) => new ObjectIdProfile
		{
			objectId = x.objectId,
			objectType = x.objectType,
			profileId = x.profileId
		}).ToList() : new List<ObjectIdProfile>());
		List<MobileSyncClientStateListenLater> clientListenLaterStates = new List<MobileSyncClientStateListenLater>();
		await CheckYield();
		Account account = _library.State.Accounts.Account;
		// With no account, no profile settings are added, but the item diff below still runs.
		List<Profile> profiles = ((account != null) ? account.Profiles.ToList() : null);
		if (profiles != null)
		{
			foreach (Profile profile in profiles)
			{
				// Checks the unfiltered data, so a profile whose only entries are Cleared still
				// counts as having used listen-later.
				bool hasUsedListenLater = profileListenLaters.Any((ProfileListenLaterData x) => x.ProfileId.Equals(profile.ProfileId));
				List<Api.ListenLaterItem> newItems = new List<Api.ListenLaterItem>();
				List<Api.ListenLaterItem> newAlbums = new List<Api.ListenLaterItem>();
				List<Api.ListenLaterItem> finishedItems = new List<Api.ListenLaterItem>();
				List<Api.ListenLaterItem> finishedAlbums = new List<Api.ListenLaterItem>();
				foreach (Api.ListenLaterItem ll in items)
				{
					// Only this profile's items that have an image are gathered, because these
					// lists feed only the preview images.
					if (ll.ProfileId != profile.ProfileId || ll.Image == null)
					{
						continue;
					}
					if (ll.State == ListenLaterState.New)
					{
						// Items whose data type is "performer" go into the album lists; all others
						// go into the item lists.
						if (ll.DataType != "performer")
						{
							newItems.Add(ll);
						}
						else
						{
							newAlbums.Add(ll);
						}
					}
					else if (ll.State == ListenLaterState.Finished)
					{
						if (ll.DataType != "performer")
						{
							finishedItems.Add(ll);
						}
						else
						{
							finishedAlbums.Add(ll);
						}
					}
					await CheckYield();
				}
				// Order is new items, finished items, new albums, then finished albums,
				// deduplicated and capped at four. Example: new images A, B, A and finished C, D
				// give A, B, C, D.
				List<string> imageUris = newItems.Concat(finishedItems).Concat(newAlbums).Concat(finishedAlbums)
					.Select((Api.ListenLaterItem x) => x.Image.ImageToApi())
					.Distinct()
					.Take(4)
					.ToList();
				MobileSyncProfileSettings settings = new MobileSyncProfileSettings
				{
					profileId = profile.ProfileId.GuidData.ToString(),
					hasUsedListenLater = hasUsedListenLater,
					listenLaterImageUris = imageUris
				};
				response.profileSettings.Add(settings);
			}
		}
		foreach (Api.ListenLaterItem ll2 in items)
		{
			MobileSyncListenLaterItem syncItem = ToMobileSyncListenLaterItem(ll2);
			// A null conversion is neither added nor kept in state; if the client had that entry,
			// it stays in the removed list.
			if (syncItem != null)
			{
				// Entries match on object id and profile id only; object type is not compared. An
				// existing entry is updated when its stored tick count differs from the item's
				// timestamp.
				MobileSyncClientStateListenLater clientitem = clientstate.listenLaterItems?.FirstOrDefault((MobileSyncClientStateListenLater x) => x.objectId == syncItem.objectId && x.profileId == syncItem.profileId);
				if (clientitem == null)
				{
					response.listenLaterItems.added.Add(syncItem);
				}
				else if (clientitem.timestamp != ll2.Timestamp.Ticks)
				{
					response.listenLaterItems.updated.Add(syncItem);
				}
				ObjectIdProfile removedItem = removedListenLateritems.FirstOrDefault((ObjectIdProfile x) => x.objectId == syncItem.objectId && x.profileId == syncItem.profileId);
				if (removedItem != null)
				{
					removedListenLateritems.Remove(removedItem);
				}
				clientListenLaterStates.Add(new MobileSyncClientStateListenLater
				{
					objectType = syncItem.objectType,
					objectId = syncItem.objectId,
					profileId = syncItem.profileId,
					state = syncItem.status,
					timestamp = ll2.Timestamp.Ticks
				});
			}
			await CheckYield();
		}
		// The whole listen-later state is replaced, so entries missing from it are treated as new
		// on the next sync.
		clientstate.listenLaterItems = clientListenLaterStates.ToList();
		response.listenLaterItems.removed.AddAll(removedListenLateritems);
		Log.WriteTrace($"{response.listenLaterItems.added.Count()} added, {response.listenLaterItems.updated.Count()} updated, {response.listenLaterItems.removed.Count()} removed");
		return response.listenLaterItems.added.Count + response.listenLaterItems.removed.Count + response.listenLaterItems.updated.Count > 0;
	}

	private async Task<bool> getPlaylistFoldersDiff(MobileSyncRequest req, MobileSyncClientState clientstate, MobileSyncResponse response)
	{
		// A null folder list in the client state counts as empty, so every folder is reported as
		// added.
		List<string> stateplaylistfolderids = ((clientstate.playlistFolders != null) ? clientstate.playlistFolders.Select((MobileSyncClientStatePlaylistFolder x) => x.playlistFolderId).ToList() : new List<string>());
		List<PlaylistFolder> folders = _library.PlaylistManager.AllPlaylistFolders.Select((Api.PlaylistFolder x) => (PlaylistFolder)x).ToList();
		foreach (PlaylistFolder folder in folders)
		{
			string folderidstring = folder.PlaylistFolderId.SooidToApi();
			MobileSyncPlaylistFolder syncplaylistfolder = getSyncPlaylistFolder(folder);
			MobileSyncClientStatePlaylistFolder clientPlaylistFolder = clientstate.playlistFolders?.FirstOrDefault((MobileSyncClientStatePlaylistFolder x) => x.playlistFolderId == folderidstring);
			// A known folder is updated when its timestamp or its visibility changed, so a change
			// of login state alone can trigger an update.
			if (clientPlaylistFolder == null)
			{
				response.playlistFolders.added.Add(syncplaylistfolder);
			}
			else if (clientPlaylistFolder.timestamp != folder.Timestamp || clientPlaylistFolder.isVisible != syncplaylistfolder.isVisible)
			{
				response.playlistFolders.updated.Add(syncplaylistfolder);
			}
			stateplaylistfolderids.Remove(folderidstring);
			await CheckYield();
		}
		// Visible means a Zalsabex folder, a user or imported folder with at least one playlist,
		// or a Tidal, Qobuz or KKBox folder while that service is logged in. This stored value is
		// what the next sync compares against.
		clientstate.playlistFolders = folders.Select((PlaylistFolder x) => new MobileSyncClientStatePlaylistFolder
		{
			playlistFolderId = x.PlaylistFolderId.SooidToApi(),
			timestamp = x.Timestamp,
			isVisible = x.IsZalsabexFolder
				|| (x.FolderType == Api.PlaylistFolderType.User && x.Playlists.Count > 0)
				|| (x.FolderType == Api.PlaylistFolderType.Imported && x.Playlists.Count > 0)
				|| (x.FolderType == Api.PlaylistFolderType.Tidal && _state.Tidal.IsLoggedIn)
				|| (x.FolderType == Api.PlaylistFolderType.Qobuz && _state.Qobuz.IsLoggedIn)
				|| (x.FolderType == Api.PlaylistFolderType.KKBox && _state.KKBox.IsLoggedIn)
		}).ToList();
		response.playlistFolders.removed.AddAll(stateplaylistfolderids);
		Log.WriteTrace($"        {response.playlistFolders.added.Count()} added, {response.playlistFolders.updated.Count()} updated, {response.playlistFolders.removed.Count()} removed");
		return response.playlistFolders.added.Count + response.playlistFolders.removed.Count + response.playlistFolders.updated.Count > 0;
	}

	private async Task<bool> getPlaylistsDiff(MobileSyncRequest req, MobileSyncClientState clientstate, MobileSyncResponse response)
	{
		// Unlike the folder diff, the client's playlist list is used without a null check.
		List<string> stateplaylistids = clientstate.playlists.Select((MobileSyncClientStatePlaylist x) => x.playlistId).ToList();
		List<Playlist> playlists = _library.PlaylistManager.AllPlaylists.Select((Api.Playlist x) => (Playlist)x).ToList();
		foreach (Playlist p in playlists)
		{
			string playlistidstring = p.PlaylistId.SooidToApi();
			MobileSyncClientStatePlaylist clientPlaylist = clientstate.playlists.Where((MobileSyncClientStatePlaylist x) => x.playlistId == playlistidstring).FirstOrDefault();
			MobileSyncPlaylist syncPlaylist = getSyncPlaylist(p);
			// The focus blob is sent only to clients that support smart playlists. It is not part
			// of the comparison, so a playlist is re-sent only when its timestamp changes.
			if (req.supportsSmartPlaylists)
			{
				syncPlaylist.focusFilterBlob = p.GetFocusBlob();
			}
			if (clientPlaylist == null)
			{
				response.playlists.added.Add(syncPlaylist);
			}
			else if (clientPlaylist.timestamp != p.Timestamp)
			{
				response.playlists.updated.Add(syncPlaylist);
			}
			stateplaylistids.Remove(playlistidstring);
			await CheckYield();
		}
		clientstate.playlists = playlists.Select((Playlist x) => new MobileSyncClientStatePlaylist
		{
			playlistId = x.PlaylistId.SooidToApi(),
			timestamp = x.Timestamp
		}).ToList();
		// Any ids still left belong to playlists that no longer exist in the library.
		response.playlists.removed.AddAll(stateplaylistids);
		Log.WriteTrace($"        {response.playlists.added.Count()} added, {response.playlists.updated.Count()} updated, {response.playlists.removed.Count()} removed");
		return response.playlists.added.Count + response.playlists.removed.Count + response.playlists.updated.Count > 0;
	}
}
