/*
 * Drives a paged, virtual performer list for the UI from the broker library, alongside a
 * PerformerFocusStats object kept in step with each query. The base browser calls QueryMethod with
 * paging parameters. The delegate builds criteria from the focus, the UI language and the
 * show-hidden setting, starts the query, then creates or re-initializes the stats with fresh
 * criteria. Discard releases the stats before the base teardown. The property_* getters summarize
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
    public class VirtualPerformerBrowser : VirtualBrowser<PerformerLite, PerformerBase, PerformerFocus, VirtualPerformerLiteQuery>
    {
        /// <summary>
        /// Created by the first query made while the broker is ready, and set back to null by
        /// Discard; until it is created, property_stats returns null.
        /// </summary>
        private PerformerFocusStats _stats;
        //----------------------------------------------------------
        public VirtualPerformerBrowser(RootBase root) : base(root) 
        {
            HookBrokerReady();
            HookShowHidden();
        }
        public PerformerQueryCriteria ToQueryCriteria()
        {
            PerformerQueryCriteria res = Focus.ToQueryCriteria();
            res.UiLanguage = _uiLanguage;
            // Set unconditionally after the focus produces its criteria, so no focus setting can
            // widen results beyond main performers.
            res.RequireIsMainPerformer = true;
            // Read from the global RootBase instance on each call, so a change to ShowHidden takes
            // effect on the next query.
            res.IncludeHidden = RootBase.Instance.ShowHidden;
            return res;
        }
        protected override VirtualBrowser<PerformerLite,PerformerBase,PerformerFocus,VirtualPerformerLiteQuery>.QueryMethodDelegate QueryMethod {
            get { return delegate(VirtualQueryParameters virtparams, ResultCallback<VirtualPerformerLiteQuery> cb) 
            {
                // Without a ready broker the callback gets NotLoggedIn, and neither the query nor
                // the stats are touched.
                if (!_root.BrokerReady)
                {
                    cb(Status.NotLoggedIn);
                    return;
                }
                
                _root.Broker.Library.VirtualPerformerQuery(_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId, ToQueryCriteria(), virtparams, cb);
                
                // Stats are updated after the query is sent, using a second ToQueryCriteria call
                // built from the same focus and settings at that moment.
                if (_stats == null)
                {
                    _stats = new PerformerFocusStats(_root, ToQueryCriteria());
                }
                else
                    _stats.Init(ToQueryCriteria());
            };
            }
        }
        protected override PerformerFocus CreateDefaultFocusRequest()
        {
            return new PerformerFocus();
        }
        public override void Discard()
        {
            // Disposing before base.Discard and then nulling the field means a second Discard
            // skips the dispose step.
            if (_stats != null)
            {
                _stats.Dispose();
                _stats = null;
            }
            
            base.Discard();
        }
        
        //------------------------------------------------------------------------------
        public bool property_selection_contains_library_items {
            get { return _query != null && _query.SelectionContainsLibraryItems; }
        }
        public bool property_selection_supports_export {
            get { return _query != null && _query.SelectionSupportsExport; }
        }
        /// <summary>
        /// Composer export support and the composer exportable count are read from their own query
        /// fields, separate from the general export flags.
        /// </summary>
        public bool property_selection_supports_composer_export {
            get { return _query != null && _query.SelectionSupportsComposerExport; }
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
        public int property_selection_composer_exportable_count {
            get { 
                if (_query == null)
                {
                    return 0;
                }

                return _query.SelectionComposerExportableCount;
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
        public IList<TagRet> property_selection_performer_tags {
            get { 
        		if (_query != null)
        		{
        			// Performer and composer tag lists use the same rule: a tag is All when its
        			// count equals SelectedCount, so with 4 selected a tag on 2 is Some. All
        			// entries sort before Some, then by tag name.
        			return _query.SelectionPerformerTags.Select(i => new TagRet() {Tag = i.Value, Selected = (i.Count == _query.SelectedCount) ? "All" : "Some"}).OrderBy(x => x.Selected).ThenBy(x => x.Tag.Name).ToList();
        		}
        		
        		// Null marks that no query result exists yet.
        		return null;
        	}
        }
        public IList<TagRet> property_selection_composer_tags {
            get { 
        		if (_query != null)
        		{
        			return _query.SelectionComposerTags.Select(i => new TagRet() {Tag = i.Value, Selected = (i.Count == _query.SelectedCount) ? "All" : "Some"}).OrderBy(x => x.Selected).ThenBy(x => x.Tag.Name).ToList();
        		}
        		
        		return null;
        	}
        }
        public PerformerFocusStats property_stats {
            get { return _stats; }
        }
    }
}
