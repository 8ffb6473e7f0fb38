using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using Base;
using MusicDb;
using DiffLib;
using LevelDb.Database;
using Metadata.Messages;
using Zalsabex.Audio.AudioHostPlatform;
using Zalsabex.Audio.UPnP;
using PribeNia;
using Zalsabex.FileSystem;
using Zalsabex.Http.Messages;
using Zalsabex.Media;
using Zalsabex.Metadata;
using Zalsabex.Metadata.Streaming;
using Zalsabex.Messages;
using Zalsabex.Search.PetitSearch;
using Sentry;
using Eldelin.Broker.Api;
using Eldelin.Broker.Audio;
using Eldelin.Broker.Backup;
using Eldelin.Broker.BackupReports;
using Eldelin.Broker.Configs;
using Eldelin.Msg.Metadata;
using Eldelin.Broker.Messages.Qobuz;
using Eldelin.Broker.Messages.Tidal;
using Eldelin.Broker.Metadata;
using Eldelin.Broker.Mobile;
using Eldelin.Broker.Music;
using Eldelin.Broker.Qobuz;
using Eldelin.Broker.RCP;
using Eldelin.Broker.RESTClient;
using Eldelin.Broker.ServiceProxy.AudioAnalysisService.Broker;
using Eldelin.Broker.Services;
using Eldelin.Broker.Sharing;
using Eldelin.Broker.Sharing.DeviceProxies;
using Eldelin.Broker.SharingService.Messages;
using Eldelin.Broker.Storage;
using Eldelin.Broker.Tidal;
using Eldelin.Broker.Tools;
using Eldelin.Broker.UPnP;
using Eldelin.Core.Messages.PetitSearch;
using Zalsabex.Tidal.Messages;
using Eldelin.Broker.ServiceProxy.DiscoverService.Broker;
using Eldelin.Broker.ServiceProxy.InternetRadioService.Broker;
using Eldelin.Broker.ServiceProxy.MetadataService2.Broker;
using Eldelin.Broker.ServiceProxy.SearchService.Broker;
using Eldelin.Broker.ServiceProxy.SharingService.Broker;
using Eldelin.Broker.ServiceProxy.StreamService.Broker;
using Eldelin.Broker.Services.Auth;

namespace Eldelin.Broker.Music;

public partial class MobileSyncManager : IDisposable
{
  private async Task<bool> SyncAlbumRatings(MobileSyncClientState clientstate,
    MobileSyncResponse response)
  {
    // Keyed by album id and profile id as strings, matching the (albumId, profileId) shape of the
    // client's ratings.
    Dictionary<(string, string), int> libraryalbumratings_dict = new();
    Dictionary<(string, string), int> clientalbumratings_dict = new();

    // ToList takes a snapshot, so a loop that yields at CheckYield walks a fixed list rather than
    // the live profile data.
    foreach (var (albumid, profiledata) in _library.LoadAllProfileRatingData().ToList())
    {
      // An album that doesn't have a rating are represented by a null value in the framework
      if (profiledata.Rating.HasValue)
        libraryalbumratings_dict[(albumid.TinySooidToApi(), profiledata.ProfileId.ToString())] =
          profiledata.Rating.Value;
      await CheckYield();
    }

    foreach (var albumrating in clientstate.albumRatings)
      clientalbumratings_dict[(albumrating.albumId, albumrating.profileId)] = albumrating.rating;

    // Keys from both sides are compared. The state stored afterwards holds library ratings only,
    // so a key cleared with a null rating is not sent again on the next sync.
    var allkeys = libraryalbumratings_dict.Keys.Concat(clientalbumratings_dict.Keys).Distinct();
    
    foreach (var key in allkeys)
    {
      var islib = libraryalbumratings_dict.TryGetValue(key, out var librating);
      var isclient = clientalbumratings_dict.TryGetValue(key, out var clientrating);
      
      // Equal ratings produce nothing; when both sides differ, the library value wins.
      if (islib && isclient && librating != clientrating)
        response.albumRatings.updated.Add(new MobileSyncAlbumRating
          { albumId = key.Item1, profileId = key.Item2, rating = librating });
      else if (islib && !isclient)
        response.albumRatings.updated.Add(new MobileSyncAlbumRating
          { albumId = key.Item1, profileId = key.Item2, rating = librating });
      else if (!islib && isclient)
        response.albumRatings.updated.Add(new MobileSyncAlbumRating
          { albumId = key.Item1, profileId = key.Item2, rating = null });
      
      Log.WriteTrace($"        {response.albumRatings.updated.Count()} updated");
      await CheckYield();
    }

    // record current known state for future syncs
    clientstate.albumRatings = libraryalbumratings_dict.Select(kv => new MobileSyncClientStateAlbumRating
      { albumId = kv.Key.Item1, profileId = kv.Key.Item2, rating = kv.Value }).ToList();

    // Return true if any change was found
    return response.albumRatings.updated.Count > 0;
  }

