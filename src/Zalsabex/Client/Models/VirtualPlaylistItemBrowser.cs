/*
 * Presents a paged, virtual list of one playlist's items, querying through the playlist object
 * instead of the broker library. The base browser invokes QueryMethod with paging parameters;
 * while the broker is ready, the delegate passes the active profile id and focus-derived criteria
 * to the current playlist. A subscription to that playlist's Deleted event sets the Deleted flag
 * and raises a change notification. The subscription follows the playlist through
 * property_playlist and is removed by Discard. The property_* getters summarize the current
 * selection from _query and return false, zero or null before a result exists.
 */
#pragma warning disable CS0108

using System.Collections.Generic;
using System.Linq;
using Zendazo;
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Client;

namespace Zalsabex.Client.Models
{
    public class VirtualPlaylistItemBrowser : VirtualBrowser<PlaylistItem, PlaylistItemBase, PlaylistItemFocus, VirtualPlaylistItemQuery>
    {
    	//----------------------------------------------------------
    	private bool _deleted;
    	/// <summary>
    	/// Holds the playlist whose Deleted event is currently subscribed; Discard
    	/// unsubscribes from this field.
    	/// </summary>
    	private Playlist _playlist;
    	//-----------------------------------------------------------------------------
        public VirtualPlaylistItemBrowser(RootBase root, Playlist playlist) : base(root) 
        {
            _playlist = playlist;
            // Only broker readiness is hooked here, not the show-hidden setting, and
            // ToQueryCriteria adds no hidden flag of its own.
            HookBrokerReady();
            // The playlist argument must not be null, since its event is subscribed directly.
            playlist.Deleted += ev_playlist_deleted;
        }
        //--------------------------------------------------------------------
        void ev_playlist_deleted(Playlist a)
        {
        	_deleted = true;
        	// OnChanged notifies listeners of this browser so they can read the new Deleted value.
        	OnChanged();
        }
        public override void Discard()
        {
            // The Deleted handler is removed after the base teardown, from whichever playlist
            // property_playlist last set.
            base.Discard();
            
            _playlist.Deleted -= ev_playlist_deleted;
        }
        public PlaylistItemQueryCriteria ToQueryCriteria()
        {
            return Focus.ToQueryCriteria();
        }
        //-----------------------------------------------------
        protected override VirtualBrowser<PlaylistItem, PlaylistItemBase, PlaylistItemFocus, VirtualPlaylistItemQuery>.QueryMethodDelegate QueryMethod {
            get { return delegate(VirtualQueryParameters virtparams, ResultCallback<VirtualPlaylistItemQuery> cb) 
            {
                // Without a ready broker the callback receives NotLoggedIn and the playlist is not
                // queried.
                if (!_root.BrokerReady)
                {
                    cb(Status.NotLoggedIn);
                    return;
                }
                
                // Reads _playlist when the delegate runs, so after property_playlist changes, the
                // next query targets the new playlist.
                _playlist.VirtualItemsQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, ToQueryCriteria(), virtparams, cb);
            };
            }
        }
        protected override PlaylistItemFocus CreateDefaultFocusRequest()
        {
            return new PlaylistItemFocus();
        }
        
        public bool Deleted {
        	get { return _deleted; }
        }
        
        public Playlist property_playlist {
            get { 
        		return _playlist;
        	}
            set
            {
                // Swaps the queried playlist and notifies listeners; the Deleted subscription
                // moves to the new playlist.
                if (_playlist != null)
                {
                    _playlist.Deleted -= ev_playlist_deleted;
                }
                _playlist = value;
                if (_playlist != null)
                {
                    _playlist.Deleted += ev_playlist_deleted;
                }
                // Notifies through RootBase.Instance, not through the inherited OnChanged that the
                // deletion handler uses.
                RootBase.Instance.NotifyChanged(this);
            }
        }
        public bool property_selection_contains_library_items {
            get { return _query != null && _query.SelectionContainsLibraryItems; }
        }
        public bool property_selection_contains_local_items {
            get { return _query != null && _query.SelectionContainsLocalItems; }
        }
        public bool property_selection_supports_export {
            get { return _query != null && _query.SelectionSupportsExport; }
        }
        public bool property_selection_supports_add_to_library {
            get { return _query != null && _query.SelectionSupportsAddToLibrary; }
        }
        /// <summary>
        /// Listen-later counts come from the query result, with items that can be added and items
        /// that can be removed tracked separately.
        /// </summary>
        public int property_selection_addable_listen_later_items_count {
            get { 
        		if (_query == null)
        		{
        			return 0;
        		}
        		
        		return _query.SelectionAddableListenLaterItemsCount;
        	}
        }
        public int property_selection_removable_listen_later_items_count {
            get { 
        		if (_query == null)
        		{
        			return 0;
        		}
        		
        		return _query.SelectionRemovableListenLaterItemsCount;
        	}
        }
        public int property_selection_editable_count {
            get { 
        		if (_query == null)
        		{
        			return 0;
        		}
        		
        		return _query.SelectionEditableCount;
        	}
        }
        public int property_selection_exportable_count {
            get { 
        		if (_query == null)
        		{
        			return 0;
        		}
        		
        		return _query.SelectionExportableCount;
        	}
        }
        
        public int property_selection_is_favorite_count {
            get { 
        		if (_query == null)
        		{
        			return 0;
        		}
        		
        		return _query.SelectionIsFavoriteCount;
        	}
        }
        public int property_selection_is_banned_count {
            get { 
        		if (_query == null)
        		{
        			return 0;
        		}
        		
        		return _query.SelectionIsBannedCount;
        	}
        }
        public int property_selection_is_hidden_count {
            get { 
        		if (_query == null)
        		{
        			return 0;
        		}
        		
        		return _query.SelectionIsHiddenCount;
        	}
        }
        public int property_selection_not_is_hidden_count {
            get { 
        		if (_query == null)
        		{
        			return 0;
        		}
        		
        		return _query.SelectionNotIsHiddenCount;
        	}
        }
        public int property_selection_is_playable_count {
            get 
        	{ 
        		// Null-conditional access gives 0 when no result exists, the same outcome as the
        		// explicit null checks above.
        		return _query?.SelectionIsPlayableCount ?? 0;
        	}
        }
        public bool property_selection_is_all_tidal {
            get 
        	{ 
        		return _query?.SelectionIsAllTidal ?? false;
        	}
        }
        public bool property_selection_is_all_qobuz {
            get 
        	{ 
        		return _query?.SelectionIsAllQobuz ?? false;
        	}
        }
        public bool property_selection_is_all_kkbox {
            get 
        	{ 
        		return _query?.SelectionIsAllKKBox ?? false;
        	}
        }
        public IList<TagRet> property_selection_tags {
            get { 
        		if (_query != null)
        		{
        			// A tag reads All when its count equals SelectedCount and Some otherwise; with
        			// 5 selected, counts of 5 and 2 give All and Some. All entries sort first,
        			// then by tag name.
        			return _query.SelectionTags.Select(i => new TagRet() {Tag = i.Value, Selected = (i.Count == _query.SelectedCount) ? "All" : "Some"}).OrderBy(x => x.Selected).ThenBy(x => x.Tag.Name).ToList();
        		}
        		
        		// Null, not an empty list, means there is no query result yet.
        		return null;
        	}
        }
    }
}
