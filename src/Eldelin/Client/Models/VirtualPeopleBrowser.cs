/*
 * Feeds a virtual, paged performer list from the broker's library. It uses the same query and
 * result types as the composer browser, but without the composer restriction on its criteria and
 * without any statistics object. QueryMethod builds criteria from the focus, the UI language and
 * the show-hidden setting, and sends them with the paging parameters it receives. Selection
 * properties expose flags, counts and tag lists from the last result in _query.
 */
using System.Linq;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;

namespace Eldelin.Client.Models
{
  public class VirtualPeopleBrowser : VirtualBrowser <PerformerLite, PerformerBase, PerformerFocus, VirtualPerformerLiteQuery>
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public VirtualPeopleBrowser (RootBase root) : base (root)
    {
      HookBrokerReady();
      HookShowHidden();
    }


    /// <summary>
    /// Return the query criteria for the current focus
    /// </summary>
    public PerformerQueryCriteria ToQueryCriteria ()
    {
    	var crietria = Focus.ToQueryCriteria();
    	crietria.UiLanguage = _uiLanguage;
      // Criteria are rebuilt on every call, so a change to the global show-hidden setting reaches
      // the next query without altering the focus itself.
      crietria.IncludeHidden = RootBase.Instance.ShowHidden;
      return crietria;
    }


    /// <summary>
    /// Return a callback for initially querying the broker
    /// </summary>
    protected override QueryMethodDelegate QueryMethod
    {
      get 
      {
        return (VirtualQueryParameters virtparams, ResultCallback <VirtualPerformerLiteQuery> cb) =>
        {
          // Without a ready broker the callback is answered with Status.NotLoggedIn and no
          // performer query is issued.
          if (!_root.BrokerReady)
          {
            cb (Status.NotLoggedIn);
            return;
          }
          
          _root.Broker.Library.VirtualPerformerQuery(
            _root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
            ToQueryCriteria(), 
            virtparams, cb);
        };
      }
    }
    

    /// <summary>
    /// Create the default focus request
    /// </summary>
    protected override PerformerFocus CreateDefaultFocusRequest()
    {
      return new PerformerFocus();
    }


    public bool property_selection_contains_library_items
    {
      // Until a query result is held in _query, boolean properties yield false and count
      // properties yield zero. The tag lists yield null instead.
      get { return _query != null && _query.SelectionContainsLibraryItems; }
    }


    public bool property_selection_supports_export
    {
      get { return _query != null && _query.SelectionSupportsExport; }
    }
    
    
    public int property_selection_addable_listen_later_items_count
    {
      get { return _query == null ? 0 : _query.SelectionAddableListenLaterItemsCount; }
    }


    public int property_selection_removable_listen_later_items_count
    {
      get { return _query == null ? 0 : _query.SelectionRemovableListenLaterItemsCount; }
    }


    public int property_selection_is_identified_count
    {
      get { return _query == null ? 0 : _query.SelectionIsIdentifiedCount; }
    }
    
    
    public bool property_selection_supports_composer_export
    {
      get { return _query != null && _query.SelectionSupportsComposerExport; }
    }

    
    public int property_selection_editable_count
    {
      get { return _query == null ? 0 : _query.SelectionEditableCount; }
    }


    public int property_selection_exportable_count
    {
      get { return _query == null ? 0 : _query.SelectionExportableCount; }
    }


    public int property_selection_composer_exportable_count
    {
      get { return _query == null ? 0 : _query.SelectionComposerExportableCount; }
    }

    
    public int property_selection_is_favorite_count
    {
      get { return _query == null ? 0 : _query.SelectionIsFavoriteCount; }
    }


    public int property_selection_is_banned_count
    {
      get { return _query == null ? 0 : _query.SelectionIsBannedCount; }
    }


    public IList <TagRet> property_selection_performer_tags
    {
      get
      {
        // Each performer tag is labelled "All" if it is on every selected item (count equals
        // SelectedCount), otherwise "Some". For example, 5 selected with a tag on 5 gives "All".
        // The list is sorted with "All" before "Some" and then by tag name.
        return _query == null ? null : _query.SelectionPerformerTags
          .Select(i => new TagRet
          {
            Tag = i.Value,
            Selected = i.Count == _query.SelectedCount ? "All" : "Some"
          })
          .OrderBy(x => x.Selected)
          .ThenBy(x => x.Tag.Name)
          .ToList();
      }
    }


    public IList <TagRet> property_selection_composer_tags
    {
      get
      {
        // This applies the same labelling and ordering to SelectionComposerTags, and it is
        // likewise null when no result exists.
        return _query == null ? null : _query.SelectionComposerTags
          .Select(i => new TagRet
          {
            Tag = i.Value,
            Selected = i.Count == _query.SelectedCount ? "All" : "Some"
          })
          .OrderBy(x => x.Selected)
          .ThenBy(x => x.Tag.Name)
          .ToList();
      }
    }
  }
}
