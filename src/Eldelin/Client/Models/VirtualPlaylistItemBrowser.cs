/*
 * Backs a view of one playlist's items with a virtual query sent through the playlist itself
 * rather than the broker's library. The browser holds the playlist and listens to its Deleted
 * event, which flags the browser as deleted and raises a change. That subscription moves when
 * property_playlist is replaced. QueryMethod builds criteria from Focus and, when the broker is
 * ready, queries the playlist for the current profile. Only broker-ready changes are hooked, not
 * show-hidden ones. Selection members read from _query, with false, zero or null fallbacks.
 */
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Eldelin.Client.Models;
using Base;
using Zalsabex.Client.Models;

namespace Eldelin.Client.Models
{
	public class VirtualPlaylistItemBrowser : 
        VirtualBrowser<PlaylistItem, PlaylistItemBase, PlaylistItemFocus, VirtualPlaylistItemQuery>
    {
        /// <summary>
        /// The query target and the source of the Deleted event. The constructor dereferences the
        /// playlist argument, so a null playlist fails at construction.
        /// </summary>
        private Playlist _playlist;

        public VirtualPlaylistItemBrowser(RootBase root, Playlist playlist) : base(root)
        {
            _playlist = playlist;
            HookBrokerReady();
            playlist.Deleted += ev_playlist_deleted;
        }

        /// <summary>
        /// Set when the playlist reports deletion. It is not reset anywhere in this class, not even
        /// when property_playlist is reassigned.
        /// </summary>
        private bool _deleted;
        /// <summary>
        /// Flags the browser and calls OnChanged so listeners can see Deleted turn true. The
        /// current query is left as it is.
        /// </summary>
        private void ev_playlist_deleted(Playlist a)
        {
            _deleted = true;
            OnChanged();
        }

        public override void Discard()
        {
            base.Discard();
            // Removes the handler from the playlist held now; the setter moves the subscription
            // when property_playlist is reassigned.
            _playlist.Deleted -= ev_playlist_deleted;
        }

        public PlaylistItemQueryCriteria ToQueryCriteria()
        {
            // The focus criteria are used unchanged, with no language or hidden flag added here.
            return Focus.ToQueryCriteria();
        }

	    protected override QueryMethodDelegate QueryMethod
	    {
	        get
	        {
                // If the broker is not ready, the callback gets Status.NotLoggedIn and nothing is
                // queried. Otherwise the query goes to whichever playlist _playlist holds at call
                // time, so after a swap the next query targets the new playlist.
                return delegate(VirtualQueryParameters virtparams, ResultCallback<VirtualPlaylistItemQuery> cb)
                {
                    if (!_root.BrokerReady) { cb(Status.NotLoggedIn); return; }
                    _playlist.VirtualItemsQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
                        ToQueryCriteria(), virtparams, cb);
                };
            }
	    }

        protected override PlaylistItemFocus CreateDefaultFocusRequest()
        {
            return new PlaylistItemFocus();
        }

        public bool Deleted
        {
            get { return _deleted; }
        }

        public Playlist property_playlist
        {
            get
            {
                return _playlist;
            }
            // Replacing the playlist moves the Deleted subscription and notifies listeners, but
            // does not re-query.
            set
            {
                // The null checks let the playlist be set to or from null without dereferencing
                // it.
                if (_playlist != null) _playlist.Deleted -= ev_playlist_deleted;
                _playlist = value;
                if (_playlist != null) _playlist.Deleted += ev_playlist_deleted;
                // Listeners are told of the swap here, while _query is left untouched and still
                // holds the result from before.
                RootBase.Instance.NotifyChanged(this);
            }
        }
    
        // Selection data
        /////////////////

        public bool property_selection_contains_library_items
        {
            get
            {
                // Every selection member returns false, 0 or null while _query is null.
                return _query != null ? _query.SelectionContainsLibraryItems : false;
            }
        }

        public bool property_selection_contains_local_items
        {
            get
            {
                return _query != null ? _query.SelectionContainsLocalItems : false;
            }
        }

        public bool property_selection_supports_export
        {
            get
            {
                return _query != null ? _query.SelectionSupportsExport : false;
            }
        }

        public bool property_selection_supports_add_to_library
        {
            get
            {
                return _query != null ? _query.SelectionSupportsAddToLibrary : false;
            }
        }

        public int property_selection_addable_listen_later_items_count
        {
            get
            {
                if (_query == null) return 0;
                return _query.SelectionAddableListenLaterItemsCount;
            }
        }

        public int property_selection_removable_listen_later_items_count
        {
            get
            {
                if (_query == null) return 0;
                return _query.SelectionRemovableListenLaterItemsCount;
            }
        }

        public int property_selection_editable_count
        {
            get
            {
                if (_query == null) return 0;
                return _query.SelectionEditableCount;
            }
        }

        public int property_selection_exportable_count
        {
            get
            {
                if (_query == null) return 0;
                return _query.SelectionExportableCount;
            }
        }

        public int property_selection_is_favorite_count
        {
            get
            {
                if (_query == null) return 0;
                return _query.SelectionIsFavoriteCount;
            }
        }

        public int property_selection_is_banned_count
        {
            get
            {
                if (_query == null) return 0;
                return _query.SelectionIsBannedCount;
            }
        }

        public int property_selection_is_hidden_count
        {
            get
            {
                if (_query == null) return 0;
                return _query.SelectionIsHiddenCount;
            }
        }

        public int property_selection_not_is_hidden_count
        {
            get
            {
                if (_query == null) return 0;
                return _query.SelectionNotIsHiddenCount;
            }
        }

        public int property_selection_is_playable_count
        {
            get
            {
                // ?? 0 gives the same zero fallback as the explicit checks above.
                return _query?.SelectionIsPlayableCount ?? 0;
            }
        }

        public bool property_selection_is_all_tidal
        {
            get
            {
                return _query?.SelectionIsAllTidal ?? false;
            }
        }

        public bool property_selection_is_all_qobuz
        {
            get
            {
                return _query?.SelectionIsAllQobuz ?? false;
            }
        }

        public bool property_selection_is_all_kkbox
        {
            get
            {
                return _query?.SelectionIsAllKKBox ?? false;
            }
        }

        public IList<TagRet> property_selection_tags
        {
            get
            {
                if (_query != null)
                {
                    // A tag is "All" when its count equals _query.SelectedCount and "Some"
                    // otherwise. For 5 selected items, a tag on 5 is "All" and a tag on 2 is
                    // "Some". "All" sorts before "Some", then by tag name.
                    return _query.SelectionTags
                        .Select(i => 
                            new TagRet() { Tag = i.Value, Selected =  i.Count == _query.SelectedCount ? "All" : "Some" })
                        .OrderBy(x => x.Selected)
                        .ThenBy(x => x.Tag.Name)
                        .ToList();
                }
                // Returns null, not an empty list, when there is no query.
                return null;
            }
        }
    }
}
