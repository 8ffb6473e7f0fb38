/*
 * Mirrors on the client a remote histogram browser item, identified by a remoting context and an
 * object id, and caches five values for it: a performer, a count, a loaded flag, a load state and
 * a sort key. Populate reads those values from a byte buffer. On an update, as opposed to the
 * initial fill, it calls WriteBarrier and clears the cache before reading, then raises the Changed
 * event afterwards. The interface getters return the cached values through Read, and incoming
 * event notifications throw for every id.
 */
using System;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite___Proxy : SharedObject<Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite___Proxy, RemotingThread>, IReferenceTypeProxy, HistogramBrowserItem<PerformerLite>, BrowserItem
{
    readonly IRemotingContext _cx;
    readonly long _oid;
    /// <summary>
    /// The event object is static, so every instance passes the same one to AddHandler,
    /// RemoveHandler and FireEvent.
    /// </summary>
    static Event<Action<BrowserItem>> Eldelin_Broker_Api_BrowserItem_ChangedEvent = new Event<Action<BrowserItem>>();
    Zalsabex.Broker.Api.PerformerLite _backing__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite___value;
    int _backing__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite___count;
    bool _backing__Eldelin_Broker_Api_BrowserItem_isloaded;
    Zalsabex.Broker.Api.BrowserItemLoadState _backing__Eldelin_Broker_Api_BrowserItem_loadstate;
    string _backing__Eldelin_Broker_Api_BrowserItem_sortkey;
    internal Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite___Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone is shallow, so the clone shares the context, object id and the cached
    /// performer and sort key references.
    /// </summary>
    protected override Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite___Proxy Copy() {
        var that = (Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite___Proxy)MemberwiseClone();
        return that;
    }

    IRemotingContext IReferenceTypeProxy.Context {
        get { return _cx; }
    }

    long IReferenceTypeProxy.ObjectId {
        get { return _oid; }
    }

    /// <summary>
    /// Sets all five cached values to their defaults (null, 0, false, the enum's zero value). A
    /// property missing from a later update then reads as a default, not as a stale value.
    /// </summary>
    internal void Reset() {
        _backing__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite___value = default;
        _backing__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite___count = default;
        _backing__Eldelin_Broker_Api_BrowserItem_isloaded = default;
        _backing__Eldelin_Broker_Api_BrowserItem_loadstate = default;
        _backing__Eldelin_Broker_Api_BrowserItem_sortkey = default;
    }

    /// <summary>
    /// Each key read from r is used as an index into props, and pos moves past every byte consumed.
    /// An initial of false marks an update of an existing proxy.
    /// </summary>
    internal void Populate(PropertyMapping[] props, Boolean initial, byte[] r, ref Int32 pos) {
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }

        int k;
        // A zero key ends the list. For example, key 2, an integer, then 0 sets only the count and
        // leaves the other four values at their defaults.
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var p = props[k];
            // The field is chosen by the mapping's LocalId, not by the raw key k.
            switch (p.LocalId) {
                case 1: 
                    _backing__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite___value = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos); break;
                case 2: 
                    _backing__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite___count = RemotingUtils.ReadInteger(r, ref pos); break;
                case 3: 
                    _backing__Eldelin_Broker_Api_BrowserItem_isloaded = RemotingUtils.ReadBoolean(r, ref pos); break;
                case 4: 
                    _backing__Eldelin_Broker_Api_BrowserItem_loadstate = (Zalsabex.Broker.Api.BrowserItemLoadState)RemotingUtils.ReadInteger(r, ref pos); break;
                case 5: 
                    _backing__Eldelin_Broker_Api_BrowserItem_sortkey = RemotingUtils.ReadString(r, ref pos); break;
                default:
                    // Moves pos past a value this proxy does not store, so the next key is read
                    // from the right offset.
                    p.Skip(r, ref pos);
                    break;
            }
        }

        // Changed fires only for updates, and only after every field has been read, so handlers
        // see the complete new state.
        if (!initial) {
            FireEvent(Eldelin_Broker_Api_BrowserItem_ChangedEvent, h => h((BrowserItem)this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch (eid)
        {
            default:
                // No event id is handled here, so any notification throws.
                throw new MissingEventException("unknown event id: " + eid);
        }
    }

    event Action<BrowserItem> BrowserItem.Changed {
        add { AddHandler(Eldelin_Broker_Api_BrowserItem_ChangedEvent, value); }
        remove { RemoveHandler(Eldelin_Broker_Api_BrowserItem_ChangedEvent, value); }
    }

    Zalsabex.Broker.Api.PerformerLite HistogramBrowserItem<PerformerLite>.Value => Read(self => self._backing__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite___value);
    int HistogramBrowserItem<PerformerLite>.Count => Read(self => self._backing__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_PerformerLite___count);
    Boolean BrowserItem.IsLoaded => Read(self => self._backing__Eldelin_Broker_Api_BrowserItem_isloaded);
    Zalsabex.Broker.Api.BrowserItemLoadState BrowserItem.LoadState => Read(self => self._backing__Eldelin_Broker_Api_BrowserItem_loadstate);
    String BrowserItem.SortKey => Read(self => self._backing__Eldelin_Broker_Api_BrowserItem_sortkey);
}
