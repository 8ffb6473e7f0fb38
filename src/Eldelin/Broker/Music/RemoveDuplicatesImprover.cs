/*
 * Marks repeated tracks in a playlist for removal. Within Post, the first item with a given
 * TrackId is kept and each later one gets a null NewItem. The list and count are published, then
 * OnChanged and the posted callback follow. CommitImprovements removes the old items of whatever
 * list it is given. MarkAsSeen records the ids of the items flagged for removal in the last
 * published list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Eldelin.Concurrency;
using Base;

namespace Eldelin.Broker.Music
{
    public class RemoveDuplicatesImprover : PlaylistImprover
    {
        public RemoveDuplicatesImprover(State state, Broker.Api.Playlist playlist):base(playlist, PlaylistImproverType.RemoveDuplicates)
        {
            _state = state;
            _library = _state.Music.Library;
            _playlist = playlist;
            _improverType = PlaylistImproverType.RemoveDuplicates;
            _improveCount = 0;
            _improvedItems = new List<ImprovedItem>();
        }



        public override void CalculateImprovements(ResultCallback<IList<ImprovedItem>> cb_result)
        {

            Post((clientcx) =>
            {
                var tracks = ((Playlist)_playlist).Items.ToList();
                var uniqueIds = new HashSet<Int64>();
                var improved_items = new List<ImprovedItem>();
                int improveCount = 0;

                foreach (var item in tracks)
                {
                    // Items without a track are never treated as duplicates and keep themselves as
                    // NewItem.
                    if (item.Track == null)
                    {
                        improved_items.Add(new ImprovedItem(item.Index, item, item));
                        continue;
                    }
                    // For TrackIds A, B, A, A, the entries are kept, kept, null, null, and
                    // improveCount is 2.
                    if (uniqueIds.Contains(item.Track.TrackId))
                    {
                        improved_items.Add(new ImprovedItem(item.Index, item, null));
                        improveCount++;
                    }
                    else
                    {
                        uniqueIds.Add(item.Track.TrackId);
                        improved_items.Add(new ImprovedItem(item.Index, item, item));
                    }
                }

                WriteBarrier(false);

                _improvedItems = improved_items.ToList();
                _improveCount = improveCount;

                OnChanged();

                if (cb_result != null)
                {
                    clientcx.Post(() => cb_result(new Result<IList<ImprovedItem>>(improved_items)));
                }

            });
        }

        /// <summary>
        /// Removes the OldItem of each passed entry in one call. In this code the callback is
        /// always posted with Success.
        /// </summary>
        public override void CommitImprovements(IList<Broker.Api.ImprovedItem> replaced_items, ResultCallback cb_done)
        {
            Post((clientcx) =>
            {
                Log.WriteInfo($"Comitting {replaced_items.Count} duplicate tracks from playlist");

                var playlist = (Playlist)_playlist;

                _library.PlaylistManager.RemoveItems(playlist, replaced_items.Select(x => x.OldItem));

                if (cb_done != null)
                {
                    clientcx.Post(() => cb_done(new Result(Status.Success)));
                }

            });
        }

        /// <summary>
        /// Runs on the calling thread, not via Post, and reads whatever _improvedItems was last
        /// published.
        /// </summary>
        public override void MarkAsSeen()
        {
            var playlist = (Playlist)_playlist;
            // Only entries flagged for removal are included. Track-less items keep themselves as
            // NewItem, so they are left out.
            var seen_ids = _improvedItems.Where(x => x.NewItem == null).Select(x => x.PlaylistItemId);

            playlist.UpdateSeenImprovementIds(seen_ids);
        }        
    }
}
