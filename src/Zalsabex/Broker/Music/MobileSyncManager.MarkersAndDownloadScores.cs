using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Core;
using System.Threading.Tasks;
using Zalsabex.Logging;
using System.Collections.Concurrent;
using Zalsabex.Broker;
using Zalsabex.Broker.Mobile;
using Zalsabex.Broker.Api;
using Zalsabex.Metadata;
using Zalsabex.Storage;
using Eldelin;
using Zalsabex.Kv;
using Sqlite.Kv;


namespace Zalsabex.Broker.Music
{
	// Sync changes between mobile and core
	public partial class MobileSyncManager : IDisposable
	{
		async Task<bool> SyncAlbumRatings(MobileSyncClientState clientstate, MobileSyncResponse response)
		{
			// library album ratings:   Dictionary<(albumid, profileid), rating>
			// client album ratings:    Dictionary<(albumid, profileid), rating>
			var libraryalbumratings_dict = new Dictionary<(string, string), int>();
			var clientalbumratings_dict = new Dictionary<(string, string), int>();

			// fill library album ratings
			foreach (var (albumid, data) in _library.LoadAllProfileRatingData().ToList())
			{
				// Profile rows with no rating are left out. A client entry for the same pair is
				// then treated as removed in the loop below.
				if (data.Rating.HasValue)
				{
					libraryalbumratings_dict[(albumid.TinySooidToApi(), data.ProfileId.ToString())] = data.Rating.Value;
				}

				await CheckYield();
			}

			// fill client album ratings
			foreach (var clientstateAlbumRating in clientstate.albumRatings)
			{
				// Duplicate album/profile pairs from the client collapse, and the last one wins.
				clientalbumratings_dict[(clientstateAlbumRating.albumId, clientstateAlbumRating.profileId)] = clientstateAlbumRating.rating;
			}

			// find diffs - iterate over a union of album/profile pairs from library and from client cache
			var all_keys = libraryalbumratings_dict.Keys.Concat(clientalbumratings_dict.Keys).Distinct();
			foreach (var key in all_keys)
			{
				bool libratingavailable = libraryalbumratings_dict.TryGetValue(key, out var libraryrating);
				bool clientratingavailable = clientalbumratings_dict.TryGetValue(key, out var clientrating);

				// Pairs whose ratings already match send nothing. The three branches cover
				// changed, missing on the client, and missing in the library.
				if (libratingavailable && clientratingavailable && libraryrating != clientrating)
				{
					response.albumRatings.updated.Add(new MobileSyncAlbumRating { albumId = key.Item1, profileId = key.Item2, rating = libraryrating });
				}
				else if (libratingavailable && !clientratingavailable) // fresh database or just did a login
				{
					response.albumRatings.updated.Add(new MobileSyncAlbumRating { albumId = key.Item1, profileId = key.Item2, rating = libraryrating });
				}
				else if (!libratingavailable && clientratingavailable)
				{
					// A null rating tells the app to drop its rating for this album/profile pair,
					// because the library no longer has one.
					response.albumRatings.updated.Add(new MobileSyncAlbumRating { albumId = key.Item1, profileId = key.Item2, rating = null });
				}

				Log.WriteTrace($"        {response.albumRatings.updated.Count} updated");

				await CheckYield();
			}

			// After the diff, the stored client state is replaced by the library view. The next
			// sync then compares against what this response told the app to hold.
			clientstate.albumRatings = libraryalbumratings_dict.Select(kv => new MobileSyncClientStateAlbumRating
			{
				albumId = kv.Key.Item1,
				profileId = kv.Key.Item2,
				rating = kv.Value
			}).ToList();

			// True only when the app has at least one rating change to apply.
			return response.albumRatings.updated.Count > 0;
		}

