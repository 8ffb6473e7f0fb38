/*
 * Presents a broker-side query as a virtual list that a UI can bind to. Items are fetched lazily
 * in pages of 32 and cached per index as wrapper objects. The first access to an index asks the
 * query to retain its page, and the query's Page event later fills it in and refreshes that page's
 * wrappers. Refresh replaces the whole query, and Focus changes, broker readiness and show-hidden
 * changes all lead to it. Sequence counters make late callbacks from superseded refreshes, jumps
 * and alpha-nav requests be ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    public abstract class VirtualBrowser<API_LITE, API_BASE, FOCUSREQUESTTYPE, QUERYTYPE> : VirtualBrowserBase
        where API_LITE : class
        where FOCUSREQUESTTYPE : class
        where QUERYTYPE : class, VirtualQuery<API_LITE, API_BASE>
    {
        /// <summary>
        /// Items per page: index 70 maps to page 70 / 32 = 2, item 70 % 32 = 6; also passed to the
        /// query in Refresh.
        /// </summary>
        private const int PageSize = 32;
        /// <summary>
        /// Capacity of the most-recently-used page tracker that decides which retained pages get
        /// released.
        /// </summary>
        private const int PageCount = 256;

        private readonly ItemsCollection _items;

        /// <summary>
        /// Shared root, used for broker readiness, the show-hidden setting and the UI language tag.
        /// </summary>
        protected RootBase _root;
        protected string _uiLanguage;

        private Status _error;
        /// <summary>
        /// Bumped by each Refresh and by DropQuery; a query callback or event carrying an older
        /// value belongs to a superseded query and is ignored.
        /// </summary>
        private int _refreshseq;
        /// <summary>
        /// Shared by every JumpTo kind, so a newer jump of any type silences the reply to an older
        /// one.
        /// </summary>
        private int _jumpseq;
        /// <summary>
        /// Separate counters for AlphaNavGetList and AlphaNavJumpTo, so the two kinds of request do
        /// not cancel each other.
        /// </summary>
        private long _navseq;
        private long _navjumpseq;
        protected QUERYTYPE _query;
        private bool _iscustom;

        private bool _loading;
        private readonly Stopwatch _loading_sw = new();

        public VirtualBrowser(RootBase root)
        {
            _root = root;
            _uiLanguage = root.Broo.CurrentLanguage.Tag;
            _items = new ItemsCollection(this);
        }

        protected abstract QueryMethodDelegate QueryMethod { get; }

        private FOCUSREQUESTTYPE _focus;
        protected abstract FOCUSREQUESTTYPE CreateDefaultFocusRequest();

        /// <summary>
        /// Subclasses opt in to these subscriptions; Discard removes both handlers.
        /// </summary>
        protected void HookBrokerReady()
        {
            _root.BrokerReadyChanged += ev_broker_ready_changed;
        }

        /// <summary>
        /// Losing the broker throws the query and its wrappers away; regaining it builds a fresh
        /// query.
        /// </summary>
        private void ev_broker_ready_changed()
        {
            if (!_root.BrokerReady)
            {
                DropQuery();
            }
            else
            {
                Refresh();
            }
        }

        protected void HookShowHidden()
        {
            _root.ShowHiddenChanged += ev_show_hidden_changed;
        }

        private void ev_show_hidden_changed()
        {
            Refresh();
        }

        public override int Count => _query?.Count ?? 0;
        public override int SelectedCount => _query?.SelectedCount ?? 0;

        public override bool Loading => _loading;
        /// <summary>
        /// Reports 0 whenever no load is in progress, so the stopwatch value from a finished load
        /// is never shown.
        /// </summary>
        public override int LoadingTimeMs => _loading ? (int)_loading_sw.ElapsedMilliseconds : 0;

        public override Status Error => _error;

        public override IDataSource Items => _items;

        public override DataList<VirtualQuerySection> Sections => _query?.Sections;

        /// <summary>
        /// Pages currently retained or awaiting data, keyed by page number; a Page with IsLoading
        /// set means a retain request is outstanding.
        /// </summary>
        private readonly Dictionary<int, Page> _pages = [];

        private readonly PageMRU _mru = new(PageCount);

        /// <summary>
        /// Returns the cached wrapper for an index, refreshed against current page data, or creates
        /// and caches one; wrappers live until DropQuery.
        /// </summary>
        public object this[int idx] => _wrappers.TryGetValue(idx, out var wrapper) ? WrapperUpdate(wrapper) : WrapperCreate(idx);

        private VirtualQueryElementWrapperImp WrapperCreate(int idx)
        {
            return _wrappers[idx] = new VirtualQueryElementWrapperImp(this, idx);
        }

        private VirtualQueryElementWrapperImp WrapperUpdate(VirtualQueryElementWrapperImp wrapper)
        {
            wrapper.Refresh();
            return wrapper;
        }

        /// <summary>
        /// Returns the element at a flat index, or null when there is no query, the page is still
        /// loading, the index is past the page's data, or the page has just been requested. A null
        /// answer is not final: when the page arrives, the Page handler in Refresh refreshes the
        /// wrappers for that page, and they call back in here.
        /// </summary>
        public VirtualQueryElement<API_LITE> GetElement(int idx)
        {
            if (_query == null)
            {
                return null;
            }

            var pagen = idx / PageSize;
            var itemn = idx % PageSize;


            if (_pages.TryGetValue(pagen, out var page))
            {
                // Waiting for results.
                if (page.IsLoading)
                {
                    return null;
                }

                // Past the end.
                if (itemn >= page.Data.Count)
                {
                    return null;
                }

                // We have data, fetch.
                if (_mru.UsePage(pagen, out var unloadpage))
                {
                    _query.ReleasePage(unloadpage, _ => { });
                    _pages.Remove(unloadpage);
                }

                return page.Data[itemn];
            }

            // Fire off a retain request.
            page = _pages[pagen] = new Page();
            _query.RetainPage(pagen, _ => { });

            // We'll need to regenerate soon.
            return null;
        }

        /// <summary>
        /// Passes null when there is no query; if the query reports a failure, the callback is
        /// never invoked.
        /// </summary>
        public void method_get_selected_items(Action<IList<API_BASE>> cb)
        {
            if (_query == null)
            {
                cb(null);
                return;
            }

            _query.GetSelected(result =>
            {
                if (result.IsSuccess)
                {
                    cb(result.Value);
                }
            });
        }

        /// <summary>
        /// Raises Changed only when the value actually changes.
        /// </summary>
        public override bool IsCustom
        {
            get => _iscustom;
            protected set
            {
                if (_iscustom != value)
                {
                    _iscustom = value;
                    OnChanged();
                }
            }
        }

        public override void SelectRange(object e1, object e2, bool val)
        {
            AsyncSelectRange(e1, e2, val, null);
        }

        /// <summary>
        /// The arguments must be wrappers obtained from this browser's indexer; their current
        /// broker elements are handed to the query. With no query the callback still runs, so
        /// callers awaiting it are not left hanging.
        /// </summary>
        public override void AsyncSelectRange(object e1, object e2, bool val, Action cb)
        {
            if (_query == null)
            {
                cb?.Invoke();
                return;
            }

            var we1 = (VirtualQueryElementWrapperImp)e1;
            var we2 = (VirtualQueryElementWrapperImp)e2;

            _query.SelectRange((VirtualQueryElement<API_LITE>)we1.BrokerElement, (VirtualQueryElement<API_LITE>)we2.BrokerElement, val, _ => cb?.Invoke());
        }

        public override void SelectToggle(object e, bool isrange)
        {
            AsyncSelectToggle(e, isrange, null);
        }

        public override void AsyncSelectToggle(object e, bool isrange, Action cb)
        {
            if (_query == null)
            {
                cb?.Invoke();
                return;
            }

            var wel = (VirtualQueryElementWrapperImp)e;

            _query.SelectToggle((VirtualQueryElement<API_LITE>)wel.BrokerElement, isrange, _ => cb?.Invoke());
        }

        public override void SelectAll()
        {
            AsyncSelectAll(null);
        }

        public override void AsyncSelectAll(Action cb)
        {
            if (_query == null)
            {
                cb?.Invoke();
                return;
            }

            _query.SelectAll(_ => cb?.Invoke());
        }

        public override void SelectNone()
        {
            AsyncSelectNone(null);
        }

        public override void AsyncSelectNone(Action cb)
        {
            if (_query == null)
            {
                cb?.Invoke();
                return;
            }

            _query.SelectNone(_ => cb?.Invoke());
        }

        /// <summary>
        /// Unsubscribes from the root before dropping the query, so no later event can rebuild one.
        /// </summary>
        public override void Discard()
        {
            _root.BrokerReadyChanged -= ev_broker_ready_changed;
            _root.ShowHiddenChanged -= ev_show_hidden_changed;
            DropQuery();
        }

        /// <summary>
        /// Bumping the refresh counter first makes any in-flight Refresh result stale, so it is
        /// disposed on arrival instead of being installed. The wrappers are disposed to detach
        /// their element subscriptions, then forgotten.
        /// </summary>
        private void DropQuery()
        {
            _refreshseq++;
            _pages.Clear();
            _query?.Dispose();
            _query = null;

            foreach (var c in _wrappers.Values)
            {
                c.Dispose();
            }
            _wrappers.Clear();
        }

        /// <summary>
        /// Starts an asynchronous query rebuild. Loading is flagged and announced immediately, and
        /// the current query is passed as CopySelectionState. Wrappers are kept, keyed by index.
        /// </summary>
        public override void Refresh()
        {
            var seq = ++_refreshseq;

            _loading = true;
            _loading_sw.Restart();
            OnChanged();

            QueryMethod.Invoke(new VirtualQueryParameters { PageSize = PageSize, CopySelectionState = _query }, result =>
            {
                // Stale
                if (seq != _refreshseq)
                {
                    if (result.IsSuccess)
                    {
                        result.Value.Dispose();
                    }
                    return;
                }

                // The status is stored even on failure, so Error reflects the latest completed
                // refresh.
                _error = result.Status;

                // The old query is disposed only once its replacement has arrived, so Count and
                // Sections keep serving it during the load.
                if (_query != null)
                {
                    _pages.Clear();
                    _query.Dispose();
                    _query = null;
                }

                if (result.IsSuccess)
                {
                    _query = result.Value;
                    // Each handler captures this refresh's sequence number, so events from a
                    // replaced query are ignored.
                    _query.Changed += _ =>
                    {
                        // We shouldn't discard queries, but to make sure.
                        if (seq != _refreshseq)
                        {
                            return;
                        }
                        OnChanged();
                    };
                    _query.DataChanged += _ =>
                    {
                        // We shouldn't discard queries, but to make sure.
                        if (seq != _refreshseq)
                        {
                            return;
                        }
                        _items.OnChanged();
                    };
                    // Delivers a page's data. If Update reports the page as gone (null data), its
                    // entry is removed, so the next read issues a fresh retain request. Either way
                    // the wrappers covering that page are refreshed: page 2 covers indexes 64 to
                    // 95.
                    _query.Page += (_, pagen, data) =>
                    {
                        // We shouldn't discard queries, but to make sure.
                        if (seq != _refreshseq)
                        {
                            return;
                        }

                        if (_pages.TryGetValue(pagen, out var page))
                        {
                            if (page.Update(data))
                            {
                                _pages.Remove(pagen);
                            }

                            // Update the wrappers
                            for (var idx = pagen * PageSize; idx < (pagen + 1) * PageSize; idx++)
                            {
                                if (_wrappers.TryGetValue(idx, out var elem))
                                {
                                    elem.Refresh();
                                }
                            }
                        }
                        else
                        {
                            // Data for a page that is not tracked, for example one already
                            // released by the page tracker, is only logged.
                            Eldelin.Debug.WriteWarning("Unexpected page data: {0}", pagen);
                        }
                    };
                    // The item collection is announced once a new query is installed, so bound
                    // lists re-read Count and items.
                    _items.OnChanged();
                }

                // Loading is cleared and callbacks fire on success and on failure alike, but not
                // for stale results.
                _loading = false;
                _loading_sw.Stop();
                OnRefresh();
                OnLoaded();
            });
        }

        public void OnChanged()
        {
            Changed?.Invoke(this);
        }

        public event Action<VirtualBrowserBase> Changed;

        private readonly List<Action<VirtualBrowserBase>> _on_refresh_callbacks = [];

        /// <summary>
        /// Callbacks registered here run, in registration order, after every non-stale Refresh
        /// completes.
        /// </summary>
        public void method_register_on_refresh(Action<VirtualBrowserBase> cb) 
        {
            _on_refresh_callbacks.Add(cb);
        }

        public void method_unregister_on_refresh(Action<VirtualBrowserBase> cb)
        {
            _on_refresh_callbacks.Remove(cb);
        }

        protected void OnRefresh()
        {
            _on_refresh_callbacks.ForEach(cb => cb(this));
        }

        protected virtual void OnLoaded()
        {
            OnChanged();
            Loaded?.Invoke(this);
        }

        public event Action<VirtualBrowserBase> Loaded;

        /// <summary>
        /// Interprets the typed text according to the list's JumpType and asks the query for a
        /// matching index. The callback gets -1 when the query fails. Input that does not parse
        /// returns without calling the callback at all, and nothing happens when there is no query.
        /// </summary>
        public override void JumpTo(IJumpTo list, string s, Action<int> cb)
        {
            if (_query == null)
            {
                return;
            }

            // Accepts a year with an optional month, separated by at most one of '/', '\\' or '-',
            // and normalizes it to "YYYY/MM" before searching for the first entry greater than or
            // equal to it.
            if (list.JumpType == "date")
            {
                var slashidx = -1;

                for (var idx = 0; idx < s.Length; idx++)
                {
                    if (!char.IsAsciiDigit(s[idx]))
                    {
                        if (s[idx] is '/' or '\\' or '-')
                        {
                            if (slashidx != -1)
                            {
                                return;
                            }
                            slashidx = idx;
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                // A bare year is padded on the right to four digits and given month 01: "19"
                // becomes "1900/01".
                if (slashidx == -1)
                {
                    if (s.Length > 4)
                    {
                        return;
                    }
                    while (s.Length < 4)
                    {
                        s += "0";
                    }
                    s += "/01";
                }
                else
                {
                    // Here the year is padded on the right and the month on the left: "2021-3"
                    // becomes "2021/03", and "21/" becomes "2100/01". An empty year is rejected.
                    var year = s[..slashidx];
                    var month = s[(slashidx + 1)..];

                    if (year.Length > 4)
                    {
                        return;
                    }

                    if (month.Length > 2)
                    {
                        return;
                    }

                    if (year.Length == 0)
                    {
                        return;
                    }

                    if (month.Length == 0)
                    {
                        month = "01";
                    }

                    while (year.Length < 4)
                    {
                        year += "0";
                    }

                    while (month.Length < 2)
                    {
                        month = "0" + month;
                    }

                    s = year + "/" + month;
                }
                var seq = ++_jumpseq;
                _query.AlphaIndexOf(s, AlphaIndexOfMode.FirstGreaterThanOrEqual, result => {
                    if (seq != _jumpseq)
                    {
                        return;
                    }

                    cb(result.IsSuccess ? result.Value : -1);
                }
                );
            }
            else if (list.JumpType == "timelength")
            {
                var ncolon = 0;

                for (var idx = 0; idx < s.Length; idx++)
                {
                    if (!char.IsAsciiDigit(s[idx]))
                    {
                        if (s[idx] == ':' && ncolon == 0)
                        {
                            ncolon++;
                        }
                        else
                        {
                            return;
                        }
                    }
                }

                if (s.Length > 6)
                {
                    return;
                }

                int length;

                if (ncolon == 1)
                {
                    var sidx = s.IndexOf(':');
                    var mvalstr = s[..sidx];
                    var svalstr = s[++sidx..];

                    if (!int.TryParse(mvalstr, out var mval))
                    {
                        return;
                    }

                    if (!int.TryParse(svalstr, out var sval))
                    {
                        return;
                    }

                    // "3:25" gives 3 * 60 + 25 = 205. An empty side of the colon fails to parse
                    // and returns.
                    length = mval * 60 + sval;
                }
                else if (!int.TryParse(s, out length))
                {
                    return;
                }

                var seq = ++_jumpseq;
                _query.NumericIndexOf(length, result => {
                    if (seq != _jumpseq)
                    {
                        return;
                    }

                    cb(result.IsSuccess ? result.Value : -1);
                }
                );
            }
            else if (list.JumpType == "numeric")
            {
                foreach (var c in s)
                {
                    if (!char.IsAsciiDigit(c))
                    {
                        return;
                    }
                }

                if (s.Length > 6)
                {
                    return;
                }

                var seq = ++_jumpseq;

                if (!int.TryParse(s, out var n))
                {
                    return;
                }

                _query.NumericIndexOf(n, result => {
                    if (seq != _jumpseq)
                    {
                        return;
                    }

                    cb(result.IsSuccess ? result.Value : -1);
                });
            }
            else
            {
                // Any other jump type is a text search for the first entry that the typed prefix
                // matches.
                var seq = ++_jumpseq;
                _query.AlphaIndexOf(s, AlphaIndexOfMode.FirstPrefixMatch, result => {
                        if (seq != _jumpseq)
                        {
                            return;
                        }

                        cb(result.IsSuccess ? result.Value : -1);
                    }
                );
            }
        }

        /// <summary>
        /// The counter is bumped before the null check, so a call without a query still cancels an
        /// older pending reply. Null is passed when there is no query or the lookup fails.
        /// </summary>
        public override void AlphaNavGetList(string s, Action<AlphaNavResponse> cb)
        {
            var seq = ++_navseq;

            if (_query == null)
            {
                cb(null);
                return;
            }

            var prefix = new AlphaNavPrefix(s);

            _query.AlphaNavNextChars(prefix.Prefix, result =>
            {
                if (seq != _navseq)
                {
                    return;
                }

                cb(result.IsSuccess ? new AlphaNavResponse(prefix, result.Value) : null);
            });
        }

        /// <summary>
        /// Passes -1 when there is no query or the lookup fails; replies overtaken by a newer call
        /// are dropped.
        /// </summary>
        public override void AlphaNavJumpTo(string s, Action<int> cb)
        {
            var seq = ++_navjumpseq;

            if (_query == null)
            {
                cb(-1);
                return;
            }

            var prefix = new AlphaNavPrefix(s);

            _query.AlphaNavIndexOf(prefix.Prefix, result =>
            {
                if (seq != _navjumpseq)
                {
                    return;
                }

                cb(result.IsSuccess ? result.Value : -1);
            });
        }

        /// <summary>
        /// Wrapper cache keyed by flat index; the Page handler and DropQuery walk it.
        /// </summary>
        private readonly Dictionary<int, VirtualQueryElementWrapperImp> _wrappers = [];

        protected virtual void OnFocusChanged()
        {
        }

        /// <summary>
        /// Created lazily from CreateDefaultFocusRequest on first read. Setting a different
        /// instance (compared by reference) notifies subclasses and then rebuilds the query.
        /// </summary>
        public FOCUSREQUESTTYPE Focus
        {
            get
            {
                if (_focus == null)
                {
                    _focus = CreateDefaultFocusRequest();
                }
                return _focus;
            }
            set
            {
                if (_focus == value)
                {
                    return;
                }

                _focus = value;
                OnFocusChanged();
                Refresh();
            }
        }

        /// <summary>
        /// Untyped access to Focus; a value that is not a FOCUSREQUESTTYPE fails the cast.
        /// </summary>
        public object property_focus
        {
            get => Focus;
            set => Focus = (FOCUSREQUESTTYPE)value;
        }

        /// <summary>
        /// Data-source view handed out by Items. Count follows the current query, and the indexer
        /// goes through the parent's indexer, so reading an item creates or refreshes its wrapper.
        /// </summary>
        public class ItemsCollection(VirtualBrowser<API_LITE, API_BASE, FOCUSREQUESTTYPE, QUERYTYPE> parent) : IDataSource
        {
            private readonly VirtualBrowser<API_LITE, API_BASE, FOCUSREQUESTTYPE, QUERYTYPE> _parent = parent;

            internal void OnChanged()
            {
                Changed?.Invoke(this);
            }

            public event DataSourceChangedDelegate Changed;

            public int Count => _parent._query != null ? _parent._query.Count : 0;

            public object this[int idx] => _parent[idx];
        }

        /// <summary>
        /// Tracks one requested page; it starts as loading until the query's Page event supplies
        /// data.
        /// </summary>
        public class Page
        {
            public Page()
            {
                IsLoading = true;
            }

            public IList<VirtualQueryElement<API_LITE>> Data { get; private set; }

            /// <summary>
            /// Returns true when the data is null, which tells the caller to forget the page;
            /// otherwise it stores the data and returns false.
            /// </summary>
            public bool Update(IList<VirtualQueryElement<API_LITE>> data)
            {
                IsLoading = false;

                if (data == null)
                {
                    return true;
                }
                Data = data;
                return false;
            }

            public bool IsLoading { get; private set; }
        }

        /// <summary>
        /// Stable per-index object given to the UI. It follows whichever broker element currently
        /// sits at its index and forwards that element's Changed events as its own.
        /// </summary>
        public class VirtualQueryElementWrapperImp : VirtualQueryElementWrapper, IDisposable
        {
            private VirtualBrowser<API_LITE, API_BASE, FOCUSREQUESTTYPE, QUERYTYPE> _browser;
            private int _idx;

            public VirtualQueryElementWrapperImp(
                VirtualBrowser<API_LITE, API_BASE, FOCUSREQUESTTYPE, QUERYTYPE> browser,
                int idx)
            {
                _browser = browser;
                _idx = idx;
                // Looking up the element in the constructor is what triggers the first retain
                // request for the page.
                Refresh();
            }

            public bool IsSelected => _brokerelement?.IsSelected ?? false;
            public object Data => _brokerelement?.Data;

            internal object BrokerElement => _brokerelement;

            private VirtualQueryElement<API_LITE> _brokerelement;

            /// <summary>
            /// Re-reads the element for this index. If it is the same object, nothing happens;
            /// otherwise the subscription moves to the new element, which may be null, and Changed
            /// is raised.
            /// </summary>
            public void Refresh()
            {
                var newel = _browser.GetElement(_idx);

                if (newel == _brokerelement)
                {
                    return;
                }

                if (_brokerelement != null)
                {
                    _brokerelement.Changed -= ev_changed;
                }

                _brokerelement = newel;

                if (_brokerelement != null)
                {
                    _brokerelement.Changed += ev_changed;
                }

                OnChanged();
            }

            private void ev_changed(VirtualQueryElement<API_LITE> o)
            {
                OnChanged();
            }

            private void OnChanged()
            {
                Changed?.Invoke(this);
            }

            public event Action<VirtualQueryElementWrapper> Changed;

            /// <summary>
            /// Detaches from the current element so a dropped wrapper no longer receives its
            /// events.
            /// </summary>
            public void Dispose()
            {
                if (_brokerelement != null)
                {
                    _brokerelement.Changed -= ev_changed;
                }
            }
        }

        /// <summary>
        /// Shape of the call subclasses supply through QueryMethod: it builds a query from the
        /// parameters and reports it through the result callback.
        /// </summary>
        protected delegate void QueryMethodDelegate(
            VirtualQueryParameters virtparams,
            ResultCallback<QUERYTYPE> cb_result);
    }
}