  /// <summary>
  /// Compute new markers from library and client state, create a diff, return in response, update client state.
  /// Return true if there are updates
  /// </summary>
  private async Task<bool> SyncMarkersAndMetadataObjects(DateTime sincewhen,
    MobileSyncClientState clientstate, MobileSyncResponse response)
  {
    HashSet<MobileSyncMarker> libmarkers = new();
    HashSet<LibraryAlbum> visitedalbums = new();

    List<LibraryTrack> allLibraryTracks;
    
    try
    {
      // Taken as a list before the loop, whose awaits pause between items. The catch only logs the
      // thread id and rethrows, so the sync still fails.
      allLibraryTracks = _library.AllTracks.ToList();
    }
    catch (InvalidOperationException ex)
    {
      Log.WriteError($"[RNDOP-1112] AllTracks.ToList() failed on thread {Thread.CurrentThread.ManagedThreadId}: {ex.Message}");
      throw;
    }
    
    foreach (var track in allLibraryTracks)
    {
      // we create the "objectId" as in: { profileId: 1, objectType: 'track', marker: 'library', objectId: 'track:14', timestamp: '2021-10-24T12:34:56Z'},
      if (track.IsDeleted) continue;
      
      // all non-deleted tracks are in the library
      libmarkers.Add(new MobileSyncMarker
        { objectType = "track", objectId = track.TrackIdForMobile().TinySooidToApi(), marker = "library" });
      
      CheckObjMetadata("track", track.TrackIdForMobile().TinySooidToApi(), track.Timestamp, sincewhen, clientstate,
        response);
      
      // Library markers carry no profileId. Favorite markers carry one each, so an object can have
      // one library marker and several favorites.
      foreach (var profiledata in track._profiledata)
      {
        if (profiledata.State == ProfileMediaState.Favorite)
          libmarkers.Add(new MobileSyncMarker
          {
            objectType = "track", objectId = track.TrackIdForMobile().TinySooidToApi(),
            marker = "favorite", profileId = profiledata.ProfileId.ToString()
          });
      }

      await CheckYield();
      
      // each album is handled once, on its first track
      var album = track.Album;
      
      // HashSet.Add returns false for an album already seen, so album markers and metadata checks
      // run once per album. They run only for albums with at least one non-deleted track, so an
      // album whose tracks are all deleted loses its library marker.
      if (visitedalbums.Add(album))
      {
        libmarkers.Add(new MobileSyncMarker
          { objectType = "album", objectId = album.AlbumIdForMobile().TinySooidToApi(), marker = "library" });
        
        CheckObjMetadata("album", album.AlbumIdForMobile().TinySooidToApi(), album.Timestamp, sincewhen, clientstate, response);
        
        foreach (var profiledata in album._profilefavoritebandata)
        {
          if (profiledata.State == ProfileMediaState.Favorite)
            libmarkers.Add(new MobileSyncMarker
            {
              objectType = "album", objectId = album.AlbumIdForMobile().TinySooidToApi(),
              marker = "favorite", profileId = profiledata.ProfileId.ToString()
            });
        }

        await CheckYield();
      }
    }

    List<LibraryPerformer> allLibraryPerformers;
    
    try
    {
      allLibraryPerformers = _library.AllPerformers.ToList();
    }
    catch (InvalidOperationException ex)
    {
      Log.WriteError($"[RNDOP-1112] AllPerformers.ToList() failed on thread {Thread.CurrentThread.ManagedThreadId}: {ex.Message}");
      throw;
    }
    
    foreach (var performer in allLibraryPerformers)
    {
      CheckObjMetadata("artist", performer.PerformerId.TinySooidToApi(), performer.Timestamp, sincewhen, clientstate, response);

      libmarkers.Add(new MobileSyncMarker
      {
        objectType = "artist", objectId = performer.PerformerId.TinySooidToApi(),
        marker = "library"
      });

      foreach (var profiledata in performer._profilefavoritebandata)
      {
        if (profiledata.State == ProfileMediaState.Favorite)
          libmarkers.Add(new MobileSyncMarker
          {
            objectType = "artist", objectId = performer.PerformerId.TinySooidToApi(),
            marker = "favorite", profileId = profiledata.ProfileId.ToString()
          });
      }

      await CheckYield();
    }
    
    List<LibraryWork> allLibraryWorks;
    
    try
    {
      allLibraryWorks = _library.AllWorks.ToList();
    }
    catch (InvalidOperationException ex)
    {
      Log.WriteError($"[RNDOP-1112] AllWorks.ToList() failed on thread {Thread.CurrentThread.ManagedThreadId}: {ex.Message}");
      throw;
    }
    
    foreach (var composition in allLibraryWorks)
    {
      CheckObjMetadata("composition", composition.WorkId.TinySooidToApi(), composition.Timestamp, sincewhen, clientstate, response);
      
      // mark as owned
      libmarkers.Add(new MobileSyncMarker
      {
        objectType = "composition", objectId = composition.WorkId.TinySooidToApi(),
        marker = "library"
      });

      foreach (var profiledata in composition._profilefavoritebandata)
      {
        if (profiledata.State == ProfileMediaState.Favorite)
          libmarkers.Add(new MobileSyncMarker
          {
            objectType = "composition", objectId = composition.WorkId.TinySooidToApi(),
            marker = "favorite", profileId = profiledata.ProfileId.ToString()
          });
      }

      await CheckYield();
    }
    
    List<ProfileFavoriteBanData> favoritesBans = _library.ProfileDb.LoadProfileFavoriteBanData().ToList();

    
    // Add data for banned artists
    // We're getting everything bkecause we ned to know if artists were re-enabled. We can't do that
    // if we only include recently timestamped rows
    var banned_performers = favoritesBans.Where(x =>
      x.State == ProfileMediaState.Banned &&
      x.MediaId.IsPerformerId());
    foreach (var banned_performer in banned_performers)
    {
      // ContentId is used when present, otherwise MediaId, as in the other ban loops. The id must
      // stay the same across syncs, or the marker shows up as one removed and one added.
      libmarkers.Add(new MobileSyncMarker
      {
        objectType = "artist",
        objectId = (banned_performer.ContentId?.TinySooidToApi() ?? banned_performer.MediaId.TinySooidToApi()),
        marker = "banned",
        profileId = banned_performer.ProfileId.ToString()
      });
      await CheckYield();
    }

    // Add data for banned albums
    // We're getting everything bkecause we ned to know if albums were re-enabled. We can't do that
    // if we only include recently timestamped rows
    var banned_albums = favoritesBans.Where(x =>
      x.State == ProfileMediaState.Banned &&
      x.MediaId.IsAlbumId());
    foreach (var banned_album in banned_albums)
    {
      libmarkers.Add(new MobileSyncMarker
      {
        objectType = "album",
        objectId = (banned_album.ContentId?.TinySooidToApi() ?? banned_album.MediaId.TinySooidToApi()),
        marker = "banned",
        profileId = banned_album.ProfileId.ToString()
      });
      await CheckYield();
    }

    // Add data for banned tracks
    // We're getting everything bkecause we ned to know if tracks were re-enabled. We can't do that
    // if we only include recently timestamped rows
    var banned_tracks = favoritesBans.Where(x =>
      x.State == ProfileMediaState.Banned &&
      x.MediaId.IsTrackId());
    foreach (var banned_track in banned_tracks)
    {
      libmarkers.Add(new MobileSyncMarker
      {
        objectType = "track",
        objectId = (banned_track.ContentId?.TinySooidToApi() ?? banned_track.MediaId.TinySooidToApi()),
        marker = "banned",
        profileId = banned_track.ProfileId.ToString()
      });
      await CheckYield();
    }

    // Add data for banned compositions
    // We're getting everything bkecause we ned to know if compositions were re-enabled. We can't do that
    // if we only include recently timestamped rows
    var banned_compositions = favoritesBans.Where(x =>
      x.State == ProfileMediaState.Banned &&
      x.MediaId.IsWorkId());
    foreach (var banned_composition in banned_compositions)
    {
      libmarkers.Add(new MobileSyncMarker
      {
        objectType = "composition",
        objectId = (banned_composition.ContentId?.TinySooidToApi() ?? banned_composition.MediaId.TinySooidToApi()),
        marker = "banned",
        profileId = banned_composition.ProfileId.ToString()
      });
      await CheckYield();
    }

    // calculate removed items, compared to current library
    HashSet<MobileSyncMarker> clientmarkers = new(clientstate.markers);
    // Anything the client holds that the library no longer produces, such as a deleted track or a
    // lifted ban, is sent as removed. This diff and the HashSets depend on MobileSyncMarker
    // equality.
    response.markers.removed = clientmarkers.Except(libmarkers).ToList();
    response.markers.added = libmarkers.Except(clientmarkers).ToList();
    
    Log.WriteTrace($"        {response.markers.added.Count} added, {response.markers.removed.Count} removed");

    // If we detect more than 50k changes (round trip time being about 2 minutes) the client doesn't cope
    if (response.markers.added.Count + response.markers.removed.Count > 50000)
    {
      response.markers.removed = response.markers.removed.Take(50000).ToList();
      // Removals take the 50000 budget first and additions get what is left. With 30000 removed
      // and 40000 added, all 30000 removals go out with 20000 additions. With 60000 removed, 50000
      // removals go out and no additions.
      response.markers.added = response.markers.added.Take(50000 - response.markers.removed.Count).ToList();
      Log.WriteTrace($"        truncated to {response.markers.added.Count} added, {response.markers.removed.Count} removed");
      response.isPartial = true;
    }

    // update our local record of what we have synced down
    clientstate.markers = clientstate.markers.Except(response.markers.removed).Concat(response.markers.added).ToList();
    
    // return true if possibly not in sync
    return (response.markers.added.Count + response.markers.removed.Count > 0);
  }