		async Task<bool> SyncMarkersAndMetadataObjects(DateTime sincewhen, MobileSyncClientState clientstate, MobileSyncResponse response)
		{
			// library markers: contains all library markers - except the 'update' markers (even though markers are also potentially present for these objects in the library cache)
			var libmarkers = new HashSet<MobileSyncMarker>();

			// Track which albums we've added markers for while iterating tracks
			var visitedalbums = new HashSet<LibraryAlbum>();

			// Only objects whose timestamp is at or after sincewhen are listed as updated library
			// data. An older object still gets its markers, but not its metadata again.
			void jfp(string itemType, string itemId, long itemTimeStamp) // json format partial
			{
				if (itemTimeStamp >= sincewhen.Ticks)
				{
					var e = new MobileSyncMetadataObject
					{
						objectType = itemType,
						objectId = itemId
					};

					response.metadataObjects.updated.Add(e);
				}
			}

			// Pre-materialize collections to detect InvalidOperationException before async iteration
			List<LibraryTrack> allTracks;
			try
			{
				// ToList takes a snapshot before the loop awaits. Otherwise the library could
				// change during a yield and break the enumeration. The failure is logged with its
				// thread and then rethrown, so the sync is not built from partial data.
				allTracks = _library.AllTracks.ToList();
			}
			catch (InvalidOperationException ex)
			{
				Log.WriteError($"[mobilesync] AllTracks.ToList() failed on thread {Environment.CurrentManagedThreadId}: {ex.Message}");
				throw;
			}

			foreach (var track in allTracks)
			{
				// Deleted tracks add no markers. Any markers the app still holds for them
				// therefore show up below as removals. Their album is only reached through a live
				// track.
				if (!track.IsDeleted)
				{
					// library markers: add track + album markers
					libmarkers.Add(new MobileSyncMarker
					{
						objectType = "track",
						objectId = track.TrackIdForMobile().TinySooidToApi(),
						marker = "library"
					});

					jfp("track", track.TrackIdForMobile().TinySooidToApi(), track.Timestamp);

					// favorites
					foreach (var profiledata in track._profiledata)
					{
						if (profiledata.State == ProfileMediaState.Favorite)
						{
							// library markers: add track + album markers
							libmarkers.Add(new MobileSyncMarker
							{
								objectType = "track",
								objectId = track.TrackIdForMobile().TinySooidToApi(),
								marker = "favorite",
								profileId = profiledata.ProfileId.ToString()
							});
						}
					}

					await CheckYield();

					// try to add corresponding album
					var album = track.Album;
					// An album is visited through each of its tracks. HashSet.Add returns false
					// after the first time, so album markers and metadata are added only once.
					if (visitedalbums.Add(album))
					{
						libmarkers.Add(new MobileSyncMarker
						{
							objectType = "album",
							objectId = album.AlbumIdForMobile().TinySooidToApi(),
							marker = "library"
						});

						jfp("album", album.AlbumIdForMobile().TinySooidToApi(), album.Timestamp);

						// favorites
						foreach (var profiledata in album._profilefavoritebandata)
						{
							if (profiledata.State == ProfileMediaState.Favorite)
							{
								// library markers: add track + album markers
								libmarkers.Add(new MobileSyncMarker
								{
									objectType = "album",
									objectId = album.AlbumIdForMobile().TinySooidToApi(),
									marker = "favorite",
									profileId = profiledata.ProfileId.ToString()
								});
							}
						}

						await CheckYield();
					}
				}
			}

			// Pre-materialize collections before iteration
			List<LibraryPerformer> allPerformers;
			try
			{
				// This is the same snapshot-before-await rule as for tracks.
				allPerformers = _library.AllPerformers.ToList();
			}
			catch (InvalidOperationException ex)
			{
				Log.WriteError($"[mobilesync] AllPerformers.ToList() failed on thread {Environment.CurrentManagedThreadId}: {ex.Message}");
				throw;
			}

			foreach (var p in allPerformers)
			{
				jfp("artist", p.PerformerId.TinySooidToApi(), p.Timestamp);

				// library markers: add artist markers
				libmarkers.Add(new MobileSyncMarker
				{
					objectType = "artist",
					objectId = p.PerformerId.TinySooidToApi(),
					marker = "library"
				});

				foreach (var profiledata in p._profilefavoritebandata)
				{
					if (profiledata.State == ProfileMediaState.Favorite)
					{
						// library markers: add artist markers
						libmarkers.Add(new MobileSyncMarker
						{
							objectType = "artist",
							objectId = p.PerformerId.TinySooidToApi(),
							marker = "favorite",
							profileId = profiledata.ProfileId.ToString()
						});
					}
				}

				await CheckYield();
			}

			// Pre-materialize collections before iteration
			List<LibraryWork> allWorks;
			try
			{
				// This is the same snapshot-before-await rule as for tracks.
				allWorks = _library.AllWorks.ToList();
			}
			catch (InvalidOperationException ex)
			{
				Log.WriteError($"[mobilesync] AllWorks.ToList() failed on thread {Environment.CurrentManagedThreadId}: {ex.Message}");
				throw;
			}

			foreach (var w in allWorks)
			{
				jfp("composition", w.WorkId.TinySooidToApi(), w.Timestamp);

				// library markers: add composition markers
				libmarkers.Add(new MobileSyncMarker
				{
					objectType = "composition",
					objectId = w.WorkId.TinySooidToApi(),
					marker = "library"
				});

				foreach (var profiledata in w._profilefavoritebandata)
				{
					if (profiledata.State == ProfileMediaState.Favorite)
					{
						// library markers: add composition markers
						libmarkers.Add(new MobileSyncMarker
						{
							objectType = "composition",
							objectId = w.WorkId.TinySooidToApi(),
							marker = "favorite",
							profileId = profiledata.ProfileId.ToString()
						});
					}
				}

				await CheckYield();
			}

			// Pre-materialize to avoid multiple enumerations of database results
			var favoritesBans = _library.ProfileDb.LoadProfileFavoriteBanData().ToList();

			// library markers: artist banned markers
			var artistfavoritebans = from x in favoritesBans
									 where x.State == ProfileMediaState.Banned && Zalsabex.Broker.Api.Utils.IsPerformerId(x.MediaId)
									 select x;

			foreach (var fb in artistfavoritebans)
			{
				// The ContentId is used as the marker id when it is present, and the MediaId
				// otherwise.
				libmarkers.Add(new MobileSyncMarker
				{
					objectType = "artist",
					objectId = (fb.ContentId == null) ? fb.MediaId.TinySooidToApi() : fb.ContentId.Value.TinySooidToApi(),
					marker = "banned",
					profileId = fb.ProfileId.ToString()
				});

				await CheckYield();
			}

			// library markers: album banned markers
			var albumfavoritebans = from x in favoritesBans
									where x.State == ProfileMediaState.Banned && Zalsabex.Broker.Api.Utils.IsAlbumId(x.MediaId)
									select x;

			foreach (var fb in albumfavoritebans)
			{
				libmarkers.Add(new MobileSyncMarker
				{
					objectType = "album",
					objectId = (fb.ContentId == null) ? fb.MediaId.TinySooidToApi() : fb.ContentId.Value.TinySooidToApi(),
					marker = "banned",
					profileId = fb.ProfileId.ToString()
				});

				await CheckYield();
			}

			// library markers: track banned markers
			var trackfavoritebans = from x in favoritesBans
									where x.State == ProfileMediaState.Banned && Zalsabex.Broker.Api.Utils.IsTrackId(x.MediaId)
									select x;

			foreach (var fb in trackfavoritebans)
			{
				libmarkers.Add(new MobileSyncMarker
				{
					objectType = "track",
					objectId = (fb.ContentId == null) ? fb.MediaId.TinySooidToApi() : fb.ContentId.Value.TinySooidToApi(),
					marker = "banned",
					profileId = fb.ProfileId.ToString()
				});

				await CheckYield();
			}

			// library markers: composition banned markers
			var compfavoritebans = from x in favoritesBans
								   where x.State == ProfileMediaState.Banned && Zalsabex.Broker.Api.Utils.IsWorkId(x.MediaId)
								   select x;

			foreach (var fb in compfavoritebans)
			{
				libmarkers.Add(new MobileSyncMarker
				{
					objectType = "composition",
					objectId = (fb.ContentId == null) ? fb.MediaId.TinySooidToApi() : fb.ContentId.Value.TinySooidToApi(),
					marker = "banned",
					profileId = fb.ProfileId.ToString()
				});

				await CheckYield();
			}

			// read previous markers
			var prevmarkers = new HashSet<MobileSyncMarker>(clientstate.markers);

			// find diffs; items in initialmarkers but not in finalmarkers must be deleted; items in finalmarkers but not in initialmarkers must be added
			response.markers.removed = prevmarkers.Except(libmarkers).ToList();
			// Marker equality for both HashSets and Except depends on MobileSyncMarker's equality
			// over type, id, marker and profile. A marker present on both sides produces no
			// change.
			response.markers.added = libmarkers.Except(prevmarkers).ToList();

			Log.WriteTrace($"        {response.markers.added.Count} added, {response.markers.removed.Count} removed");

			// Caps one response at 50,000 marker changes in total. Removals are kept first, and
			// additions only fill what is left. For example, 48,000 removed and 5,000 added
			// becomes 48,000 removed and 2,000 added. isPartial tells the app to sync again for
			// the rest.
			if (response.markers.added.Count + response.markers.removed.Count > 50000)
			{
				response.markers.removed = response.markers.removed.Take(50000).ToList();
				response.markers.added = response.markers.added.Take(50000 - response.markers.removed.Count).ToList();
				Log.WriteTrace($"        truncated to {response.markers.added.Count} added, {response.markers.removed.Count} removed");

				response.isPartial = true;
			}

			// write final markers.
			clientstate.markers = clientstate.markers.Except(response.markers.removed).Concat(response.markers.added).ToList();

			return response.markers.added.Count + response.markers.removed.Count > 0;
		}

