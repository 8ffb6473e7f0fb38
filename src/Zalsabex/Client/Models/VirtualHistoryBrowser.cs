/*
 * Exposes a paged, virtual view of play history to the UI layer, fed by the broker library. The
 * base browser supplies the focus and invokes QueryMethod with paging parameters. The delegate
 * turns the current focus into criteria and forwards the request with the active profile's id, or
 * reports NotLoggedIn while the broker is unavailable. The property_* getters read selection
 * summaries from the last query result held in _query, and return false, zero or null before any
 * result exists.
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
    public class VirtualHistoryBrowser : VirtualBrowser<HistoryPlay, HistoryPlayBase, HistoryFocus, VirtualHistoryPlayQuery>
    {
        //----------------------------------------------------------
        public VirtualHistoryBrowser(RootBase root) : base(root) 
        {
            HookBrokerReady();
            HookShowHidden();
        }
        public HistoryQueryCriteria ToQueryCriteria()
        {
            // History criteria come straight from the focus; unlike the track and performer
            // browsers, nothing here adds the UI language or the hidden flag.
            return Focus.ToQueryCriteria();
        }
        protected override VirtualBrowser<HistoryPlay, HistoryPlayBase, HistoryFocus, VirtualHistoryPlayQuery>.QueryMethodDelegate QueryMethod {
            get { return delegate(VirtualQueryParameters virtparams, ResultCallback<VirtualHistoryPlayQuery> cb) 
            {
                // Without a ready broker the callback receives NotLoggedIn at once and no query is
                // sent, so the caller gets a status instead of waiting.
                if (!_root.BrokerReady)
                {
                    cb(Status.NotLoggedIn);
                    return;
                }
                
                // The profile id is read each time the delegate runs, so a profile switch between
                // queries changes which history is fetched.
                _root.Broker.Library.VirtualHistoryQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, ToQueryCriteria(), virtparams, cb);
            };
            }
        }
        protected override HistoryFocus CreateDefaultFocusRequest()
        {
            return new HistoryFocus();
        }
        public override void Discard()
        {
            base.Discard();
        }
        
        //------------------------------------------------------------------------------
        public bool property_selection_contains_library_items {
            // Each selection getter guards against _query being null, which is the case before the
            // first result arrives; booleans then read false and counts read zero.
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
        			// Each tag is marked All when its count equals the selected count, and Some
        			// otherwise. With 3 items selected, a tag on all 3 gives All and a tag on 1
        			// gives Some. The list sorts All before Some, then by tag name.
        			return _query.SelectionTags.Select(i => new TagRet() {Tag = i.Value, Selected = (i.Count == _query.SelectedCount) ? "All" : "Some"}).OrderBy(x => x.Selected).ThenBy(x => x.Tag.Name).ToList();
        		}
        		
        		// Null, not an empty list, signals that no query result exists yet.
        		return null;
        	}
        }
    }
}
