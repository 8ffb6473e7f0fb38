/*
 * Feeds a virtual, paged album view from the broker's library and keeps album focus statistics
 * aligned with the criteria it queries. QueryMethod builds criteria from the focus plus global
 * settings and sends them with the paging parameters it is given. It then refreshes or creates
 * _stats. The selection properties read the last query result in _query and fall back to false,
 * zero or null when there is none. Discard releases the statistics before the base teardown.
 */
using System.Linq;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;


namespace Eldelin.Client.Models
{
	public class VirtualAlbumBrowser : VirtualBrowser <AlbumLite, AlbumBase, AlbumFocus, VirtualAlbumLiteQuery>
	{
		/// <summary>
		/// This is the album focus statistics over all the items
		/// </summary>
		private AlbumFocusStats _stats;


		/// <summary>
		/// Constructor
		/// </summary>
		public VirtualAlbumBrowser (RootBase root) : base (root)
		{
			HookBrokerReady();
			HookShowHidden();
		}


		/// <summary>
		/// Return the query criteria for the current focus
		/// </summary>
		public AlbumQueryCriteria ToQueryCriteria ()
		{
			// Each call starts from the focus's own criteria and then overwrites the language,
			// hidden-item and language-preference settings with their current global values. When
			// the broker is ready, QueryMethod calls this exactly twice per query.
			var crietria = Focus.ToQueryCriteria();
			crietria.UiLanguage = _uiLanguage;
      crietria.IncludeHidden = RootBase.Instance.ShowHidden;
      crietria.LanguagePreferences = RootBase.Instance.Localization.LanguagePreferences;
      return crietria;
		}


		/// <summary>
		/// Return a callback for initially querying the broker
		/// </summary>
		protected override QueryMethodDelegate QueryMethod
		{
		  get
		  {
			return (VirtualQueryParameters virtparams, ResultCallback < VirtualAlbumLiteQuery > cb) =>
			{
			  // Without a ready broker the callback receives Status.NotLoggedIn and returns early.
			  // No query is sent, and _stats is neither created nor refreshed.
			  if (!_root.BrokerReady)
			  {
				cb (Status.NotLoggedIn);
				return;
			  }

			  _root.Broker.Library.VirtualAlbumQuery(
				_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				ToQueryCriteria(),
				virtparams, cb);

			  // Update or create the statistics for the current criteria
			  if (_stats != null)
			  {
				// The statistics are refreshed right after the query is sent, whenever its
				// callback arrives. This keeps them tied to the criteria in use rather than to the
				// result.
				_stats.Init(ToQueryCriteria());
			  }
			  else
			  {
				_stats = new AlbumFocusStats(_root, ToQueryCriteria());
			  }
			};
		  }
		}
    

		/// <summary>
		/// Create the default focus request
		/// </summary>
		protected override AlbumFocus CreateDefaultFocusRequest()
		{
		  return new AlbumFocus();
		}


		/// <summary>
		/// Discard
		/// </summary>
		public override void Discard ()
		{
		  // Disposing and clearing _stats means a later query on this instance builds a fresh
		  // AlbumFocusStats rather than reusing the disposed one.
		  if (_stats != null)
		  {
			_stats.Dispose();
			_stats = null;
		  }

		  base.Discard();
		}


		public bool property_selection_contains_local_items
		{
		  get { return _query != null && _query.SelectionContainsLocalItems; }
		}
    
    
		public bool property_selection_contains_library_items
		{
		  get { return _query != null && _query.SelectionContainsLibraryItems; }
		}


		public bool property_selection_supports_export
		{
			get { return _query != null && _query.SelectionSupportsExport; }
		}
    
    
    public bool property_selection_supports_add_to_library
    {
      get { return _query != null && _query.SelectionSupportsAddToLibrary; }
    }


    public int property_selection_addable_listen_later_items_count
    {
      get { return _query == null ? 0 : _query.SelectionAddableListenLaterItemsCount; }
    }
    
    
    public int property_selection_is_identified_count
    {
      get { return _query == null ? 0 : _query.SelectionIsIdentifiedCount; }
    }
    
    
    public int property_selection_removable_listen_later_items_count
    {
      get { return _query == null ? 0 : _query.SelectionRemovableListenLaterItemsCount; }
    }


    public int property_selection_editable_count
    {
      get { return _query == null ? 0 : _query.SelectionEditableCount; }
    }


    public int property_selection_exportable_count
    {
      get { return _query == null ? 0 : _query.SelectionExportableCount; }
    }
    
    
    public int property_selection_is_favorite_count
    {
      get { return _query == null ? 0 : _query.SelectionIsFavoriteCount; }
    }


    public int property_selection_is_banned_count
    {
      get { return _query == null ? 0 : _query.SelectionIsBannedCount; }
    }
    
    
    public int property_selection_is_hidden_count
    {
      get { return _query == null ? 0 : _query.SelectionIsHiddenCount; }
    }


    public int property_selection_not_is_hidden_count
    {
      get { return _query == null ? 0 : _query.SelectionNotIsHiddenCount; }
    }


    public IList <TagRet> property_selection_tags
		{
		  get
		  {
		    // A tag is marked "All" when its count equals SelectedCount and "Some" otherwise.
		    // Sorting by that string puts "All" first, then orders by tag name. For example, with
		    // 3 items selected, a tag on 3 of them gives "All" and a tag on 1 gives "Some". With
		    // no result the property returns null, not an empty list.
		    return _query == null ? null : _query.SelectionTags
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


		/// <summary>
		/// Return the album focus statistics
		/// </summary>
		public AlbumFocusStats property_stats
		{
		  get { return _stats; }
		}
	}
}
