
/*
 * Proposes replacement tracks for playlist items, drawn from metadata candidates and, for one
 * playlist type, from library candidates. The two candidate lookups run concurrently, and their
 * results are merged and grouped by playlist item id. CompareCandidate reduces each group to one
 * best track, and each original item is then paired with its best track or with null. The pairs go
 * to SetResultsAsync and the outcome is posted to cb_result through clientcx. Cancellation at any
 * stage posts Canceled with a null list, and exceptions go to the failure delegate.
 */
namespace Zalsabex.Broker.Music {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using Base;
    using Zalsabex;
	using Zalsabex.Metadata;
	using Zalsabex.Broker.Api;
    using Zalsabex.Logging;
	

    //-----------------------------------------------------------------------------------
    public class UpgradeQualityImprover : PlaylistImprover
    {
        public UpgradeQualityImprover(State state, Api.Playlist playlist) : base(playlist,
            Api.PlaylistImproverType.UpgradeQuality)
        {
            _state = state;
            _library = _state.Music.Library;
            _playlist = playlist;
            _improverType = Api.PlaylistImproverType.UpgradeQuality;
            _improveCount = 0;
            _improvedItems = new List<ImprovedItem>();
        }

        public override void CalculateImprovements(
            Action<Base.Status, IList<ImprovedItem>> cb_result, PlaylistImproverPassStats passStats,
            System.Threading.CancellationToken ctok)
        {
            PostCalculateImprovements(async (clientcx) =>
            {
                using var stats = new PlaylistImproverPassStats(_improverType.ToString(), passStats);

				Playlist playlist = (Playlist) _playlist;
				List<PlaylistItem> original_items = playlist.Items.ToList();
				var type =  playlist.Type;
				// Collection candidates are gathered only when the type name, lowercased, equals
				// "eldelin". Every other playlist uses an empty collection list.
				var is_eldelin = (type.ToString().ToLowerInvariant() == "eldelin");
				List<TrackCandidate> meta_candidates = new();
				List<TrackCandidate> lib_candidates = new();
				List<ImprovedItem> improved_items = new List<ImprovedItem>();
				int improve_count = 0;

				// Both lookups are started before either is awaited, so they overlap. Other
				// playlist types get an already completed task that holds the empty list.
				var metadata_t = GetMetadataCandidates((Playlist) _playlist, original_items, Mode.MustBeBetter, stats, ctok);
				var library_t = is_eldelin ? GetLibraryCandidates(original_items, Mode.MustBeBetter, stats, ctok) : Task.FromResult<IList<TrackCandidate>>(lib_candidates);

				stats.Pause();
				await Task.WhenAll(metadata_t, library_t);
				stats.Resume();

				// Reading Result does not block here, because WhenAll has already completed both
				// tasks.
				var meta_res = metadata_t.Result;
				var lib_candidates_res = library_t.Result;

				// A metadata failure that is not a cancellation is recorded but does not stop the
				// pass. The pass goes on with only library candidates, and the final callback
				// carries the metadata status.
				if (!meta_res.IsSuccess)
	                stats.Outcome = meta_res.Status.ToString();

		        // A null library result is read as cancellation, as is a canceled metadata lookup
		        // or a cancellation request on the token.
		        if (ctok.IsCancellationRequested || meta_res.Status == Base.Status.Canceled || lib_candidates_res == null)
		        {
	                stats.Outcome = Base.Status.Canceled.ToString();
	                stats.Complete();
					if (cb_result != null)
						clientcx.Post(() => {
			                cb_result(Base.Status.Canceled, null);
						});
					return;
		        }

				lib_candidates = lib_candidates_res.ToList();

				// Timing for ResultBuildMs starts after the lookups and runs through grouping,
				// selection and storing of the results.
				var watch = System.Diagnostics.Stopwatch.StartNew();
				meta_candidates = meta_res.IsSuccess ? meta_res.Value.ToList() : meta_candidates;

				var best_tracks = new Dictionary<long, Api.TrackLite>();

				// In the merged list, library candidates come before metadata candidates.
				var candidates = lib_candidates.Concat(meta_candidates).ToList();
				var grouped_candidates = await PlaylistCandidateGrouping
					.GroupByAsync(candidates, x => x.PlaylistItemId, ctok, 256,
						ms => stats.ObserveStretch(ms, "candidate list grouping"));

				// A null grouping result is handled as a cancellation of the grouping step.
				if (grouped_candidates == null)
				{
					stats.Outcome = Base.Status.Canceled.ToString();
					stats.Complete();
					if (cb_result != null)
						clientcx.Post(() => {
							cb_result(Base.Status.Canceled, null);
						});
					return;
				}

				Log.WriteInfo("Total: Library Candidates=" + lib_candidates.Count + " Metadata Candidates=" +
						   meta_candidates.Count + " Mixed Candidates=" + candidates.Count);

				if (!await stats.ForEachChunkAsync(grouped_candidates.Count, i =>
				{
					var group = grouped_candidates[i];
					// Aggregate folds each group pairwise, keeping whatever CompareCandidate
					// returns: candidates A, B, C give CompareCandidate(CompareCandidate(A, B),
					// C).
					var best = group.Candidates.Aggregate((best, next) => CompareCandidate(best, next));
					// Per-group detail is logged only at debug level, and only when both sources
					// supplied candidates.
					if (Log.IsDebugEnabled && lib_candidates.Count > 0 && meta_candidates.Count > 0)
					{
						Log.WriteDebug("\nGroup [playlist item id = " + group.Key + "]\n   " +
						                              group.Candidates.Select(x =>
							                              $"[trackid={x.Candidate?.TrackId}] [title={x.Candidate?.Title}] [contentsource={x.Candidate?.ContentSource}] [format={x.Candidate?.Format}] [quality={x.Candidate?.GetQuality(false, false)}] [playable quality={GetPlayableQuality(x.Candidate, true)}]")
						                              .Join("\n   ") + "\nBest Candidate: " +
						                              best.Candidate?.TrackId);
					}

					// Add is used rather than the indexer, so a second group with the same key
					// would throw.
					best_tracks.Add(group.Key, best.Candidate);
				}, ctok, "candidate selection"))
				{
					stats.Outcome = Base.Status.Canceled.ToString();
					stats.Complete();
					if (cb_result != null)
						clientcx.Post(() => {
							cb_result(Base.Status.Canceled, null);
						});
					return;
				}

				if (!await stats.ForEachChunkAsync(original_items.Count, i =>
				{
					var orig_item = original_items[i];
					Api.TrackLite better_track;
					// A valid item is counted as improved whenever its id has a best track.
					// Invalid items get a null replacement even when a candidate exists.
					if (orig_item.IsValid && best_tracks.TryGetValue(orig_item.PlaylistItemId, out better_track))
					{
						// This playlist item has a candidate
						var new_item = new PlaylistItem(_library.Env, better_track);
						// Add the possibly improved item along with the original item
						improved_items.Add(new ImprovedItem(orig_item.Index, orig_item, new_item));
						++improve_count;
					}
					else
					{
						// No candidates, still add it to the list
						improved_items.Add(new ImprovedItem(orig_item.Index, orig_item, null));
					}
				}, ctok, "result build"))
				{
					stats.Outcome = Base.Status.Canceled.ToString();
					stats.Complete();
					if (cb_result != null)
						clientcx.Post(() => {
							cb_result(Base.Status.Canceled, null);
						});
					return;
				}

				if (!await SetResultsAsync(improved_items, improve_count, stats, ctok))
				{
					stats.Outcome = Base.Status.Canceled.ToString();
					stats.Complete();
					if (cb_result != null)
						clientcx.Post(() => {
							cb_result(Base.Status.Canceled, null);
						});
					return;
				}

				// This reports the field _improveCount rather than the local improve_count.
				stats.ImprovedItems = _improveCount;
				stats.ResultBuildMs = watch.Elapsed.TotalMilliseconds;
				stats.Complete();
				if (cb_result != null)
					clientcx.Post(() =>
					{
						// The success path passes the metadata lookup's status, so after a failed
						// metadata lookup the built list still arrives, under a non-success
						// status.
						cb_result(meta_res.Status, improved_items);
					});
            }, (clientcx, exception) =>
            {
			 	// Exceptions from any stage end up here. The status is derived from the exception
			 	// and the token, and no list is sent.
			 	var status = GetFailureStatus(exception, ctok);
			 	LogFailureUnlessCancelled(exception, ctok);

 				if (cb_result != null)
 					clientcx.Post(() =>
 					{
 						cb_result(status, null);
 					});
            });
        }
    }
}
