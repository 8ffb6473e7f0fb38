/*
 * Groups runs of consecutive tracks from each recipe reader into performances; a run continues
 * while the combined work-part-performance title and the composer list stay the same. Each
 * finished run is matched to an existing work by title merge key and a shared composer, or gets a
 * new work. A performance record is then saved, and its tracks are stamped with the performance
 * id. Runs that cannot form a performance have their computed fields cleared instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics.Tracing;
using System.Runtime;
using Eldelin.Msg.Media;
using Zalsabex.Audio.UPnP;
using Eldelin.Broker.Cloud;
using Eldelin.Msg.Utils;
using Eldelin.Broker.Interfaces;
using Zalsabex.Metadata;
using Zalsabex.Metadata.FilenameParser;
using Messages.Media;
using Zalsabex.Tidal;
using Zalsabex.Qobuz;
using Zalsabex.KKBOX;
using Zalsabex.FileSystem;
using Eldelin.Msg.Specs;
using Eldelin.ProtocolCommon;
using PribeNia;
using Zalsabex;
using Eldelin.Broker.Backup;
using Metadata.Messages.ServiceProxy;
using OperationCanceledException = System.OperationCanceledException;

namespace Eldelin.Broker.Music
{
	/// <summary>
	/// Top-level API for our music library.
	/// </summary>
	public partial class Library
	{
	private void _ComputeWorkPartPerformance(ComputeEnv env, Recipe recipe)
	{
		foreach (var reader in recipe.ComputeWorkPartPerformanceReader())
		{
			var performance_tracks = new List<ComputeTrack>();
			string extracted_title = null;
			IList<PerformerLiteData> track_composers = null;

			// Flushes the current run. The state is copied and reset first, so the next run starts
			// empty even when this returns early.
			Action maybe_add_or_clear = () =>
			{
				// capture the data and reset for the next iteration
				var tracks = performance_tracks.ToList();
				var performance_title = extracted_title;
				var composers = track_composers;
				performance_tracks.Clear();
				track_composers = null;
				extracted_title = null;

				if (tracks.Count == 0)
					return;

				// Clears the computed part, section and performance fields in two cases: the run
				// is a single track without composers, or the title is blank whatever the run
				// size.
				if (tracks.Count == 1 && composers.Count == 0 || string.IsNullOrWhiteSpace(performance_title))
				{
					foreach (var track in tracks)
					{
						// Don't bother to save if we would just set an empty value: this helps bring down
						// the workload when computing, which ends up being a huge time-sink because we're
						// basically saving all tracks at this point.
						if (track.LocalTrack.MungedPartName == null &&
							track.LocalTrack.ComputedPerformanceId == null)
							continue;

						track.LocalTrack.MungedPartName = null;
						track.LocalTrack.MungedSectionName = null;
						track.LocalTrack.ComputedPerformanceId = null;
						track.IsModified = true;
					}

					return;
				}

				var performanceId = LibraryUtils.GeneratePerformanceId(tracks);

				var merge_key = KeyNameHelper.DefaultWorkMergeKey(performance_title, null);
				Sooid? match = null;
				// Takes the first work under this merge key that resolves in env and shares at
				// least one composer id with the run; works without a shared composer are skipped.
				foreach (var workid in _db.GetWorkIdsByMergeKey(merge_key))
				{
					var workid_raw = TinySooid.Get(workid);
					var work = env.GetWorkById(workid_raw);
					if (work == null)
						continue;

					var wcids = work.ComposerIds.Select(x => env.GetPerformerById(x)).Where(x => x != null).ToList();

					int common = 0;
					foreach (var composer in composers)
					{
						foreach (var work_composer in wcids)
						{
							if (composer.PerformerId == work_composer.PerformerId)
								common++;
						}
					}

					if (common == 0)
						continue;

					match = workid;
					break;
				}

				// With no match, a new work is created from the run title and its distinct
				// composer ids, or from the Unknown Composer performer when the run has none.
				if (match == null)
				{
					var work = new MusicDb.LocalWork
					{
						WorkId = new Sooid((byte)116, Guid.NewGuid()),
						Timestamp = DateTime.UtcNow.Ticks,
						LocalMetadata = new MusicDb.LocalWorkMetadata
						{
							Title       = performance_title,
							ComposerIds = (composers.Count > 0) ? composers.Select(x => TinySooid.Get(x.PerformerId)).Distinct().ToList() : new Sooid[]{ _GetPerformerId(new ClumpingPerformerKey("Unknown Composer")) },
						},
					};
					match = work.WorkId;
					UpdateWork( work, null, null );
				}

				var performance = new MusicDb.LocalPerformance
				{
					PerformanceId = performanceId,
					Timestamp = DateTime.UtcNow.Ticks,
					LocalMetadata = new MusicDb.LocalPerformanceMetadata
					{
						WorkId = match.Value,
					},
				};
				UpdatePerformance( performance, null, null );

				foreach ( var t in tracks )
				{
					var localTrack = t.LocalTrack;
					// Only tracks whose part, section or performance id differ are flagged as
					// modified, which keeps unchanged tracks out of the save.
					if ( localTrack.MungedPartName != t.MungedPartName || localTrack.MungedSectionName != t.MungedSectionName || localTrack.ComputedPerformanceId != performanceId )
					{
						localTrack.MungedPartName        = t.MungedPartName;
						localTrack.MungedSectionName     = t.MungedSectionName;
						localTrack.ComputedPerformanceId = performanceId;
						t.IsModified                     = true;
					}
				}
			};

			while (reader.Read())
			{
					Sooid track_sooid = default(Sooid);
PerformerLiteData[] track_composert;

var track_hash_list = Database.GetTrackHashList(reader, 0, null);
string part_name = string.Empty;
int disc_number = 0;
int track_index = default(int);
string work_part_performance_titles = null;
int work_part_tag_count = 0;

						{
							LibraryTrack track;
							LocalWorkPartPerformance work_part_performance;
							// Reads the track synchronously by waiting on Result, then reads the
							// work-part-performance record from the same reader row.
							track = Database.DeserializeTracksFromLite(reader, track_hash_list.Count(), track_hash_list).Result;
							work_part_performance = Database.DeserializeWorkPartPerformance( reader );
							track_sooid = track.TrackId;
							track_composert = track.Composers.Select(x => env.GetPerformerById(x.PerformerId)).Where(x => x != null).ToArray();
	work_part_performance_titles = work_part_performance.LocalMetadata.WorkPerformanceLookup.GetCombinedText();
							var m = track.AudioFile.Metadata;
							// Without audio metadata, the part name, disc number, track index and
							// tag count stay empty or zero for the checks below.
							if ( m != null )
							{
								track_index = m.TrackIndex;
								disc_number = m.DiskNumber;
								part_name = (track.WorkPart ?? String.Empty).ToString().Trim();
								work_part_tag_count = track.WorkPartTags.NullSafeCount();
							}
						}
					
				// Skips tracks that have no resolvable composer, carry work-part tags, and have a
				// nonzero disc or track number.
				if (track_composert.Count() == 0 && !work_part_tag_count.Equals(0) && (disc_number != 0 || track_index != 0))
                    continue;

                // A track with neither a part name nor a performance title cannot join a
                // performance.
                if (string.IsNullOrEmpty(part_name) && string.IsNullOrEmpty(work_part_performance_titles))
                    continue;

// A change of title, or of composer ids compared in order, closes the current run before this
// track starts the next one.
if ( performance_tracks.Any() && ( extracted_title != work_part_performance_titles || !track_composers.SequenceEqual( track_composert, PerformerSooidComparer.Instance ) ) ) maybe_add_or_clear();
performance_tracks.Add( new ComputeTrack(env.GetTrackById(track_sooid.LowValue())) );
extracted_title = work_part_performance_titles;
track_composers = track_composert;
			}
			// Flushes the final run left when the reader is exhausted.
			maybe_add_or_clear();
		}
	}
	}
}
