using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Zalsabex;
using MusicDb;
using Base;
using Messaging;
using Zalsabex.Broker.Metadata;
using Zalsabex.Broker.Radio;
using Zalsabex.Metadata;
using CalriRio;

namespace Zalsabex.Broker.Music
{
    using Profile = Zalsabex.Broker.Api.Profile;
    using LibraryShardDict = Dictionary<long, (LibraryAlbum Album, LibraryTrack Track, LibraryPerformer Performer, LibraryWork Work)>;

    public partial class Library
    {
        /// <summary>
        /// Rebuilds a stored recent entry into a RecentItem carrying the resolved object. It
        /// returns null when the data type is unknown or the referenced item cannot be found, and
        /// any exception during lookup also becomes null, so callers must treat null as "drop this
        /// entry".
        /// </summary>
        public RecentItem RealizeRecent(Profile profile, Recent recent)
        {
            try
            {
                var realized_recent = new RecentItem
                {
                    DataType = recent.DataType,
                    Type = recent.Type,
                    Time = recent.Time,
                    RecentId = recent.RecentId,
                    ProfileId = new Sooid(63, recent.ProfileId),
                };

                string datatype = recent.DataType;
                switch (datatype)
                {
                    case "album":
                        // Lookup order is the library copy by library id, then the library copy by
                        // catalogue content id, then the cached catalogue album. A missing id is
                        // looked up as 0. If ContentId is null and both library lookups fail,
                        // reading its Value throws, and the catch below turns that into null.
                        var album = GetAlbumById(recent.LibraryId ?? 0)
                                    ?? GetAlbumByServiceId(recent.ContentId ?? 0)
                                    ?? _state.Metadata.GetCachedAlbumLite(recent.ContentId!.Value);
                        album ??= _state.Metadata.GetCachedAlbumLite(recent.ContentId!.Value);
                        if (album == null)
                            return null;
                        realized_recent.Album = album;
                        break;
                    case "track":
                        var track = GetTrackById(recent.LibraryId ?? 0)
                                    ?? GetTrackByServiceId(recent.ContentId ?? 0)
                                    ?? _state.Metadata.GetCachedTrackLite(recent.ContentId!.Value);
                        track ??= _state.Metadata.GetCachedTrackLite(recent.ContentId!.Value);
                        if (track == null)
                            return null;
                        realized_recent.Track = track;
                        break;
                    case "performer":
                        // Performers and works use MetadataId, not ContentId, for the second and
                        // third lookups.
                        var performer = GetPerformerById(recent.LibraryId ?? 0)
                                        ?? GetPerformerById(recent.MetadataId ?? 0)
                                        ?? _state.Metadata.GetCachedPerformerLite(recent.MetadataId ?? 0);
                        if (performer is null && recent.MetadataId.HasValue)
                            performer = _state.Metadata.GetCachedPerformerLite(recent.MetadataId.Value);
                        if (performer is null)
                            return null;
                        realized_recent.Performer = performer;
                        break;
                    case "work":
                        var work = GetWorkById(recent.LibraryId ?? 0)
                                    ?? GetWorkById(recent.MetadataId ?? 0)
                                    ?? _state.Metadata.GetCachedWorkLite(recent.MetadataId ?? 0);
                        if (work is null && recent.MetadataId.HasValue)
                            work = _state.Metadata.GetCachedWorkLite(recent.MetadataId.Value);
                        if (work is null)
                            return null;
                        realized_recent.Work = work;
                        break;
                    case "channel":
                        // Takes the first non-null of library, metadata and content id.
                        var channel_id = recent.LibraryId ?? recent.MetadataId ?? recent.ContentId ?? 0;
                        if (_state.Radio.Library.TryGetChannel(TinySooid.Get(channel_id), out var realized_channel))
                            realized_recent.Channel = realized_channel;
                        else
                            return null;
                        break;
                    case "playlist":
                        // Playlists and tags need LibraryId; a null LibraryId throws and the catch
                        // reports the entry as null.
                        if (PlaylistManager.TryGetPlaylist(TinySooid.Get(recent.LibraryId!.Value), out var realized_playlist))
                            realized_recent.Playlist = realized_playlist;
                        else
                            return null;
                        break;
                    case "tag":
                        if (TagManager.TryGetTag(TinySooid.Get(recent.LibraryId!.Value), out var tag))
                            realized_recent.Tag = tag.GetDetails(this, profile);
                        else
                            return null;
                        break;
                    // Free-text entries carry no reference, so they always resolve.
                    case "string":
                        realized_recent.Text = recent.Text;
                        break;
                    case "genre":
                        // Genres always produce an item, built with hidden entries excluded.
                        realized_recent.Genre = new LibraryBrowserGenre(this, new GetGenreParameters
                        {
                            IncludeHidden = false
                        }, GetGenre(recent.Genre));
                        break;
                    default:
                        return null;
                }
                return realized_recent;
            }
            catch
            {
                // if we can't resolve the recent item, return null
                return null;
            }
        }

