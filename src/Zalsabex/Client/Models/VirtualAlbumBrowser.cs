/*
 * Browses albums for the current profile through virtual paged queries, and keeps a running stats
 * object for the same criteria. The query delegate sends the album criteria and virtual parameters
 * to the broker's library. Each time the query runs, it re-initialises the stats object, or
 * creates it on the first query. Discard disposes the stats object before the base class discards
 * the rest. The computed properties report on the current selection of the held query, with zero,
 * false or null when no query exists.
 */
namespace Zalsabex.Client.Models
{
    using Zalsabex.Broker.Api;
    using System.Linq;
    using Base;
    using System.Collections.Generic;

    public class VirtualAlbumBrowser : VirtualBrowser<AlbumLite, AlbumBase, AlbumFocus, VirtualAlbumLiteQuery>
    {
        private AlbumFocusStats _stats;

    
        public VirtualAlbumBrowser (RootBase root) : base (root)
        {
            HookBrokerReady();
            HookShowHidden();
        }

        public AlbumQueryCriteria ToQueryCriteria()
        {
            // The focus criteria are extended with UI language, the show-hidden flag and language
            // preferences. The flag and preferences come from the static RootBase.Instance, not
            // from _root.
            AlbumQueryCriteria ret = Focus.ToQueryCriteria ();
            ret.UiLanguage = _uiLanguage;
            ret.IncludeHidden = RootBase.Instance.ShowHidden;
            ret.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;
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
                    // Without a ready broker, the callback gets NotLoggedIn, and the stats object
                    // is neither created nor re-initialised.
                    if (!_root.BrokerReady)
                    {
                        cb (Status.NotLoggedIn);
                        return;
                    }
                    _root.Broker.Library.VirtualAlbumQuery (_root.Broker.Accounts.Account.GetCurrentProfile ().ProfileId, ToQueryCriteria(), virtparams, cb);

                    // The stats object follows each query: it is re-initialised on later queries
                    // and created on the first. After Discard it is null, so the next query builds
                    // a fresh one.
                    if (_stats != null)
                    {
                        _stats.Init (ToQueryCriteria());
                    }
                    else
                    {
                        _stats = new AlbumFocusStats (_root, ToQueryCriteria());
                    }
                }
                );
            }
        }
        
        protected override AlbumFocus CreateDefaultFocusRequest()
        {
            return (new AlbumFocus());
        }

        public override void Discard()
        {
            // Disposes the stats object and clears the field before base.Discard, so
            // property_stats returns null afterwards.
            if (_stats != null)
            {
                _stats.Dispose();
                _stats = null;
            }
            base.Discard ();
        }

#region Computed Properties 
    public bool property_selection_contains_local_items
    {
        get 
        {
            // Each bool property is false while no query exists; otherwise it reads the matching
            // selection flag from the query.
            return (_query != null && _query.SelectionContainsLocalItems);
        }
    }
    public bool property_selection_contains_library_items
    {
        get 
        {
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
    public bool property_selection_supports_add_to_library
    {
        get 
        {
            return (_query != null && _query.SelectionSupportsAddToLibrary);
        }
    }
    public int property_selection_addable_listen_later_items_count
    {
        get 
        {
            // Each count property returns 0 while no query exists; otherwise it passes on the
            // query's selection count.
            if (_query == null) return (0);
            return (_query.SelectionAddableListenLaterItemsCount);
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
    public int property_selection_removable_listen_later_items_count
    {
        get 
        {
            if (_query == null) return (0);
            return (_query.SelectionRemovableListenLaterItemsCount);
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
    public int property_selection_is_hidden_count
    {
        get 
        {
            if (_query == null) return (0);
            return (_query.SelectionIsHiddenCount);
        }
    }
    public int property_selection_not_is_hidden_count
    {
        get 
        {
            if (_query == null) return (0);
            return (_query.SelectionNotIsHiddenCount);
        }
    }
    public IList<TagRet> property_selection_tags
    {
        get 
        {
            if (_query != null)
            {
                // Marks a tag "All" when its count equals the number selected, otherwise "Some".
                // For example, with 3 albums selected, a tag on 3 is "All" and a tag on 1 is
                // "Some". The list is sorted by that label, then by tag name.
                return _query.SelectionTags.Select(i => 
                new TagRet() {
                    Tag = i.Value, 
                    Selected = i.Count == _query.SelectedCount ? "All" : "Some"
                }).OrderBy(x => x.Selected).ThenBy(x => x.Tag.Name).ToList ();
            }
            // With no query this returns null, not an empty list, so callers must check for null.
            return (null);
        }
    }
    public AlbumFocusStats property_stats
    {
        get 
        {
            // The stats object is null until the first query runs with the broker ready, and again
            // after Discard.
            return (_stats);
        }
    }
#endregion Computed Properties 
    }
}