  public void Dispose()
  {
    // Only sets the flag; nothing is released here.
    _isdisposed = true;    
  }
  
  private void SyncDownloadRemovedMutation(string tokenstr, DownloadRemovedMutation mutation)
  {
    Sooid profileId = GetProfileId(mutation.profileId).Value;
    // Parsed before the state is loaded, so a malformed timestamp throws before anything changes.
    // The value is used only in the trace.
    DateTime timestamp = DateTimeOffset.Parse(mutation.timestamp).UtcDateTime;
    MobileSyncToken token = tokenstr != null ? MobileSyncToken.Parse(tokenstr) : null;
    // A null token means no stored client state, so the mutation is rejected below.
    MobileSyncClientState s = token != null ? LoadClientState(token) : null;

    if (s == null)
    {
      throw new InvalidOperationException("can't sync DownloadRemoved without client data");
    }

    Dictionary<string, Download> Downloads_by_id = s.DownloadsById;

    Log.WriteTrace($"  SyncDownloadRemovedMutation profileId:{profileId} removal reason:{mutation.removalReason} id:{mutation.item.objectId} ts:{timestamp}");

    // Create userRemovedDownloads set if it doesn't exist (for legacy sessions)
    if (s.userRemovedDownloadIds == null) s.userRemovedDownloadIds = new HashSet<string>();
    // Only an exact, case-sensitive "manual" is remembered. Those ids are left out of playlist
    // scoring and limit an album to the undesirable score; other removal reasons only drop the
    // download record.
    if (mutation.removalReason == "manual")
    {
      s.userRemovedDownloadIds.Add(mutation.item.objectId);
      Log.WriteTrace($"  object added to userRemovedDownloadIds; current contents:");
    }

    // Removing an id that has no record changes nothing, but the state is still marked dirty.
    Downloads_by_id.Remove(mutation.item.objectId);
    s.DownloadsDirty = true;
  }