        // This method handles the complicated logic converting the intent 
        // of a listen later item to an album, track or performer.
        public ListenLaterItem RealizeListenLaterItem(Profile profile, ProfileListenLaterData data, bool require_has_references = true)
        {
            try
            {
                // Unlike RealizeRecent, an unrecognized data type still returns an item here, just
                // with no album, track or performer set.
                var realized_listen_later = new ListenLaterItem
                {
                    Timestamp = data.StateTimestamp,
                    MediaId = data.MediaId,
                    ProfileId = new Sooid(63, data.ProfileId),
                    DataType = data.DataType,

                    State = _state.Music.Library.LibraryApi.ConvertProfileListenState(data.State)
                };

                if (data.DataType == "album")
                {
                    AlbumLite album = null;

                    // A candidate is kept only when one of the entry's stored ids equals one of
                    // the candidate's ids; otherwise the next source is tried.
                    var by_library_id = GetAlbumById(data.MediaId, true, require_has_references);
                    if (album == null && by_library_id != null && (data.MediaId == by_library_id.AlbumId || data.LibraryId == by_library_id.AlbumId || data.MediaId == by_library_id.ServiceAlbumId || (data.MetadataId != null && data.MetadataId == by_library_id.ServiceAlbumId)))
                    {
                        album = by_library_id;
                    }

                    // All three lookups run even after a match, but the album == null checks keep
                    // the first accepted one, so the priority is library id, then catalogue id,
                    // then the metadata cache.
                    var by_catalog_id = GetAlbumByServiceId(data.MediaId, require_has_references);
                    if (album == null && by_catalog_id != null && (data.MediaId == by_catalog_id.AlbumId || data.LibraryId == by_catalog_id.AlbumId || data.MediaId == by_catalog_id.ServiceAlbumId || (data.MetadataId != null && data.MetadataId == by_catalog_id.ServiceAlbumId)))
                    {
                        album = by_catalog_id;
                    }

                    var by_metadata_id = _state.Metadata.GetCachedAlbumLite(data.MediaId);
                    if (album == null && by_metadata_id != null && (data.MediaId == by_metadata_id.AlbumId || (data.MetadataId != null && data.MetadataId == by_metadata_id.AlbumId) || data.MediaId == by_metadata_id.LibraryAlbumId || (data.LibraryId != null && data.LibraryId == by_metadata_id.LibraryAlbumId)))
                    {
                        album = by_metadata_id;
                    }

                    if (album == null)
                        return null;

                    realized_listen_later.Album = album;
                    realized_listen_later.Image = album.Image;
                }
                else if (data.DataType == "track")
                {
                    TrackLite track = null;

                    var by_library_id = GetTrackById(data.MediaId, true, require_has_references);
                    if (track == null && by_library_id != null &&
                        (data.MediaId == by_library_id.TrackId ||
                         data.LibraryId == by_library_id.TrackId ||
                         data.MediaId == by_library_id.ServiceTrackId ||
                         (data.MetadataId != null && data.MetadataId == by_library_id.ServiceTrackId)))
                    {
                        track = by_library_id;
                    }

                    var by_catalog_id = GetTrackByServiceId(data.MediaId, require_has_references);
                    if (track == null && by_catalog_id != null &&
                        (data.MediaId == by_catalog_id.TrackId ||
                         data.LibraryId == by_catalog_id.TrackId ||
                         data.MediaId == by_catalog_id.ServiceTrackId ||
                         (data.MetadataId != null && data.MetadataId == by_catalog_id.ServiceTrackId)))
                    {
                        track = by_catalog_id;
                    }

                    var by_metadata_id = _state.Metadata.GetCachedTrackLite(data.MediaId);
                    if (track == null && by_metadata_id != null &&
                        (data.MediaId == by_metadata_id.TrackId ||
                         (data.MetadataId != null && data.MetadataId == by_metadata_id.TrackId) ||
                         data.MediaId == by_metadata_id.LibraryTrackId ||
                         (data.LibraryId != null && data.LibraryId == by_metadata_id.LibraryTrackId)))
                    {
                        track = by_metadata_id;
                    }

                    if (track == null)
                        return null;
                    realized_listen_later.Track = track;
                    // The track image comes from its album and is null when the track has no
                    // album.
                    realized_listen_later.Image = track.Album?.Image;
                }
                else if (data.DataType == "performer")
                {
                    // Performers skip the id agreement check used for albums and tracks: the first
                    // non-null lookup wins. MetadataId is tried only against the metadata cache.
                    var performer = GetPerformerById(data.MediaId, true, require_has_references)
                    ?? GetPerformerById(data.MediaId, true, require_has_references)
                    ?? _state.Metadata.GetCachedPerformerLite(data.MediaId);

                    if (performer is null && data.MetadataId.HasValue)
                        performer = _state.Metadata.GetCachedPerformerLite(data.MetadataId.Value);

                    if (performer is null)
                        return null;
                    realized_listen_later.Performer = performer;
                    realized_listen_later.Image = performer.Photo;
                }
                else
                {
                    // Logged but not treated as a failure; the item is returned without a payload.
                    Log.WriteWarning("Got unrecognized datatype in RealizeListenLaterItem: " + data.DataType);
                }

                return realized_listen_later;
            }
            catch (Exception e)
            {
                // Exceptions are logged and then give the same null result as a failed lookup.
                Log.WriteWarning("Caught exception in RealizeListenLaterItem: " + e.Message);
                return null;
            }
        }

