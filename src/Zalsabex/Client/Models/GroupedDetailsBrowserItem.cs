/*
 * Mirrors broker-side browsers into client item wrappers, with lazy paging and multi-item
 * selection. DetailsBrowser subscribes to its broker browser and to that browser's item list, and
 * any change triggers Update. Update rebuilds the wrapper list in broker order, reusing wrappers
 * looked up by broker item and discarding the rest. GroupedDetailsBrowser does the same one level
 * up: it keeps a DetailsBrowser per broker group, reuses group browsers and item wrappers across a
 * rebuild, and routes selection calls to whichever group owns an item. Selection state lives both
 * on each item and in each DetailsBrowser's _selection set, and ApplySelection keeps the two in
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Base;
using QuameRio;
using Zalsabex.Broker.Api;

namespace Zalsabex.Client.Models
{
    /// <summary>
    /// A client view of one broker browser; TSelf lets the Changed event carry the concrete
    /// subclass type.
    /// </summary>
    public abstract class DetailsBrowser<TSelf,TBrokerBrowser, TBrokerItem, TItem>
        : IDetailsBrowser
            where TSelf : DetailsBrowser<TSelf, TBrokerBrowser, TBrokerItem, TItem>
            where TBrokerBrowser : class, Broker.Api.Browser<TBrokerBrowser, TBrokerItem>
            where TBrokerItem : class, Broker.Api.BrowserItem
            where TItem : DetailsBrowserItem<TItem,TBrokerItem>, new()
    {
        protected TBrokerBrowser _browser;
        /// <summary>
        /// The broker item list currently subscribed to, kept so the handler can be moved when the
        /// browser swaps its list.
        /// </summary>
        DataList<TBrokerItem> _brokeritems;
        
        readonly ListDataSource<TItem> _items = new ListDataSource<TItem>();
        /// <summary>
        /// Start indexes of pages that have a load request outstanding.
        /// </summary>
        readonly HashSet<int> _pages_inprogress = new HashSet<int>();
        /// <summary>
        /// The items currently selected. This set must match each item's IsSelected flag, and
        /// ApplySelection, SelectAll and SelectNone update both together.
        /// </summary>
        HashSet<TItem> _selection = new HashSet<TItem>();
        public int PageSize = 32;
        internal TBrokerBrowser BrokerBrowser { get { return _browser; } }
        System.IDataSource IDetailsBrowser.Items { get { return _items; } }
        public ListDataSource<TItem> Items { get { return _items; } }
        public LoadState LoadState { get; }

        /// <summary>
        /// Subscribes before the first Update so that broker changes after construction also
        /// rebuild the items.
        /// </summary>
        public DetailsBrowser(TBrokerBrowser browser)
        {
            _browser = browser;
            _browser.Changed += ev_changed;
            LoadState = new LoadState();
            Update();
        }
        /// <summary>
        /// Used through the new() constraint by GroupedDetailsBrowser, which then attaches a broker
        /// browser by calling Update with it.
        /// </summary>
        public DetailsBrowser()
        {
        }
        protected virtual void OnUpdated() { }
        /// <summary>
        /// Requests the whole page that holds index. With PageSize 32, index 70 gives page 2
        /// starting at 64, so items 64 to 95 are requested. Out-of-range indexes are ignored.
        /// </summary>
        public void LazyLoad(int index)
        {
            if (index < 0 || index >= _items.Count)
                return;
            int pageindex = index / PageSize;
            int pagestart = pageindex * PageSize;

            // HashSet.Add returns false while the page is already loading, so each page is
            // requested once until its callback removes it, whether or not the load succeeded.
            if(_pages_inprogress.Add(pagestart))
            {
                _browser.Load(pagestart, PageSize, res=> { _pages_inprogress.Remove(pagestart); });
            }
        }

        /// <summary>
        /// Rebinds to browser if it differs, moving the Changed handlers, then rebuilds _items in
        /// broker order. Wrappers found in the map are updated and reused, and the others are
        /// created; each one gets its position through SetBrowser.
        /// </summary>
        internal void Update(TBrokerBrowser browser, IDictionary<TBrokerItem, TItem> brokeritem_to_old_item)
        {
            if(_browser != browser)
            {
                if(_browser != null) _browser.Changed -= ev_changed;
                _browser = browser;
                if (_browser != null) _browser.Changed += ev_changed;
            }
            if(_brokeritems != _browser.Items)
            {
                if(_brokeritems != null) _brokeritems.Changed -= ev_items_changed;
                _brokeritems = _browser.Items;
                if (_brokeritems != null) _brokeritems.Changed += ev_items_changed;
            }
            // A snapshot of the previous wrappers; any not reused below is discarded and dropped
            // from the selection.
            var olditems = _items.ToSet();
            _items.Clear();
            int i = 0;
            foreach (var item in _browser.Items)
            {
                TItem titem;
                if(brokeritem_to_old_item.TryGetValue(item, out titem))
                {
                    titem.Update(item);
                    olditems.Remove(titem);
                    titem.SetBrowser(this, i);
                    _items.Add(titem);
                }
                else
                {
                    var newtitem = new TItem();
                    newtitem.Update(item);
                    newtitem.SetBrowser(this, i);
                    _items.Add(newtitem);
                }
                ++i;
            }
            foreach(var discardeditem in olditems)
            {
                discardeditem.Discard();
                _selection.Remove(discardeditem);
            }
            OnUpdated();
            OnChanged();
        }
        
        public event Action<TSelf> Changed;
        void OnChanged()
        {
            if(Changed!=null) Changed((TSelf)this);
        }
        void Update()
        {
            // Maps each current wrapper by its broker item so that wrappers survive a rebuild.
            Update(_browser, _items.ToDictionary(x => x.BrokerItem, x => x));
        }
        
        void ev_items_changed(System.IDataSource a) { Update(); }
        void ev_changed(TBrokerBrowser a) { Update(); }
        /// <summary>
        /// Unhooks both handlers before discarding the broker browser so no further Update runs,
        /// then discards every wrapper.
        /// </summary>
        public void Discard()
        {
            if (_browser != null)
            {
                _browser.Changed -= ev_changed;
                _browser.Discard();
            }
            if(_brokeritems != null)
            {
                _brokeritems.Changed -= ev_items_changed;
            }
            foreach(var item in _items)
            {
                item.Discard();
            }
        }

        public int SelectedCount { get { return _selection.Count; } }
        /// <summary>
        /// Compares counts only, so an empty browser counts as all selected.
        /// </summary>
        public bool AllSelected { get { return _items.Count == SelectedCount; } }
        public System.IDataSource SelectedItems {
            get { return new ListDataSource<TItem>(_items.Where(x=>x.IsSelected)); }
        }
        public void SelectAll()
        {
            foreach (var item in _items) item.SetSelected(true);
            // Replaces the set with every item so that _selection matches the flags just set.
            _selection = _items.ToSet();
        }
        public void SelectNone()
        {
            foreach (var item in _items) item.SetSelected(false);
            _selection.Clear();
        }
        IDetailsBrowserItem _lastselecteditem;
        /// <summary>
        /// Walks the items in order, turning the flag on at the first endpoint met and off at the
        /// second, so both ends and everything between get val. With items A,B,C,D and endpoints D
        /// and B, items B through D are set whatever the argument order. When both endpoints are
        /// the same item, only that item is set and the loop stops. Applying val twice to a middle
        /// item does no harm.
        /// </summary>
        public void SelectRange(IDetailsBrowserItem item1, IDetailsBrowserItem item2, bool val)
        {
            var selection = false;
            foreach(var item in _items)
            {
                if (selection) ApplySelection(item, val);
                if (!selection)
                {
                    if (item == item1 || item == item2)
                        selection = true;
                }
                else if (item == item1 || item == item2)
                    selection = false;
                if (selection)
                {
                    ApplySelection(item, val);
                    if (item1 == item2) break;

                }
            }
            OnChanged();
        }
        /// <summary>
        /// Casts to TItem, so item must be of this browser's item type.
        /// </summary>
        internal void ApplySelection(IDetailsBrowserItem item, bool val)
        {
            item.SetSelected(val);
            if (val) _selection.Add((TItem)item);
            else _selection.Remove((TItem)item);
        }
        /// <summary>
        /// A range runs from the previously toggled item (or item itself the first time) to item.
        /// The new value is the opposite of item's current state, so a range toggle on an
        /// unselected item selects the whole range.
        /// </summary>
        public void SelectToggle(IDetailsBrowserItem item, bool isrange)
        {
            if(isrange)
            {
                SelectRange(_lastselecteditem ?? item, item, !item.IsSelected);
            }
            else
            {
                ApplySelection(item, !item.IsSelected);
            }
            _lastselecteditem = item;
        }
    }
    /// <summary>
    /// Builds one TBrowser per broker group and keeps that list aligned with the broker's groups.
    /// </summary>
    public class GroupedDetailsBrowser<TBrokerBrowser,TBrokerGroupBrowser,TBrowser, TBrokerItem, TItem> : IGroupedDetailsBrowser
        where TBrokerBrowser : GroupedBrowser<TBrokerBrowser,TBrokerGroupBrowser, TBrokerItem>
        where TBrokerGroupBrowser : class, Broker.Api.Browser<TBrokerGroupBrowser,TBrokerItem>
        where TBrowser : DetailsBrowser<TBrowser, TBrokerGroupBrowser, TBrokerItem, TItem>, new()
        where TBrokerItem : class, Broker.Api.BrowserItem
        where TItem : DetailsBrowserItem<TItem, TBrokerItem>, new()
    {
        readonly TBrokerBrowser _browser;
        readonly ListDataSource<TBrowser> _groups;
        /// <summary>
        /// The current broker group list, re-subscribed in ev_changed when the broker replaces it.
        /// </summary>
        DataList<TBrokerGroupBrowser> _brokergroups;
        public GroupedDetailsBrowser(TBrokerBrowser browser)
        {
            _groups = new ListDataSource<TBrowser>();
            _browser = browser;
            _brokergroups = _browser.Groups;
            _browser.Changed += ev_changed;
            _brokergroups.Changed += ev_groups_changed;
            Update();
            
        }

        void ev_groups_changed(System.IDataSource a)
        {
            Update();
        }

        int IGroupedDetailsBrowser.ItemCount { get { return _groups.Sum(x => x.Items.Count); } }
        System.IDataSource IGroupedDetailsBrowser.Groups { get { return _groups; } }


        public ListDataSource<TBrowser> Groups { get { return _groups; } }
        /// <summary>
        /// The broker may hand out a new Groups list, so the handler is moved to it before
        /// rebuilding.
        /// </summary>
        void ev_changed(TBrokerBrowser a)
        {
            if (_browser.Groups != _brokergroups)
            {
                if (_brokergroups != null) _brokergroups.Changed -= ev_groups_changed;
                _brokergroups = _browser.Groups;
                if (_brokergroups != null) _brokergroups.Changed += ev_groups_changed;
            }

            Update();
        }
        public event Action<GroupedDetailsBrowser<TBrokerBrowser, TBrokerGroupBrowser, TBrowser, TBrokerItem, TItem>> Changed;
        /// <summary>
        /// Both lookup tables are built before clearing. Groups are reused by their broker group
        /// browser, and items by broker item across all groups, so an item that moves to another
        /// group keeps its wrapper. Groups no longer present are discarded.
        /// </summary>
        void Update()
        {
            var oldbrokergroups = _groups.ToSet();
            Dictionary<TBrokerGroupBrowser, TBrowser> brokergroup_to_group
                = _groups.ToDictionary(x => x.BrokerBrowser, x => x);
            Dictionary<TBrokerItem, TItem> brokeritem_to_item = _groups.SelectMany(x => x.Items).ToDictionary(x => x.BrokerItem, x => x);
            _groups.Clear();
            foreach(TBrokerGroupBrowser groupbrowser in _browser.Groups)
            {
                TBrowser oldbrowser;
                if (brokergroup_to_group.TryGetValue(groupbrowser, out oldbrowser))
                {
                    oldbrowser.Update(groupbrowser, brokeritem_to_item);
                    oldbrokergroups.Remove(oldbrowser);
                    _groups.Add(oldbrowser);
                }
                else
                {
                    TBrowser newbrowser = new TBrowser();
                    newbrowser.Update(groupbrowser, brokeritem_to_item);
                    _groups.Add(newbrowser);
                }
            }
            foreach (var oldbrowser in oldbrokergroups)
                oldbrowser.Discard();
            OnChanged();
        }

        /// <summary>
        /// Discards the broker browser and every group, and each group also discards its own broker
        /// group browser.
        /// </summary>
        public void Discard()
        {
            _browser.Discard();
            _browser.Changed -= ev_changed;
            foreach (var group in _groups)
                group.Discard();
        }
        #region selection
        public int SelectedCount { get { return _groups.Sum(x => x.SelectedCount); } }
        public bool AllSelected {
            // Compares the total item count across groups with the summed selection, so this is
            // true when there are no items.
            get { return _groups.Sum(x => x.Items.Count) == SelectedCount; }
        }
        public System.IDataSource SelectedItems
        {
            // The cast holds because DetailsBrowser.SelectedItems returns a ListDataSource<TItem>.
            get { return new ListDataSource<TItem>(_groups.SelectMany(x => (ListDataSource<TItem>)x.SelectedItems)); }
        }
        public void SelectAll()
        {
            foreach (var grp in _groups)
                grp.SelectAll();
        }
        public void SelectNone()
        {
            foreach (var grp in _groups)
                grp.SelectNone();

        }
        /// <summary>
        /// Uses the same endpoint walk as DetailsBrowser.SelectRange, but over all groups in order,
        /// so a range can span groups. Each item's selection goes through its owning group to keep
        /// that group's _selection in step. When both endpoints are one item, the inner and outer
        /// breaks stop right after it.
        /// </summary>
        public void SelectRange(IDetailsBrowserItem item1, IDetailsBrowserItem item2, bool val)
        {
            var item_to_browser = GetItemToGroupIndex();
            var selection = false;
            foreach(var grp in _groups)
            {
                foreach (var item in grp.Items)
                {
                    if (selection) item_to_browser[item].ApplySelection(item, val);
                    if (!selection)
                    {
                        if (item == item1 || item == item2)
                            selection = true;
                    }
                    else if (item == item1 || item == item2)
                        selection = false;
                    if (selection)
                    {
                        item_to_browser[item].ApplySelection(item, val);
                        if (item1 == item2) break;

                    }
                }
                if (selection && item1 == item2) break;
            }
            OnChanged();
        }
        /// <summary>
        /// Works like DetailsBrowser.SelectToggle, but the anchor item is tracked across groups and
        /// a single toggle is routed to the item's owning group.
        /// </summary>
        public void SelectToggle(IDetailsBrowserItem item, bool isrange)
        {
            var item_to_browser = GetItemToGroupIndex();

            if (isrange)
            {
                SelectRange(_lastselecteditem ?? item, item, !item.IsSelected);
            }
            else
            {
                item_to_browser[(TItem)item].ApplySelection(item, !item.IsSelected);
            }
            _lastselecteditem = item;
        }
        /// <summary>
        /// Maps each item to the group that holds it; the map is rebuilt on every call, so it
        /// reflects the current groups.
        /// </summary>
        Dictionary<TItem, TBrowser> GetItemToGroupIndex()
        {
            Dictionary<TItem, TBrowser> ret = new Dictionary<TItem, TBrowser>();
            foreach (var grp in _groups)
                foreach (var item in grp.Items)
                    ret[item] = grp;
            return ret;
        }
        IDetailsBrowserItem _lastselecteditem;
        #endregion

        void OnChanged()
        {
            if (Changed != null) Changed(this);
        }
    }
}