  private void SyncDownloadCompletedMutation(string tokenstr, DownloadCompletedMutation mutation)
  {
    Sooid profileId = GetProfileId(mutation.profileId).Value;
    // Stored below in round-trip "o" form in UTC, which GetDownloadedItemAge reads back with
    // RoundtripKind.
    DateTime timestamp = DateTimeOffset.Parse(mutation.timestamp).UtcDateTime;
    MobileSyncToken token = tokenstr != null ? MobileSyncToken.Parse(tokenstr) : null;
    // A null token means no stored client state, so the mutation is rejected below.
    MobileSyncClientState s = token != null ? LoadClientState(token) : null;

    if (s == null)
    {
      throw new InvalidOperationException("can't sync DownloadCompleted without client data");
    }

    // Keyed by objectId, so a second completion for the same id replaces the first, and its mode,
    // quality and size win.
    Dictionary<string, Download> Downloads_by_id = s.DownloadsById;
      
    Log.WriteTrace($"  SyncDownloadCompletedMutation profileId:{profileId} id:{mutation.item.objectId} / {mutation.item.objectType} mode:{mutation.downloadMode} quality:{mutation.downloadQuality} size:{mutation.downloadSizeBytes} ts:{timestamp}");

    // we create the "objectId" as in: { profileId: 1, objectType: 'track', marker: 'library', objectId: 'track:14', timestamp: '2021-10-24T12:34:56Z'},
    Downloads_by_id[mutation.item.objectId] = new Download
    {
      objectId = mutation.item.objectId, objectType = mutation.item.objectType, timestamp = timestamp.ToString("o"),
      profileId = mutation.profileId, downloadMode = mutation.downloadMode, downloadQuality = mutation.downloadQuality,
      downloadSizeBytes = mutation.downloadSizeBytes
    };
    s.DownloadsDirty = true;
  }
  
