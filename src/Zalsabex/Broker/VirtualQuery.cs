/*
 * Keeps a paged, selectable view over a broker query, with a selection flag on each item and a
 * running count of selected items. A QueryView wraps the source query, and its added, removed and
 * changed events drive the counters, the page snapshots and the section list. Each client retains
 * or releases a page by number. Each retained page keeps its last slice and raises the Page event
 * when that slice differs. Public operations run inside Post and send their result back through
 * the caller context's Post.
 */
using System;

using System.Collections.Generic;
using System.Linq;

using Base;
using Zalsabex.Concurrency;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker {
public abstract class VirtualQuery<CONCRETE, API_LITE, API_BASE, THREAD> : SharedObject<CONCRETE, THREAD>, Zalsabex.Broker.Api.VirtualQuery<API_LITE, API_BASE>
	where CONCRETE:VirtualQuery<CONCRETE, API_LITE, API_BASE, THREAD> where API_LITE:API_BASE
{

	/// <summary>
	/// Supplies PageSize, which ClientPage.Refresh uses to map page numbers to item indices, and
	/// CopySelectionState, which the constructor reads.
	/// </summary>
	readonly Zalsabex.Broker.Api.VirtualQueryParameters _queryparams;
	protected Zalsabex.Broker.Api.QueryView<API_LITE,Zalsabex.Broker.Api.VirtualQueryElement<API_LITE>> _query;

	/// <summary>
	/// Retained pages keyed by page number; each entry is reference-counted by RetainPage and
	/// ReleasePage.
	/// </summary>
	readonly Dictionary<int, ClientPage> _pages = new Dictionary<int, ClientPage>();

	/// <summary>
	/// Kept in step by FastSetSelected and the element added and removed handlers, so SelectedCount
	/// never has to rescan the query.
	/// </summary>
	int _selected_count;
	/// <summary>
	/// Cached query count, compared before and after a change so that DataChanged fires only when
	/// the size differs.
	/// </summary>
	int _count;

	protected abstract API_BASE GetBaseItem(API_LITE item);

	protected override CONCRETE Copy() { return (CONCRETE)MemberwiseClone(); }

	protected virtual void OnComputeSections() { }

	/// <summary>
	/// The count is refreshed before the compute hooks run, so overrides and page refreshes see the
	/// new size. Changed fires on every query change, and DataChanged only when the count moved.
	/// </summary>
	protected virtual void OnQueryChanged() {
		WriteBarrier(false);

		var oldcount = _count;
		_count = _query.Count;

		OnComputeSections();
		OnComputeQuery();
		OnComputeSelection();

		if(_count != oldcount) {
			OnDataChanged();
		}

		OnChanged();
	}

	/// <summary>
	/// Re-slices every retained page; each page raises Page only if its contents actually differ.
	/// </summary>
	protected virtual void OnComputeQuery() { 
		foreach(var page in _pages.Values) {
			page.Refresh();
		}
	}

	protected virtual void OnComputeSelection() { }

	protected IEnumerable<API_LITE> Items { get { foreach(var x  in _query) yield return x.Data; } }
	protected IEnumerable<API_LITE> SelectedItems { get { foreach(var x  in _query.GetResolvedItems()) if(x.IsSelected) yield return x.Data; } }
	protected IEnumerable<API_LITE> SelectedItemsUnordered { get { foreach(var x  in _query.GetResolvedItemsUnordered()) if(x.IsSelected) yield return x.Data; } }

	public DataList<Zalsabex.Broker.Api.VirtualQuerySection> Sections { get; protected set; } = EmptyDataList<Zalsabex.Broker.Api.VirtualQuerySection>.Instance;


	/// <summary>
	/// When CopySelectionState is another instance of this class, its query view is passed in so
	/// the elements are carried over. Those elements are then re-parented to this instance and
	/// counted, so that later FastSetSelected calls update this instance's selected count.
	/// </summary>
	public VirtualQuery(Zalsabex.Broker.Api.Query<API_LITE> query, Zalsabex.Broker.Api.VirtualQueryParameters queryparams) {
		var copy = queryparams.CopySelectionState as VirtualQuery<CONCRETE, API_LITE, API_BASE, THREAD>;
		var copyquery = copy == null ? null : copy._query;

		_query = new QueryView<API_LITE, Zalsabex.Broker.Api.VirtualQueryElement<API_LITE>>(
			query, CreateElement, copyquery);
		_queryparams = queryparams;
		_count = _query.Count;
		if(copyquery != null) {
			foreach(Element x in _query) { if(x.IsSelected) _selected_count++; x._parent = this; }
		}
		_query.ElementAdded += (_, element) => { OnQueryElementAdded(element); };
		_query.ElementRemoved += (_, element) => { OnQueryElementRemoved(element); };
		_query.Changed += _ => { OnQueryChanged(); };
	}

	/// <summary>
	/// The first retain creates the page with RefCount 1 and pushes its first slice at once through
	/// Page. Later retains only bump the count. The result is always Success.
	/// </summary>
	public void RetainPage(int pagen, ResultCallback cb_result) {
		Post((clientcx) => {
			ClientPage cpage;
			if(!_pages.TryGetValue(pagen, out cpage)) {
				_pages[pagen] = cpage = new ClientPage(this, pagen);
				cpage.Refresh();
			} else {
				cpage.RefCount++;
			}

			clientcx.Post(() => { cb_result(Status.Success); });
		});
	}

	/// <summary>
	/// Releasing an unknown page reports NotFound. The page is dropped when its count reaches zero,
	/// so two retains need two releases.
	/// </summary>
	public void ReleasePage(int pagen, ResultCallback cb_result) {
		Post((clientcx) => {
			ClientPage cpage;
			if(!_pages.TryGetValue(pagen, out cpage)) {
				clientcx.Post(() => { cb_result(Status.NotFound); });
				return;
			}
			if(--cpage.RefCount == 0) _pages.Remove(pagen);
			clientcx.Post(() => { cb_result(Status.Success); });
		});
	}

	public int Count { get { return Read((self) => self._count); } }
	public int SelectedCount { get { return Read((self) => self._selected_count); } }

	protected Zalsabex.Broker.Api.VirtualQueryElement<API_LITE> CreateElement(API_LITE data) {
		return new Element(this, data);
	}

	/// <summary>
	/// The query is disposed at once, while the view release and the clearing of pages and the
	/// range anchor happen later in the posted step.
	/// </summary>
	public void Dispose() {
		_query.Dispose();
		Post(() => {
			_query.ReleaseView();
			_pages.Clear();
			_lastselectedelement = null;
		});
	}

	public void ReleaseAllForOwner(object owner) {
		_query.ReleaseAllForOwner(owner);
	}

	/// <summary>
	/// Keeps _selected_count right when an element that is already selected enters the query, for
	/// example one carried over from a copied selection.
	/// </summary>
	protected virtual void OnQueryElementAdded(Zalsabex.Broker.Api.VirtualQueryElement<API_LITE> api_e) {
		WriteBarrier(false);
		var e = (Element)api_e;
		if(e.IsSelected) _selected_count++;
	}

	protected virtual void OnQueryElementRemoved(Zalsabex.Broker.Api.VirtualQueryElement<API_LITE> api_e) {
		WriteBarrier(false);
		var e = (Element)api_e;
		if(e.IsSelected) _selected_count--;
	}

	public void SelectAll(ResultCallback cb_result) { _SetAllSelected(true, cb_result); }
	public void SelectNone(ResultCallback cb_result) { _SetAllSelected(false, cb_result); }

	public virtual bool CanSelect(API_LITE item) { return true; }

	/// <summary>
	/// CanSelect is checked first, so FastSetSelected is never called for items it rejects. The
	/// hooks and Changed fire only if at least one flag flipped. The range anchor is always cleared
	/// afterwards.
	/// </summary>
	private void _SetAllSelected(bool val, ResultCallback cb_result) {
		Post((clientcx) => {
			WriteBarrier(false);
			bool changed = false;
			for(int i = 0; i < _query.Count; i++) {
				changed |= CanSelect(((Element)_query[i]).Data) && ((Element)_query[i]).FastSetSelected(val);
			}
			if(changed) { OnComputeSelection(); OnChanged(); }
			_lastselectedelement = null;
			clientcx.Post(() => { cb_result(Status.Success); });
		});
	}

	/// <summary>
	/// Sets both end elements and everything between them, in query order and whichever end comes
	/// first. For example, with A,B,C,D and ends B and D: B opens the range and is set, C is set, D
	/// is set and closes it, and A is untouched. A null e1 falls back to e2, which makes a
	/// one-element range that returns at once. If neither end is in the query, nothing changes.
	/// </summary>
	private void _SelectRange(Element e1, Element e2, bool val) {
		if(e1 == null) e1 = e2;
		bool inbetween = false;
		foreach(Element e in _query) {
			if(inbetween) e.FastSetSelected(val);
			if(!inbetween && (e == e1 || e == e2)) { inbetween = true; }
			else if(inbetween && (e == e1 || e == e2)) { inbetween = false; }
			if(inbetween) { e.FastSetSelected(val); if(e1 == e2) return; }
		}
	}

	public void SelectRange(Zalsabex.Broker.Api.VirtualQueryElement<API_LITE> api_e1, Zalsabex.Broker.Api.VirtualQueryElement<API_LITE> api_e2, bool val, ResultCallback cb_result) {
		Post((clientcx) => {
			WriteBarrier(false);
			var e1 = (Element)api_e1;
			var e2 = (Element)api_e2;
			_SelectRange(e1, e2, val);
			OnComputeSelection(); OnChanged();
			clientcx.Post(() => { cb_result(Status.Success); });
		});
	}

	/// <summary>
	/// Anchor for shift-style range toggles; it is set by SelectToggle and cleared by SelectAll,
	/// SelectNone and Dispose.
	/// </summary>
	Element _lastselectedelement; 

	/// <summary>
	/// A range toggle applies the opposite of the clicked element's current state to the whole span
	/// from the anchor. The clicked element then becomes the new anchor.
	/// </summary>
	public void SelectToggle(Zalsabex.Broker.Api.VirtualQueryElement<API_LITE> api_e, bool isrange, ResultCallback cb_result) {
		Post((clientcx) => {
			WriteBarrier(false);
			var e = (Element)api_e;
			if(isrange) {
				_SelectRange(_lastselectedelement, e, !e.IsSelected);
			} else {
				e.FastSetSelected(!e.IsSelected);
			}
			_lastselectedelement = e;
			OnComputeSelection(); OnChanged();
			clientcx.Post(() => { cb_result(Status.Success); });
		});
	}

	/// <summary>
	/// Builds the list in query order and maps each selected item through GetBaseItem before
	/// handing it back.
	/// </summary>
	public void GetSelected(ResultCallback<IList<API_BASE>> cb_result) {
		Post((clientcx) => {
			var ret = new List<API_BASE>();
			foreach(Zalsabex.Broker.Api.VirtualQueryElement<API_LITE> e in _query) {
				if(e.IsSelected) ret.Add(GetBaseItem(e.Data));
			}
			clientcx.Post(() => { cb_result(ret); });
		});
	}

	/// <summary>
	/// Not wrapped in Post, so callers must already be inside a posted step, as Select is.
	/// </summary>
	protected void SelectInternal(IEnumerable<Zalsabex.Broker.Api.VirtualQueryElement<API_LITE>> elements) {
		WriteBarrier(false);
		foreach(var ie in elements) {
			var e = (Element)ie;
			e.FastSetSelected(true);
		}
		OnComputeSelection(); OnChanged();
	}

	public void Select(IEnumerable<Zalsabex.Broker.Api.VirtualQueryElement<API_LITE>> elements, ResultCallback cb_result) {
		Post((clientcx) => {
			SelectInternal(elements);
			clientcx.Post(() => { cb_result(Status.Success); });
		});
	}

	public void Deselect(IEnumerable<Zalsabex.Broker.Api.VirtualQueryElement<API_LITE>> elements, ResultCallback cb_result) {
		Post((clientcx) => {
			WriteBarrier(false);
			foreach(var ie in elements) {
				var e = (Element)ie;
				e.FastSetSelected(false);
			}
			OnComputeSelection(); OnChanged();
			clientcx.Post(() => { cb_result(Status.Success); });
		});
	}

	public void NumericIndexOf(int value, ResultCallback<int> index) {
		_query.NumericIndexOf(value, index);
	}

	public void AlphaIndexOf(string value, AlphaIndexOfMode mode, ResultCallback<int> index) {
		_query.AlphaIndexOf(value, mode, index);
	}

	public void AlphaNavIndexOf(IList<IList<char>> prefix, ResultCallback<int> index) {
		_query.AlphaNavIndexOf(prefix, index);
	}

	public void AlphaNavNextChars(IList<IList<char>> prefix, ResultCallback<IList<HistogramItem<char>>> chars) {
		_query.AlphaNavNextChars(prefix, chars);
	}

	/// <summary>
	/// Groups runs of adjacent items that share the same key, so the keys A,A,B,A give three
	/// sections with counts 2, 1 and 1. The short label comes from the last item of each run. Flush
	/// skips empty runs, so an empty query yields no sections.
	/// </summary>
	protected DataList<Zalsabex.Broker.Api.VirtualQuerySection> BuildSections(Func<API_LITE, string> cb_key, Func<string, string> cb_shortener) {
		string lastkey = null;
		string lastkeyshort = null;
		int count = 0;
		List<Zalsabex.Broker.Api.VirtualQuerySection> ret = new List<Zalsabex.Broker.Api.VirtualQuerySection>();

		void Flush() {
			if(count == 0) return;
			ret.Add(new Zalsabex.Broker.Api.VirtualQuerySection() { Label = lastkey, ShortLabel = lastkeyshort, ItemCount = count });
			count = 0;
		}

		foreach(var x in _query) {
			var key = cb_key(x.Data);
			var keyshort = cb_shortener(key);
			if(key != lastkey) Flush();
			count++;
			lastkey = key;
			lastkeyshort = keyshort;
		}
		Flush();
		return ret.ToDataList();
	}

	// event stuff

	static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.VirtualQuery<API_LITE, API_BASE>,int,IList<Zalsabex.Broker.Api.VirtualQueryElement<API_LITE>>>> PageEvent = new Concurrency.Event<Action<Zalsabex.Broker.Api.VirtualQuery<API_LITE, API_BASE>, int, IList<Zalsabex.Broker.Api.VirtualQueryElement<API_LITE>>>>();
	/// <summary>
	/// Static, so one Event object serves all instances of this closed generic type; FireEvent and
	/// AddHandler get the instance from the base class.
	/// </summary>
	static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.VirtualQuery<API_LITE, API_BASE>>> DataChangedEvent = new Concurrency.Event<Action<Zalsabex.Broker.Api.VirtualQuery<API_LITE, API_BASE>>>();

	private void OnPage(int pagen, IList<Zalsabex.Broker.Api.VirtualQueryElement<API_LITE>> items) {
		FireEvent(PageEvent, h => h(this, pagen, items));
	}

	public event Action<Zalsabex.Broker.Api.VirtualQuery<API_LITE, API_BASE>, int, IList<Zalsabex.Broker.Api.VirtualQueryElement<API_LITE>>> Page {
		add { AddHandler(PageEvent, value); }
		remove { RemoveHandler(PageEvent, value); }
	}

	private void OnDataChanged() {
		FireEvent(DataChangedEvent, h => h(this));
	}

	event Action<Zalsabex.Broker.Api.VirtualQuery<API_LITE, API_BASE>> Broker.Api.VirtualQuery<API_LITE, API_BASE>.DataChanged {
		add { AddHandler(DataChangedEvent, value); }
		remove { RemoveHandler(DataChangedEvent, value); }
	}

	static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.VirtualQuery<API_LITE, API_BASE>>> ChangedEvent = new Concurrency.Event<Action<Zalsabex.Broker.Api.VirtualQuery<API_LITE, API_BASE>>>();

	private void OnChanged() {
		FireEvent(ChangedEvent, h => h(this));
	}

	event Action<Zalsabex.Broker.Api.VirtualQuery<API_LITE, API_BASE>> Zalsabex.Broker.Api.VirtualQuery<API_LITE, API_BASE>.Changed {
		add { AddHandler(ChangedEvent, value); }
		remove { RemoveHandler(ChangedEvent, value); }
	}

	/// <summary>
	/// Snapshot of one page's slice of the query, used to detect when that slice changes.
	/// </summary>
	class ClientPage {

		public int RefCount = 1;

		VirtualQuery<CONCRETE, API_LITE, API_BASE, THREAD> _parent;
		int _pagen;
		List<Zalsabex.Broker.Api.VirtualQueryElement<API_LITE>> _last = new List<Zalsabex.Broker.Api.VirtualQueryElement<API_LITE>>();

		public ClientPage(VirtualQuery<CONCRETE, API_LITE, API_BASE, THREAD> parent, int pagen) {
			_parent = parent;
			_pagen = pagen;
		}

		/// <summary>
		/// The slice covers indices from pagen*PageSize up to PageSize items, cut off at the query
		/// count. With PageSize 20, page 2 covers indices 40 to 59, and if the query holds 45 items
		/// only five entries stay and the rest are trimmed. Elements are compared by reference. The
		/// array that is sent is a copy, so handlers never hold _last itself.
		/// </summary>
		public void Refresh(bool force = false) {
			// A released page may still be refreshed by a pending step; zero references means
			// there is no one to notify.
			if(RefCount == 0) return;
			var changed = force;
			var pagesize = _parent._queryparams.PageSize;
			var start = _pagen * pagesize;
			var j = 0;
			for(var i = start; i < start + pagesize; i++) {
				if(i >= _parent._query.Count) break;
				Zalsabex.Broker.Api.VirtualQueryElement<API_LITE> x = _parent._query[i];
				if(j == _last.Count) { 
					_last.Add(x);
					changed = true;
				} else {
					if(_last[j] != x) {
						_last[j] = x;
						changed = true;
					}
				}
				j++;
			}
			if(j < _last.Count) {
				_last.RemoveRange(j, _last.Count - j);
				changed = true;
			}
			if(changed) _parent.OnPage(_pagen, _last.Select(x => x).ToArray());
		}
	}

	/// <summary>
	/// Holds one item's selection flag; the parent link is changed when a selection state is copied
	/// into a new query.
	/// </summary>
	public class Element : SharedObject<Element, MediaThread>, Zalsabex.Broker.Api.VirtualQueryElement<API_LITE>
	{
		internal VirtualQuery<CONCRETE, API_LITE, API_BASE, THREAD> _parent;

		private readonly API_LITE _data;
		public API_LITE Data { get { return _data; } }

		private bool _isselected;
		public bool IsSelected { get { return Read((self) => self._isselected); } }

		protected override Element Copy() { return (Element)MemberwiseClone(); }

		public Element(VirtualQuery<CONCRETE, API_LITE, API_BASE, THREAD> parent, API_LITE data) {
			_parent = parent;
			_data = data;
		}

		/// <summary>
		/// Returns true only on a real change, which callers use to decide whether to run the
		/// selection hooks. It adjusts the parent's selected count by one in the same step.
		/// </summary>
		internal bool FastSetSelected(bool value) {
			if(_isselected != value) {
				WriteBarrier(false);
				_isselected = value;
				_parent._selected_count += value ? 1 : -1;
				OnChanged();
				return true;
			}
			return false;
		}

		static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.VirtualQueryElement<API_LITE>>> ChangedEvent = new Concurrency.Event<Action<Zalsabex.Broker.Api.VirtualQueryElement<API_LITE>>>();

		public void OnChanged() {
			FireEvent(ChangedEvent, h => h(this));
		}

		public event Action<Zalsabex.Broker.Api.VirtualQueryElement<API_LITE>> Changed {
			add { AddHandler(ChangedEvent, value); }
			remove { RemoveHandler(ChangedEvent, value); }
		}
	}
}
}
