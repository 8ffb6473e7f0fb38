/*
 * Drives a paged, virtual track list for the UI from the broker library, paired with a
 * TrackFocusStats object kept in step with each query. The base browser calls QueryMethod with
 * paging parameters. The delegate builds criteria from the focus, the UI language and the global
 * show-hidden setting, sends the query with the active profile id, then creates or re-initializes
 * the stats. Discard disposes the stats before the base teardown. The property_* getters summarize
 * the current selection from _query, returning false, zero or null before a result exists.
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
    public class VirtualTrackBrowser : VirtualBrowser<TrackLite, TrackBase, TrackFocus, VirtualTrackLiteQuery>
    {
        /// <summary>
        /// Null until the first query made while the broker is ready, and null again after Discard;
        /// property_stats exposes it as it is.
        /// </summary>
        private TrackFocusStats _stats;
        //----------------------------------------------------------
        public VirtualTrackBrowser(RootBase root) : base(root) 
        {
            HookBrokerReady();
            HookShowHidden();
        }
        public TrackQueryCriteria ToQueryCriteria()
        {
            TrackQueryCriteria res = Focus.ToQueryCriteria();
            // Language and the hidden flag overwrite whatever the focus produced, so both values
            // come from the browser and the root. Unlike the performer browser, no main-performer
            // filter is applied.
            res.UiLanguage = _uiLanguage;
            res.IncludeHidden = RootBase.Instance.ShowHidden;
            return res;
        }
        protected override VirtualBrowser<TrackLite, TrackBase, TrackFocus, VirtualTrackLiteQuery>.QueryMethodDelegate QueryMethod {
            get { return delegate(VirtualQueryParameters virtparams, ResultCallback<VirtualTrackLiteQuery> cb) 
            {
                // Without a ready broker the callback receives NotLoggedIn at once; no query is
                // sent and the stats are left as they were.
                if (!_root.BrokerReady)
                {
                    cb(Status.NotLoggedIn);
                    return;
                }
                
                // GetCurrentProfile is called on each query, so the profile active at query time
                // decides whose tracks are returned.
                _root.Broker.Library.VirtualTrackQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, ToQueryCriteria(), virtparams, cb);
                
                // The stats follow the query using a second ToQueryCriteria call, so they see the
                // same focus, language and ShowHidden state. The first query creates them and
                // later ones call Init.
                if (_stats == null)
                {
                    _stats = new TrackFocusStats(_root, ToQueryCriteria());
                }
                else
                    _stats.Init(ToQueryCriteria());
            };
            }
        }
        protected override TrackFocus CreateDefaultFocusRequest()
        {
            return new TrackFocus();
        }
        public override void Discard()
        {
            if (_stats != null)
            {
                // Setting the field to null after Dispose means a repeated Discard skips the
                // dispose step.
                _stats.Dispose();
                _stats = null;
            }
            
            base.Discard();
        }
        
        //------------------------------------------------------------------------------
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
        public int property_selection_is_identified_count {
            get { 
        		if (_query == null)
        		{
        			return 0;
        		}
        		
        		return _query.SelectionIsIdentifiedCount;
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
        		// Null-conditional access yields 0 before a result exists, matching the explicit
        		// null checks above.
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
        			// Each tag is All when its count equals SelectedCount, and Some otherwise.
        			// With 10 selected, a tag on 10 tracks is All and a tag on 3 is Some. All
        			// entries sort before Some, then by tag name.
        			return _query.SelectionTags.Select(i => new TagRet() {Tag = i.Value, Selected = (i.Count == _query.SelectedCount) ? "All" : "Some"}).OrderBy(x => x.Selected).ThenBy(x => x.Tag.Name).ToList();
        		}
        		
        		// Null, not an empty list, means there is no query result yet.
        		return null;
        	}
        }
        public TrackFocusStats property_stats {
            get { return _stats; }
        }
    }
}
