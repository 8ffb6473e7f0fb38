/*
 * Finds playlist entries whose track is valid but not playable and proposes a playable replacement
 * for each. Inside the posted async work it scans the playlist and fetches metadata candidates
 * and, for one playlist type only, library candidates in parallel. It then groups all candidates
 * by playlist item id, picks one best candidate per group with CompareCandidate, and builds one
 * ImprovedItem per original entry. A false or null result from any stage ends the pass as
 * Canceled: the stats are completed and Canceled is posted to the callback. Exceptions go to the
 * failure delegate, which posts a status derived from the exception and the token.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using PribeNia;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Base;
using System.ComponentModel.Design;
using Zalsabex.Broker.Music;

namespace Zalsabex.Broker.Music
{
    public class MatchUnavailableImprover : PlaylistImprover
    {
        /// <summary>
        /// Sets the inherited fields directly as well as passing the playlist and type to the base,
        /// so each pass starts with a zero count and an empty improved list.
        /// </summary>
        public MatchUnavailableImprover(State state, Playlist playlist) : base(playlist, PlaylistImproverType.MatchUnavailable)
        {
            _state = state;
            _library = _state.Music.Library;
            _playlist = playlist;
            _improverType = PlaylistImproverType.MatchUnavailable;
            _improveCount = 0;
            _improvedItems = new List<ImprovedItem>();
        }

        /// <summary>
        /// Returns at once; the work runs in the delegate given to PostCalculateImprovements, and
        /// cb_result, when not null, is invoked through clientcx.Post, with a null list on each
        /// cancel or exception exit.
        /// </summary>
        public override void CalculateImprovements(Action<Status, IList<ImprovedItem>> cb_result, PlaylistImproverPassStats passStats, CancellationToken ctok)
        {
            PostCalculateImprovements(async delegate (ClientContext clientcx)
            {
                // The using declaration disposes the pass stats on each return or thrown
                // exception; the normal exits call Complete before that.
                using var stats = new PlaylistImproverPassStats(_improverType.ToString(), passStats);

                PlaylistType playlistType;
                var p = (Playlist)_playlist;
                // A copied snapshot, so the scan and the later result build index the same list of
                // entries.
                var originalItems = p.Items.ToList();
                var unavailableItems = new List<PlaylistItem>();

                var scanResult = await stats.ForEachChunkAsync(
                    originalItems.Count,
                    i => {
                        PlaylistItem playlistItem = originalItems[i];

                        // Only entries that are valid yet hold an unplayable track are matched;
                        // all other entries later get a null replacement.
                        if (playlistItem.IsValid && !playlistItem.Track.IsPlayable)
                            unavailableItems.Add(playlistItem);
                    },
                    ctok,
                    "unavailable candidate scan");

                if (!scanResult)
                {
                    stats.Outcome = Status.Canceled.ToString();
                    stats.Complete();

                    if (cb_result != null)
                        clientcx.Post(() => { cb_result(Status.Canceled, null); });

                    return;
                }

                playlistType = p.Type;

                // Library candidates are fetched only for the "eldelin" playlist type; every other
                // type uses an empty library list and relies on metadata alone.
                bool isMetadataAvailable = playlistType.ToString().ToLowerInvariant() != "eldelin";

                var metadata_candidates = new List<TrackCandidate>();
                var library_candidates = new List<TrackCandidate>();
                var grouped_candidates = default(IList<PlaylistCandidateGroup<long, TrackCandidate>>);
                var improvedItems = new List<ImprovedItem>();
                var improveCount = 0;

                var metadataTask = GetMetadataCandidates((Playlist)_playlist, unavailableItems, PlaylistImprover.Mode.Any, stats, ctok);
                // For non-eldelin types the library task is an already completed task wrapping the
                // empty list, so WhenAll in effect waits on metadata alone.
                var libraryTask = isMetadataAvailable ? Task.FromResult<IList<TrackCandidate>>(library_candidates) : GetLibraryCandidates(unavailableItems, PlaylistImprover.Mode.Any, stats, ctok);

                // Pause the pass stats timer while we await the candidate batches.
                stats.Pause();
                await Task.WhenAll(metadataTask, libraryTask);
                stats.Resume();

                var meta_res = metadataTask.Result;
                var lib_res = libraryTask.Result;

                // A metadata failure that is not a cancellation does not stop the pass: its status
                // is recorded as the outcome, metadata candidates stay empty and matching
                // continues with library candidates only.
                if (!meta_res.IsSuccess)
                    stats.Outcome = meta_res.Status.ToString();

                // A null library result is handled the same way as a cancellation.
                if (ctok.IsCancellationRequested || meta_res.Status == Status.Canceled || lib_res == null)
                {
                    stats.Outcome = Status.Canceled.ToString();
                    stats.Complete();

                    if (cb_result != null)
                        clientcx.Post(() => { cb_result(Status.Canceled, null); });

                    return;
                }

                library_candidates = lib_res.ToList();

                // This timing covers grouping, selection and result building, and is stored as
                // ResultBuildMs at the end.
                var groupStopwatch = Stopwatch.StartNew();
                metadata_candidates = meta_res.IsSuccess ? meta_res.Value.ToList() : metadata_candidates;
                var best_tracks = new Dictionary<long, TrackLite>();

                // Both sources are merged so an item can be matched from either; keying on
                // PlaylistItemId, candidates with ids 4, 9, 4 give a group for 4 with two
                // candidates and a group for 9 with one.
                var mixed_candidates = library_candidates.Concat(metadata_candidates).ToList();
                grouped_candidates = await PlaylistCandidateGrouping.GroupByAsync(
                    mixed_candidates,
                    x => x.PlaylistItemId,
                    ctok,
                    itemsPerSlice: 256,
                    observeStretch: ms => stats.ObserveStretch(ms, "candidate list grouping"));

                // A null grouping is handled as cancellation.
                if (grouped_candidates == null)
                {
                    stats.Outcome = Status.Canceled.ToString();
                    stats.Complete();

                    if (cb_result != null)
                        clientcx.Post(() => { cb_result(Status.Canceled, null); });

                    return;
                }

                Log.WriteInfo($"lib_candidates={library_candidates.Count} meta_candidates={metadata_candidates.Count} mixed_candidates={mixed_candidates.Count}");

                var selectionResult = await stats.ForEachChunkAsync(
                    grouped_candidates.Count,
                    i => {

                        PlaylistCandidateGroup<long, TrackCandidate> e = grouped_candidates[i];

                        // Aggregate folds the group pairwise, keeping whatever CompareCandidate
                        // returns; for candidates A, B, C it evaluates
                        // CompareCandidate(CompareCandidate(A, B), C).
                        TrackCandidate best = e.Candidates.Aggregate(
                            (a, b) => CompareCandidate(a, b));

                        // The per-group dump is written only at debug level and only when both
                        // sources produced candidates.
                        if (Log.IsDebugEnabled
                            && library_candidates.Count > 0
                            && metadata_candidates.Count > 0)
                        {
                            Log.WriteDebug(
                                "\nGroup [playlist item id = " + e.Key.ToString() + "]\n   "
                                + e.Candidates.Select(x => $"[trackid={x.Candidate?.TrackId}] [title={x.Candidate?.Title}] [contentsource={x.Candidate?.ContentSource}] [format={x.Candidate?.Format}] [quality={x.Candidate?.GetQuality()}] [playable quality={GetPlayableQuality(x.Candidate)}]").Join("\n   ")
                                + "\nBest Candidate: " + best.Candidate?.TrackId);
                        }
                        // Maps each playlist item id to its chosen track; Dictionary.Add throws on
                        // a repeated key, so each group key must be distinct.
                        best_tracks.Add(e.Key, best.Candidate);
                    },
                    ctok,
                    "candidate selection");
    
                if (!selectionResult)
                {
                    stats.Outcome = Status.Canceled.ToString();
                    stats.Complete();

                    if (cb_result != null)
                        clientcx.Post(() => { cb_result(Status.Canceled, null); });

                    return;
                }

                var resultBuildResult = await stats.ForEachChunkAsync(
                    originalItems.Count,
                    i =>
                    {
                        PlaylistItem playlistItem = originalItems[i];

                        // A replacement is proposed only when the entry is valid, a best track
                        // exists for its id and that track is playable; an unplayable best track
                        // gives a null new item.
                        if (playlistItem.IsValid &&
                            best_tracks.TryGetValue(playlistItem.PlaylistItemId, out TrackLite best_track)
                            && best_track.IsPlayable)
                        {
                            // The new entry is built in the library's environment around the
                            // chosen track.
                            var newItem = new PlaylistItem(_library.Env, best_track);
                            
                            improvedItems.Add(new ImprovedItem(
                                playlistItem.Index,
                                playlistItem,
                                newItem));
                            
                            ++improveCount;
                        }
                        else
                        {
                            // Every original entry gets an ImprovedItem, so the list is as long as
                            // the playlist; a null new item means no replacement.
                            improvedItems.Add(new ImprovedItem(
                                playlistItem.Index,
                                playlistItem,
                                null));
                        }
                    },
                    ctok,
                    "result build");

                if (!resultBuildResult)
                {
                    stats.Outcome = Status.Canceled.ToString();
                    stats.Complete();

                    if (cb_result != null)
                        clientcx.Post(() => { cb_result(Status.Canceled, null); });

                    return;
                }

                // A false return from SetResultsAsync is reported as Canceled.
                var setResultsSuccess = await SetResultsAsync(improvedItems, improveCount, stats, ctok);
                if (!setResultsSuccess)
                {
                    stats.Outcome = Status.Canceled.ToString();
                    stats.Complete();

                    if (cb_result != null)
                        clientcx.Post(() => { cb_result(Status.Canceled, null); });

                    return;
                }

                stats.ImprovedItems = _improveCount;
                stats.ResultBuildMs = groupStopwatch.Elapsed.TotalMilliseconds;
                stats.Complete();

                // The callback receives the metadata status, so a metadata failure is passed on
                // even when library-based replacements were built.
                if (cb_result != null)
                    clientcx.Post(() => { cb_result(meta_res.Status, improvedItems); });
            },
            delegate (ClientContext clientcx, Exception exception)
            {
                // Maps the exception and token to a status, logs the failure unless the token was
                // cancelled, and posts that status with a null list.
                Status status = GetFailureStatus(exception, ctok);
                LogFailureUnlessCancelled(exception, ctok);
                if (cb_result != null)
                    clientcx.Post(() => { cb_result(status, null); });
            });
        }
    }
}
