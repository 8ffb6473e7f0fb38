/*
 * Backs a play-history view with a virtual query. The base VirtualBrowser reads QueryMethod, which
 * sends criteria built from the current focus to the broker's library for the current profile. The
 * result comes back as a VirtualHistoryPlayQuery through the callback. The property_selection_*
 * members read selection flags, counts and a tag list from _query, and give false, zero or null
 * while it is null. The constructor subscribes to broker-ready and show-hidden changes through the
 * base hooks.
 */
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;
using Eldelin.Client.Models;
using Base;

namespace Eldelin.Client.Models
{
	public class VirtualHistoryBrowser : 
        VirtualBrowser<HistoryPlay, HistoryPlayBase, HistoryFocus, VirtualHistoryPlayQuery>
    {
        public VirtualHistoryBrowser(RootBase root) : base(root)
        {
            HookBrokerReady();
            HookShowHidden();
        }

        public HistoryQueryCriteria ToQueryCriteria()
        {
            // The focus criteria are passed on unchanged. Unlike the track and performer browsers,
            // no UI language or include-hidden flag is set here.
            return Focus.ToQueryCriteria();
        }

	    protected override QueryMethodDelegate QueryMethod
	    {
	        get
	        {
                // A new delegate is built each time the getter is read, and the broker-ready check
                // runs on every call. If the broker is not ready, the callback gets
                // Status.NotLoggedIn at once and no query is sent. Criteria are read from Focus at
                // call time, so a focus change is picked up by the next query.
                return delegate(VirtualQueryParameters virtparams, ResultCallback<VirtualHistoryPlayQuery> cb)
                {
                    if (!_root.BrokerReady) { cb(Status.NotLoggedIn); return; }
                    _root.Broker.Library.VirtualHistoryQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
                        ToQueryCriteria(), virtparams, cb);
                };
            }
	    }

        protected override HistoryFocus CreateDefaultFocusRequest()
        {
            // Returns a fresh default HistoryFocus on each call.
            return new HistoryFocus();
        }

        public override void Discard()
        {
            base.Discard();
        }
    
        // Selection data
        /////////////////

        public bool property_selection_contains_library_items
        {
            // Every selection member returns false, 0 or null while _query is null, so it can be
            // read before any query result is held.
            get
            {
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

        public int property_selection_editable_count
        {
            get
            {
                // With no query, the count falls back to 0, which looks the same as an empty
                // selection.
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

        public bool property_selection_is_all_tidal
        {
            get
            {
                // The ?. and ?? pair gives the same false fallback as the ternaries above.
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
                    // A tag is marked "All" when its count equals _query.SelectedCount and "Some"
                    // otherwise. With 3 items selected, a tag on all 3 is "All" and a tag on 1 is
                    // "Some". Sorting on that string puts "All" before "Some", then orders by tag
                    // name within each group.
                    return _query.SelectionTags
                        .Select(i => 
                            new TagRet() { Tag = i.Value, Selected =  i.Count == _query.SelectedCount ? "All" : "Some" })
                        .OrderBy(x => x.Selected)
                        .ThenBy(x => x.Tag.Name)
                        .ToList();
                }
                // Returns null rather than an empty list when there is no query.
                return null;
            }
        }
    }
}