		public void Dispose()
		{
			_cacheTrimTimer.DisposeAndCancel();
			_expireDataTimer.DisposeAndCancel();

			_isdisposed = true;
		}

		// Removing downloaded mutation (called by cloud sync, which has already verified proper profile state)
		// What if the object is no longer in the library? We still need to send this mutation, or else it will linger on the devices forever
		private void SyncDownloadRemovedMutation(string? tokenstr, DownloadRemovedMutation mutation)
		{
			// Value throws if the profile id does not resolve. Callers are expected to have
			// checked the profile already.
			var profileid = GetProfileId(mutation.profileId).Value;

			var timestamp = DateTimeOffset.Parse(mutation.timestamp).UtcDateTime;

			var token = tokenstr != null ? MobileSyncToken.Parse(tokenstr) : null;
			var clientState = token != null ? LoadClientState(token) : null;
			// With no token or stored state there is nothing to update. The mutation is dropped
			// with a warning rather than treated as an error.
			if (clientState == null)
			{
				Log.WriteWarning("  skipping DownloadRemoved with no client data (token state gone); id:" + mutation.item.objectId);
				return;
			}
			var downloadsbyid = clientState.DownloadsById;

			Log.WriteTrace($"  SyncDownloadRemovedMutation profileId:{profileid} removal reason:{mutation.removalReason} id:{mutation.item.objectId} ts:{timestamp}");

			// Older stored state may not have this set yet, so it is created when first needed.
			if (clientState.userRemovedDownloadIds == null)
			{
				clientState.userRemovedDownloadIds = new HashSet<string>();
			}
			// Only removals the user made by hand are remembered. The smart scoring reads this
			// set, through bannedItems, to keep these items from being downloaded again
			// automatically. Removals for other reasons only clear the download record.
			if (mutation.removalReason == "manual")
			{
				clientState.userRemovedDownloadIds.Add(mutation.item.objectId);
				Log.WriteTrace($"  object added to userRemovedDownloadIds; current contents:");
			}

			// Removing an id that is not present has no effect, so repeated removal mutations are
			// harmless.
			downloadsbyid.Remove(mutation.item.objectId);
			// This marks the downloads as changed so the client state is written back.
			clientState.DownloadsDirty = true;
		}

