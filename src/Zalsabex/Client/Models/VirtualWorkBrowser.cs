/*
 * Browses works for the current profile through virtual paged queries, and keeps a running work
 * stats object for the same criteria. The query delegate sends the work criteria and virtual
 * parameters to the broker's library. Each time the query runs, it re-initialises the stats
 * object, or creates it on the first query. Discard disposes the stats object before the base
 * class. The computed properties read the selection from the held query, with zero, false or null
 * when no query exists.
 */
namespace Zalsabex.Client.Models
{
    using Zalsabex.Broker.Api;
    using System.Linq;
    using Base;
    using System.Collections.Generic;

    public class VirtualWorkBrowser : VirtualBrowser<WorkLite, WorkBase, WorkFocus, VirtualWorkLiteQuery>
    {
        private WorkFocusStats _stats;

    
        public VirtualWorkBrowser (RootBase root) : base (root)
        {
            HookBrokerReady();
            HookShowHidden();
        }

        public WorkQueryCriteria ToQueryCriteria()
        {
            // Adds the UI language and the show-hidden flag from the static RootBase.Instance to
            // the focus criteria.
            WorkQueryCriteria ret = Focus.ToQueryCriteria ();
            ret.UiLanguage = _uiLanguage;
            ret.IncludeHidden = RootBase.Instance.ShowHidden;
            return (ret);
        }

        protected override QueryMethodDelegate QueryMethod
        {
            get {
                return(
                    (virtparams, 
                     cb
                ) =>
                {
                    // Returns NotLoggedIn through the callback before any broker call or stats
                    // update.
                    if (!_root.BrokerReady)
                    {
                        cb (Status.NotLoggedIn);
                        return;
                    }
                    _root.Broker.Library.VirtualWorkQuery (_root.Broker.Accounts.Account.GetCurrentProfile ().ProfileId, ToQueryCriteria(), virtparams, cb);

                    // Stats follow the query: they are re-initialised with the current criteria,
                    // or created on the first query that reaches the broker.
                    if (_stats != null)
                    {
                        _stats.Init (ToQueryCriteria());
                    }
                    else
                    {
                        _stats = new WorkFocusStats (_root, ToQueryCriteria());
                    }
                }
                );
            }
        }
        
        protected override WorkFocus CreateDefaultFocusRequest()
        {
            return (new WorkFocus());
        }

        /// <summary>
        /// Disposes and clears the stats object before base.Discard. The next query creates a new
        /// one.
        /// </summary>
        public override void Discard()
        {
            if (_stats != null)
            {
                _stats.Dispose();
                _stats = null;
            }
            base.Discard ();
        }

#region Computed Properties 
    public bool property_selection_contains_library_items
    {
        get 
        {
            // False while no query exists; otherwise the query's selection flag.
            return (_query != null && _query.SelectionContainsLibraryItems);
        }
    }
    public bool property_selection_supports_export
    {
        get 
        {
            return (_query != null && _query.SelectionSupportsExport);
        }
    }
    public int property_selection_editable_count
    {
        get 
        {
            // Each count property returns 0 while no query exists.
            if (_query == null) return (0);
            return (_query.SelectionEditableCount);
        }
    }
    public int property_selection_exportable_count
    {
        get 
        {
            if (_query == null) return (0);
            return (_query.SelectionExportableCount);
        }
    }
    public int property_selection_is_favorite_count
    {
        get 
        {
            if (_query == null) return (0);
            return (_query.SelectionIsFavoriteCount);
        }
    }
    public int property_selection_is_banned_count
    {
        get 
        {
            if (_query == null) return (0);
            return (_query.SelectionIsBannedCount);
        }
    }
    public IList<TagRet> property_selection_tags
    {
        get 
        {
            if (_query != null)
            {
                // Labels a tag "All" when its count equals the selected count, otherwise "Some".
                // For example, with 2 selected, a count of 2 gives "All". The list is sorted by
                // label, then by tag name.
                return _query.SelectionTags.Select(i => 
                new TagRet() {
                    Tag = i.Value, 
                    Selected = i.Count == _query.SelectedCount ? "All" : "Some"
                }).OrderBy(x => x.Selected).ThenBy(x => x.Tag.Name).ToList ();
            }
            // Returns null, not an empty list, without a query.
            return (null);
        }
    }
    public WorkFocusStats property_stats
    {
        get 
        {
            // Null until the first query reaches the broker, and again after Discard.
            return (_stats);
        }
    }
#endregion Computed Properties 
    }
}
