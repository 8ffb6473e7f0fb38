/*
 * Proposes swapping each playlist track for its local library match when that match is playable
 * and has a different library id. The scan runs inside Post. The result is stored in
 * _improvedItems and _improveCount, then OnChanged fires. The caller's callback is posted back
 * through clientcx. Every playlist item gets an entry, and items that are not replaced carry a
 * null NewItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Eldelin.Concurrency;
using Base;

namespace Eldelin.Broker.Music
{
    public class MatchToLibraryImprover : PlaylistImprover
    {
        public MatchToLibraryImprover(State state, Broker.Api.Playlist playlist) : base(playlist, PlaylistImproverType.MatchToLibrary)
        {
            _state = state;
            _library = _state.Music.Library;
            _playlist = playlist;
            _improverType = _improverType = PlaylistImproverType.MatchToLibrary;
            _improveCount = 0;
            _improvedItems = new List<ImprovedItem>();
        }

        public override void CalculateImprovements(ResultCallback<IList<ImprovedItem>> cb_result)
        {
            
            Post((clientcx) =>
            {
                var improved_items = new List<ImprovedItem>();
                    
                // don't compare service tracks
                if (_playlist.Type.IsServicePlaylist())
                {
                    if (cb_result != null)
                    {
                        clientcx.Post(() => cb_result(new Result<IList<ImprovedItem>>(improved_items)));
                    }
                    return;
                }

                var tracks = ((Playlist)_playlist).Items.ToList();
                var improveCount = 0;

                foreach (var orig_item in tracks)
                {
                    PlaylistItem new_item = null;
                    if (orig_item.Track != null)
                    {
                        var libTrack = _library.MapToLibrary(orig_item.Track);
                        // A missing library id on the original counts as its default value. For
                        // example, an original with no LibraryTrackId whose match has id 42
                        // compares 42 != 0 and is replaced.
                        if (libTrack.IsPlayable && libTrack.LibraryTrackId.HasValue && (libTrack.LibraryTrackId.Value != orig_item.Track.LibraryTrackId.GetValueOrDefault()))
                        {
                            new_item = new PlaylistItem(_library.Env, libTrack);
                            improveCount++;
                        }
                    }
                    improved_items.Add(new ImprovedItem(orig_item.Index, orig_item, new_item));
                }
                // Runs after the whole list is built, so the shared fields are only replaced once
                // the scan has finished.
                WriteBarrier(false);

                // The stored list is a copy, separate from the list handed to the callback.
                _improvedItems = improved_items.ToList();
                _improveCount = improveCount;

                OnChanged();

                if (cb_result != null)
                {
                    clientcx.Post(() => cb_result(new Result<IList<ImprovedItem>>(improved_items)));
                }
                
            });
        }
    }
}