		// Adding downloaded mutation (called by cloud sync, which has already verified proper profile state)
		private void SyncDownloadCompletedMutation(string? tokenstr, DownloadCompletedMutation mutation)
		{
			var profileid = GetProfileId(mutation.profileId).Value;

			var timestamp = DateTimeOffset.Parse(mutation.timestamp).UtcDateTime;

			var token = tokenstr != null ? MobileSyncToken.Parse(tokenstr) : null;
			var clientState = token != null ? LoadClientState(token) : null;
			if (clientState == null)
			{
				Log.WriteWarning("  skipping DownloadCompleted with no client data (token state gone); id:" + mutation.item.objectId);
				return;
			}
			var downloadsbyid = clientState.DownloadsById;

			Log.WriteTrace($"  SyncDownloadCompletedMutation profileId:{profileid} id:{mutation.item.objectId} / {mutation.item.objectType} mode:{mutation.downloadMode} quality:{mutation.downloadQuality} size:{mutation.downloadSizeBytes} ts:{timestamp}");

			// A repeated completion for the same id replaces the earlier record instead of adding
			// a second one.
			downloadsbyid[mutation.item.objectId] = new Download
			{
				objectId = mutation.item.objectId,
				objectType = mutation.item.objectType,
				timestamp = timestamp.ToString("o"), // "round-trippable format specifier"
				profileId = mutation.profileId,
				downloadMode = mutation.downloadMode,
				downloadQuality = mutation.downloadQuality,
				downloadSizeBytes = mutation.downloadSizeBytes
			};

			clientState.DownloadsDirty = true;
		}

