/*
 * Defines list models that sit between a broker query and a list view and track which rows are
 * selected. Browser runs the query given by QueryMethod and wraps a successful result in a view
 * whose elements come from CreateElement. It passes the view's added, removed and changed events
 * on through its own selected count, Changed and ListChanged. Every Refresh and DropQuery bumps a
 * sequence number, so callbacks and view events from an older query return early. Jump and
 * alphabet-navigation requests use their own counters the same way. The two-parameter Browser
 * supplies a default Element that keeps the owning browser's selected count in step with its own
 * flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
	public class HistogramItem
	{
		public int Index { get; set; }
		public object Value { get; set; }
		public int LibraryCount { get; set; }
		public int FocusCount { get; set; }
		public bool IsPriority { get; set; }
	}

/// <summary>
/// Non-generic contract for list models, so callers can drive any Browser without knowing its data,
/// focus or element types.
/// </summary>
public abstract class BrowserBase
{
	public abstract class ElementBase
	{
		/// <summary>
		/// Shared by every element type and incremented at each construction, so ids are distinct
		/// and follow creation order.
		/// </summary>
		static int __id;
		public int id = __id++;
		public abstract object ObjectData { get; }
		/// <summary>
		/// Changes the flag and reports whether it actually changed; Element's version leaves out
		/// the browser-wide Changed event so a caller can raise one event for a whole batch.
		/// </summary>
		public abstract bool FastSetSelected (bool value);
		public abstract bool IsSelected { get; set; }
		public abstract event Action<ElementBase> Changed;
	}

	public abstract int         Count         { get; }
	public abstract int         SelectedCount { get; }
	public abstract bool        Loading       { get; }
	public abstract Status      Error         { get; }
	public abstract bool        AllSelected   { get; set; }
	public abstract bool        IsCustom      { get; protected set; }
	public abstract void        Discard            ();
	public abstract void        Refresh            ();
	public abstract void        SelectRange        (ElementBase e1, ElementBase e2, bool select);
	public abstract void        SelectToggle       (ElementBase e,  bool isrange);
	public abstract void        JumpTo             (IJumpTo list, string s, Action<int> cb);
	public abstract void        AlphaNavGetList    (string s, Action<AlphaNavResponse> cb);
	public abstract void        AlphaNavJumpTo     (string s, Action<int> cb);
}

public class AlphaNavPrefix
{
    /// <summary>
    /// Each entry is one character position and holds the characters accepted at that position.
    /// </summary>
    public IList<IList<char>> Prefix;
    public AlphaNavPrefix (IList<IList<char>> prefix)
    {
        this.Prefix = prefix;
    }
    /// <summary>
    /// Gives one single-character set per character of the lowercased string, so "Ab" becomes
    /// [['a'],['b']]; null or empty gives an empty prefix.
    /// </summary>
    public AlphaNavPrefix (string prefix)
    {
        this.Prefix = new List<IList<char>>();
        if (!String.IsNullOrEmpty(prefix)) {
            var prefLower = prefix.ToLower();
            for (int i=0; i<prefLower.Length; i++) {
                this.Prefix.Add (new List<char>{ prefLower[i] });
            }
        }
    }
}

public class AlphaNavNode
{
    public string Name { get; set; }
}

public class AlphaNavResponse
{
    public IList<IList<char>> _prefix;
    IList<HistogramItem<char>> _chars;

    public AlphaNavResponse (AlphaNavPrefix prefix, IList<HistogramItem<char>> chars)
    {
        // ToList copies the outer list, so later changes to the caller's prefix list don't reach
        // this response; a null prefix becomes an empty list.
        this._prefix = prefix == null ? new List<IList<char>>() : prefix.Prefix.ToList();
        this._chars = chars;
    }
    /// <summary>
    /// Builds a new node list on every read, with one node per histogram entry named by that
    /// entry's character.
    /// </summary>
    public List<AlphaNavNode> Items { get { return this._chars.Select ((x) => {
                this._prefix.ToList().Add (new List<char>{ x.Value });
                return new AlphaNavNode {
                    Name = x.Value.ToString()
                };
            }).ToList(); } }
}


/// <summary>
/// DATATYPE is the broker item, ELEMENTTYPE wraps one item with selection state, and
/// FOCUSREQUESTTYPE is the focus request whose change triggers a refresh.
/// </summary>
public abstract class Browser< DATATYPE, FOCUSREQUESTTYPE, ELEMENTTYPE > : BrowserBase, IDataSource, IEnumerable< ELEMENTTYPE >
	where DATATYPE         : class
	where FOCUSREQUESTTYPE : class
	where ELEMENTTYPE      : BrowserBase.ElementBase
{
	/// <summary>
	/// Reads 0 before the first list arrives and after DropQuery, because _list is null then.
	/// </summary>
	public override int    Count         { get { return _list == null ? 0 : _list.Count; } }
	public override int    SelectedCount { get { return _selected_count;                 } }
	public override bool   Loading       { get { return _loading;                        } }
	public override Status Error         { get { return _error;                          } }

	/* REFERENCES */
		public IList<ELEMENTTYPE>	constmethod_get_selected_elements		()	{ return new List<ELEMENTTYPE> (SelectedElements);	}
		/// <summary>
		/// The items are copied into a new list before the callback runs, so later selection
		/// changes don't alter what the callback received.
		/// </summary>
		public void method_get_selected_items (Action<IList<DATATYPE>> cb) { cb (new List<DATATYPE> (SelectedItems)); }
		public IList<DATATYPE> constmethod_get_all_items () { return new List<DATATYPE> (AllItems); }
		public IList<DATATYPE>	property_items		{ get { return new List<DATATYPE> (AllItems);	} }

	/* FOCUS */
		public  FOCUSREQUESTTYPE Focus          { get { return _focus ?? (_focus = CreateDefaultFocusRequest()); } 
												  // The getter creates the default request lazily. The
												  // setter re-queries only when a different reference
												  // is assigned: OnFocusChanged runs first, then
												  // Refresh.
												  set { if (_focus != value) { _focus = value; OnFocusChanged (); Refresh (); } } }
		/// <summary>
		/// A value that is not a FOCUSREQUESTTYPE makes the cast throw; null passes through.
		/// </summary>
		public  object property_focus          { get { return this.Focus; } set { this.Focus = (FOCUSREQUESTTYPE) value; } }
		protected virtual void OnFocusChanged (){ }

	/// <summary>
	/// Root events are not hooked here. Subclasses call HookBrokerReady or HookShowHidden, and
	/// Discard unhooks both. The protected constructor leaves _root unset.
	/// </summary>
	public Browser    (RootBase root) { this._root = root; }
	protected Browser ()              { }
		
	protected void HookBrokerReady ()
	{
		this._root.BrokerReadyChanged += this.ev_broker_ready_changed;
	}

	/// <summary>
	/// When the broker goes away, the query and list are dropped so no stale view stays; when the
	/// broker comes back, a fresh query is started.
	/// </summary>
	void ev_broker_ready_changed ()
	{
		if (!this._root.BrokerReady) 
		{
			this.DropQuery();
		}
		else 
		{
			this.Refresh(); 
		}
	}
	
	protected void HookShowHidden ()
	{
		this._root.ShowHiddenChanged += this.ev_show_hidden_changed;
	}
	
	void ev_show_hidden_changed ()
	{
		this.Refresh();
	}
	
	public override bool IsCustom
	{
		get { return this._iscustom; }
	
		// Changed is raised only on a real change of the flag.
		protected set
		{
			if (this._iscustom != value)
			{
				this._iscustom = value;
				
				this.OnChanged();
			}
		}
	}
	
	/* PLUMBING */
		public override void Discard ()
		{
			this._root.BrokerReadyChanged -= this.ev_broker_ready_changed;
			this._root.ShowHiddenChanged  -= this.ev_show_hidden_changed;
			
			DropQuery();
		}

		/// <summary>
		/// Bumping _refreshseq first makes any pending Refresh callback, and the handlers on the
		/// old view, return early. No Changed event is raised here.
		/// </summary>
		void DropQuery ()
		{
			++_refreshseq;

			if (_query != null) _query.Dispose ();

			_query = null;
			this._list = null;
		}

		public override void Refresh ()
		{
			// Captures this refresh's number. Loading is set and announced before the query runs,
			// so listeners can show the loading state straight away.
			int seq = ++_refreshseq;
			
			_loading = true;
			
			OnChanged ();

			QueryMethod ((result) =>
			{
				// Ignores stale results. For example, after two quick Refresh calls the first
				// callback holds seq 1 while _refreshseq is 2, so it returns.
				if (seq != _refreshseq) return;
				
				_loading = false;
				
				// The previous view is disposed once the new result arrives, whether the result
				// succeeded or failed.
				if (_query != null)
				{
					_query.Dispose ();
					_query = null;
				}

				if (result.IsFailure)
				{
					_error = result.ErrorText != null ? "Error: " + result.ErrorText : "Error";
				}
				else
				{
					_error = null;
					// The new view's elements start unselected, so the count starts over with them.
					_selected_count = 0;
					// The view builds one element per item through CreateElement.
					_query = result.Value.CreateView<DATATYPE, ELEMENTTYPE> (CreateElement);
					_query.ElementAdded += (_, element) =>
					{
						if (seq != _refreshseq) return;
						OnElementAdded (element);
					
					};
					_query.ElementRemoved += (_, element) =>
					{
						if (seq != _refreshseq) return;
						OnElementRemoved (element);
					
					};
					// Apart from the CustomSort setter, _list is rebuilt only here, so after a
					// refresh it keeps its earlier contents until the new view first raises
					// Changed.
					_query.Changed += ( _ ) =>
					{
						if (seq != _refreshseq) return;
                        _ForceChangeList();
					};
				}
			});
		}
        /// <summary>
        /// Runs the current view through _TransformList and then through any custom sort in
        /// _UpdateList, and raises the list-changed notifications.
        /// </summary>
        protected void _ForceChangeList() 
        {
            bool changed;
            _UpdateList (_TransformList (_query, out changed));

            if (changed)
            {
                OnListChanged ();
            }

            OnListChanged ();
        }

	protected delegate void QueryMethodDelegate (ResultCallback<Query<DATATYPE>> cb_result);

	protected abstract QueryMethodDelegate         QueryMethod                  { get; }
	protected abstract FOCUSREQUESTTYPE            CreateDefaultFocusRequest    ();
	protected abstract ELEMENTTYPE                 CreateElement                (DATATYPE data);
	protected          RootBase                    _root;
	/// <summary>
	/// Elements after the transform and any custom sort; null before the first rebuild and after
	/// DropQuery.
	/// </summary>
	protected          IReadOnlyList<ELEMENTTYPE>  _list;
	/// <summary>
	/// Kept up to date step by step by Element and by OnElementAdded/OnElementRemoved rather than
	/// recounted.
	/// </summary>
	protected          int                         _selected_count;
	/// <summary>
	/// Anchor for range toggles; cleared by the AllSelected setter.
	/// </summary>
	protected          BrowserBase.ElementBase _lastselectedelement;
	
	
	/* IMPLEMENTATION */
	
		QueryView<DATATYPE, ELEMENTTYPE>     _query;
		bool                                 _iscustom;
		bool                                 _loading;
		/// <summary>
		/// Counters compared inside callbacks so that only the newest request of each kind gets
		/// through.
		/// </summary>
		int                                  _refreshseq;
		int                                  _jumpseq;
		FOCUSREQUESTTYPE                     _focus;
		public delegate IList<ELEMENTTYPE> SortDelegate ( IEnumerable<ELEMENTTYPE> o );
		SortDelegate _customsort;
		Status                               _error;
		
		public event DataSourceChangedDelegate Changed;
		
		public event DataSourceChangedDelegate ListChanged;
		public event DataSourceChangedDelegate Loaded;

		/// <summary>
		/// Listeners are notified in this order: Changed, then ListChanged, then Loaded.
		/// </summary>
		protected virtual void OnLoaded    (                      ) {        OnListChanged (); if (  Loaded != null)   Loaded.Invoke (this); }
		protected virtual void OnListChanged                       () {        OnChanged     (); if (ListChanged != null) ListChanged.Invoke (this); }

		/// <summary>
		/// An element that arrives already selected counts toward the selection.
		/// </summary>
		protected virtual void OnElementAdded   (ELEMENTTYPE e)
		{
			if (e.IsSelected) _selected_count++;
		}

		protected virtual void OnElementRemoved (ELEMENTTYPE e)
		{
			if (e.IsSelected) _selected_count--;
		}

        long _navseq;
        long _navjumpseq;
		/// <summary>
		/// Does nothing without a view. The callback is never invoked when the input is rejected,
		/// and it receives -1 when the lookup fails.
		/// </summary>
		public override void JumpTo (IJumpTo list, string s, Action<int> cb)
        {
            if (_query == null) return;
            // Accepts digits with at most one '/', '\\' or '-', and normalises the input to
            // "YYYY/MM".
            if (list.JumpType == "date") {
                int sep = -1;
                // search for separator
                for (int i=0; i<s.Length; ++i) {
                    if (s[i] >= '0' && s[i] <= '9') continue;
                    if (s[i] == '/' || s[i] == '\\' || s[i] == '-') {
                        if (sep != -1) return; // only one sep allowed
                        sep = i;
                    } else {
                        return; // unexpected char;
                    }
                }
                if (sep == -1) {
                    // With no separator the year is padded on the right and month 01 is added, so
                    // "198" becomes "1980/01".
                    if (s.Length <= 4) {
                        while (s.Length < 4) s = s + "0";
                        s = s + "/01";
                    } else {
                        return;
                    }
                } else {
                    // Examples: "2001-3" becomes "2001/03", and "19/" becomes "1900/01", since an
                    // empty month defaults to 01.
                    var slice1 = s.Substring (0, sep);
                    var slice2 = s.Substring (sep+1);
                    if (slice1.Length > 4) return;
                    if (slice2.Length > 2) return;
                    if (slice1.Length == 0) return;
                    if (slice2.Length == 0) slice2 = "01";
                    while (slice1.Length < 4) slice1 = slice1 + "0";
                    while (slice2.Length < 2) slice2 = "0" + slice2;
                    s = slice1 + "/" + slice2;
                }
                // _jumpseq is shared by all jump types, so a newer jump of any kind cancels the
                // callback of an older one.
                long seq = ++_jumpseq;
                this._query.AlphaIndexOf(s, AlphaIndexOfMode.FirstGreaterThanOrEqual, (result) => {
                            if (seq != _jumpseq) return;
                            cb.Invoke(result.IsSuccess ? result.Value : -1);
                        });
            } else if(list.JumpType == "timelength") {
                int n_colon=0;
                for (int i=0; i<s.Length; ++i) {
                    if (s[i] >= '0' && s[i] <= '9') continue;
                    if (s[i] == ':' && n_colon==0) {
                        n_colon++;
                        continue;
                    }
                    return; // unexpected char;
                }
                if (s.Length > 6) return;
                int secs = 0;
                if (n_colon == 1) {
                    int colon = s.IndexOf (':');
                    string mins1 = s.Substring (0, colon);
                    string secs1 = s.Substring (++colon);
                    int mins, secs2;
                    if (!int.TryParse (mins1, out mins)) return;
                    if (!int.TryParse (secs1, out secs2)) return;
                    secs = mins*60 + secs2;
                } else {
                    if (!int.TryParse (s, out secs)) return;
                }
                long seq = ++_jumpseq;
                this._query.NumericIndexOf(secs, (result) => {
                            if (seq != _jumpseq) return;
                            cb.Invoke(result.IsSuccess ? result.Value : -1);
                        });
            } else if(list.JumpType == "numeric") {
                for (int i=0; i<s.Length; ++i) {
                    if (s[i] >= '0' && s[i] <= '9') continue;
                    return; // unexpected char;
                }
                if (s.Length > 6) return;
                long seq = ++_jumpseq;
                int secs;
                if (!int.TryParse (s, out secs)) return;
                this._query.NumericIndexOf(secs, (result) => {
                            if (seq != _jumpseq) return;
                            cb.Invoke(result.IsSuccess ? result.Value : -1);
                        });
            } else {
                // Any other jump type looks up the raw string and lands on the first entry that
                // compares greater than or equal to it.
                long seq = ++_jumpseq;
                this._query.AlphaIndexOf(s, AlphaIndexOfMode.FirstGreaterThanOrEqual, (result) => {
                            if (seq != _jumpseq) return;
                            cb.Invoke(result.IsSuccess ? result.Value : -1);
                        });
            }
            return;
        }

        /// <summary>
        /// The result arrives as null on failure. _navseq only cancels older list requests, not
        /// jumps.
        /// </summary>
        public override void AlphaNavGetList (string s, Action<AlphaNavResponse> cb)
        {
            if (_query == null) return;
            long seq = ++this._navseq;
            var prefix = new AlphaNavPrefix(s);
            this._query.AlphaNavNextChars (prefix.Prefix, (result => {
                            if (seq != this._navseq) return;
                            cb.Invoke(result.IsSuccess ? new AlphaNavResponse(prefix, result.Value) : null);
                        }));
        }
        public override void AlphaNavJumpTo (string s, Action<int> cb)
        {
            if (_query == null) return;
            {
                // Separate from _navseq, so a pending list request and a pending jump don't cancel
                // each other.
                long seq = ++this._navjumpseq;
                var prefix = new AlphaNavPrefix(s);
                this._query.AlphaNavIndexOf (prefix.Prefix, (result => {
                            if (seq != this._navjumpseq) return;
                            cb.Invoke(result.IsSuccess ? result.Value : -1);
                        }));
            }
        }

	/* VIEW ACCESS */
	
		public override bool         AllSelected 
		{ 
			get
			{
				// Also true when the list is empty, since both values are 0.
				return this.Count == this._selected_count;
			}
			
			// FastSetSelected skips a Changed event per element, so at most one Changed is raised
			// for the whole pass; the range anchor is cleared.
			set 
			{ 
				if (_query == null) return;

				bool changed = false;
				for (int i=0; i<_list.Count; ++i)
				{
					changed = _list [i].FastSetSelected (value) || changed;
				}
				
				if (changed) 
				{
					OnChanged ();
				}
				this._lastselectedelement = null;
			}
		}
		
		/// <summary>
		/// Walks the view's own order and includes both endpoints, whichever comes first. For
		/// A,B,C,D with e1=C and e2=A, A through C are set. If e1 equals e2, only that element is
		/// set. The order walked is _query, which can differ from _list under a custom sort.
		/// </summary>
		public override void SelectRange  (ElementBase e1, ElementBase e2, bool val)
		{
			if (_query == null) return;
			
			bool selection = false;
			foreach (var item in _query)
			{					
				if (selection)
					item.IsSelected = val;
				
				if (!selection && (item == e1 || item == e2)) { selection = true; } else
				if (selection  && (item == e1 || item == e2)) { selection = false; }

				if (selection) {
					item.IsSelected = val;
					if (e1 == e2) break;
				}
			}
			
			OnChanged();
		}

		public override void SelectToggle (ElementBase e, bool isrange)
		{
			// A range toggle applies the opposite of the clicked element's current state to the
			// whole span from the last anchor, or to the element alone when there is no anchor.
			if (isrange)
				 SelectRange  (_lastselectedelement ?? e, e, !e.IsSelected);
			else e.IsSelected = !e.IsSelected;

			// The anchor moves on every toggle, range or not.
			_lastselectedelement = e;
		}
	
	object IDataSource.this[int idx] 
	{
		get
		{
			if (_list == null) return null;
			// An index at or past the end gives null instead of throwing.
			if (_list.Count>idx) return _list[idx];	return null;
		}
	}
	
	public ELEMENTTYPE this[int idx] 
	{
		get
		{
			if (_list == null) return default;
			if (_list.Count>idx) return _list[idx];		return default;
		}
	}
	
	/* --- view access --- */ 

		public void OnChanged    () { if (Changed  != null) Changed.Invoke (this); }

		/// <summary>
		/// These sequences are lazy and reflect the selection at the time they are enumerated; the
		/// copying methods near the top take snapshots.
		/// </summary>
		public              IEnumerable< ELEMENTTYPE >  SelectedElements { get { return _list == null ? Array.Empty< ELEMENTTYPE >() : _list.Where ((ELEMENTTYPE element) => element.IsSelected); } } 
		public              IEnumerable<  DATATYPE  >  SelectedItems    { get { return _list == null ? Array.Empty<  DATATYPE  >() : _list.Where ((ELEMENTTYPE element) => element.IsSelected).Select ((ELEMENTTYPE t) => (DATATYPE) t.ObjectData); } }
		public              IEnumerable<  DATATYPE  >  AllItems         { get { return _list == null ? Array.Empty<  DATATYPE  >() : _list                           .Select ((ELEMENTTYPE t) => (DATATYPE) t.ObjectData); } }
		public              IEnumerable<  DATATYPE  >  Items            { get { return AllItems; } }

		/// <summary>
		/// Hook for subclasses; by default the view is passed through unchanged and reported as
		/// unchanged.
		/// </summary>
		protected virtual   IReadOnlyList<ELEMENTTYPE>  _TransformList  (IReadOnlyList<ELEMENTTYPE> elems, out bool changed) { changed=false; return elems;  }
		
		IEnumerator IEnumerable.GetEnumerator()
		{
			if (_list != null)
			for (int i=0; i<_list.Count; ++i)
			yield return _list [i];
		}

		IEnumerator<ELEMENTTYPE> IEnumerable<ELEMENTTYPE>.GetEnumerator()
		{
			if (_list != null)
			for (int i=0; i<_list.Count; ++i)
			yield return _list [i];
		}
		
		public SortDelegate CustomSort 
		{
			get
			{
				return this._customsort;
			}

			// Applies the new sort to the current view at once. ListChanged is raised only when
			// _TransformList reports a change, so with the default hook a sort change alone raises
			// no notification.
			set
			{
				this._customsort = value;
				var result = this._TransformList (this._query, out var changed);
                this._UpdateList (result);
				if (changed) OnListChanged ();
			}
		}
		protected virtual void _UpdateList (IReadOnlyList<ELEMENTTYPE> query) 
        {
            _list = null;

            if (query != null)
            {
                // The sort's IList result must also implement IReadOnlyList, as List<T> does, or
                // the cast throws.
                _list = CustomSort != null ? (IReadOnlyList<ELEMENTTYPE>) CustomSort (query) : query; 
            }
        }
}

