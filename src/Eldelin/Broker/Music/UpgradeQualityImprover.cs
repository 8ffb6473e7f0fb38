/*
 * Proposes higher-quality replacements for playlist items. Every item goes to a metadata request
 * with Mode.MustBeBetter. For Eldelin-type playlists the same items also go through a local
 * library lookup while that request is pending. Candidates from both sources are grouped per
 * playlist item, and CompareCandidate picks one per group. Each valid item with a pick is
 * replaced. The outcome is stored in the shared fields, then OnChanged fires and the callback is
 * posted through clientcx.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Eldelin.Concurrency;
using Broker;
using Base;

namespace Eldelin.Broker.Music
{
    public class UpgradeQualityImprover : PlaylistImprover
    {
        public UpgradeQualityImprover(State state, Broker.Api.Playlist playlist) : base(playlist, PlaylistImproverType.UpgradeQuality)
        {
            _state = state;
            _library = _state.Music.Library;
            _playlist = playlist;
            _improverType = PlaylistImproverType.UpgradeQuality;
            _improveCount = 0;
            _improvedItems = new List<ImprovedItem>();
        }

        public override void CalculateImprovements(ResultCallback<IList<ImprovedItem>> cb_result)
        {
            Post(async (clientcx) =>
            {
                var playlist = (Playlist)_playlist;

                var musicItems = playlist.Items.ToList();

                var improvementType = playlist.Type;
                // Lowercased enum names are compared, so only the Eldelin type runs the library
                // lookup below.
                var isMetadataExpectedToBeAvailable = (improvementType.ToString().ToLowerInvariant() != PlaylistType.Eldelin.ToString().ToLowerInvariant());

                var libraryCandidates = new List<TrackCandidate>();
                var metadataCandidates = new List<TrackCandidate>();

                var improved_items = new List<ImprovedItem>();
                int improveCount = 0;

                // All items are sent, not only unplayable ones. The request is started before the
                // library lookup so the two can overlap.
                var metadataCandidateTask = GetMetadataCandidates((Playlist)_playlist, musicItems, Mode.MustBeBetter);

                // There are situations where the candidate tracks are returned from metadata instead of library (e.g. demo, conductor)
                // In these cases, we still check for upgrades from the library
                if (!isMetadataExpectedToBeAvailable)
                {
                    libraryCandidates = GetLibraryCandidates(musicItems, Mode.MustBeBetter).ToList();
                }

                // Await any metadata requests
                var meta_result = await metadataCandidateTask;
                // If the metadata request fails, this falls back to the empty metadataCandidates
                // list, so only library candidates remain.
                var library_result_ = meta_result.IsSuccess ? (IList<TrackCandidate>)meta_result.Value.ToList() : metadataCandidates;
                metadataCandidates = library_result_ as List<TrackCandidate>;

                // Find the most available candidates, metadata over library
                var tracksToReplace = new Dictionary<Int64, Broker.Api.TrackLite>();
                // Library candidates come first in each group, then metadata candidates. This is
                // the order CompareCandidate is folded in.
                var candidates = libraryCandidates.Concat(metadataCandidates);

                Log.WriteInfo($"Total: Library Candidates={libraryCandidates.Count} Metadata Candidates={metadataCandidates.Count} Mixed Candidates={candidates.Count()}");

                foreach (var group in candidates.GroupBy(x => x.PlaylistItemId))
                {
                    // A single-candidate group yields that candidate. Otherwise the running winner
                    // is compared with each next candidate.
                    var better = group.Aggregate(CompareCandidate);

                    // Written only when both sources produced candidates. The playable quality
                    // passes true here, unlike the unavailable-track improver.
                    if (Log.IsDebugEnabled && metadataCandidates.Count > 0 && libraryCandidates.Count > 0)
                    {
                        Log.WriteDebug("\nGroup [playlist item id = " + group.Key + "]\n   " +
                            group.Select(x => "[trackid=" + x.Candidate?.TrackId + "]" +
                                              " [title=" + x.Candidate?.Title + "]" +
                                              " [contentsource=" + x.Candidate?.ContentSource + "]" +
                                              " [format=" + x.Candidate?.Format + "]" +
                                              " [quality=" + ((ISortableTrack)x.Candidate)?.GetQuality(false, false) + "]" +
                                              " [playable quality=" + GetPlayableQuality(x.Candidate,true) + "]")
                                            .Join("\n   ") +
                            "\nBest Candidate: " + better.Candidate?.TrackId);
                    }

                    // Keys are unique per group, so Add does not throw.
                    tracksToReplace.Add(group.Key, better.Candidate);
                }

                // Calculate improvements
                foreach (var item in musicItems)
                {
                    Broker.Api.TrackLite better;

                    // Unlike the unavailable-track improver, no IsPlayable check is made here. Any
                    // valid item with a pick is replaced and counted.
                    if (item.IsValid && tracksToReplace.TryGetValue(item.PlaylistItemId, out better))
                    {
                        var improved = new PlaylistItem(_library.Env, better);

                        improved_items.Add(new ImprovedItem(item.Index, item, improved));

                        improveCount++;
                        continue;
                    }
                    improved_items.Add(new ImprovedItem(item.Index, item, null));
                }

                // Runs after all entries are built, before the shared list and count are replaced.
                WriteBarrier(false);

                // A copy is stored, so the stored list and the callback's list are separate lists.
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