        public TrackLite MapToLibrary(TrackLite track)
        {
            // Single-item overloads wrap the batch versions, which return one output per input, so
            // First finds an element.
            return MapToLibrary(new[] { track }).First();
        }

        public AlbumLite MapToLibrary(AlbumLite album)
        {
            return MapToLibrary(new[] { album }).First();
        }

        public WorkLite MapToLibrary(WorkLite work)
        {
            return MapToLibrary(new[] { work }).First();
        }

        public PerformerLite MapToLibrary(PerformerLite performer)
        {
            return MapToLibrary(new[] { performer }).First();
        }

        public PerformerWithExtras MapToLibrary(PerformerWithExtras performer)
        {
            return MapToLibrary(new[] { performer }).First();
        }

        public AlbumWithExtras MapToLibrary(AlbumWithExtras album)
        {
            // The AlbumWithExtras batch drops entries whose Album stays null, so First throws
            // InvalidOperationException for such an input.
            return MapToLibrary(new[] { album }).First();
        }

        public DataList<TrackLite> MapToLibrary(IEnumerable<TrackLite> tracks)
        {
            return tracks.Select(track =>
            {
                // Fallback order is: the input if it is already a LibraryTrack, then the library
                // track by catalogue id, then the first available track with the same
                // TryGetZalsabexTrackId id, then the first available track with the same recording
                // id. The match is then moved to its primary album version. If nothing matched,
                // the input track is returned unchanged.
                var mappedTrack = MapTrackToPrimaryAlbum(track as LibraryTrack ??
                    GetTrackByServiceId(track.TrackId) ??
                    GetTracksByZalsabexTrackId(track.TryGetZalsabexTrackId(), true).FirstOrDefault(x => x.IsAvailable) ??
                    GetTracksByRecordingId(track.RecordingId, false).FirstOrDefault(x => x.IsAvailable));

                return mappedTrack ?? track;
            }).ToDataList();
        }

