using System.Linq;
using System.Collections.Generic;
using Base;
using Zalsabex.Broker.Api;


namespace Eldelin.Client.Models
{
	public class VirtualWorkBrowser : VirtualBrowser <WorkLite, WorkBase, WorkFocus, VirtualWorkLiteQuery>
	{
		/// <summary>
		/// This is the work focus statistics over all the items
		/// </summary>
		private WorkFocusStats _stats;


		/// <summary>
		/// Constructor
		/// </summary>
		public VirtualWorkBrowser ( RootBase root ) : base( root )
		{
			HookBrokerReady();
			HookShowHidden();
		}


		/// <summary>
		/// Return the query criteria for the current focus
		/// </summary>
		public WorkQueryCriteria ToQueryCriteria()
		{
			var crietria = Focus.ToQueryCriteria();
			crietria.UiLanguage = _uiLanguage;
      // Hidden works are included only when the root instance shows hidden items.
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
			return ( VirtualQueryParameters virtparams, ResultCallback <VirtualWorkLiteQuery> cb ) =>
			{
			  if ( !_root.BrokerReady )
			  {
				cb( Status.NotLoggedIn );
				return;
			  }

			  _root.Broker.Library.VirtualWorkQuery(
				_root.Broker.Accounts.Account.GetCurrentProfile().ProfileId,
				ToQueryCriteria(),
				virtparams, cb );

			  // Update or create the statistics for the current criteria
			  if ( _stats != null )
			  {
				// The statistics object is reused for new criteria and only created on the first
				// query.
				_stats.Init( ToQueryCriteria() );
			  }
			  else
			  {
				_stats = new WorkFocusStats( _root, ToQueryCriteria() );
			  }
			};
		  }
		}


		/// <summary>
		/// Create the default focus request
		/// </summary>
		protected override WorkFocus CreateDefaultFocusRequest()
		{
		  return new WorkFocus();
		}


		/// <summary>
		/// Discard
		/// </summary>
		public override void Discard()
		{
		  if ( _stats != null )
		  {
			_stats.Dispose();
			_stats = null;
		  }

		  // The statistics are disposed before the base discard, and the field is cleared so a
		  // later query creates a fresh object.
		  base.Discard();
		}


		public bool property_selection_contains_library_items
		{
		  // Each selection flag is false and each count is 0 until a query exists.
		  get { return _query != null && _query.SelectionContainsLibraryItems; }
		}


		public bool property_selection_supports_export
		{
			get { return _query != null && _query.SelectionSupportsExport; }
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


    public IList <TagRet> property_selection_tags
		{
		  get
		  {
		    // Without a query this returns null, not an empty list.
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
		/// Return the work focus statistics
		/// </summary>
		public WorkFocusStats property_stats
		{
		  get { return _stats; }
		}
	}
}