		/*  Smart download score calculations

		1. Base score
		------------
		Base scores are set in constants, which allows for easier adjustment of the overall mix

		These should also be evenly divisible at the first decimal point, because consistent rounding
		of our final score is important for the Bonus calculation in (2)


		2. Multiple items bonus
		-----------------------
		Inspired by Last.fm's relatedness score here: https://www.last.fm/music/Joy+Division/+similar, we also
		want to increase the score based on the diversity of signals that have hit for a given item, so we add a
		bonus to the base score based on how many additional items with that ID we've hit. In this way,
		something that hits Recently Added would still have a slightly higher score than something
		that matched four other items and was tagged as favorite.

		We use the constants defined in (1) to calculate the total we may receive from the Bonus. In order to not dominate
		the Base Score as the difference between certain Weights increases, we create a ratio between the number of distinct
		category hits, and the maximum amount of distinct categories an item could have hit - which keeps the Bonus we
		receive will always be less than 0.2, despite how the score Weights change.
		*/

		public void ScorePlaylistsForDownloadSmart
		(
			Dictionary<object, SmartDownloadScore> scores,
			Profile profile,
			MobileSyncClientState? clientState
		)
		{
			// Null when there is no client state, so no playlist is excluded.
			var bannedItems = clientState?.userRemovedDownloadIds;

			var allplaylists = _library.PlaylistManager.AllPlaylists.Select(x => (Playlist)x).Where(x => x.IsDownloadSupported).ToList();
			// A playlist holding any item the user removed by hand is left out of every scored
			// list except "all".
			var goodplaylists = allplaylists.Where(x => !DoesPlaylistContainBannedItem(x, bannedItems)).ToList();

			// Only playlists modified in the last 30 days count here. The newest come first,
			// capped at Playlist_RecentlyModifiedCount.
			var recently_modified_playlists = goodplaylists
				.Where(x => x.ModificationDateTime.HasValue && (DateTime.UtcNow - x.ModificationDateTime.Value).TotalDays < 30) // The playlist must be modified in last 30 days
				.OrderByDescending(x => x.ModificationDateTime!.Value)
				.Take(Playlist_RecentlyModifiedCount)
				.ToList();

			double Bonus(Playlist playlist)
			{
				double score = 0;

				return Math.Min(MaxBonus, score);
			}

			var most_played_playlists = goodplaylists
				.OrderByDescending(x => x.ItemCount ?? 0);

			Log.WriteTrace($"  ScorePlaylistsForDownloadSmart");
			Log.WriteTrace($"    recently_modified_playlists.Count {recently_modified_playlists.Count()}");
			Log.WriteTrace($"    most_played_playlists.Count {most_played_playlists.Count()}");
			Log.WriteTrace($"    goodplaylists.Count {goodplaylists.Count()}");
			Log.WriteTrace($"    allplaylists.Count {allplaylists.Count()}");

			foreach (var p in recently_modified_playlists)
			{
				AddToScores(p, "recently_modified", BaseScore_RecentlyModifiedPlaylists, Bonus(p));
			}

			foreach (var p in most_played_playlists)
			{
				AddToScores(p, "most_played", 0.8, Bonus(p));
			}

			foreach (var p in goodplaylists)
			{
				AddToScores(p, "other", BaseScore_OtherPlaylists, Bonus(p));
			}

			// Every download-capable playlist, including excluded ones, gets a zero-base "all"
			// entry so it still appears in scores.
			foreach (var p in allplaylists)
			{
				AddToScores(p, "all", 0, Bonus(p));
			}

			// The first score for a playlist creates its entry. A later one replaces it only when
			// its total is higher, so the entry keeps its best category.
			void AddToScores(Playlist obj, string category, double baseScore, double bonus)
			{
				var total = baseScore + bonus;
				if (!scores.TryGetValue(obj, out var r) || total > r.Score)
				{
					scores[obj] = new SmartDownloadScore { Item = obj, Score = total, Category = category, BaseScore = baseScore, Bonus = bonus };
				}
			}
		}

