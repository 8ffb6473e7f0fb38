/*
 * Proposes removing repeated tracks from a playlist, keeping the first entry for each track id.
 * CalculateImprovements scans a snapshot of the entries in order and records each entry as kept
 * (new item equals old) or removed (null new item), counting the removals. It then hands the list
 * to SetResultsAsync and posts it to the callback. CommitImprovements deletes the old item of each
 * entry it is given through the playlist manager, and MarkAsSeen records the ids of the removal
 * entries held in the _improvedItems field.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Base;
using PribeNia;
using System.ComponentModel.Design;
using System.Collections.Generic;
using System.Threading;
using System;
using Zalsabex.Broker.Music;
using System.Linq;

namespace Zalsabex.Broker.Music
{
    public class RemoveDuplicatesImprover : PlaylistImprover
    {
        public RemoveDuplicatesImprover(State state, Playlist playlist) : base(playlist, PlaylistImproverType.RemoveDuplicates)
        {
            _state = state;
            _library = _state.Music.Library;
            _playlist = playlist;
            _improverType = PlaylistImproverType.RemoveDuplicates;
            _improveCount = 0;
            _improvedItems = new List<ImprovedItem>();
        }

        public override void CalculateImprovements(Action<Status, IList<ImprovedItem>> cb_result, PlaylistImproverPassStats passStats, CancellationToken ctok)
        {
            PostCalculateImprovements(async delegate (ClientContext clientcx)
            {
                using var stats = new PlaylistImproverPassStats(_improverType.ToString(), passStats);

                var p = (Playlist)_playlist;
                var originalItems = p.Items.ToList();
                // Track ids already seen; the first entry with a given id claims it and every
                // later entry with that id counts as a duplicate.
                var uniqueIds = new HashSet<long>();
                var improvedItems = new List<ImprovedItem>();
                var improveCount = 0;

                var scanResult = await stats.ForEachChunkAsync(
                    originalItems.Count,
                    i => {
                        PlaylistItem playlistItem = originalItems[i];

                        // Entries without a track cannot be compared, so they are kept unchanged
                        // and never counted.
                        if (playlistItem.Track == null)
                        {
                            improvedItems.Add(new ImprovedItem(playlistItem.Index, playlistItem, playlistItem));
                            return;
                        }

                        // Example: track ids 5, 7, 5, 5 keep the first two entries and mark the
                        // third and fourth for removal, leaving improveCount at 2.
                        if (uniqueIds.Contains(playlistItem.Track.TrackId))
                        {
                            improvedItems.Add(new ImprovedItem(
                                playlistItem.Index,
                                playlistItem,
                                null));
                            ++improveCount;
                        }
                        else
                        {
                            uniqueIds.Add(playlistItem.Track.TrackId);
                            improvedItems.Add(new ImprovedItem(playlistItem.Index, playlistItem, playlistItem));
                        }
                    },
                    ctok,
                    "duplicate scan");

                if (!scanResult)
                {
                    stats.Outcome = Status.Canceled.ToString();
                    stats.Complete();

                    if (cb_result != null)
                        clientcx.Post(() => { cb_result(Status.Canceled, null); });

                    return;
                }

                // A false return from SetResultsAsync is reported as Canceled, the same as a
                // cancelled scan.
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
                stats.Complete();

                // The full list, kept entries included, goes to the callback, so the caller tells
                // removals apart by their null new item.
                if (cb_result != null)
                    clientcx.Post(() => { cb_result(Status.Success, improvedItems); });
            },
            delegate (ClientContext clientcx, Exception exception)
            {
                Status status = GetFailureStatus(exception, ctok);
                LogFailureUnlessCancelled(exception, ctok);
                if (cb_result != null)
                    clientcx.Post(() => { cb_result(status, null); });
            });
        }

        /// <summary>
        /// Reports Success once RemoveItems returns, without checking how many of the given items
        /// were removed.
        /// </summary>
        public override void CommitImprovements(
            IList<Api.ImprovedItem> replaced_items,
            ResultCallback cb_done)
        {
            Post(delegate (ClientContext clientcx)
            {
                Log.WriteInfo($"Comitting {replaced_items.Count} duplicate tracks from playlist");

                var p = (Playlist)_playlist;

                // Only OldItem of each entry is used, so every entry passed in is deleted,
                // including a kept entry if one is passed.
                _library.PlaylistManager.RemoveItems(p, replaced_items.Select(x => x.OldItem));

                if (cb_done != null)
                    clientcx.Post(() => { cb_done(new Result(Status.Success)); });
            });
        }

        public override void MarkAsSeen()
        {
            var p = (Playlist)_playlist;
            // A null new item marks a removal entry; kept entries are left out of the seen ids.
            var deleted_items = _improvedItems.Where(x => x.NewItem == null);
            var ids = deleted_items.Select(x => x.PlaylistItemId);
            p.UpdateSeenImprovementIds(ids);
        }
    }
}