  /// <summary>
  /// Scores all eligible playlists for smart downloading based on multiple factors.
  /// Playlists are scored based on their recency, popularity, and if they were banned from smart download. Etc
  /// </summary>
  /// <param name="scores">Shared dictionary to store scoring results by playlist or album</param>
  /// <param name="profile">User profile containing profile ID and banned items</param>
  /// <param name="clientState">Client state containing user-removed download IDs</param>
  public void ScorePlaylistsForDownloadSmart(Dictionary<object, SmartDownloadScore> scores, Profile profile, MobileSyncClientState clientState)
  {
    var bannedItems = clientState?.userRemovedDownloadIds;

    List<Playlist> allplaylists = _library.PlaylistManager.AllPlaylists.Select(x => (Playlist)x).Where(x => x.IsDownloadSupported).ToList();
    // Removed ids are matched in API form. With no client state, nothing is excluded.
    List<Playlist> goodplaylists = allplaylists.Where(x => x.IsDownloadSupported && !(bannedItems?.Contains(x.PlaylistId.TinySooidToApi()) ?? false)).ToList();

    // Only playlists modified in the last 30 days, newest first, capped at
    // Playlist_RecentlyModifiedCount. A playlist with no modification date never qualifies.
    List<Playlist> recently_modified_playlists =
      goodplaylists
        .Where(x => x.ModificationDateTime.HasValue && (DateTime.UtcNow - x.ModificationDateTime.Value).TotalDays < 30).OrderByDescending(x => x.ModificationDateTime!.Value)
        .Take(Playlist_RecentlyModifiedCount)
        .ToList();

    double Bonus(Playlist playlist)
    {
      double bonus = 0;
      return Math.Min(MaxBonus, bonus);
    }

    // playlists sorted by playcount
    var most_played_playlists = goodplaylists
      .OrderByDescending(x => _library.ProfileDb.LoadSharedStatistics(x.AsMediaId()).PlayCount);

    Log.WriteTrace("  ScorePlaylistsForDownloadSmart");
    Log.WriteTrace($"    recently_modified_playlists.Count {recently_modified_playlists.Count()}");
    Log.WriteTrace($"    most_played_playlists.Count {most_played_playlists.Count()}");
    Log.WriteTrace($"    goodplaylists.Count {goodplaylists.Count}");
    Log.WriteTrace($"    allplaylists.Count {allplaylists.Count}");

    foreach (var playlist in recently_modified_playlists)
      AddScore(playlist, "recently_modified", BaseScore_RecentlyModifiedPlaylists, Bonus(playlist));
    // Every good playlist gets 0.8 whatever its rank. AddScore keeps the maximum, so the sort
    // order only affects the order in which reasons are listed.
    foreach (var playlist in most_played_playlists)
      AddScore(playlist, "most_played", .8, Bonus(playlist));
    foreach (var playlist in goodplaylists)
      AddScore(playlist, "other", BaseScore_OtherPlaylists, Bonus(playlist));
    // Every download-supported playlist enters scores, user-removed ones included. A playlist
    // reached only here gets 0 plus its bonus and the reason all.
    foreach (var playlist in allplaylists)
      AddScore(playlist, "all", 0, Bonus(playlist));

    return;


    // The first score for a playlist creates its entry. Later ones keep the higher total and
    // append the reason, so 0.8 followed by 0 leaves 0.8 with both reasons listed.
    void AddScore(Playlist obj, string reason, double score, double bonus)
    {
      var totalscore = score + bonus;

      if (!scores.TryGetValue(obj, out var r))
      {
        r = new SmartDownloadScore { obj = obj, score = totalscore, reason = new List<string> { reason } };
        scores.Add(obj, r);
      }
      else
      {
        r.score = Math.Max(r.score, totalscore);
        r.reason.Add(reason);
      }
    }
  }

