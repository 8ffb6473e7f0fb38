/*
 * Assigns music tracks to albums (clumps) separately for each storage backend, and reports the
 * results of query performance simulations. PerformClumping splits tracks and aux files by
 * StorageBackendId and calls PerformStorageBackendClumping once per backend. That method sorts
 * each track into one of four sets by precedence and passes each group to _ProcessClump with a
 * label and a numbering strategy. Standalone tracks go through a cascade of contiguity tests, then
 * a split by format, then grouping by album and performer. ev_simulation_changed unsubscribes
 * finished simulators and, once all are finished and the queue is empty, logs average times per
 * parameter group.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Eldelin;
using Base;

namespace Zalsabex.Broker.Music
{
	public partial class Library
	{
		private void ev_simulation_changed(QueryPerformanceSimulator sender)
		{
			// Computed before the sender unsubscribes. It is true only when every simulator is
			// Cancelled or Completed, and All also returns true for an empty list.
			bool all_done_this_time = _query_simulations.All(x => x.Status == QueryPerformanceSimulator.SimulationStatus.Cancelled || x.Status == QueryPerformanceSimulator.SimulationStatus.Completed);

			if (sender.Status == QueryPerformanceSimulator.SimulationStatus.Cancelled || sender.Status == QueryPerformanceSimulator.SimulationStatus.Completed) {
				// Unsubscribing a finished simulator stops its later Changed events from reaching
				// this handler again.
				sender.Changed -= ev_simulation_changed;
			}

			if (all_done_this_time) {
				// This method sets the flag but never clears it.
				_query_simulation_needs_cleaning = true;
			}

			// Previous test completed?
			if (_query_simulation_params_queue.Count == 0 && all_done_this_time) {

				Log.WriteWarning("[QueryPerformance] Simulations completed, showing results...");

				// The padded fields form a key, so each distinct parameter combination becomes one
				// group and the log columns line up. GroupBy is deferred, so the grouping runs
				// again when the CSV loop enumerates groups.
				var groups = _query_simulations.GroupBy(x =>
					$"[ElementCount={x.ElementCount}]".PadRight(25) +
					$"[ChangedElementCount={x.ChangedElementCount}]".PadRight(30) +
					$"[RebuildThreshold={x.RebuildThreshold}]".PadRight(35) +
					$"[Method={x.Method}]".PadRight(20) +
					$"[HitRate={x.HitRate}]".PadRight(15) +
					$"[DirtyMethod={x.DirtyMethod}]"
					);

				foreach (var group in groups) {
					var average = group.Average(x => x.Time);
					Log.WriteWarning($"[QueryPerformance]   {average}ms".PadRight(35) + group.Key);
				}

				// The CSV is written only when the query-perf-csv command-line option gives a file
				// name; File.Create overwrites any existing file.
				var filename = Zalsabex.CommandLine.Get("query-perf-csv");
				if (filename != null) {
					using (var w = new CSVWriter(File.Create(filename), ',')) {

						w.WriteLine("element count", "changed element count", "avg ms");

						foreach (var group in groups) {
							var average = group.Average(x => x.Time);
							var first = group.FirstOrDefault();
							// Only the two counts from the group's first element are written.
							// Groups that differ only in threshold, method, hit rate or dirty
							// method therefore produce rows with identical count columns.
							w.WriteLine(first.ElementCount.Value.ToString(), first.ChangedElementCount.ToString(), average.ToString());
						}
					}
				}
				Log.WriteWarning($"[QueryPerformance] End of simulations [Playable library track count = {_PlayableTracksCount}] [Simulations per group = {SIMULATIONS_PER_GROUP}, Total queries = {_query_simulations.Count}]");
			}
		}

		public void PerformClumping(IEnumerable<ClumpingTrack> input_tracks, Dictionary<long, TrackLiteData> tracks_to_load, IEnumerable<ClumpingAuxFile> input_auxfiles, Dictionary<long, AuxFileLiteData> auxfiles_to_load)
		{
			// The inputs are enumerated several times here and below, so they must yield the same
			// items on every enumeration.
			Eldelin.Debug.WriteTrace("[clumping] clumping {0} tracks and {1} auxfiles", input_tracks.Count(), input_auxfiles.Count());

			// Ids come from both tracks and aux files, so a backend that has only aux files is
			// still processed, with an empty track list.
			var backend_ids = new HashSet<Guid>();

			foreach (var track in input_tracks) {
				backend_ids.Add(track.StorageBackendId);
			}

			foreach (var aux in input_auxfiles) {
				backend_ids.Add(aux.StorageBackendId);
			}

			// The counter is reset once per whole run, not once per backend.
			_clump_count = 0;

			var tracks_by_backend = new Dictionary<Guid, List<ClumpingTrack>>();
			var auxfiles_by_backend = new Dictionary<Guid, List<ClumpingAuxFile>>();
			// Both dictionaries get a list for every id, so the TryGetValue calls below always
			// succeed and the indexing at the final loop never misses.
			foreach (var id in backend_ids) {
				tracks_by_backend[id] = new List<ClumpingTrack>();
				auxfiles_by_backend[id] = new List<ClumpingAuxFile>();
			}

			foreach (var track in input_tracks) {
				List<ClumpingTrack> track_list;
				if (tracks_by_backend.TryGetValue(track.StorageBackendId, out track_list)) {
					track_list.Add(track);
				}
			}

			foreach (var aux in input_auxfiles) {
				List<ClumpingAuxFile> auxfile_list;
				if (auxfiles_by_backend.TryGetValue(aux.StorageBackendId, out auxfile_list)) {
					auxfile_list.Add(aux);
				}
			}

			foreach (var backend_id in backend_ids) {
				PerformStorageBackendClumping(tracks_by_backend[backend_id], tracks_to_load, auxfiles_by_backend[backend_id], auxfiles_to_load);
			}

			// The performer cache is cleared only after every backend has been processed.
			_clumping_performer_cache.Clear();
			Eldelin.Debug.WriteTrace("[clumping] finished");
		}

		/// <summary>
		/// This method clumps a list of input tracks (each of which has the relevant information to make the clumping
		/// decision). It adds them to an album within the library.
		/// </summary>
		/// <param name="input_tracks">Tracks to clump</param>
		/// <param name="tracks_to_load">Additional data to be populated, e.g. the tags, composer links, movement links etc</param>
		public void PerformStorageBackendClumping(IList<ClumpingTrack> input_tracks, Dictionary<long, TrackLiteData> tracks_to_load, IList<ClumpingAuxFile> input_auxfiles, Dictionary<long, AuxFileLiteData> auxfiles_to_load)
		{
			var clumping_album_set = new List<ClumpingTrack>();
			var clumping_clump_set = new List<ClumpingTrack>();
			var clumping_tags_set = new List<ClumpingTrack>();
			var clumping_standalone_set = new List<ClumpingTrack>();

			// Missing directories give an empty sequence from a Lookup, not an exception.
			var id3auxfiles_by_dir = input_auxfiles.ToLookup(x => x.ClumpingDirectory);

			// Precedence matters: a track with a ClumpIdOverride goes to the override set even
			// when it also has a ServiceAlbumId.
			foreach (var track in input_tracks) {
				if (track.ClumpingData.ClumpIdOverride.HasValue) {
					clumping_clump_set.Add(track);
				} else if (track.ClumpingData.ServiceAlbumId.HasValue) {
					clumping_album_set.Add(track);
				} else if (track.ClumpingData.InsufficientTags) {
					clumping_tags_set.Add(track);
				} else {
					clumping_standalone_set.Add(track);
				}
			}

			foreach (var set in clumping_clump_set.ToLookup(x => x.ClumpingData.ClumpIdOverride.Value)) {
				TrackNumberingStrategy strategy = TrackNumberingStrategy.BestEffort;

				// A null directory counts as "", so tracks with no directory still count as one
				// single directory.
				if (set.Select(x => x.ClumpingData.ClumpingDirectory ?? "").Distinct().Count() == 1) {
					strategy = TrackNumberingStrategy.BestEffortSingleDirectory;
				}

				// The clump is tied to a service album only when all its non-null album ids agree
				// (see SharedServiceAlbumId).
				_ProcessClump(set, $"IC-1[{strategy.ToString()}]", tracks_to_load, id3auxfiles_by_dir, strategy, SharedServiceAlbumId(set.Select(x => x.ClumpingData.ServiceAlbumId)));
			}

			// First, try and just add them to an existing album ID if there was one.
			foreach (var set in clumping_album_set.ToLookup(x => x.ClumpingData.ServiceAlbumId.Value)) {
				_ProcessClump(set, "IC0", tracks_to_load, id3auxfiles_by_dir, null, set.Key);
			}

			// Next, see what we can do with tracks and their contiguous meta
			foreach (var set in clumping_tags_set.ToLookup(x => x.ClumpingData.ClumpingDirectory ?? "")) {
				_ProcessClump(set, "IC1", tracks_to_load, id3auxfiles_by_dir, null, null);
			}

			foreach (var set in clumping_standalone_set.ToLookup(x => x.ClumpingData.ClumpingDirectory ?? "")) {

				// Tries four numbering sources in turn: tag numbers, filename numbers, tag numbers
				// with filename fallback, and filename track numbers on a single disc. The first
				// contiguous result is clumped and the method returns true; false leaves the
				// tracks unprocessed.
				Func<IEnumerable<ClumpingTrack>, string, bool> batch_it = (tracks, s) => {

					var contiguity_helper = new ContiguousTrackHelper(true);
					foreach (var track in tracks) {
						contiguity_helper.Add(track.ClumpingData.MediaNumber, track.ClumpingData.TrackNumber);
					}

					if (contiguity_helper.IsContiguous) {
						_ProcessClump(tracks, "IC2a-" + s, tracks_to_load, id3auxfiles_by_dir, TrackNumberingStrategy.TrackAndMediaNumberFromTags, null);
						return true;
					}

					contiguity_helper = new ContiguousTrackHelper(true);
					foreach (var track in tracks) {
						contiguity_helper.Add(track.ClumpingData.MediaNumberFromFilename, track.ClumpingData.TrackNumberFromFilename);
					}

					if (contiguity_helper.IsContiguous) {
						_ProcessClump(tracks, "IC2b-" + s, tracks_to_load, id3auxfiles_by_dir, TrackNumberingStrategy.TrackAndMediaNumberFromFilename, null);
						return true;
					}

					contiguity_helper = new ContiguousTrackHelper(true);
					foreach (var track in tracks) {
						// Each number falls back per track, so one track can use its tag number
						// while another uses its filename number.
						contiguity_helper.Add(track.ClumpingData.MediaNumber ?? track.ClumpingData.MediaNumberFromFilename, track.ClumpingData.TrackNumber ?? track.ClumpingData.TrackNumberFromFilename);
					}

					if (contiguity_helper.IsContiguous) {
						_ProcessClump(tracks, "IC2c-" + s, tracks_to_load, id3auxfiles_by_dir, TrackNumberingStrategy.BestEffortSingleDirectory, null);
						return true;
					}

					// Try it as a single disc
					contiguity_helper = new ContiguousTrackHelper(false);
					foreach (var track in tracks) {
						// The media number is forced to 1, so only the filename track numbers
						// decide contiguity.
						contiguity_helper.Add(1, track.ClumpingData.TrackNumberFromFilename);
					}

					if (contiguity_helper.IsContiguous) {
						_ProcessClump(tracks, "IC2d-" + s, tracks_to_load, id3auxfiles_by_dir, TrackNumberingStrategy.TrackNumberOnlyFromFilename, null);
						return true;
					}

					return false;
				};

				// Attempt 1: whole dir worth of tracks
				if (!batch_it(set, "wholedir")) {
					// Attempt 2: partition by filetype
					var tracks = set.ToSet();
					// The loop iterates over a ToList snapshot because RemoveAll changes tracks
					// inside the loop. Formats with only one track are skipped and stay in the
					// set.
					foreach (var formatted_set in tracks.ToList().ToLookup(x => x.Format)) {
						if (formatted_set.Count() > 1)
							if (batch_it(formatted_set, "format"))
								tracks.RemoveAll(formatted_set);
					}

					if (tracks.Any()) {
						// Attempt 3: see if the tracks are differentiated by album name
						var album_set = new ConsensusVote<string>();
						var any_missing_album = false;

						// A single missing album title stops the vote and sends all remaining
						// tracks to the performer/album grouping.
						foreach (var track in tracks) {
							if (track.ClumpingData.AlbumTitle == null) {
								any_missing_album = true;
								break;
							}
							album_set.Add(track.ClumpingData.AlbumMergeKey);
						}

						if (!any_missing_album && album_set.Value != null) {
							_ProcessClump(tracks, "IC3", tracks_to_load, id3auxfiles_by_dir, TrackNumberingStrategy.BestEffortSingleDirectory, null);
						} else {
							// Each combination of performer key and album key becomes its own
							// clump, with no numbering strategy.
							foreach (var performer in tracks.ToLookup(x => x.ClumpingData.PerformerMergeKey)) {
								foreach (var album in performer.ToLookup(x => x.ClumpingData.AlbumMergeKey)) {
									_ProcessClump(album, "IC4", tracks_to_load, id3auxfiles_by_dir, null, null);
								}
							}
						}
					}
				}
			}

			// Runs after all clumps. Each aux file flagged ClumpingRequired is stamped with the
			// current ClumpingVersion. A file missing from the database throws, which leaves the
			// remaining files unstamped.
			foreach (var id3 in input_auxfiles) {
				if (id3.ClumpingRequired) {
					MusicDb.LocalAuxFile db_auxfile;
					if (!_db.TryGetValue(id3.AuxFileSooid, out db_auxfile, true)) {
						throw new InvalidOperationException();
					}
					db_auxfile.ClumpingVersion = ClumpingVersion;
					_db.PutAuxFile(db_auxfile);
				}
			}
		}

		/// <summary>
		/// Returns the single service album id shared by all non-null inputs. It returns null on
		/// any conflict or when every input is null. For example, [null, A, A] gives A, [A, null,
		/// B] gives null on reaching B, and an empty input gives null.
		/// </summary>
		internal static Sooid? SharedServiceAlbumId(IEnumerable<Sooid?> ids)
		{
			Sooid? local_id = null;

			foreach (var id in ids) {
				if (id.HasValue) {
					if (local_id.HasValue) {
						if (id != local_id) {
							return null;
						}
					}
					local_id = id.
						Value;
				}
			}

			return local_id;
		}
	}
}