		public void ScoreAlbumsForDownloadSmart
		(
			Dictionary<object, SmartDownloadScore> scores,
			Profile profile,
			MobileSyncClientState? clientState
		)
		{
			var text_keys = new HashSet<string>();

			var sortenv = new SortEnv { Library = _library, ProfileId = profile.ProfileId };

			Log.WriteTrace("  ScoreAlbumsForDownloadSmart");

			var bannedItems = clientState?.userRemovedDownloadIds;

			// The albums come in import-date order, so Take(20) below keeps the 20 most recently
			// imported albums that are inside the threshold.
			var allalbums = _library.Index.GetOrderedAlbums(new AlbumImportDateOrdering(sortenv, false)).Where(x => x.IsDownloadSupported);
			var recent_threshold = DateTime.UtcNow - TimeSpan.FromDays(Album_RecentlyAddedDateThresholdDays);
			var recently_added_albums = allalbums
				.Where(x => x.ImportDate >= recent_threshold)
				.Take(20)
				.ToList();
			Log.WriteTrace($"    recently_added_albums.Count {recently_added_albums.Count()}");

			var libinfo = _library.ProfileDb;

			// Radio entries can refer to albums that are not library albums. The Album null
			// filter, together with the cast, keeps only albums that can be downloaded. Take(20)
			// keeps the 20 most recent plays.
			var recently_played_albums = libinfo.LoadRecents(profile.ProfileId.GuidData)
				.Where(x => x.Type == "play" || x.Type == "radio")
				.OrderByDescending(x => x.Time)
				.Select(x => _library.RealizeRecent(profile, x))
				.Where(x => x?.Album != null) // we must make sure we are getting LibraryAlbums and not Radio albums that are not downloadable
				.Select(x => x.Album as LibraryAlbum)
				.ToList()
				.Take(20)
				.ToList();

			var favorited_albums = _library.Albums.Where(x => x.RecursiveProfileState(profile.ProfileId) == ProfileMediaState.Favorite && x.IsDownloadSupported && x.IsIdentificationInProgress == false).ToList();

			var very_played_albums = _library.Albums.Where(x => x.MinutesPlayed(profile.ProfileId) > 87 && x.IsDownloadSupported && x.IsIdentificationInProgress == false).ToList(); // Albums are considered to have been played for approximately a full album length. I added 3 minutes extra to account for different songs being played at varying times.

			// An album counts here only if it is in listen-later by way of something and at least
			// one of its own tracks is in listen-later.
			var listenlater_albums_with_tracks = _library.Albums.Where(item => (bannedItems == null || !bannedItems.Contains(item.AlbumId.TinySooidToApi())) // not manually removed
						&& item.RecursiveProfileState(profile.ProfileId) == ProfileMediaState.ListenLater // album is in listenlater somewhere (could be an artist)
						&& item.Tracks.Where(trackitem => trackitem.ProfileState(profile.ProfileId) == ProfileMediaState.ListenLater).Any() // At least one track is downloaded
						&& item.IsDownloadSupported
						&& item.IsIdentificationInProgress == false).ToList();

			var listenlater_albums_with_main_performer = _library.Albums.Where(item => (bannedItems == null || !bannedItems.Contains(item.AlbumId.TinySooidToApi())) // not manually removed
						&& item.RecursiveProfileState(profile.ProfileId) == ProfileMediaState.ListenLater // album is in listenlater somewhere (could be an artist or track)
						&& item.MainPerformers.Any(performer => performer.ProfileState(profile.ProfileId) == ProfileMediaState.ListenLater) // album's main performer is in ListenLater
						&& item.IsDownloadSupported
						&& item.IsIdentificationInProgress == false).ToList();

			// ProfileState, not RecursiveProfileState, so this matches only albums put into
			// listen-later directly.
			var listenlater_albums_complete = _library.Albums.Where(item => (bannedItems == null || !bannedItems.Contains(item.AlbumId.TinySooidToApi())) // not manually removed
						&& item.ProfileState(profile.ProfileId) == ProfileMediaState.ListenLater // the album is in ListenLater, not the performer
						&& item.IsDownloadSupported
						&& item.IsIdentificationInProgress == false).ToList();

			Log.WriteTrace($"    recently_played_albums.Count {recently_played_albums.Count()}");
			Log.WriteTrace($"    favorited_albums.Count {favorited_albums.Count()}");
			Log.WriteTrace($"    very_played_albums.Count {very_played_albums.Count()}");
			Log.WriteTrace($"    albums with listen later tracks count {listenlater_albums_with_tracks.Count()}");
			Log.WriteTrace($"    albums with listen later main performers count {listenlater_albums_with_main_performer.Count()}");
			Log.WriteTrace($"    albums in listen later count {listenlater_albums_complete.Count()}");
			Log.WriteTrace($"    library albums count {_library.Albums.Count()}");

			foreach (var a in listenlater_albums_complete)
			{
				AddToScores(a, "listen_later_album", BaseScore_ListenLaterAlbum, Bonus(a));
			}

			foreach (var a in listenlater_albums_with_tracks)
			{
				AddToScores(a, "listen_later_track_album", BaseScore_ListenLaterTracks, Bonus(a));
			}

			foreach (var a in listenlater_albums_with_main_performer)
			{
				AddToScores(a, "listen_later_artist_album", BaseScore_ListenLaterMainPerformer, Bonus(a));
			}

			// Walks both recent lists side by side up to the longer one, so the two lists reach
			// AddToScores in alternating order.
			for (var i = 0; i < Math.Max(recently_added_albums.Count(), recently_played_albums.Count()); i++)
			{
				// Dedupe lists
				if (i < recently_added_albums.Count())
				{
					AddToScores(recently_added_albums[i], "recently_added", 1.6, Bonus(recently_added_albums[i]));
				}

				if (i < recently_played_albums.Count())
				{
					AddToScores(recently_played_albums[i], "recently_played", 1.6, Bonus(recently_played_albums[i]));
				}
			}

			foreach (var a in very_played_albums)
			{
				AddToScores(a, "very_played", 1, Bonus(a));
			}

			foreach (var a in favorited_albums)
			{
				AddToScores(a, "favorite", BaseScore_FavoriteAlbums, Bonus(a));
			}

			foreach (var a in _library.Albums)
			{
				// Albums the user removed by hand get the "other" base score. The remaining
				// download-capable albums that are not duplicates get 0.2.
				if (IsItemPresentInIds(a, bannedItems))
				{
					AddToScores(a, "other", BaseScore_OtherAlbums, Bonus(a));
				}
				else if (a.IsDownloadSupported && a.DuplicateOf == null)
				{
					AddToScores(a, "undesirable", 0.2, Bonus(a));
				}
			}

			// When the device already holds an album that is a duplicate of another, the album it
			// duplicates is taken out of scores so the same content is not downloaded twice.
			if (clientState != null)
			{
				foreach (var kvp in clientState.DownloadsById)
				{
					// Download ids are stored in API form and must be turned back before the
					// library lookup.
					var id = kvp.Key.TinySooidFromApi();
					var album = _library.GetAlbumById(id, true);
					if (album != null && album.DuplicateOf != null)
					{
						scores.Remove(album.DuplicateOf);
					}
				}
			}

			// The multiple-items bonus: the share of the album categories above that this album
			// hits, scaled to MaxBonus, so it never lifts an album past the next base score.
			double Bonus(LibraryAlbum album)
			{
				var categories = new[] { listenlater_albums_complete, listenlater_albums_with_tracks, listenlater_albums_with_main_performer, recently_added_albums, recently_played_albums, very_played_albums, favorited_albums };
				double hits = categories.Count(c => c.Contains(album));
				return Math.Min(MaxBonus, MaxBonus * hits / categories.Length);
			}

			// The first score for an album creates its entry. A later one replaces it only when its
			// total is higher, so the entry keeps its best category.
			void AddToScores(LibraryAlbum obj, string category, double baseScore, double bonus)
			{
				var total = baseScore + bonus;
				if (!scores.TryGetValue(obj, out var r) || total > r.Score)
				{
					scores[obj] = new SmartDownloadScore { Item = obj, Score = total, Category = category, BaseScore = baseScore, Bonus = bonus };
				}
			}
		}