  /// Scores album based on their recency, popularity, and if they were banned from smart download.
  /// Albums are scored based on:
  /// - Recently played albums (highest score: 1.6, max 20 albums)
  /// - Recently added albums within 90 days (highest score: 1.6, max 20 albums)
  /// - Favorites: Favorite albums (ones you said you like)
  /// - Very played albums (medium score: 1.0)
  /// - Listen Later content prioritization
  /// - Listen Later is put on the downloads first on the offline page. As they're closest to being in the "Favorites" category. Then classed as "main performer" depending on which has the most albums for the main performer. Then the track, which may be a rare one off track in a new album from an artist
  /// - duplicate albums are NOT DOWNLOAD SUPPORTED - we explicitly exclude the duplicate albums, or albums that are not were not playable. This is accomplished by looking at the ".IsDownloadSupported" function.
  /// - other albums
  /// So basically:
  /// - Some albums aren't downloadable.
  ///  - Albums you may be wanting are scored highest, then type of albums, then undesirables
  /// <param name="profile">User profile containing profile ID</param>
  /// <param name="clientState">Client state containing user-removed download IDs</param>
  public void ScoreAlbumsForDownloadSmart(Dictionary<object, SmartDownloadScore> scores, Profile profile, MobileSyncClientState clientState)
  {
    // Carries the profile for the import-date ordering and the favorites lookup.
    SortEnv sortenv = new() { Library = _library, ProfileId = profile.ProfileId };
    HashSet<string> text_keys = new();

    Log.WriteTrace("  ScoreAlbumsForDownloadSmart");

// Get all user-removed items from the client state
    var bannedItems = clientState?.userRemovedDownloadIds;

// Sort by import date, important this is done before taking 20/100/(albums scored in steps, otherwise what we want may not be included (very good albums, like favorites may be in the first 100 albums in the library. 
    IEnumerable<LibraryAlbum> importdatesortedlibraryalbums = _library.Index
      .GetOrderedAlbums(new AlbumImportDateOrdering(sortenv, false))
      .Where(x => x.IsDownloadSupported);

    var recent_threshold = DateTime.UtcNow - TimeSpan.FromDays(Album_RecentlyAddedDateThresholdDays);
    // 20 most recently imported (to library)
    List<LibraryAlbum> recently_added_albums = importdatesortedlibraryalbums
      .Where(x => x.ImportDate > recent_threshold).Take(20).ToList();
    Log.WriteTrace($"    recently_added_albums.Count {recently_added_albums.Count()}");

    var profiledb = _library.ProfileDb;
    // Take(20) comes after the album filter, so the cap counts albums rather than recent entries.
    // An album played twice appears twice and gets the reason twice.
    List<LibraryAlbum> recently_played_albums = profiledb.LoadRecents(profile.ProfileId.GuidData)
      .Where(x => x.Type == "play" || x.Type == "radio")
      .OrderByDescending(x => x.Time)
      .Select(x => x.ToApi(_library, x.Type == "radio" ? RecentType.type_radio : RecentType.type_recents))
      .Where(x => x.Type == "album" || x.Type == "radio")
      .Select(x => x.Album as LibraryAlbum).ToList().Take(20).ToList();

    var favorited_albums = _library.Albums
      .Where(x => _library.GetFavoritedAlbums(sortenv.ProfileId).ToHashSet().Contains(x)).ToList();

    List<LibraryAlbum> very_played_albums = _library.Albums.MostPlayed(0.5).ToList();

    List<LibraryAlbum> listenLater_tracks_albums = _library.Albums.Where(x => x.GetListenLaterTracks().Count() > 0).ToList();

    List<LibraryAlbum> listenLater_mainPerformer_albums = _library.Albums.Where(x => x.Artist != null && x.Artist.GetListenLaterAlbums().Count() > 0).ToList();

    List<LibraryAlbum> listenLater_albums = _library.Albums.Where(x => x.GetListenLaterAlbum() != null).ToList();

    Log.WriteTrace($"    recently_played_albums.Count {recently_played_albums.Count()}");
    Log.WriteTrace($"    favorited_albums.Count {favorited_albums.Count()}");
    Log.WriteTrace($"    very_played_albums.Count {very_played_albums.Count()}");
    Log.WriteTrace($"    albums with listen later tracks count {listenLater_tracks_albums.Count()}");
    Log.WriteTrace($"    albums with listen later main performers count {listenLater_mainPerformer_albums.Count()}");
    Log.WriteTrace($"    albums in listen later count {listenLater_albums.Count()}");
    Log.WriteTrace($"    library albums count {_library.Albums.Count()}");


    // The listen-later, recent-play, very-played and favorite passes do not consult bannedItems or
    // IsDownloadSupported. Because AddScore keeps the maximum, a later undesirable 0.2 does not
    // lower a score set here.
    foreach (LibraryAlbum album in listenLater_albums)
      AddScore(album, "listen_later_album", BaseScore_ListenLaterAlbum, Bonus(album));

    foreach (LibraryAlbum album in listenLater_tracks_albums)
      AddScore(album, "listen_later_track_album", BaseScore_ListenLaterTracks, Bonus(album));

    foreach(LibraryAlbum album in listenLater_mainPerformer_albums)
      AddScore(album, "listen_later_artist_album", BaseScore_ListenLaterMainPerformer, Bonus(album));

    // Interleaves the two lists. Both use 1.6, so the interleave only changes insertion and reason
    // order, not scores.
    for (var alt = 0; alt < Math.Max(recently_added_albums.Count, recently_played_albums.Count); alt++)
    {
      if (alt < recently_added_albums.Count)
        AddScore(recently_added_albums[alt], "recently_added", 1.6, Bonus(recently_added_albums[alt]));
      if (alt < recently_played_albums.Count)
        AddScore(recently_played_albums[alt], "recently_played", 1.6, Bonus(recently_played_albums[alt]));
    }

    foreach (LibraryAlbum album in very_played_albums)
      AddScore(album, "very_played", 1.0, Bonus(album));

    foreach (LibraryAlbum album in favorited_albums)
      AddScore(album, "favorite", BaseScore_FavoriteAlbums, Bonus(album));

    // add everything...
    foreach (LibraryAlbum album in _library.Albums)
    {
      if (allowDownload(album, bannedItems))
      {
        AddScore(album, "other", BaseScore_OtherAlbums, Bonus(album));
      }
      else if (album.IsDownloadSupported && album.DuplicateOf == null)
      {
        // If we are remaining below the 1TB download threshold but all the albums have been banned,
        // then we get stuck with a shorting download list, that's not helpful to end users who want to download
        // If the album is banned and ISN'T a duplicate, then we allow, but at a lower score (eg. 0.2)
        // If the album is banned and IS a duplicate then in doesn't get scored at all, unless it matched the above conditions
        AddScore(album, "undesirable", 0.2, Bonus(album));
      }
    }

    // Remove any albums that are a duplicate of another album, that is already in a user's download list
    // User's download list takes precedence over what is on Zalsabex's suggested list
    // 
    // Extracting the zalsabex id associated with a user's downloaded albums
    // Check if the album has a duplicate entry in scores
    // Remove the duplicate to avoid re-downloading
    // Purpose: Ensures manual downloads are not re-proposed in future smart download syncs.
    //
    if (clientState != null)
    {
      IReadOnlyDictionary<string, Download> downloadsById = clientState.DownloadsById;
      
      // Runs after every scoring pass, so no later AddScore puts the removed entries back. Ids
      // that do not resolve to a local album are skipped, and removing a key that is not in scores
      // does nothing.
      foreach (var kvp in downloadsById) 
      {
        string downloadId = kvp.Key;
        long sooId = downloadId.TinySooidFromApi();
        LibraryAlbum album = _library.GetAlbumById(sooId);
        if (album != null) 
        {
          if (album.DuplicateOf != null)
          {
            scores.Remove(album.DuplicateOf); // without this, we'd have explicitly banned albums getting downloaded again, because their IDs are the duplicateOf ids for the scores
          }
        }
      }
    }

    return;
    
    // Checks run in order: supported, then not a duplicate, then not user-removed. Only a
    // user-removed album passing the first two reaches the undesirable branch.
    bool allowDownload(LibraryAlbum album, HashSet<string>? bannedItems)
    {
      // Step 1: Must have download supported
      if (!album.IsDownloadSupported) return false;
      // Step 2: Must not be a duplicate
      if (album.DuplicateOf != null)
        return false;
      // Step 3: Must not be explicitly banned by user
      if (bannedItems?.Contains(album.AlbumId.TinySooidToApi()) == true) return false;

      return true;
    }

    // The first score for an album creates its entry. Later ones keep the higher total and append
    // the reason, so 1.6 followed by 0.2 leaves 1.6 with both reasons listed.
    void AddScore(LibraryAlbum obj, string reason, double score, double bonus)
    {
      var totalscore = score + bonus;

      if (!scores.TryGetValue(obj, out var r))
      {
        r = new SmartDownloadScore { obj = obj, score = totalscore, reason = new List<string> { reason } };
        scores.Add(obj, r);
      }
      else
      {
        r.score = Math.Max(r.score, totalscore);
        r.reason.Add(reason);
      }
    }
  }

  /// <summary>
  /// Hours since the recorded completion, so a download completed a day and a half ago gives 36.0.
  /// Returns -1 when the id has no download record. A timestamp that fails to parse throws
  /// FormatException to the caller.
  /// </summary>
  private double GetDownloadedItemAge(Dictionary<string, Download> downloads, string itemId)
  {
    try
    {
      var item = downloads[itemId];
      // Use RoundtripKind to preserve the 'Z' suffix as UTC
      var timestamp = DateTime.Parse(item.timestamp, null, System.Globalization.DateTimeStyles.RoundtripKind);
      var age = DateTime.UtcNow - timestamp;
      return age.TotalHours;
    }
    catch (KeyNotFoundException)
    {
      return -1; // Never downloaded
    }
  }
}