        /// <summary>
        /// Maps the given track to its primary album's track when applicable.
        /// </summary>
        /// <param name="track">The track to map.</param>
        /// <returns>The mapped track or the original track if none is available.</returns>
        public LibraryTrack MapTrackToPrimaryAlbum(LibraryTrack track)
        {
            if (track == null)
                return null;
            // Without V2 streaming content preferences, or when the album is not a duplicate, the
            // track stays where it is.
            if (!_api.IsStreamingContentPreferencesSupportedV2 || track.Album.DuplicateOf == null)
                return track;

            // Matches by the TryGetZalsabexTrackId id; a null id never matches, so a track without
            // one keeps its own album.
            var mappedTrack = MapToPrimaryAlbum(track.Album).Tracks.FirstOrDefault(t => t.TryGetZalsabexTrackId() != null && t.TryGetZalsabexTrackId() == track.TryGetZalsabexTrackId());
            if (mappedTrack != null)
            {
                // A primary-album track with no references or not available is rejected, and the
                // caller keeps the original copy.
                if (!mappedTrack.HasReferences || !mappedTrack.IsAvailable)
                    mappedTrack = null;
            }
            return mappedTrack ?? track;
        }

        /// <summary>
        /// Maps a sequence of albums to their respective library versions.
        /// </summary>
        /// <param name="albums">A sequence of albums to map.</param>
        /// <returns>A data list where each item contains the original album with its library version mapped.</returns>
        public DataList<AlbumLite> MapToLibrary(IEnumerable<AlbumLite> albums)
        {
            return albums.Select(album =>
            {
                // Tries the catalogue id first, then the first album with the same
                // GetZalsabexAlbumId id. Unlike tracks, this has no availability filter. The result
                // is then taken to its primary version.
                var mappedAlbum = MapToPrimaryAlbum(GetAlbumByServiceId(album.AlbumId) ??
                                                    GetAlbumsByZalsabexAlbumId(album.GetZalsabexAlbumId(), true)
                                                        .FirstOrDefault());

                return mappedAlbum ?? album;
            }).ToDataList();
        }

        /// <summary>
        /// Maps the given album to its primary version.
        /// example: if an album has duplicates, return the album's primary duplicate or itself.
        /// if an album isn't a duplicate, returns the input album.
        /// </summary>
        /// <param name="album">The album to start from.</param>
        /// <returns>The least appearing album.</returns>
        public LibraryAlbum MapToPrimaryAlbum(LibraryAlbum album)
        {
            if (album == null)
                return null;

            // Follows the DuplicateOf chain to its end, so A → B → C returns C. Chains must be
            // acyclic or this loop never ends.
            while (album.DuplicateOf != null && _api.IsStreamingContentPreferencesSupportedV2)
            {
                album = album.DuplicateOf;
            }
            return album;
        }

        /// <summary>
        /// Maps a sequence of tracks to their respective library versions without any secondary mapping mechanism.
        /// </summary>
        /// <param name="tracks">A sequence of tracks to map.</param>
        /// <returns>A data list where each item contains the original tracks with their library version mapped.</returns>
        public DataList<TrackLite> MapToLibraryExact(IEnumerable<TrackLite> tracks)
        {
            // Exact mapping uses only the catalogue id and applies no primary-album mapping.
            return tracks.Select(track =>
            {
                var mappedTrack = GetTrackByServiceId(track.TrackId);
                return mappedTrack ?? track;
            }).ToDataList();
        }

