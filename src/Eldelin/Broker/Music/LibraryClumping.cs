using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Base;
using PribeNia;
using Zalsabex.Broker.Api;
using Zalsabex;
using Zalsabex.FileSystem;
using Zalsabex.Messages;
using Zalsabex.Search.PetitSearch;
using Zalsabex.Search.Utils;
using System.Security;

namespace Eldelin.Broker.Music
{
    /**
     * Try to group songs together into a collection.
     */
    public partial class Library
    {
        /// <summary>
        /// Returns nothing; results are written through _ProcessClump and the aux-file writeback
        /// into the loaded dictionaries and the database.
        /// </summary>
        public void PerformStorageBackendClumping(IList<ClumpingTrack> input_tracks,
                                                  Dictionary<long, TrackLiteData> tracks_to_load,
                                                  IList<ClumpingAuxFile> input_auxfiles,
                                                  Dictionary<long, AuxFileLiteData> auxfiles_to_load) // Music Database lock is held by the caller.
        {
            // Pre-group them so we have the most specific groupings first
            var with_conf_data = new List<ClumpingTrack>();
            var with_service_data = new List<ClumpingTrack>();
            var with_insufficient_tags = new List<ClumpingTrack>();
            var without_meta_data = new List<ClumpingTrack>();

            // Create a reverse lookup for the aux files because we need easy access to them later
            var auxfiles_by_dir = input_auxfiles.ToLookup(x => x.ClumpingDirectory);

            foreach (var clumping_track in input_tracks)
            {
                // The checks run in priority order, so a track with both an override and a service
                // album id is grouped only by its override, and each track lands in exactly one
                // bucket.
                if (clumping_track.ClumpingData.ClumpIdOverride != null)
                    with_conf_data.Add(clumping_track);
                else if (clumping_track.ClumpingData.ServiceAlbumId != null)
                    with_service_data.Add(clumping_track);
                else if (clumping_track.ClumpingData.InsufficientTags)
                    with_insufficient_tags.Add(clumping_track);
                else
                    without_meta_data.Add(clumping_track);
            }
            
            // do basic clumping for the app data files.
            foreach (var clump in with_conf_data.ToLookup(x => x.ClumpingData.ClumpIdOverride.Value))
            {
                var numbering_strategy = TrackNumberingStrategy.BestEffort;
                // Tracks without a directory count as the empty-string directory, so several such
                // tracks still count as one directory.
                var spanning_directories = clump.Select(x=>x.ClumpingData.ClumpingDirectory ?? "").Distinct().Count();
                if (spanning_directories == 1)
                {
                    // This special-case is for the "Whole Albums" clumper so we know we can safely have gaps because it would mean the user ripped a partial disc.
                    numbering_strategy = TrackNumberingStrategy.BestEffortSingleDirectory;
                }
                // The label carries the numbering strategy, so each group records how its tracks
                // were numbered.
                _ProcessClump(clump, "IC-1[" + numbering_strategy + "]", tracks_to_load, auxfiles_by_dir, numbering_strategy);
            }
            // Now do metadata clumping
            foreach (var clump in with_service_data.ToLookup(x => x.ClumpingData.ServiceAlbumId.Value))
            {
                // Groups from the online album service are keyed by service album id and use the
                // default numbering strategy of _ProcessClump.
                _ProcessClump(clump, "IC0", tracks_to_load, auxfiles_by_dir);
            }
            // Now we do the directory based algorithms
            foreach (var clump in with_insufficient_tags.ToLookup(x => x.ClumpingData.ClumpingDirectory ?? ""))
            {
                // Tracks flagged with insufficient tags are grouped by directory alone, with no
                // check on their numbering.
                _ProcessClump(clump, "IC1", tracks_to_load, auxfiles_by_dir);
            }
            // Now do the clumping rules on tracks that we couldn't get any metadata from.
            foreach (var clump in without_meta_data.ToLookup(x => x.ClumpingData.ClumpingDirectory ?? ""))
            {
                // Helper function to run the directory -> clump process on another input. We pass a name to know which way to do things on a failure.
                Func<IEnumerable<ClumpingTrack>, string, bool> dir_to_step_3 =
                    (tracks, s) =>
                        {
                            // Try 1: do we meet the minimal criteria w/ track and media number and nothing else.
                            var counter = new ContiguousTrackHelper(true); // We want to always have disc 1 and track one since we are quite unsure about this.
                            foreach (var clumping_track in tracks)
                            {
                                counter.Add(clumping_track.ClumpingData.MediaNumber, clumping_track.ClumpingData.TrackNumber);
                            }
                            // A group counts as contiguous only if the counter accepts the disc
                            // and track numbers it was given, starting from disc 1, track 1.
                            if (counter.IsContiguous)
                            {
                                _ProcessClump(tracks, "IC2a-" + s, tracks_to_load, auxfiles_by_dir, TrackNumberingStrategy.TrackAndMediaNumberFromTags);
                                // True tells the caller the tracks were grouped; false means none
                                // of the four attempts applied and nothing was grouped.
                                return true;
                            }

                            // Try 2: do we meet the minmal criteria if we combine in the tag info.
                            counter = new ContiguousTrackHelper(true);
                            foreach (var clumping_track in tracks)
                            {
                                counter.Add(clumping_track.ClumpingData.MediaNumberFromFilename, clumping_track.ClumpingData.TrackNumberFromFilename);
                            }
                            if (counter.IsContiguous)
                            {
                                _ProcessClump(tracks, "IC2b-" + s, tracks_to_load, auxfiles_by_dir, TrackNumberingStrategy.TrackAndMediaNumberFromFilename);
                                return true;
                            }

                            // Try 3: Mix the tag and the album name info as useful.
                            counter = new ContiguousTrackHelper(true);
                            foreach (var clumping_track in tracks)
                            {
                                // Each tag value falls back to its filename value on its own, so a
                                // track can mix a tagged disc number with a filename track number.
                                counter.Add(clumping_track.ClumpingData.MediaNumber ?? clumping_track.ClumpingData.MediaNumberFromFilename, clumping_track.ClumpingData.TrackNumber ?? clumping_track.ClumpingData.TrackNumberFromFilename);
                            }
                            if (counter.IsContiguous)
                            {
                                _ProcessClump(tracks, "IC2c-" + s, tracks_to_load, auxfiles_by_dir, TrackNumberingStrategy.BestEffortSingleDirectory);
                                return true;
                            }

                            // Try 4: Take the previous step but ignore the media number if its not there. (can lead to two different doesn't-really-stay-in-the-order clumps mixed together).
                            counter = new ContiguousTrackHelper(false);
                            // Unlike the earlier attempts, this counter is not told to require
                            // disc 1 and track 1.
                            foreach (var clumping_track in tracks)
                            {
                                // The disc number is always passed as 1 here, so every track is
                                // counted as on one disc.
                                counter.Add(1, clumping_track.ClumpingData.TrackNumberFromFilename);
                            }
                            if (counter.IsContiguous)
                            {
                                _ProcessClump(tracks, "IC2d-" + s, tracks_to_load, auxfiles_by_dir, TrackNumberingStrategy.TrackNumberOnlyFromFilename);
                                return true;
                            }
                            return false;
                        };

                // Whole-directory grouping is tried first; only when none of the four numbering
                // attempts is contiguous is the directory split by format and then by album tags.
                if (!dir_to_step_3(clump, "wholedir"))
                {
                    // Conceptual model: We have a directory filled with tracks that are without enough tag info to clump.
                    // The tracks may be spread across several albums and different artists (because all their tags are at the top of the music direcory)

                    // We now try to unravel it. Track all the tracks from this directory in this set. We will grab them in clumps and remove them from the list as
                    // we resolve them into reasonable clumps. If an album is in two different formats with different quality we can get confused again, no
                    // way around this so far.
                    // Need a locally modifiable copy. 
                    var track_copy = clump.ToSet();  
                    
                    // Try to merge the two tracks of the same album and same format
                    foreach (var trackgroup in track_copy.ToList().ToLookup(x => x.Format))
                    {
                        // A format with a single track is left in the working set for the vote and
                        // per-performer passes, so it is not grouped on its own here.
                        if (trackgroup.Count() <= 1)
                            continue;

                        // Tracks grouped by format are removed from the working set so the
                        // album-vote and per-performer passes below never group them a second
                        // time.
                        if (dir_to_step_3(trackgroup, "format"))
                            track_copy.RemoveAll(trackgroup);
                    }

                    // Now, see if we can make clumps for each unchanged album.
                    if (track_copy.Count!=0)
                    {
                        // See if they are all from the same album.
                        var vote = new ConsensusVote<string>();

                        var tags_incomplete = false;
                        foreach (var track in track_copy)
                        {
                            if (track.ClumpingData.AlbumTitle == null)
                            {
                                // One missing album title is enough to give up on the shared-album
                                // path, so the rest of the vote is skipped.
                                tags_incomplete = true;
                                break;
                            }

                            vote.Add(track.ClumpingData.AlbumMergeKey);
                        }

                        // Grouping the whole remainder as one album needs every remaining track to
                        // have an album title and the vote over album merge keys to settle on a
                        // value.
                        if (!tags_incomplete && vote.Value != null)
                        {
                            // They're all from the same album.
                            _ProcessClump(track_copy, "IC3", tracks_to_load, auxfiles_by_dir, TrackNumberingStrategy.BestEffortSingleDirectory);
                        }
                        else
                        {
                            // Try to merge any track name that is unique
                            foreach (var namegroup in track_copy.ToLookup(x => x.ClumpingData.PerformerMergeKey))
                            {
                                // Tracks are split by performer and then by album key, so the same
                                // album key under two performers yields two separate groups.
                                foreach (var tracktitlegroup in namegroup.ToLookup(x => x.ClumpingData.AlbumMergeKey))
                                {
                                    _ProcessClump(tracktitlegroup, "IC4", tracks_to_load, auxfiles_by_dir);
                                }
                            }
                        }
                    }
                }
            }

            // Aux file writeback
            foreach (var aux_file in input_auxfiles)
            {
                // Only aux files that need grouping are written back, so the rest keep their
                // stored grouping version.
                if (aux_file.ClumpingRequired)
                {
                    // A flagged aux file missing from the database is treated as an inconsistent
                    // state and aborts the whole pass, after the track groups have already been
                    // processed.
                    if (!_db.TryGetValue(aux_file.AuxFileSooid, out var local_aux_file, true))
                        throw new InvalidOperationException();

                    // Stamping the current version marks the file as grouped under it.
                    local_aux_file.ClumpingVersion = ClumpingVersion;
                    _db.PutAuxFile(local_aux_file);
                }
            }
        }
    }
}
