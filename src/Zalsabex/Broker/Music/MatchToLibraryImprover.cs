/*
 * Proposes, for each item of a non-service playlist, the library copy of its track when the
 * library maps it to a different playable library track. The work runs inside
 * PostCalculateImprovements. The first delegate walks the items in chunks through the pass
 * statistics, stores the results with SetResultsAsync, and posts the outcome to cb_result through
 * clientcx. The second delegate turns any exception into a failure status. Each cancellation and
 * success path completes the statistics before posting to the callback.
 */
namespace Zalsabex.Broker.Music {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using Base;
    using Zalsabex;
    using Zalsabex.Metadata;
    using Zalsabex.Broker.Api;
	using Zalsabex.Concurrency;
    using Zalsabex.Logging;
	
	
	//-----------------------------------------------------------------------------------
    public class MatchToLibraryImprover : PlaylistImprover
    {
        public MatchToLibraryImprover(State state, Api.Playlist playlist) : base(playlist, Api.PlaylistImproverType.MatchToLibrary)
        {
            _state = state;
            _library = _state.Music.Library;
            _playlist = playlist;
            _improverType = Api.PlaylistImproverType.MatchToLibrary;
            _improveCount = 0;
            _improvedItems = new List<ImprovedItem>();
        }

        public override void CalculateImprovements(
            Action<Base.Status, IList<ImprovedItem>> cb_result, PlaylistImproverPassStats passStats,
            System.Threading.CancellationToken ctok)
        {
            PostCalculateImprovements(async (clientcx) =>
            {
                // Declared with using, so the statistics built from passStats are disposed however
                // the delegate exits, including by a throw.
                using var stats = new PlaylistImproverPassStats(_improverType.ToString(), passStats);

                List<ImprovedItem> improvedItems = new();
                // Service playlists skip matching entirely and fall through to a Success callback
                // with an empty list.
                if (!_playlist.Type.IsServicePlaylist())
                {
                    var playlist = (Playlist) _playlist;
                    List<Api.PlaylistItem> originalItems = playlist.Items.ToList<Api.PlaylistItem>();
                    int improveCount = 0;

                    // A false return from ForEachChunkAsync is treated as cancellation: the items
                    // already collected are dropped and the callback gets a null list.
                    if (!await stats.ForEachChunkAsync(originalItems.Count, i =>
                        {
                            Api.PlaylistItem orig_item = originalItems[i];
                            Api.PlaylistItem improved_item = null;
                            if (orig_item.Track != null)
                            {
                                Api.TrackLite matched = _library.MapToLibrary(orig_item.Track);
                                // An item counts as improved only when the match is playable, has
                                // a library id, and that id differs from the original's, with a
                                // missing original id counting as 0. For example, original null
                                // and match 42 gives 42 != 0, so the item is replaced, while match
                                // 42 against original 42 keeps the item.
                                if (matched.IsPlayable && matched.LibraryTrackId is not null &&
                                    matched.LibraryTrackId != (orig_item.Track.LibraryTrackId ?? 0))
                                {
                                    improved_item = new PlaylistItem(_library.Env, matched);
                                    ++improveCount;
                                }
                            }
                            // Every item is recorded, with NewItem null when nothing better was
                            // found, so the result list covers the whole playlist.
                            improvedItems.Add(new ImprovedItem(orig_item.Index, orig_item, improved_item));
                        }, ctok, "library match"))
                    {
                        stats.Outcome = Base.Status.Canceled.ToString();
                        stats.Complete();
                        if (cb_result != null)
                            clientcx.Post(() =>
                            {
                                cb_result(Base.Status.Canceled, null);
                            });
                        return;
                    }

                    // A false result from storing the results is also reported as cancellation.
                    if (!await SetResultsAsync(improvedItems, improveCount, stats, ctok))
                    {
                        stats.Outcome = Base.Status.Canceled.ToString();
                        stats.Complete();
                        if (cb_result != null)
                            clientcx.Post(() =>
                            {
                                cb_result(Base.Status.Canceled, null);
                            });
                        return;
                    }
                }

                // This reports the field _improveCount, not the local count passed to
                // SetResultsAsync.
                stats.ImprovedItems = _improveCount;
                stats.Complete();
                if (cb_result != null)
                    clientcx.Post(() =>
                    {
                        cb_result(Base.Status.Success, improvedItems);
                    });
            }, (clientcx, exception) =>
            {
                // The failure status is derived from the exception together with the token, and
                // the callback receives no list.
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
