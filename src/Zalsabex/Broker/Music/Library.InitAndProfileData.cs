/*
 * Sets up and tears down the music library against a broker database, and keeps per-profile plays,
 * favourites and bans, listen-later, ratings and discovery-strip state in memory. Init first
 * disposes any helpers bound to a previous database and clears every cache. It then builds the
 * databases and helpers, bulk-loads profile data and mappings, then files, then genre data. The
 * profile stores are dictionaries keyed by media id, where each value is an array with one entry
 * per profile. The Notify*Changed methods keep that shape, and the Load* readers merge a media
 * id's entries with those of its source ids. Bulk loading passes bulkload true so items are not
 * dirtied one by one; each loader calls _DirtyAll first instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using PribeNia;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Kv;
using Zalsabex.Logging;
using Zalsabex.Metadata;
using System;
using Zalsabex;
using CalriRio;
using Eldelin;

using Utils = Zalsabex.Broker.Api.Utils;

using DirtyFlag = Eldelin.Broker.Music.DirtyFlag;

namespace Zalsabex.Broker.Music;

public partial class Library
{
    /// <summary>
    /// Records the reverse side of a user-declared duplicate link. The key is the target album id
    /// and the value is the album that points at it, so GetInverseUserIsDuplicateOf can find every
    /// album naming a given target.
    /// </summary>
    public void AddUserIsDuplicateOf(LibraryAlbum album, long is_duplicate_of_album_id)
    {
        _inverse_userisduplicateof.Add(is_duplicate_of_album_id, album);
    }

    /// <summary>
    /// Removes one album from the set stored under the target id. Callers must pass the same album
    /// and target id that AddUserIsDuplicateOf received.
    /// </summary>
    public void RemoveUserIsDuplicateOf(LibraryAlbum album, long is_duplicate_of_album_id)
    {
        _inverse_userisduplicateof.Remove(is_duplicate_of_album_id, album);
    }

    /// <summary>
    /// Returns the albums that declared album_id as the album they duplicate.
    /// </summary>
    public IEnumerable<LibraryAlbum> GetInverseUserIsDuplicateOf(long album_id)
    {
        return _inverse_userisduplicateof.GetValues(album_id);
    }

    /// <summary>
    /// Init can be called more than once. When a broker database is already attached, everything
    /// bound to it is disposed and every in-memory index is cleared before the new database is
    /// loaded. Passing null still creates a fresh storage manager and proxy, but loads nothing, so
    /// IsAvailable stays false.
    /// </summary>
    public void Init(Database db)
    {
        // On the first call _brokerdb is still null, so teardown is skipped.
        if (_brokerdb != null)
        {
            // The helper disposals sit in a try whose finally closes the three databases, so a
            // throwing Dispose cannot leave database handles open.
            try
            {
                if (_mobilesyncmanager != null)
                {
                    _mobilesyncmanager.Dispose();
                }
                // The storage manager is disabled rather than disposed; a new instance replaces it
                // further down.
                _storagemanager.Disable();
                _identification?.Dispose();
                _updatemetadata?.Dispose();
                _analysis?.Dispose();
                _retagextract?.Dispose();
                _phase0census?.Dispose();
                _phase2census?.Dispose();
                _yearinsound?.Dispose();
                _additionalimages?.Dispose();
                _folderimages?.Dispose();
                _tastesummary?.Dispose();
                _identification = null;
                _updatemetadata = null;
                _analysis = null;
                _folderimages = null;
                _additionalimages = null;
                _tagmanager = null;
            }
            finally
            {
                // Each reference is copied to a local and its field is nulled before any Dispose
                // runs, so the fields never point at a disposed database. The nested finally
                // blocks make sure all three disposals are attempted even if an earlier one
                // throws.
                MusicDatabase musicDatabase = _db;
                PlaylistDb playlistDb = _playlistdb;
                ProfileDb profileDb = _profiledb;
                _db = null;
                _playlistdb = null;
                _profiledb = null;
                try
                {
                    musicDatabase?.Dispose();
                }
                finally
                {
                    try
                    {
                        playlistDb?.Dispose();
                    }
                    finally
                    {
                        profileDb?.Dispose();
                    }
                }
            }
            // The caches below are cleared so nothing loaded from the previous database survives
            // into the new load.
            _slurp?.Dispose();
            _slurp = null;
            _deduper.Clear();
            _clumping_invalidation_primary.Clear();
            _clumping_invalidation_secondary.Clear();
            _inverse_userisduplicateof.Clear();
            _profile_favoriteban_data.Clear();
            _folder_favoriteban_data.Clear();
            _profile_listenlater_data.Clear();
            _profile_rating_data.Clear();
            _profile_plays.Clear();
            _profile_playcount.Clear();
            _performers.Clear();
            _albums.Clear();
            _tracks.Clear();
            _servicetracks.Clear();
            _servicealbums.Clear();
            _imagetoalbum.Clear();
            _performances.Clear();
            _works.Clear();
            _genres.Clear();
            _labels.Clear();
            _auxfiles.Clear();
            _countries.Clear();
            _folders.Clear();
            _skippedfiles.Clear();
            _places.Clear();
            _periods.Clear();
            _forms.Clear();
            // Resetting this flag together with clearing _creditroles lets
            // EnsureLoadAllCreditRoles fill the role cache again later.
            _all_credit_roles_loaded = false;
            _creditroles.Clear();
            _historycache.Clear();
            _playlistapi.Clear();
            _deduper.Clear();
            _clumping_invalidation_primary.Clear();
            _clumping_invalidation_secondary.Clear();
            _performer_mappings.Clear();
            _performer_mappings_inv.Clear();
            _performer_dependencies.Clear();
            _work_mappings.Clear();
            _work_mappings_inv.Clear();
            _work_dependencies.Clear();
            _works_by_mergekey.Clear();
            _performances_by_work.Clear();
            // _index is disposed but its field is kept; a new LibraryIndex replaces it when a
            // database is supplied.
            _index?.Dispose();
        }
        // From here on the code runs on every call, whether or not a database is given.
        _legacymdproxy = new Proxy(_state.HttpCache);
        _brokerdb = db;
        // _is_initial_load is set so that schema migrations started during this load are reported
        // through OnUpgrading.
        _state.LoadStatus.NotifyIsLibraryLoading(value: true);
        Debug.WriteInfo("[library] loading started");
        _is_initial_load = true;
        _load_failed = false;
        _storagemanager = new MusicStorageManager(_state, _state.Storage, _state.Images, this);
        // The API object shares this same storage manager instance instead of holding its own.
        _api._storagemanager = _storagemanager;
        // The mobile sync manager exists only when mobile is supported in config. Every other use
        // in this file goes through ?. for that reason.
        if (_state.Config.MobileSupported)
        {
            _mobilesyncmanager = new MobileSyncManager(_state, this);
        }
        if (_brokerdb != null)
        {
            try
            {
                // The music database gets its settings and images before migration. The Upgrading
                // handler is attached before MigrateIfNeeded so that a migration run by that call
                // reaches OnUpgrading.
                _db = new MusicDatabase(_brokerdb);
                // The same new LibrarySettings instance is stored on the library and handed to the
                // database.
                _db._settings = (_settings = new LibrarySettings(this));
                _db._images = _images;
                _db.Upgrading += delegate
                {
                    OnUpgrading();
                };
                _db.MigrateIfNeeded(_state);
                // The playlist database is migrated after the music database. No migration call is
                // made for the profile database here.
                _playlistdb = new PlaylistDb(_state, _brokerdb);
                _playlistdb.MigrateIfNeeded();
                _profiledb = new ProfileDb(_state, _brokerdb);
                _genrehierarchy = new GenreHierarchy(this, _brokerdb.DataDirectory);
                _genremappings = new GenreMappings(this, _brokerdb.DataDirectory);
                _slurp = new Slurp(_state, this);
                _identification = new Identification(_state, this);
                _updatemetadata = new UpdateMetadata(_state, this);
                // _env must exist before the profile loaders run, because each of them starts with
                // _DirtyAll, which calls _env.Dirty.
                _env = new LibraryMutationEnv(this);
                _index = new LibraryIndex(this);
                _additionalimages = new LibraryAdditionalImages(_state, this);
                _analysis = new LibraryAnalysis(_state, this);
                _retagextract = new LibraryReTagExtract(_state, this);
                _folderimages = new LibraryFolderImages(_state, this);
                _tagmanager = new LibraryTagManager(_state, this);
                _tastesummary = new LibraryTasteSummary(_state, this);
                _phase0census = new LibraryPhase0Census(_state, this);
                _phase2census = new LibraryPhase2Census(_state, this);
                _yearinsound = new LibraryYearInSound(_state, this);
                // Profile data and performer and work mappings are loaded before files. Each
                // loader passes bulkload true, so only mobile sync is notified per item and no
                // item is dirtied.
                LogMemoryReport("init.before_load");
                _LoadProfilePlays();
                _LoadProfileFavoriteBanData();
                _LoadFolderFavoriteBanData();
                _LoadProfileListenLaterData();
                _LoadProfileDiscoveryStripData();
                _LoadProfileRatingData();
                _LoadPerformerMappings();
                _LoadWorkMappings();
                LogMemoryReport("init.after_profiles_mappings");
                _LoadFiles();
                _genrehierarchy.Load();
                _genremappings.Load();
                // Command-line debug switch: every file-key record that is a track and not deleted
                // is queued for retention, so all tracks are loaded into storage.
                if (CommandLine.Get("forceloadstorage") != null)
                {
                    Debug.WriteInfo("==================================");
                    Debug.WriteInfo("Loading ALL tracks (for debugging)");
                    Debug.WriteInfo("==================================");
                    IEnumerable<long> mediaIds = from x in _db.LoadAllFileKeyRecords()
                                                 where x.IsTrack && !x.IsDeleted
                                                 select x.ObjectId;
                    _env.QueueRetainTracks(mediaIds);
                }
                // Command-line switch that raises the corrupt-database notification without any
                // real corruption, so that path can be exercised.
                if (CommandLine.Get("simulatestartupcorruptdatabase") != null)
                {
                    _state.NotifyIsDatabaseCorrupt();
                }
            }
            catch (Exception ex)
            {
                // Any exception during setup marks the load as failed and returns before
                // ForceDirty. Fields assigned before the throw stay assigned. An
                // incompatible-database exception also reports its refusal to the load status.
                Log.WriteException("Library.Init", ex);
                _load_failed = true;
                _state.LoadStatus.NotifyIsLibraryLoadFailed(value: true);
                if (ex is MusicDatabaseIncompatibleException ex2)
                {
                    _state.LoadStatus.NotifyIsLibraryLoadIncompatible(ex2.Refusal);
                }
                return;
            }
        }
        // After a successful load, or an Init with no database, the mutation environment is forced
        // dirty. On a first call with null it is still null, so this does nothing.
        _env?.ForceDirty();
    }

    /// <summary>
    /// Reset to false at the start of every Init and set only in Init's catch block.
    /// </summary>
    public bool IsLoadFailed => _load_failed;

    /// <summary>
    /// True only when a database was given and loading did not fail. For example, Init(null) gives
    /// false, and a load that throws gives false.
    /// </summary>
    public bool IsAvailable
    {
        get
        {
            if (!_load_failed)
            {
                return _brokerdb != null;
            }
            return false;
        }
    }

    /// <summary>
    /// Reports an upgrade at most once, and only while the initial load is in progress. _upgrading
    /// latches to true, and the stack trace is logged to show which call started the migration.
    /// </summary>
    internal void OnUpgrading()
    {
        if (_is_initial_load && !_upgrading)
        {
            Debug.WriteInfo("Is Upgrading @ " + Environment.StackTrace);
            _upgrading = true;
            _state.LoadStatus.NotifyIsLibraryUpgradingDatabase(value: true);
        }
    }

    /// <summary>
    /// Uses the Guid carried by the Sooid, so both overloads share a single cache.
    /// </summary>
    public LibraryProfileHistory GetHistory(Sooid profileid)
    {
        return GetHistory(profileid.GuidData);
    }

    /// <summary>
    /// Histories are cached per profile Guid. On a miss, a new LibraryProfileHistory is created and
    /// stored, so later calls for the same profile return that same instance.
    /// </summary>
    public LibraryProfileHistory GetHistory(Guid profileid)
    {
        if (_historycache.TryGetValue(profileid, out var value))
        {
            return value;
        }
        value = (_historycache[profileid] = new LibraryProfileHistory(this, profileid));
        CallingThread.Current.AddOneShotTimer(TimeSpan.FromMinutes(10.0), delegate
        {
            _historycache[profileid] = value;
        });
        return value;
    }

    /// <summary>
    /// Persists the recent first, then raises RecentRecorded, then notifies mobile sync and the
    /// taste summary. _tastesummary is dereferenced without a null check, so this needs a completed
    /// Init with a database.
    /// </summary>
    public void RecordRecent(Recent recent)
    {
        Log.WriteInfo("[library] saved recent " + recent);
        _profiledb.RecordRecent(recent);
        if (RecentRecorded != null)
        {
            RecentRecorded(this, recent);
        }
        _mobilesyncmanager?.NotifyMutatedLibrary();
        _tastesummary.NotifyMutatedLibrary();
    }

    /// <summary>
    /// The database delete and the mutation notices happen once for the whole batch. RecentDeleted
    /// is raised once per id; with an empty array no event fires at all.
    /// </summary>
    public void DeleteRecents(Guid profileid, long[] recentIds)
    {
        Log.WriteInfo($"[library] deleted recents {profileid} [{string.Join(", ", recentIds)}]");
        _profiledb.DeleteRecents(profileid, recentIds);
        _mobilesyncmanager?.NotifyMutatedLibrary();
        _tastesummary.NotifyMutatedLibrary();
        if (RecentDeleted != null)
        {
            foreach (long recentId in recentIds)
            {
                RecentDeleted(this, profileid, recentId);
            }
        }
    }

    /// <summary>
    /// A play is stored only if it is not for the dummy profile, has a track-type media id, and
    /// resolves to a known track. Once stored, each cached history is told about it, the in-memory
    /// play index is updated, listen-later processing runs with the play's full seconds, and
    /// finally PlayRecorded is raised.
    /// </summary>
    public void RecordPlay(Sooid zoneid, Play play)
    {
        if (play.ProfileId == Profile.DummyProfileId.GuidData)
        {
            Debug.WriteWarning("[library] not recording play for dummy profile");
        }
        else
        {
            // A play with no MediaId, or with a non-track id, returns here without any log line.
            // Only the dummy-profile and unknown-track cases are logged.
            if (!play.MediaId.HasValue || !Utils.IsTrackId(TinySooid.GetType(play.MediaId.Value)))
            {
                return;
            }
            Debug.WriteInfo($"[library] recorded play for profile {play.ProfileId}: mediaid={TinySooid.Get(play.MediaId)} metadataid={TinySooid.Get(play.MetadataId)} contentid={TinySooid.Get(play.ContentId)} libraryid={TinySooid.Get(play.LibraryId)} isfromradio={play.IsFromSwim} isfrommix={play.IsFromMix} isfrommobile={play.IsFromMobile}");
            if (GetTrackLite(play.BrokerId, play.MediaId.Value) == null)
            {
                Debug.WriteWarning("attempted to record play for unknown track: " + play.BrokerId + " :: " + play.MediaId.Value);
                return;
            }
            // The play is persisted before any in-memory state or listener sees it.
            _profiledb.RecordPlay(play);
            foreach (LibraryProfileHistory value in _historycache.Values)
            {
                value.NotifyPlayRecorded(play);
            }
            NotifyPlayRecorded(play);
            Debug.WriteTrace($"[library] ListenLater: new play, playId={play.PlayId}, seconds={play.Seconds} (full seconds, first record)");
            _state.Music.Library.LibraryApi.ListenLaterProcessPlayedItem(play);
            if (PlayRecorded != null)
            {
                PlayRecorded(this, play);
            }
        }
    }

    /// <summary>
    /// Updates a play's listened seconds, looked up under this broker's id. The stored play is
    /// re-read after the update so listeners get the new values. Example: stored 30 seconds, new 75
    /// gives a delta of 45 for listen-later. A new value of 20 gives −25, which skips listen-later
    /// but still notifies a cached history.
    /// </summary>
    public void UpdatePlaySeconds(Sooid zoneid, long playId, int seconds)
    {
        if (!_profiledb.TryGetValue(_state.BrokerId, playId, out Play play))
        {
            Debug.WriteWarning($"[library] UpdatePlaySeconds: play not found for playId={playId}");
            return;
        }
        int seconds2 = play.Seconds;
        int num = seconds - seconds2;
        _profiledb.UpdatePlaySeconds(_state.BrokerId, playId, seconds);
        if (_profiledb.TryGetValue(_state.BrokerId, playId, out play))
        {
            // Only a profile whose history is already cached is notified. Histories not yet built
            // will pick up the change when they are created.
            if (_historycache.TryGetValue(play.ProfileId, out var value))
            {
                value.NotifyPlayUpdated(play);
            }
            if (num > 0)
            {
                Debug.WriteTrace($"[library] ListenLater: updating play, playId={playId}, oldSeconds={seconds2}, newSeconds={seconds}, delta={num}");
                _state.Music.Library.LibraryApi.ListenLaterUpdateDelta(play, num);
            }
        }
    }

    /// <summary>
    /// Resolves a play to a library track. When LibraryId is set it is the only lookup, and a miss
    /// returns false with no fallback. Otherwise MediaId and ContentId, when not broker-track ids,
    /// are deduplicated into a set. Each is tried first as a library service id, then against the
    /// metadata cache.
    /// </summary>
    public bool TryGetPlay(Play play, out LibraryPlay libraryplay, Dictionary<long, TrackLite> cache = null)
    {
        TrackLite trackLite = null;
        if (play.LibraryId.HasValue)
        {
            trackLite = GetTrackById(play.LibraryId.Value);
        }
        else
        {
            HashSet<long> hashSet = new HashSet<long>();
            if (play.MediaId.HasValue && TinySooid.GetType(play.MediaId.Value) != SooidType.BrokerTrack)
            {
                hashSet.Add(play.MediaId.Value);
            }
            if (play.ContentId.HasValue && TinySooid.GetType(play.ContentId.Value) != SooidType.BrokerTrack)
            {
                hashSet.Add(play.ContentId.Value);
            }
            foreach (long serviceid in hashSet)
            {
                trackLite = GetTrackByServiceId(serviceid, require_has_references: false);
                if (trackLite != null)
                {
                    break;
                }
            }
            if (trackLite == null)
            {
                foreach (long serviceid2 in hashSet)
                {
                    // The optional cache is checked before asking metadata, and only successful
                    // metadata lookups are stored in it. That way one dictionary can be reused
                    // across many plays without repeated metadata calls.
                    if (cache == null || !cache.TryGetValue(serviceid2, out trackLite))
                    {
                        if (TinySooid.GetType(serviceid2) == SooidType.BrokerTrack)
                        {
                            continue;
                        }
                        trackLite = _state.Metadata.GetCachedTrackLite(serviceid2, null);
                        if (trackLite != null)
                        {
                            if (cache != null)
                            {
                                cache[serviceid2] = trackLite;
                            }
                            break;
                        }
                    }
                    if (trackLite != null)
                    {
                        break;
                    }
                }
            }
        }
        if (trackLite != null)
        {
            libraryplay = new LibraryPlay(play.BrokerId, play.ProfileId, play.PlayId, trackLite, play.Time, play.Seconds, play.IsFromSwim, play.IsFromMix);
            return true;
        }
        libraryplay = null;
        return false;
    }

    /// <summary>
    /// Checks only the media id's own entries, with an empty source list. It returns true if any
    /// entry for this profile is marked banned.
    /// </summary>
    public bool IsMediaIdBanned(Guid profileid, long mediaid)
    {
        return LoadProfileFavoriteBanData(mediaid, default(ShortList<long>)).Any((LibraryProfileFavoriteBanData x) => x.ProfileId == profileid && x.IsBanned);
    }

    /// <summary>
    /// Starts from an empty array and merges in the media id's entries, then each source id's
    /// entries, using LibraryUtils.Aggregate. If nothing matches, the result is an empty array,
    /// never null.
    /// </summary>
    public LibraryProfileFavoriteBanData[] LoadProfileFavoriteBanData(long mediaid, ShortList<long> sourceids)
    {
        LibraryProfileFavoriteBanData[] aggregate = Array.Empty<LibraryProfileFavoriteBanData>();
        if (_profile_favoriteban_data.TryGetValue(mediaid, out var value))
        {
            aggregate = LibraryUtils.Aggregate(aggregate, value);
        }
        foreach (long sourceid in sourceids)
        {
            if (_profile_favoriteban_data.TryGetValue(sourceid, out value))
            {
                aggregate = LibraryUtils.Aggregate(aggregate, value);
            }
        }
        return aggregate;
    }

    public LibraryProfileDiscoveryStripData[] LoadProfileDiscoveryStripData(long mediaid, ShortList<long> sourceids)
    {
        LibraryProfileDiscoveryStripData[] aggregate = Array.Empty<LibraryProfileDiscoveryStripData>();
        if (_profile_discoverystrip_data.TryGetValue(mediaid, out var value))
        {
            aggregate = LibraryUtils.Aggregate(aggregate, value);
        }
        foreach (long sourceid in sourceids)
        {
            if (_profile_discoverystrip_data.TryGetValue(sourceid, out value))
            {
                aggregate = LibraryUtils.Aggregate(aggregate, value);
            }
        }
        return aggregate;
    }

    /// <summary>
    /// Computed by LibraryUtils over the whole discovery-strip dictionary for one profile.
    /// </summary>
    public List<long> GetHiddenDiscoveryStripMediaIds(Guid profileid)
    {
        return LibraryUtils.HiddenDiscoveryStripMediaIds(_profile_discoverystrip_data, profileid);
    }

    /// <summary>
    /// Keeps one entry per profile per media id. Given [A, B], an update for B replaces it in place
    /// and returns early after notifying. A new profile C produces a fresh array [C, A, B] stored
    /// under the media id.
    /// </summary>
    public void NotifyDiscoveryStripDataChanged(ProfileDiscoveryStripData data, bool bulkload = false)
    {
        LibraryProfileDiscoveryStripData libraryProfileDiscoveryStripData = new LibraryProfileDiscoveryStripData
        {
            ProfileId = data.ProfileId,
            Hidden = data.Hidden,
            StateTimestamp = data.StateTimestamp
        };
        if (_profile_discoverystrip_data.TryGetValue(data.MediaId, out var value))
        {
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i].ProfileId == data.ProfileId)
                {
                    value[i] = libraryProfileDiscoveryStripData;
                    _NotifyDiscoveryStripDirty(data.MediaId, bulkload);
                    return;
                }
            }
            LibraryProfileDiscoveryStripData[] array = new LibraryProfileDiscoveryStripData[value.Length + 1];
            value.CopyTo(array, 1);
            array[0] = libraryProfileDiscoveryStripData;
            _profile_discoverystrip_data[data.MediaId] = array;
        }
        else
        {
            _profile_discoverystrip_data[data.MediaId] = new LibraryProfileDiscoveryStripData[1] { libraryProfileDiscoveryStripData };
        }
        _NotifyDiscoveryStripDirty(data.MediaId, bulkload);
    }

    /// <summary>
    /// Hiding a discovery item does not change sort order, so items are dirtied with propogate
    /// false.
    /// </summary>
    private void _NotifyDiscoveryStripDirty(long mediaid, bool bulkload)
    {
        // Mobile sync is notified even during bulk load; only the per-item dirtying is skipped.
        _mobilesyncmanager?.NotifyMutatedLibrary();
        if (!bulkload)
        {
            _DirtyForProfileChanges(mediaid, propogate: false);
        }
    }

    public LibraryProfileListenLaterData[] LoadProfileListenLaterData(long mediaid, ShortList<long> sourceids)
    {
        LibraryProfileListenLaterData[] aggregate = Array.Empty<LibraryProfileListenLaterData>();
        if (_profile_listenlater_data.TryGetValue(mediaid, out var value))
        {
            aggregate = LibraryUtils.Aggregate(aggregate, value);
        }
        foreach (long sourceid in sourceids)
        {
            if (_profile_listenlater_data.TryGetValue(sourceid, out value))
            {
                aggregate = LibraryUtils.Aggregate(aggregate, value);
            }
        }
        return aggregate;
    }

    /// <summary>
    /// Lazily yields one (media id, rating) pair per profile entry, reading the live dictionary as
    /// the caller enumerates.
    /// </summary>
    public IEnumerable<Tuple<long, LibraryProfileRatingData>> LoadAllProfileRatingData()
    {
        foreach (KeyValuePair<long, LibraryProfileRatingData[]> kv in _profile_rating_data)
        {
            LibraryProfileRatingData[] value = kv.Value;
            for (int i = 0; i < value.Length; i++)
            {
                yield return new Tuple<long, LibraryProfileRatingData>(kv.Key, value[i]);
            }
        }
    }

    public LibraryProfileRatingData[] LoadProfileRatingData(long mediaid, ShortList<long> sourceids)
    {
        LibraryProfileRatingData[] aggregate = Array.Empty<LibraryProfileRatingData>();
        if (_profile_rating_data.TryGetValue(mediaid, out var value))
        {
            aggregate = LibraryUtils.Aggregate(aggregate, value);
        }
        foreach (long sourceid in sourceids)
        {
            if (_profile_rating_data.TryGetValue(sourceid, out value))
            {
                aggregate = LibraryUtils.Aggregate(aggregate, value);
            }
        }
        return aggregate;
    }

    /// <summary>
    /// Play totals use AggregateSum rather than Aggregate. Plays recorded under the media id, under
    /// the library track id of a matching service track, and under each source id are all combined.
    /// </summary>
    public LibraryProfileLastPlay[] LoadPlays(long mediaid, ShortList<long> sourceids = default(ShortList<long>))
    {
        LibraryProfileLastPlay[] aggregate = Array.Empty<LibraryProfileLastPlay>();
        if (_profile_plays.TryGetValue(mediaid, out var value))
        {
            aggregate = LibraryUtils.AggregateSum(aggregate, value);
        }
        if (_servicetracks.TryGetValue(mediaid, out var value2) && _profile_plays.TryGetValue(value2.TrackId, out value))
        {
            aggregate = LibraryUtils.AggregateSum(aggregate, value);
        }
        if (sourceids.Count > 0)
        {
            foreach (long sourceid in sourceids)
            {
                if (_profile_plays.TryGetValue(sourceid, out value))
                {
                    aggregate = LibraryUtils.AggregateSum(aggregate, value);
                }
            }
        }
        return aggregate;
    }

    /// <summary>
    /// Chooses the key used to index plays: LibraryId first, then MetadataId, then ContentId;
    /// MediaId is never used. Example: LibraryId null and MetadataId 5 gives 5.
    /// </summary>
    internal static long? PlayIndexId(Play play)
    {
        return play.LibraryId ?? play.MetadataId ?? play.ContentId;
    }

    /// <summary>
    /// DateTime ticks are 100 ns, so 10,000,000 ticks make one second and this truncates to whole
    /// seconds. Example: 25,000,000 ticks gives 2.
    /// </summary>
    internal static long PlaySecond(DateTime time)
    {
        return time.Ticks / 10000000;
    }

    /// <summary>
    /// True when the index holds an entry for the same profile whose last play falls in the same
    /// whole second as this play. Sub-second differences are ignored.
    /// </summary>
    public bool IsLastRecordedPlay(Play play)
    {
        long? indexId = PlayIndexId(play);
        if (!indexId.HasValue || !_profile_plays.TryGetValue(indexId.Value, out var value))
        {
            return false;
        }
        long other = PlaySecond(play.Time);
        return value.Any((LibraryProfileLastPlay x) => x.ProfileId == play.ProfileId && PlaySecond(x.LastPlay) == other);
    }

    /// <summary>
    /// Fills the credit-role cache once by calling GetCreditRole for every known role and type
    /// pair. The flag is set before the loop, and only Init clears it.
    /// </summary>
    public void EnsureLoadAllCreditRoles()
    {
        if (_all_credit_roles_loaded)
        {
            return;
        }
        _all_credit_roles_loaded = true;
        foreach (Tuple<string, CreditType> allRole in CreditRoleHelper.AllRoles)
        {
            GetCreditRole(allRole.Item1, allRole.Item2);
        }
    }

    /// <summary>
    /// Rebuilds the play count and last-play indexes from the profile database, skipping deleted
    /// plays. Each play is replayed through NotifyPlayRecorded in bulk mode.
    /// </summary>
    private void _LoadProfilePlays()
    {
        _DirtyAll();
        _profile_playcount.Clear();
        _profile_plays.Clear();
        foreach (Play item in _profiledb.LoadPlays())
        {
            if (!item.Deleted)
            {
                NotifyPlayRecorded(item, bulkload: true);
            }
        }
    }

    public void NotifyMetadataInitialized()
    {
    }

    /// <summary>
    /// Reloads per-media favourite and ban state from the profile database in bulk mode, after
    /// dirtying every loaded item and clearing the dictionary.
    /// </summary>
    private void _LoadProfileFavoriteBanData()
    {
        _DirtyAll();
        _profile_favoriteban_data.Clear();
        foreach (ProfileFavoriteBanData item in _profiledb.LoadProfileFavoriteBanData())
        {
            NotifyFavoriteBanDataChanged(item, bulkload: true);
        }
    }

    /// <summary>
    /// Same reload pattern as the other loaders, for folder-keyed favourite and ban state.
    /// </summary>
    private void _LoadFolderFavoriteBanData()
    {
        _DirtyAll();
        _folder_favoriteban_data.Clear();
        foreach (FolderFavoriteBanData item in _profiledb.LoadFolderFavoriteBanData())
        {
            NotifyFolderFavoriteBanDataChanged(item, bulkload: true);
        }
    }

    /// <summary>
    /// Same reload pattern, for discovery-strip state.
    /// </summary>
    private void _LoadProfileDiscoveryStripData()
    {
        _DirtyAll();
        _profile_discoverystrip_data.Clear();
        foreach (ProfileDiscoveryStripData item in _profiledb.LoadProfileDiscoveryStripData())
        {
            NotifyDiscoveryStripDataChanged(item, bulkload: true);
        }
    }

    /// <summary>
    /// Same reload pattern, for listen-later state.
    /// </summary>
    private void _LoadProfileListenLaterData()
    {
        _DirtyAll();
        _profile_listenlater_data.Clear();
        foreach (ProfileListenLaterData item in _profiledb.LoadProfileListenLaterData())
        {
            NotifyListenLaterDataChanged(item, bulkload: true);
        }
    }

    /// <summary>
    /// Same one-entry-per-profile rule as the media-id stores, keyed by FolderKey, with a new
    /// profile placed at index 0. Outside bulk load, a folder that is already loaded re-reads its
    /// favourite and ban data through _env. No item dirtying or mobile sync notice happens here.
    /// </summary>
    internal void NotifyFolderFavoriteBanDataChanged(FolderFavoriteBanData data, bool bulkload = false)
    {
        if (_folder_favoriteban_data.TryGetValue(data.FolderKey, out var value))
        {
            bool flag = false;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i].ProfileId == data.ProfileId)
                {
                    value[i] = new LibraryProfileFavoriteBanData
                    {
                        ProfileId = data.ProfileId,
                        State = data.State,
                        StateTimestamp = data.StateTimestamp
                    };
                    flag = true;
                    break;
                }
            }
            if (!flag)
            {
                LibraryProfileFavoriteBanData[] array = new LibraryProfileFavoriteBanData[value.Length + 1];
                value.CopyTo(array, 1);
                array[0] = new LibraryProfileFavoriteBanData
                {
                    ProfileId = data.ProfileId,
                    State = data.State,
                    StateTimestamp = data.StateTimestamp
                };
                _folder_favoriteban_data[data.FolderKey] = array;
            }
        }
        else
        {
            _folder_favoriteban_data[data.FolderKey] = new LibraryProfileFavoriteBanData[1]
            {
                new LibraryProfileFavoriteBanData
                {
                    ProfileId = data.ProfileId,
                    State = data.State,
                    StateTimestamp = data.StateTimestamp
                }
            };
        }
        if (!bulkload && _folders.TryGetValue(data.FolderKey, out var value2))
        {
            value2.LoadFavoriteBanData(_env);
        }
    }

    /// <summary>
    /// Builds a FolderKey from the location and relative path and returns that folder's entries, or
    /// an empty array when none exist.
    /// </summary>
    public LibraryProfileFavoriteBanData[] LoadFolderFavoriteBanData(Guid locationid, string relativepath)
    {
        LibraryProfileFavoriteBanData[] aggregate = Array.Empty<LibraryProfileFavoriteBanData>();
        if (_folder_favoriteban_data.TryGetValue(new FolderKey
        {
            LocationId = locationid,
            RelativePath = relativepath
        }, out var value))
        {
            aggregate = LibraryUtils.Aggregate(aggregate, value);
        }
        return aggregate;
    }

    /// <summary>
    /// Same reload pattern, for ratings.
    /// </summary>
    private void _LoadProfileRatingData()
    {
        _DirtyAll();
        _profile_rating_data.Clear();
        foreach (ProfileRatingData item in _profiledb.LoadProfileRatingData())
        {
            NotifyRatingDataChanged(item, bulkload: true);
        }
    }

    /// <summary>
    /// Marks every loaded track, album, performer, work and performance dirty with the Load flag
    /// and isnew false. It needs _env to be set, which Init does before any loader runs.
    /// </summary>
    public void _DirtyAll()
    {
        foreach (LibraryTrack value in _tracks.Values)
        {
            _env.Dirty(value, isnew: false, DirtyFlag.Load);
        }
        foreach (LibraryAlbum value2 in _albums.Values)
        {
            _env.Dirty(value2, isnew: false, DirtyFlag.Load);
        }
        foreach (LibraryPerformer value3 in _performers.Values)
        {
            _env.Dirty(value3, isnew: false, DirtyFlag.Load);
        }
        foreach (LibraryWork value4 in _works.Values)
        {
            _env.Dirty(value4, isnew: false, DirtyFlag.Load);
        }
        foreach (LibraryPerformance value5 in _performances.Values)
        {
            _env.Dirty(value5, isnew: false, DirtyFlag.Load);
        }
    }

    /// <summary>
    /// One entry per profile per media id. An existing entry is overwritten; otherwise a new array
    /// is built with the new profile at index 0. Favourites and bans change sort order, so
    /// propogate is true.
    /// </summary>
    public void NotifyFavoriteBanDataChanged(ProfileFavoriteBanData data, bool bulkload = false)
    {
        if (_profile_favoriteban_data.TryGetValue(data.MediaId, out var value))
        {
            bool flag = false;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i].ProfileId == data.ProfileId)
                {
                    value[i] = new LibraryProfileFavoriteBanData
                    {
                        ProfileId = data.ProfileId,
                        State = data.State,
                        StateTimestamp = data.StateTimestamp
                    };
                    flag = true;
                    break;
                }
            }
            if (!flag)
            {
                LibraryProfileFavoriteBanData[] array = new LibraryProfileFavoriteBanData[value.Length + 1];
                value.CopyTo(array, 1);
                array[0] = new LibraryProfileFavoriteBanData
                {
                    ProfileId = data.ProfileId,
                    State = data.State,
                    StateTimestamp = data.StateTimestamp
                };
                _profile_favoriteban_data[data.MediaId] = array;
            }
        }
        else
        {
            _profile_favoriteban_data[data.MediaId] = new LibraryProfileFavoriteBanData[1]
            {
                new LibraryProfileFavoriteBanData
                {
                    ProfileId = data.ProfileId,
                    State = data.State,
                    StateTimestamp = data.StateTimestamp
                }
            };
        }
        // Mobile sync is notified for both bulk and single updates.
        _mobilesyncmanager?.NotifyMutatedLibrary();
        if (!bulkload)
        {
            _DirtyForProfileChanges(data.MediaId, propogate: true);
        }
    }

    /// <summary>
    /// Same replace-in-place or prepend rule as favourites and bans. Listen-later changes dirty
    /// affected items with propogate false and also notify mobile sync.
    /// </summary>
    public void NotifyListenLaterDataChanged(ProfileListenLaterData data, bool bulkload = false)
    {
        if (_profile_listenlater_data.TryGetValue(data.MediaId, out var value))
        {
            bool flag = false;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i].ProfileId == data.ProfileId)
                {
                    value[i] = new LibraryProfileListenLaterData
                    {
                        ProfileId = data.ProfileId,
                        State = data.State,
                        StateTimestamp = data.StateTimestamp
                    };
                    flag = true;
                    break;
                }
            }
            if (!flag)
            {
                LibraryProfileListenLaterData[] array = new LibraryProfileListenLaterData[value.Length + 1];
                value.CopyTo(array, 1);
                array[0] = new LibraryProfileListenLaterData
                {
                    ProfileId = data.ProfileId,
                    State = data.State,
                    StateTimestamp = data.StateTimestamp
                };
                _profile_listenlater_data[data.MediaId] = array;
            }
        }
        else
        {
            _profile_listenlater_data[data.MediaId] = new LibraryProfileListenLaterData[1]
            {
                new LibraryProfileListenLaterData
                {
                    ProfileId = data.ProfileId,
                    State = data.State,
                    StateTimestamp = data.StateTimestamp
                }
            };
        }
        _mobilesyncmanager?.NotifyMutatedLibrary();
        if (!bulkload)
        {
            _DirtyForProfileChanges(data.MediaId, propogate: false);
        }
    }

    /// <summary>
    /// Same replace-in-place or prepend rule, storing rating and rating timestamp. Unlike the
    /// favourite, ban, listen-later and discovery-strip paths, no mobile sync notice is sent here.
    /// Outside bulk load, affected items are dirtied with propogate true.
    /// </summary>
    public void NotifyRatingDataChanged(ProfileRatingData data, bool bulkload = false)
    {
        if (_profile_rating_data.TryGetValue(data.MediaId, out var value))
        {
            bool flag = false;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i].ProfileId == data.ProfileId)
                {
                    value[i] = new LibraryProfileRatingData
                    {
                        ProfileId = data.ProfileId,
                        Rating = data.Rating,
                        RatingTimestamp = data.RatingTimestamp
                    };
                    flag = true;
                    break;
                }
            }
            if (!flag)
            {
                LibraryProfileRatingData[] array = new LibraryProfileRatingData[value.Length + 1];
                value.CopyTo(array, 1);
                array[0] = new LibraryProfileRatingData
                {
                    ProfileId = data.ProfileId,
                    Rating = data.Rating,
                    RatingTimestamp = data.RatingTimestamp
                };
                _profile_rating_data[data.MediaId] = array;
            }
        }
        else
        {
            _profile_rating_data[data.MediaId] = new LibraryProfileRatingData[1]
            {
                new LibraryProfileRatingData
                {
                    ProfileId = data.ProfileId,
                    Rating = data.Rating,
                    RatingTimestamp = data.RatingTimestamp
                }
            };
        }
        if (!bulkload)
        {
            _DirtyForProfileChanges(data.MediaId, propogate: true);
        }
    }
}