        /// <summary>
        /// Maps a sequence of albums to their respective library versions without any secondary mapping mechanisms.
        /// </summary>
        /// <param name="albums">A sequence of albums to map.</param>
        /// <returns>A data list where each item contains the original albums with their library version mapped.</returns>
        public DataList<AlbumLite> MapToLibraryExact(IEnumerable<AlbumLite> albums)
        {
            return albums.Select(album =>
            {
                var mappedAlbum = GetAlbumByServiceId(album.AlbumId);
                return mappedAlbum ?? album;
            }).ToDataList();
        }

        /// <summary>
        /// Maps a sequence of performers to the library performers.
        /// Performers are usually imported from the streaming catalog service by the metadata module.
        /// This means that the backend no longer has a reference of the library performer.
        /// This method ensures the output is always using the library performer reference when applicable.
        /// </summary>
        /// <param name="performers">A sequence of performers to map.</param>
        /// <returns>A data list where each item contains the original performer mapped to the library performer.</returns>
        public DataList<PerformerLite> MapToLibrary(IEnumerable<PerformerLite> performers)
        {
            return performers.Select(performer =>
            {
                var p = GetPerformerById(performer.PerformerId);
                return p ?? performer;
            }).ToDataList();
        }

        /// <summary>
        /// Maps a sequence of works to the library works.
        /// Works are usually imported from the streaming catalog service by the metadata module.
        /// This means that the backend no longer has a reference of the library work.
        /// This method ensures the output is always using the library work reference when applicable.
        /// </summary>
        /// <param name="works">A sequence of works to map.</param>
        /// <returns>A data list where each item contains the original works mapped to the library works.</returns>
        public DataList<WorkLite> MapToLibrary(IEnumerable<WorkLite> works)
        {
            return works.Select(work =>
            {
                var w = GetWorkById(work.WorkId);
                return w ?? work;
            }).ToDataList();
        }

        /// <summary>
        /// Maps a sequence of performers to the library performers.
        /// Performers are usually imported from the streaming catalog service by the metadata module.
        /// This means that the backend no longer has a reference of the library performer.
        /// This method ensures the output is always using the library performer reference when applicable.
        /// </summary>
        /// <param name="performers">A sequence of performers with extras to map.</param>
        /// <returns>A data list where each item contains the original performer with extras mapped to the library performer.</returns>
        public DataList<PerformerWithExtras> MapToLibrary(IEnumerable<PerformerWithExtras> performers)
        {
            return performers.Select(performer =>
            {
                // Builds a new wrapper rather than changing the input.
                var pwe = new PerformerWithExtras();

                var p = GetPerformerById(performer.Performer.PerformerId);
                pwe.Performer = p ?? performer.Performer;

                pwe.Touchstones = performer.Touchstones;
                pwe.Biography = performer.Biography;

                // Nested tracks and works go through the same mapping; null lists stay null.
                pwe.Tracks = performer.Tracks != null ? MapToLibrary(performer.Tracks) : null;
                pwe.Works = performer.Works != null ? MapToLibrary(performer.Works) : null;

                return pwe;
            }).ToDataList();
        }

        /// <summary>
        /// Maps a sequence of albums to the library albums.
        /// Albums are usually imported from the streaming catalog service by the metadata module.
        /// This means that the backend no longer has a reference of the library album.
        /// This method ensures the output is always using the library album reference when applicable.
        /// </summary>
        /// <param name="albums">A sequence of albums with extras to map.</param>
        /// <returns>A data list where each item contains the original album with extras mapped to the library album.</returns>
        public DataList<AlbumWithExtras> MapToLibrary(IEnumerable<AlbumWithExtras> albums)
        {
            return albums
                .Select(album =>
                {
                    var awe = new AlbumWithExtras();
                    // Looks up the inner album through GetAlbumById. It falls back to the input
                    // album, then to a lookup by the wrapper's own AlbumId. Entries still without
                    // an album are removed below, so the output can be shorter than the input.
                    var a = album.Album is not null ? GetAlbumById(album.Album.AlbumId) : null;
                    
                    awe.Album = a ?? album.Album ?? GetAlbumById(album.AlbumId);
                    awe.Review = album.Review;

                    return awe;
                })
                .Where(x => x.Album != null)
                .ToDataList();
        }

