/*
 * Backs a browser over histogram rows, each pairing a work id or library work with a count. The
 * list is filled once at construction and exposed as Items. Load runs on the shared object's
 * thread and reports back on the caller's context. Once Discard has been called, later loads
 * answer Canceled instead of loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using PribeNia;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Kv;

namespace Zalsabex.Broker.Music
{
	public class WorkHistogramBrowserItem : BrowserItemBase<WorkHistogramBrowserItem, WorkLite>, HistogramBrowserItem<WorkLite>
	{
		public string? WorkId { get; set; }

		public LibraryWork? LibraryWork { get; set; }

		public int Count { get; internal set; }
		internal WorkLite Item { get => _item; set => _item = value; }

		/// <summary>
		/// Histogram rows have no sort key of their own.
		/// </summary>
		public string? SortKey => null;

		protected override Sooid ItemId => new(WorkId);

		protected override WorkLite LibraryItem => LibraryWork;

	}
	public class WorkHistogramBrowser : SharedObject<WorkHistogramBrowser, MediaThread>, Api.WorkHistogramBrowser
	{
		internal WorkHistogramBrowser(Library library, IEnumerable<WorkHistogramBrowserItem> items)
		{
			_library = library;
			_items.Replace(items);
		}

		public DataList<HistogramBrowserItem<WorkLite>> Items => _items;

		public void Load(int offset, int count, ResultCallback cb_result)
		{
			Post(async clientcx => {
				// Discard only sets this flag, so a load already past this check still completes.
				if (_isdead) { clientcx.Post(() => cb_result(  Status.Canceled )); return; }
				// Items are cast back to the concrete type that BrowserHelpers.Load needs.
				var items = _items.Select(x => (WorkHistogramBrowserItem)x).ToList();
				// Works are fetched through the library loader by id, with the cached metadata
				// lookup used per single id.
				var result = await BrowserHelpers.Load(offset, count, items, ids => Extensions.LoadBrowserWorks(_library, ids), id => _library.State.Metadata.GetCachedWorkLite(TinySooid.Get(id)));
				clientcx.Post(() => cb_result(result));
			});
		}

		public void Discard() => _isdead = true;

		public void OnChanged()
		{
			// A write barrier is issued before handlers run, and only after that does the event
			// fire.
			WriteBarrier();
			FireEvent(ChangedEvent, h => h(this));
		}
		public event Action<Api.WorkHistogramBrowser> Changed { add => AddHandler(ChangedEvent, value); remove => RemoveHandler(ChangedEvent, value); }
		private static readonly Event<Action<Api.WorkHistogramBrowser>> ChangedEvent = new();

		private readonly Library _library;
		private bool _isdead;
		private readonly SharedList<HistogramBrowserItem<WorkLite>> _items = new();
	}
}