public abstract class Browser< DATATYPE, FOCUSREQUESTTYPE > : Browser< DATATYPE, FOCUSREQUESTTYPE, Browser< DATATYPE, FOCUSREQUESTTYPE>.Element>
	where DATATYPE         : class
	where FOCUSREQUESTTYPE : class	
{
	public Browser (RootBase root) : base (root)     { }
	protected Browser ()         : base ()         { }

	protected override Element CreateElement (DATATYPE data)
	{
		return new Element (this, data);
	}

	/// <summary>
	/// An unknown language name is logged and falls back to the current culture; a null or empty
	/// name uses the current culture directly.
	/// </summary>
	protected static IComparer<string> GetStringComparerForLanguage(string language, bool ignoreCase = false, bool allowNumericSorting = false)
	{
		CultureInfo cultInfo;
		try {
			cultInfo = string.IsNullOrEmpty(language) ? CultureInfo.CurrentCulture : CultureInfo.GetCultureInfo(language);
		} catch (Exception e) {
			Log.WriteException($"Exception when getting CultureInfo for language \"{language}\"", e);
			cultInfo = CultureInfo.CurrentCulture;
		}
		// With numeric sorting, digit runs compare by value ("2" before "10").
		var options = (ignoreCase ? CompareOptions.IgnoreCase : CompareOptions.None) | (allowNumericSorting ? CompareOptions.NumericOrdering : CompareOptions.None);
		return Comparer<string>.Create((a, b) => string.Compare(a, b, cultInfo, options));
	}

	public class Element : ElementBase
	{
		protected readonly Browser< DATATYPE, FOCUSREQUESTTYPE > _browser;

		protected readonly  DATATYPE _data;

		public Element (Browser< DATATYPE, FOCUSREQUESTTYPE > browser, DATATYPE data)
		{
			this._browser = browser;
			this._data    = data;			
		}

		public DATATYPE Data { get { return _data; } }
		public override object ObjectData { get { return _data; } }

		/// <summary>
		/// Updates the owner's count and raises the element's own Changed, but not the browser's
		/// Changed.
		/// </summary>
		public override bool FastSetSelected (bool value)
		{
			if (_isselected != value)
			{
				_isselected = value;
				_browser._selected_count += value ? 1 : -1;
				OnChanged ();

				return true;
			}

			return false;
		}
		bool _isselected;
		public override bool  IsSelected 
		{
			get
			{
				return _isselected;
			}
			
			// On a real change it raises the element's Changed, adjusts the owner's count, and
			// then raises the browser's Changed.
			set
			{
				if (_isselected != value) 
				{
					_isselected = value;
					
					this.OnChanged ();
					
					_browser._selected_count += value ? 1 : -1;
					_browser.OnChanged();
				}
			}
		}
		
		public override event Action<ElementBase> Changed;
		
		protected void OnChanged () { if (this.Changed != null) this.Changed.Invoke (this); }
	}
}
}