        /// <summary>
        /// Counts every track on each access, so the cost grows with library size.
        /// </summary>
        int _PlayableTracksCount => _tracks.Values.Count(x => x.IsPlayable);

        /// <summary>
        /// Runs only when the query-perf command line option is present. Each call advances one
        /// step. The first call builds the scenario queue. Later calls start the next group once no
        /// simulation is in progress. When the cleaning flag is set, a call disposes every
        /// simulation's query instead.
        /// </summary>
        void _QuerySimulationLifecycle()
        {
            if (Zalsabex.CommandLine.Get("query-perf") == null)
                return;

            // clean up old queries first, or if we're done
            if (_query_simulation_init_done && _query_simulation_needs_cleaning)
            {
                Log.WriteWarning("[QueryPerformance] Cleaning old queries...");
                foreach (var sim in _query_simulations)
                {
                    sim.DisposeQuery();
                }
                _query_simulation_needs_cleaning = false;
            }
            else if (_query_simulation_init_done)
            {
                // are we done with this test category
                bool have_inprogress = _query_simulations.Any(x => x.Status == QueryPerformanceSimulator.SimulationStatus.InProgress);
                if (!have_inprogress)
                {
                    _SimulationSpin();
                }
            }
            else
            {
                _query_simulation_init_done = true;
                var playablecount = _PlayableTracksCount;
                Log.WriteWarning("[QueryPerformance] Running query performance simulation...");

                var maxset = new int[] { 10000, 20000, 30000, 40000, 50000, 60000, 70000, 80000, };
                var changeset = new int[] { 10000, 20000, 30000, 40000, 50000, 60000, 70000, 80000, 90000, };

                // test scenarios
                _query_simulation_params_queue = new List<QueryPerformanceParams>();
                // 8 target counts × 9 change counts × 3 thresholds gives 216 scenarios. The
                // thresholds are the default (null), 0 and int.MaxValue.
                for (int i = 0; i < maxset.Length; ++i)
                {
                    var max = maxset[i];
                    for (int j = 0; j < changeset.Length; ++j)
                    {
                        var change = changeset[j];
                        _query_simulation_params_queue.Add(new QueryPerformanceParams() { TargetElementCount = max, ChangedElementCount = change, /* default threshold */ RebuildThreshold = null, DirtyMethod=QueryPerformanceDirtyMethod.RandomTracksInLibrary });
                        _query_simulation_params_queue.Add(new QueryPerformanceParams() { TargetElementCount = max, ChangedElementCount = change, RebuildThreshold = 0,               DirtyMethod=QueryPerformanceDirtyMethod.RandomTracksInLibrary });
                        _query_simulation_params_queue.Add(new QueryPerformanceParams() { TargetElementCount = max, ChangedElementCount = change, RebuildThreshold = int.MaxValue, DirtyMethod=QueryPerformanceDirtyMethod.RandomTracksInLibrary });
                    }
                }
            }
        }

        void _SimulationSpin()
        {
            // An empty queue makes this a no-op, so the lifecycle idles after the last group.
            if (_query_simulation_params_queue.Count == 0)
                return;

            // create more simulations
            Log.WriteWarning("[QueryPerformance] Spin");
            // Scenarios are consumed first in, first out, one per spin.
            var p = _query_simulation_params_queue[0];
            _query_simulation_params_queue.RemoveAt(0);
            // Creates SIMULATIONS_PER_GROUP simulators with the same parameters, each reporting
            // through ev_simulation_changed.
            for (int i = 0; i < SIMULATIONS_PER_GROUP; ++i)
            {
                var sim = QueryPerformanceSimulator.Create(_state, p);
                _query_simulations.Add(sim);
                sim.Changed += ev_simulation_changed;
            }
            // Only the last simulator of the group is triggered here.
            _query_simulations.LastOrDefault()?.Trigger();
        }
    }
}
