/*
 * Holds three parts of the music library: a query-performance simulation that runs only when the
 * "query-perf" command-line switch is present, the mapping of service-side and listen-later
 * objects onto library objects, and the clumping of tracks and aux files by storage backend. Each
 * call to _QuerySimulationLifecycle advances the simulation by one step. The first call builds a
 * queue of parameter sets. Later calls start the next group of simulators through _SimulationSpin
 * or dispose the finished ones. ev_simulation_changed watches every simulator, marks when cleaning
 * is due, and prints the averaged results once the queue is empty. The mapping methods look up a
 * library counterpart for each input and return the input itself when none is found.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Base;
using Zalsabex;
using Zalsabex.Broker.Remoting;
using Zalsabex.Core.OrderedCache;
using Zalsabex.FileSystem;

using Eldelin.Broker.Api;
using Eldelin.Broker.Messages.Metadata;
using Zalsabex.Http;
using Eldelin.Zalsabex;
using Eldelin.Storage.Core;
using Eldelin.Broker.Audio;
using LevelDb;
using Eldelin.Broker.Music.Data;
using Zalsabex.Messages;
using Zalsabex.FileSystem.MetadataAccess;
using static Base.CostEvalSingleSimAdapter;

namespace Eldelin.Broker.Music
{
    public partial class Library
    {
        #region Query performance simulation

        /// <summary>
        /// Advances the simulation by one step per call. The first call only builds the queue.
        /// Later calls either dispose finished queries, when ev_simulation_changed has flagged
        /// them, or start the next group once no simulator is InProgress.
        /// </summary>
        private void _QuerySimulationLifecycle()
        {
            if (CommandLine.Get("query-perf") == null)
                return;

            // Cleaning uses up the whole call and returns, so the next group can only start on a
            // later call, after the old queries are disposed. The simulators stay in
            // _query_simulations, so the final report covers every group.
            if (_query_simulation_init_done && _query_simulation_needs_cleaning)
            {
                Log.WriteWarning($"[QueryPerformance] Cleaning old queries...");
                foreach (var simulation_query in _query_simulations)
                    simulation_query.DisposeQuery();
                _query_simulation_needs_cleaning = false;
                return;
            }

            if (_query_simulation_init_done)
            {
                // A new group starts only when nothing is running. This keeps the groups
                // sequential.
                if (!_query_simulations.Any(x => x.Status == QueryPerformanceSimulator.SimulationStatus.InProgress))
                    _SimulationSpin();
                return;
            }
            _query_simulation_init_done = true;

            var track_count = _PlayableTracksCount;

            Log.WriteWarning($"[QueryPerformance] Running query performance simulation...");

            // The queue gets 8 target counts (10000 to 80000) times 9 changed counts (10000 to
            // 90000) times 3 variants, which is 216 parameter sets. The variants differ only in
            // RebuildThreshold: left at its default, set to 0, or set to int.MaxValue.
            _query_simulation_params_queue = new List<QueryPerformanceParams>();
            for (var stollen_coffee = 10000; stollen_coffee <= 80000; stollen_coffee += 10000)
                for (var high_definition = 10000; high_definition <= 90000; high_definition += 10000)
                {
                    _query_simulation_params_queue.Add(new QueryPerformanceParams
                        {
                            TargetElementCount = stollen_coffee, ChangedElementCount = high_definition, DirtyMethod = QueryPerformanceDirtyMethod.RandomTracksInLibrary
                        }
                    );
                    _query_simulation_params_queue.Add(new QueryPerformanceParams
                        {
                            TargetElementCount = stollen_coffee, ChangedElementCount = high_definition, RebuildThreshold = 0, DirtyMethod = QueryPerformanceDirtyMethod.RandomTracksInLibrary
                        }
                    );
                    _query_simulation_params_queue.Add(new QueryPerformanceParams
                        {
                            TargetElementCount = stollen_coffee, ChangedElementCount = high_definition, RebuildThreshold = int.MaxValue, DirtyMethod = QueryPerformanceDirtyMethod.RandomTracksInLibrary
                        }
                    );
                }
        }

        /// <summary>
        /// Scans every entry in _tracks on each access, so the count reflects the library at the
        /// moment it is read.
        /// </summary>
        private int _PlayableTracksCount { get { return _tracks.Values.Count(x => x.IsPlayable); } }

        /// <summary>
        /// Takes parameter sets in FIFO order, because index 0 is removed after reading. Each set
        /// creates SIMULATIONS_PER_GROUP simulators with identical parameters, which are later
        /// averaged together. An empty queue makes this a no-op.
        /// </summary>
        private void _SimulationSpin()
        {
            if (_query_simulation_params_queue.Count == 0)
                return;

            Log.WriteWarning($"[QueryPerformance] Spin");

            var set = _query_simulation_params_queue[0];
            _query_simulation_params_queue.RemoveAt(0);

            for (int x = 0; x < SIMULATIONS_PER_GROUP; x++)
            {
                var simulation = QueryPerformanceSimulator.Create(_state, set);
                _query_simulations.Add(simulation);
                simulation.Changed += ev_simulation_changed;
            }
            // Only the simulator created last is triggered here.
            _query_simulations.Last().Trigger();
        }

        /// <summary>
        /// Runs for each simulator's Changed event. The completion check covers the simulators of
        /// every group, and Cancelled counts as finished just like Completed.
        /// </summary>
        private void ev_simulation_changed(QueryPerformanceSimulator sender)
        {
            // we need to examine completion status before any detach, to give it an opportunity to complete before removal
            var completed_all_simulations = _query_simulations.All(x => x.Status == QueryPerformanceSimulator.SimulationStatus.Completed || x.Status == QueryPerformanceSimulator.SimulationStatus.Cancelled);

            // Finished simulators are unsubscribed, so their later changes no longer reach this
            // handler.
            if (sender.Status == QueryPerformanceSimulator.SimulationStatus.Cancelled
                || sender.Status == QueryPerformanceSimulator.SimulationStatus.Completed)
                sender.Changed -= ev_simulation_changed;

            if (completed_all_simulations)
            {
                // Tells the next _QuerySimulationLifecycle call to dispose all queries before
                // another group is spun.
                _query_simulation_needs_cleaning = true;
            }

            // The report is produced only after the last group finishes, which means the queue is
            // empty and every simulator is finished.
            if (_query_simulation_params_queue.Count == 0 && completed_all_simulations)
            {
                Log.WriteWarning($"[QueryPerformance] Simulations completed, showing results...");
                // The group key is the padded text of all parameters, so the copies made from one
                // parameter set share a key. For example, ElementCount=10000 becomes
                // "[ElementCount=10000]" padded to 25 characters. Because Method, HitRate and
                // DirtyMethod are part of the key, any difference in them splits a group. The
                // query is deferred, so it is evaluated again in the CSV loop below.
                var grouped_results = from x in _query_simulations
                                          group x by $"[ElementCount={x.ElementCount}]".PadRight(25) +
                                                     $"[ChangedElementCount={x.ChangedElementCount}]".PadRight(30) +
                                                     $"[RebuildThreshold={x.RebuildThreshold}]".PadRight(35) +
                                                     ($"[Method=" + x.Method + "]").PadRight(20) +
                                                     $"[HitRate={x.HitRate}]".PadRight(15) +
                                                     $"[DirtyMethod={x.DirtyMethod}]";
                foreach (var x in grouped_results)
                {
                    // The average Time across the copies in the group is the number reported for
                    // that parameter combination.
                    var avg = x.Average(y => y.Time);
                    Log.WriteWarning($"[QueryPerformance]   {avg}ms".PadRight(35) + x.Key);
                }

                // writes csv for query simulator
                var output_file = CommandLine.Get("query-perf-csv");
                // The CSV is written only when "query-perf-csv" names a file. It holds just the
                // two counts and the average, so rows that differ only in RebuildThreshold or
                // Method show the same first two columns.
                if (output_file != null)
                {
                    using (var wtr = new CSVWriter(File.OpenWrite(output_file)))
                    {
                        wtr.WriteLine("element count", "changed element count", "avg ms");
                        foreach (var x in grouped_results)
                        {
                            var avg = x.Average(y => y.Time);
                            // Any member of a group can supply the counts, because all members
                            // share the key.
                            var elem = x.First();

                            wtr.WriteLine(elem.ElementCount.ToString(), elem.ChangedElementCount.ToString(), avg.ToString());
                        }                        
                    }
                }

                Log.WriteWarning($"[QueryPerformance] End of simulations [Playable library track count = {_PlayableTracksCount}] [Simulations per group = {SIMULATIONS_PER_GROUP}, Total queries = {_query_simulations.Count}]");
            }
        }

        #endregion

        /// <summary>
        /// Builds a ListenLaterItem from stored profile data and attaches the referenced album,
        /// track or performer. It returns null when that media cannot be resolved or when any
        /// exception is thrown; the exception message is logged.
        /// </summary>
        public ListenLaterItem RealizeListenLaterItem(Profile profile, ProfileListenLaterData data, bool require_has_references = true)
        {
            try {
				var o = new ListenLaterItem
				{
					Timestamp = data.StateTimestamp,
					MediaId = data.MediaId,
					ProfileId = new Sooid(Sooid.Kind.Profile, data.ProfileId),
					DataType = data.DataType,
					State = _state.Music.Library.LibraryApi.ConvertProfileListenState(data.State),
				};
				// Album candidates are tried in order: library by id, library by service id, then
				// the metadata cache. The first candidate whose ids match the stored ids wins.
				if (data.DataType == "album") {
					AlbumLite album = null;
					var library_album = GetAlbumById(data.MediaId, true, require_has_references);
					// A library candidate matches when MediaId or LibraryId equals AlbumId, or
					// when MediaId or a non-null MetadataId equals ServiceAlbumId.
					if (album == null && library_album != null && (data.MediaId == library_album.AlbumId || data.LibraryId == library_album.AlbumId || data.MediaId == library_album.ServiceAlbumId || (data.MetadataId != null && data.MetadataId == library_album.ServiceAlbumId)))
						album = library_album;
					var service_album = GetAlbumByServiceId(data.MediaId, require_has_references);
					if (album == null && service_album != null && (data.MediaId == service_album.AlbumId || data.LibraryId == service_album.AlbumId || data.MediaId == service_album.ServiceAlbumId || (data.MetadataId != null && data.MetadataId == service_album.ServiceAlbumId)))
						album = service_album;
					var cached_album = State.Metadata.GetCachedAlbumLite(data.MediaId);
					// A cached candidate uses the reverse pairing: MediaId or MetadataId against
					// AlbumId, and MediaId or a non-null LibraryId against LibraryAlbumId.
					if (album == null && cached_album != null && (data.MediaId == cached_album.AlbumId || data.MetadataId == cached_album.AlbumId || data.MediaId == cached_album.LibraryAlbumId || (data.LibraryId != null && data.LibraryId == cached_album.LibraryAlbumId)))
						album = cached_album;
					// If no candidate matches, the whole item is dropped rather than returned
					// without media.
					if (album == null)
						return null;
					o.Album = album;
					o.Image = album.Image;
				} else if (data.DataType == "track") {
					TrackLite track = null;
					var library_track = GetTrackById(data.MediaId, true, require_has_references);
					// Track candidates follow the same order and id pairings as the album branch,
					// using TrackId and ServiceTrackId.
					if (track == null && library_track != null && (data.MediaId == library_track.TrackId || data.LibraryId == library_track.TrackId || data.MediaId == library_track.ServiceTrackId || (data.MetadataId != null && data.MetadataId == library_track.ServiceTrackId)))
						track = library_track;
					var service_track = GetTrackByServiceId(data.MediaId, require_has_references);
					if (track == null && service_track != null && (data.MediaId == service_track.TrackId || data.LibraryId == service_track.TrackId || data.MediaId == service_track.ServiceTrackId || (data.MetadataId != null && data.MetadataId == service_track.ServiceTrackId)))
						track = service_track;
					var cached_track = State.Metadata.GetCachedTrackLite(data.MediaId);
					if (track == null && cached_track != null && (data.MediaId == cached_track.TrackId || data.MetadataId == cached_track.TrackId || data.MediaId == cached_track.LibraryTrackId || (data.LibraryId != null && data.LibraryId == cached_track.LibraryTrackId)))
						track = cached_track;
					if (track == null)
						return null;
					o.Track = track;
					// A track without an album gets no image.
					o.Image = (track.Album != null ? track.Album.Image : null);
				} else if (data.DataType == "performer") {
					var library_performer = GetPerformerById(data.MediaId, true, require_has_references);
					// Performers need no id check. The first non-null lookup wins, ending with the
					// metadata cache keyed by MediaId.
					var performer = library_performer ?? GetPerformerById(data.MediaId, true, require_has_references) ?? _state.Metadata.GetCachedPerformerLite(data.MediaId);
					if (performer == null && data.MetadataId != null)
						performer = _state.Metadata.GetCachedPerformerLite(data.MetadataId.Value);
					if (performer == null)
						return null;
					o.Performer = performer;
					o.Image = performer.Photo;
				} else {
					// An unrecognized DataType is logged, but the item is still returned, with
					// only the common fields set.
					Log.WriteWarning("Got unrecognized datatype in RealizeListenLaterItem: " + data.DataType);
                }
				return o;
			} catch (Exception ex) {
                Log.WriteWarning("Caught exception in RealizeListenLaterItem: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Each single-item overload wraps its input in an array, calls the batch overload and
        /// takes the first result.
        /// </summary>
        public TrackLite MapToLibrary(TrackLite track)
        {
            return MapToLibrary((new[] { track })).First();
        }

        
        public AlbumLite MapToLibrary(AlbumLite album)
        {
            return MapToLibrary((new[] { album })).First();
        }

        
        public WorkLite MapToLibrary(WorkLite work)
        {
            return MapToLibrary((new[] { work })).First();
        }

        
        public PerformerLite MapToLibrary(PerformerLite performer)
        {
            return MapToLibrary((new[] { performer })).First();
        }

        
        public PerformerWithExtras MapToLibrary(PerformerWithExtras performer)
        {
            return MapToLibrary((new[] { performer })).First();
        }

        
        /// <summary>
        /// The batch overload drops entries whose album stays null. When that happens First() has
        /// nothing to return and throws InvalidOperationException.
        /// </summary>
        public AlbumWithExtras MapToLibrary(AlbumWithExtras album)
        {
            return MapToLibrary((new[] { album })).First();
        }

        /// <summary>
        /// Produces one output per input. Each result is a library track redirected to its primary
        /// album when possible, or otherwise the original track.
        /// </summary>
        public DataList<TrackLite> MapToLibrary(IEnumerable<TrackLite> tracks)
        {
            return tracks.Select(track =>
            {
                // Lookups run in order: the instance already from the library, the service id, the
                // Zalsabex track id, then the recording id. The last two accept only an available
                // copy.
                var lib_track =
                    (track as LibraryTrack)
                    ?? GetTrackByServiceId(track.TrackId, true)
                    ?? GetTracksByZalsabexTrackId(track.TryGetZalsabexTrackId(), require_has_references: true).FirstOrDefault(x => x.IsAvailable)
                    ?? GetTracksByRecordingId(track.RecordingId).FirstOrDefault(x => x.IsAvailable);
                // MapTrackToPrimaryAlbum returns null for a null input, so the ?? falls back to
                // the caller's track.
                var track2 = MapTrackToPrimaryAlbum(lib_track);
                return track2 ?? track;
            }).ToDataList();
        }

        /// <summary>
        /// Redirects a library track to the matching track on the primary edition of its album.
        /// This happens only when V2 streaming content preferences are supported and the album is a
        /// duplicate; otherwise the track is returned unchanged. track.Album is dereferenced
        /// without a null check.
        /// </summary>
        public LibraryTrack MapTrackToPrimaryAlbum(LibraryTrack track)
        {
            // if the call was unsuccessful
            if (track is null)
                return null;

            if (!_api.IsStreamingContentPreferencesSupportedV2 || track.Album.DuplicateOf is null)
                return track;

            var primary_album = MapToPrimaryAlbum(track.Album);
            // Tracks on the two editions are matched by Zalsabex track id. The first match is
            // taken.
            var primary_track = primary_album.Tracks.FirstOrDefault(t => t.TryGetZalsabexTrackId() == track.TryGetZalsabexTrackId());

            // A primary track that has no references or is unavailable is rejected, and the
            // original track is kept.
            if (primary_track is not null && (!primary_track.HasReferences || !primary_track.IsAvailable))
                primary_track = null;

            return primary_track ?? track;
        }

        /// <summary>
        /// Looks albums up by service id first, then takes the first album with the same Zalsabex
        /// album id. Unlike the track mapping, availability is not checked here. The result is then
        /// moved to its primary edition.
        /// </summary>
        public DataList<AlbumLite> MapToLibrary(IEnumerable<AlbumLite> albums)
        {
            return albums.Select(
                album =>
                {
                    var lib_album = GetAlbumByServiceId(album.AlbumId, true) ?? GetAlbumsByZalsabexAlbumId(album.GetZalsabexAlbumId(), true).FirstOrDefault();
                    var album2 = MapToPrimaryAlbum(lib_album);
                    return album2 ?? album;
                }).ToDataList();
        }

        /// <summary>
        /// Follows the DuplicateOf chain to its end. For example, if A is a duplicate of B and B of
        /// C, A maps to C.
        /// </summary>
        public LibraryAlbum MapToPrimaryAlbum(LibraryAlbum album)
        {
            // if the call was unsuccessful
            if (album is null)
                return null;

            // if album is a primary album, api v1 or no primary album then return
            if (album.DuplicateOf is null || !_api.IsStreamingContentPreferencesSupportedV2)
                return album;

            // loop until we hit the primary album
            while (album.DuplicateOf is not null)
                album = album.DuplicateOf;

            return album;
        }

        /// <summary>
        /// The exact variants match by service id only. They neither fall back to other ids nor
        /// redirect to a primary album.
        /// </summary>
        public DataList<TrackLite> MapToLibraryExact(IEnumerable<TrackLite> tracks)
        {
            return tracks.Select(
                track =>
                {
                    var lib_track = GetTrackByServiceId(track.TrackId, true);
                    return lib_track ?? track;
                }).ToDataList();
        }

        public DataList<AlbumLite> MapToLibraryExact(IEnumerable<AlbumLite> albums)
        {
            return albums.Select(
                album =>
                {
                    var lib_album = GetAlbumByServiceId(album.AlbumId, true);
                    return lib_album ?? album;
                }).ToDataList();
        }

        /// <summary>
        /// Only performers that have references are accepted; otherwise the input performer is
        /// returned.
        /// </summary>
        public DataList<PerformerLite> MapToLibrary(IEnumerable<PerformerLite> performers)
        {
            return performers.Select(performer =>
            {
                var bla = GetPerformerById(performer.PerformerId, true, require_has_references: true);
                return bla ?? performer;
            }).ToDataList();
        }

        /// <summary>
        /// Both boolean flags are passed as true. Unmatched works are returned as given.
        /// </summary>
        public DataList<WorkLite> MapToLibrary(IEnumerable<WorkLite> works)
        {
            return works.Select(work =>
            {
                var bla = GetWorkById(work.WorkId, true, true);
                return bla ?? work;
            }).ToDataList();
        }

        
        /// <summary>
        /// Builds a new wrapper for each entry, so the input wrappers are left untouched.
        /// Touchstones and Biography are carried over as they are. Tracks and Works go through
        /// their own batch mappings, and null lists stay null.
        /// </summary>
        public DataList<PerformerWithExtras> MapToLibrary(IEnumerable<PerformerWithExtras> performers)
        {
            return performers.Select(performer =>
            {
                var p2 = new PerformerWithExtras();
                var bla = GetPerformerById(performer.Performer.PerformerId, true, require_has_references: true);
                p2.Performer = bla ?? performer.Performer;
                p2.Touchstones = performer.Touchstones;
                p2.Biography = performer.Biography;
                p2.Tracks = performer.Tracks != null ? MapToLibrary(performer.Tracks) : null;
                p2.Works = performer.Works != null ? MapToLibrary(performer.Works) : null;
                return p2;
            }).ToDataList();
        }
        
        /// <summary>
        /// The album comes from a library lookup by Album.AlbumId, then the original Album, then a
        /// lookup by the wrapper's own AlbumId. Entries that end with no album are removed, so the
        /// output can be shorter than the input.
        /// </summary>
        public DataList<AlbumWithExtras> MapToLibrary(IEnumerable<AlbumWithExtras> albums)
        {
            return albums.Select(album =>
                    {
                        var o = new AlbumWithExtras();
                        var bla = album.Album != null ? GetAlbumById(album.Album.AlbumId, true, require_has_references: true) : null;
                        o.Album = bla ?? album.Album ?? GetAlbumById(album.AlbumId, true, require_has_references: true);
                        o.Review = album.Review;
                        return o;
                    })
                .Where(x => x.Album != null)
                .ToDataList();
        }

        /// <summary>
        /// Partitions tracks and aux files by StorageBackendId and passes each backend's lists to
        /// PerformStorageBackendClumping, together with the two shared to_load dictionaries. The
        /// inputs are enumerated several times, so they must be re-enumerable.
        /// </summary>
        public void PerformClumping(IEnumerable<ClumpingTrack> input_tracks, Dictionary<long, TrackLiteData> tracks_to_load, IEnumerable<ClumpingAuxFile> input_auxfiles, Dictionary<long, AuxFileLiteData> auxfiles_to_load)
        {
            Debug.WriteTrace("[clumping] clumping {0} tracks and {1} auxfiles", input_tracks.Count(), input_auxfiles.Count());

            // ===== INITIAL SETUP =====

            // Get all unique backedn ids
            var backend_ids = new HashSet<Guid>();
            foreach (var track in input_tracks)
                backend_ids.Add(track.StorageBackendId);
            foreach (var aux_file in input_auxfiles)
                backend_ids.Add(aux_file.StorageBackendId);

            // Resets the shared _clump_count so each clumping run starts from zero.
            _clump_count = 0;

            // Initialize lists of tracks and associated objects per backend
            var tracks_by_backend = new Dictionary<Guid, List<ClumpingTrack>>();
            // An empty list is created for every backend id, even when that backend has only
            // tracks or only aux files. Every per-backend call therefore gets non-null lists.
            var auxfiles_by_backend = new Dictionary<Guid, List<ClumpingAuxFile>>();
            foreach (var backend in backend_ids)
            {
                tracks_by_backend[backend] = new List<ClumpingTrack>();
                auxfiles_by_backend[backend] = new List<ClumpingAuxFile>();
            }

            // Separate input tracks by backend
            foreach (var track in input_tracks)
            {
                List<ClumpingTrack> availability;

                // This lookup always succeeds, because every backend id was collected from these
                // same inputs.
                if (tracks_by_backend.TryGetValue(track.StorageBackendId, out availability))
                    availability.Add(track);
            }

            // Separate aux files by backend
            foreach (var aux_file in input_auxfiles)
            {
                List<ClumpingAuxFile> aux_file_availability;

                if (auxfiles_by_backend.TryGetValue(aux_file.StorageBackendId, out aux_file_availability))
                    aux_file_availability.Add(aux_file);
            }

            // ===== CLUMP AVAILABILITIES AND AUX FILES BACKEND BY BACKEND =====
            foreach (var backend_id in backend_ids)
                PerformStorageBackendClumping(tracks_by_backend[backend_id], tracks_to_load, auxfiles_by_backend[backend_id], auxfiles_to_load);

            // The performer cache is kept across all backends within one run but cleared before
            // the next run.
            _clumping_performer_cache.Clear();

            Debug.WriteTrace("[clumping] finished");
        }
    }
}
