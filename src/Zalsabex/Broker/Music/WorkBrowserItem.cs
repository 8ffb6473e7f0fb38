/*
 * Wraps one browser row that comes from the browse service, the local library, or both, and fixes
 * its sort key when it is created. A library work is preferred over metadata as the shown value,
 * and the sort key callback sees the item once both sources are set.
 */
using System;
using Base;
using Zalsabex;
using PribeNia;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Kv;
using Zalsabex.ServiceProxies;
using Zalsabex.ServiceProxies.BrowseService;
using WorkBrowserItem_ = Zalsabex.ServiceProxies.BrowseService.WorkBrowserItem;
namespace Zalsabex.Broker.Music
{
	public class WorkBrowserItem : BrowserItemBase<WorkBrowserItem, WorkLite>,
	  Api.WorkBrowserItem
	{
		internal LibraryWork? LibraryWork;

		internal WorkBrowserItem_? BrowseItem;

		internal WorkLite _worklite;

		private readonly string _sortkey;

		public WorkBrowserItem(WorkBrowserItem_ browseitem, Func<WorkBrowserItem, string> cb_sortkey) : this(browseitem, (LibraryWork)null, (WorkLite)null, cb_sortkey)
		{
		}

		public WorkBrowserItem(LibraryWork librarywork, Func<WorkBrowserItem, string> cb_sortkey) : this((WorkBrowserItem_)null, librarywork, (WorkLite)null, cb_sortkey)
		{
		}

		/// <summary>
		/// At least one of browseitem and librarywork must be given. If librarywork is null and
		/// mdwork is null, _item is left unset.
		/// </summary>
		public WorkBrowserItem(WorkBrowserItem_ browseitem, LibraryWork? librarywork, WorkLite? mdwork, Func<WorkBrowserItem, string> cb_sortkey)
		{
			LibraryWork = librarywork;
			BrowseItem = browseitem;
			if ((librarywork == null) && (browseitem == null))
				throw new InvalidOperationException("must have library work or browse item");
			if (librarywork != null)
				_item = (_worklite = LibraryWork);
			else if (mdwork != null)
				_item = (_worklite = mdwork);
			// This runs last because the ordering functions read BrowseItem and LibraryWork, which
			// must already be assigned.
			_sortkey = cb_sortkey(this);
		}

		/// <summary>
		/// The id is built from BrowseItem.workId.
		/// </summary>
		protected override Sooid ItemId => new(BrowseItem.workId);

		protected override WorkLite LibraryItem => LibraryWork;

		public string SortKey => _sortkey;

		public WorkLite Work => Value;
	}
}
