/*
 * Browses people, that is performers, for the current profile through virtual paged queries, with
 * no stats object and no composer restriction. The query delegate sends performer criteria and
 * virtual parameters to the broker's performer query. When the broker is not ready, it reports
 * NotLoggedIn instead. The computed properties read the held query's selection flags, counts and
 * tag lists, with zero, false or null when no query exists.
 */
namespace Zalsabex.Client.Models
{
    using Zalsabex.Broker.Api;
    using System.Linq;
    using Base;
    using System.Collections.Generic;

    public class VirtualPeopleBrowser : VirtualBrowser<PerformerLite, PerformerBase, PerformerFocus, VirtualPerformerLiteQuery>
    {
        public VirtualPeopleBrowser (RootBase root) : base (root)
        {
            HookBrokerReady();
            HookShowHidden();
        }

        public PerformerQueryCriteria ToQueryCriteria()
        {
            // Adds the UI language and the show-hidden flag from the static RootBase.Instance to
            // the focus criteria. Unlike the composer browser, it leaves RequireIsComposer unset.
            PerformerQueryCriteria ret = Focus.ToQueryCriteria ();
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
                    // Without a ready broker, the callback gets NotLoggedIn and the profile is
                    // never looked up.
                    if (!_root.BrokerReady)
                    {
                        cb (Status.NotLoggedIn);
                        return;
                    }
                    // The criteria are rebuilt from the current focus on every query, so focus
                    // changes take effect on the next run.
                    _root.Broker.Library.VirtualPerformerQuery (_root.Broker.Accounts.Account.GetCurrentProfile ().ProfileId, ToQueryCriteria(), virtparams, cb);
                }
                );
            }
        }
        
        protected override PerformerFocus CreateDefaultFocusRequest()
        {
            return (new PerformerFocus());
        }

#region Computed Properties 
    public bool property_selection_contains_library_items
    {
        get 
        {
            // Bool properties are false while no query exists; otherwise they read the query's
            // selection flag.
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
            // Count properties give 0 while no query exists; otherwise they return the query's
            // count for the current selection.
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
                // A tag is labelled "All" when its count equals the selected count, otherwise
                // "Some". For example, with 5 selected, a count of 5 gives "All" and a count of 3
                // gives "Some". The list is sorted by label, then by name.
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
                // Uses the same labelling and sorting, applied to the composer tag counts.
                return _query.SelectionComposerTags.Select(i => 
                new TagRet() {
                    Tag = i.Value, 
                    Selected = i.Count == _query.SelectedCount ? "All" : "Some"
                }).OrderBy(x => x.Selected).ThenBy(x => x.Tag.Name).ToList ();
            }
            // Returns null, not an empty list, when there is no query.
            return (null);
        }
    }
#endregion Computed Properties 
    }
}
