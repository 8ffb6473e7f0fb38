using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Eldelin.Concurrency;
using Base;

namespace Eldelin.Broker.Music
{
    /// <summary>
    /// One proposed track for one playlist item. Several instances can share a PlaylistItemId and
    /// are grouped by it later.
    /// </summary>
    public class TrackCandidate
    {
        public Int64 PlaylistItemId { get; set; }
        public Broker.Api.TrackLite  Candidate   { get; set; }
    }

    public class MatchUnavailableImprover : PlaylistImprover
    {
        public MatchUnavailableImprover(State state, Broker.Api.Playlist playlist ):base(playlist, PlaylistImproverType.MatchUnavailableTrack)
        {
            _state = state;
            _library = _state.Music.Library;
            _playlist = playlist;
            _improverType = PlaylistImproverType.MatchUnavailableTrack;
            _improveCount = 0;
            _improvedItems = new List<ImprovedItem>();
        }



        
        public override void CalculateImprovements(ResultCallback<IList<ImprovedItem>> cb_result)
        {
            Post(async (clientcx) =>
            {
                var playlist = (Playlist)_playlist;

                var musicItems = playlist.Items.ToList();
                var unplayableItems = musicItems.Where(x => x.IsValid && !x.Track.IsPlayable).ToList();

                var improvementType = playlist.Type;
                // Compares lowercased enum names, so only playlists of the Eldelin type take the
                // local library lookup.
                var isMetadataExpectedToBeAvailable = (improvementType.ToString().ToLowerInvariant() != PlaylistType.Eldelin.ToString().ToLowerInvariant());

                var libraryCandidates = new List<TrackCandidate>();
                var metadataCandidates = new List<TrackCandidate>();

                var improved_items = new List<ImprovedItem>();

                int improveCount = 0;

                // Started before the library lookup so the two can overlap. The call receives only
                // the unplayable items.
                var metadataCandidateTask = GetMetadataCandidates((Playlist)_playlist, unplayableItems, PlaylistImprover.Mode.Any);

                // There are situations where the candidate tracks are returned from metadata instead of library (e.g. demo, conductor)
                // In these cases, we still check for available tracks from the library
                if (!isMetadataExpectedToBeAvailable)
                {
                    // The library results are stored in metadataCandidates here. Below, the
                    // awaited metadata results are stored in libraryCandidates. The log line and
                    // the concatenation use the variables under these names.
                    metadataCandidates = GetLibraryCandidates(unplayableItems, PlaylistImprover.Mode.Any).ToList();
                }

                // Await any metadata requests
                var meta_result = await metadataCandidateTask;
                // If the metadata request fails, this falls back to the still-empty
                // libraryCandidates list. ToList yields a List, so the cast on the next line keeps
                // it non-null.
                var library_result_ = meta_result.IsSuccess ? (IList<TrackCandidate>)meta_result.Value.ToList() : libraryCandidates;
                libraryCandidates = library_result_ as List<TrackCandidate>;

                // Find the most available candidates, metadata over library
                var tracksToReplace = new Dictionary<Int64, Broker.Api.TrackLite>();
                // The library-lookup candidates come first, then the metadata ones. Order within a
                // group is the order Aggregate folds in.
                var candidates = metadataCandidates.Concat(libraryCandidates);

                Log.WriteInfo($"lib_candidates={metadataCandidates.Count} meta_candidates={libraryCandidates.Count} mixed_candidates={candidates.Count()}");

                foreach (var group in candidates.GroupBy(x => x.PlaylistItemId))
                {
                    // Folds the group pairwise, keeping whatever CompareCandidate returns each
                    // time. A group with one candidate returns that candidate unchanged.
                    var better = group.Aggregate(CompareCandidate);

                    // The detailed dump is written only when both sources produced candidates.
                    if (Log.IsDebugEnabled && metadataCandidates.Count > 0 && libraryCandidates.Count > 0)
                    {
                        Log.WriteDebug("\nGroup [playlist item id = " + group.Key + "]\n   " +
                            group.Select(x => "[trackid=" + x.Candidate?.TrackId + "]" +
                                              " [title=" + x.Candidate?.Title + "]" +
                                              " [contentsource=" + x.Candidate?.ContentSource + "]" +
                                              " [format=" + x.Candidate?.Format + "]" +
                                              " [quality=" + ((ISortableTrack)x.Candidate)?.GetQuality(false,false) + "]" +
                                              " [playable quality=" + GetPlayableQuality(x.Candidate,false) + "]")
                                            .Join("\n   ") +
                            "\nBest Candidate: " + better.Candidate?.TrackId);
                    }

                    // GroupBy gives each key once, so Add cannot meet a duplicate key.
                    tracksToReplace.Add(group.Key, better.Candidate);
                }

                // Calculate improvements
                foreach (var item in musicItems)
                {
                    Broker.Api.TrackLite better;

                    // An item is replaced only if it is valid, has a pick, and the pick is
                    // playable. For example, 10 items with 3 unplayable and 2 playable picks give
                    // 10 entries and improveCount 2.
                    if (item.IsValid && tracksToReplace.TryGetValue(item.PlaylistItemId, out better))
                    {
                        if (better.IsPlayable)
                        {
                            var improved  = new PlaylistItem(_library.Env, better);

                            improved_items.Add(new ImprovedItem(item.Index, item, improved));
                            improveCount++;
                            continue;
                        }
                    }

                    improved_items.Add(new ImprovedItem(item.Index, item, null));
                }

                WriteBarrier(false);

                _improvedItems = improved_items.ToList();
                _improveCount = improveCount;

                OnChanged();

                if (cb_result != null)
                {
                    clientcx.Post(() => cb_result(new Result<IList<ImprovedItem>>(improved_items)));
                }

                return;
            });
        }



       

    }
}