		// The user's removed-downloads ids are in API form; a playlist counts as holding a removed
		// item when its own id or the album of one of its library tracks is among them.
		private static bool DoesPlaylistContainBannedItem(Playlist playlist, ISet<string>? bannedItems)
		{
			if (bannedItems == null || bannedItems.Count == 0)
				return false;
			return bannedItems.Contains(ObjectIdString(playlist))
				|| playlist.Items.Select(x => x.Track as LibraryTrack).Any(x => x?.Album != null && bannedItems.Contains(ObjectIdString(x.Album)));
		}

		private static bool IsItemPresentInIds(LibraryAlbum album, ISet<string>? ids)
		{
			return ids != null && ids.Contains(ObjectIdString(album));
		}

		private double GetDownloadedItemAge(Dictionary<string, Download> downloads, string itemId)
		{
			try
			{
				var tmpts = downloads[itemId].timestamp;
				// RoundtripKind reads back the "o" format written in
				// SyncDownloadCompletedMutation, and it keeps the UTC kind so the subtraction is
				// not shifted by the local offset. For example, a download made 90 minutes ago
				// gives 1.5.
				var download_timestamp = DateTime.Parse(tmpts, null, System.Globalization.DateTimeStyles.RoundtripKind);
				var delta = (DateTime.UtcNow - download_timestamp);
				return delta.TotalHours;
			}
			catch (KeyNotFoundException) { }

			// -1 means the item was never recorded as downloaded. Real ages are never negative
			// unless the clock moved backwards.
			return -1;
		}

	}
}
