/*
 * Browses composers for the current profile. It uses performer criteria with RequireIsComposer
 * forced on, and keeps a running composer stats object. The query delegate sends the criteria and
 * virtual parameters to the broker's performer query. Each time the query runs, it re-initialises
 * the stats object, or creates it on the first query. Discard disposes the stats object before the
 * base class discards the rest. The computed properties report on the current selection, with
 * zero, false or null when no query exists.
 */
namespace Zalsabex.Client.Models
{
    using Zalsabex.Broker.Api;
    using System.Linq;
    using Base;
    using System.Collections.Generic;

    public class VirtualComposerBrowser : VirtualBrowser<PerformerLite, PerformerBase, PerformerFocus, VirtualPerformerLiteQuery>
    {
        private ComposerFocusStats _stats;

    
        public VirtualComposerBrowser (RootBase root) : base (root)
        {
            HookBrokerReady();
            HookShowHidden();
        }

        public PerformerQueryCriteria ToQueryCriteria()
        {
            // The focus criteria get the UI language and the show-hidden flag from the static
            // RootBase.Instance. RequireIsComposer is set on every call, whatever the focus holds.
            PerformerQueryCriteria ret = Focus.ToQueryCriteria ();
            ret.UiLanguage = _uiLanguage;
            ret.RequireIsComposer = true;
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
                    // Returns NotLoggedIn through the callback before any broker call, and leaves
                    // the stats object untouched.
                    if (!_root.BrokerReady)
                    {
                        cb (Status.NotLoggedIn);
                        return;
                    }
                    _root.Broker.Library.VirtualPerformerQuery (_root.Broker.Accounts.Account.GetCurrentProfile ().ProfileId, ToQueryCriteria(), virtparams, cb);

                    // The stats object is re-initialised with the same criteria as the query, or
                    // created on the first query that reaches the broker.
                    if (_stats != null)
                    {
                        _stats.Init (ToQueryCriteria());
                    }
                    else
                    {
                        _stats = new ComposerFocusStats (_root, ToQueryCriteria());
                    }
                }
                );
            }
        }
        
        protected override PerformerFocus CreateDefaultFocusRequest()
        {
            return (new PerformerFocus());
        }

        public override void Discard()
        {
            // Disposes and clears the stats object before base.Discard. A later query would create
            // a new one.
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
            // Each bool property is false when no query is held; otherwise it reads the selection
            // flag from the query.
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
    public int property_selection_addable_listen_later_items_count
    {
        get 
        {
            // Each count property gives 0 when no query is held; otherwise it returns the query's
            // count for the selection.
            if (_query == null) return (0);
            return (_query.SelectionAddableListenLaterItemsCount);
        }
    }
    public int property_selection_removable_listen_later_items_count
    {
        get 
        {
            if (_query == null) return (0);
            return (_query.SelectionRemovableListenLaterItemsCount);
        }
    }
    public int property_selection_is_identified_count
    {
        get 
        {
            if (_query == null) return (0);
            return (_query.SelectionIsIdentifiedCount);
        }
    }
    public bool property_selection_supports_composer_export
    {
        get 
        {
            return (_query != null && _query.SelectionSupportsComposerExport);
        }
    }
    public int property_selection_editable_count
    {
        get 
        {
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
    public int property_selection_composer_exportable_count
    {
        get 
        {
            if (_query == null) return (0);
            return (_query.SelectionComposerExportableCount);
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
    public IList<TagRet> property_selection_performer_tags
    {
        get 
        {
            if (_query != null)
            {
                // Marks a performer tag "All" when it appears on every selected item, otherwise
                // "Some". For example, with 4 selected and a tag count of 4, it is "All"; with a
                // count of 2, it is "Some". The list is sorted by that label, then by tag name.
                return _query.SelectionPerformerTags.Select(i => 
                new TagRet() {
                    Tag = i.Value, 
                    Selected = i.Count == _query.SelectedCount ? "All" : "Some"
                }).OrderBy(x => x.Selected).ThenBy(x => x.Tag.Name).ToList ();
            }
            return (null);
        }
    }
    public IList<TagRet> property_selection_composer_tags
    {
        get 
        {
            if (_query != null)
            {
                // Uses the same labelling and sorting as the performer tags, but reads the
                // composer tag counts.
                return _query.SelectionComposerTags.Select(i => 
                new TagRet() {
                    Tag = i.Value, 
                    Selected = i.Count == _query.SelectedCount ? "All" : "Some"
                }).OrderBy(x => x.Selected).ThenBy(x => x.Tag.Name).ToList ();
            }
            // Returns null, not an empty list, when no query exists.
            return (null);
        }
    }
    public ComposerFocusStats property_stats
    {
        get 
        {
            // The stats object is null before the first query that reaches the broker, and after
            // Discard.
            return (_stats);
        }
    }
#endregion Computed Properties 
    }
}
