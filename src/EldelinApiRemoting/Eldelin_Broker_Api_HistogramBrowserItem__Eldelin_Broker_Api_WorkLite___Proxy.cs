/*
 * Mirrors one remote histogram browser item: a WorkLite value, a count, and the load flag, load
 * state and sort key fields. Populate reads a stream of property keys from a byte buffer. Each key
 * is looked up in the props table, and the entry's local id picks the field to decode, while
 * unknown ids are skipped. Fills after the first call WriteBarrier and Reset before decoding, then
 * raise the BrowserItem Changed event. Getters read through Read, and no remote event ids are
 * handled.
 */
using System;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite___Proxy
        : SharedObject<Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite___Proxy,RemotingThread>,
            IReferenceTypeProxy,
            HistogramBrowserItem<WorkLite>,
            BrowserItem
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;

    private WorkLite _backing__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite___value = default(WorkLite);

    private int _backing__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite___count = default(int);

    private bool _backing__Eldelin_Broker_Api_BrowserItem_isloaded = default(bool);

    private BrowserItemLoadState _backing__Eldelin_Broker_Api_BrowserItem_loadstate = default(BrowserItemLoadState);

    private string _backing__Eldelin_Broker_Api_BrowserItem_sortkey = default(string);

    internal Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite___Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite___Proxy Copy()
    {
        Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite___Proxy Copy = (Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite___Proxy)MemberwiseClone();
        return Copy;
    }

    IRemotingContext IReferenceTypeProxy.Context
    {
        get
        {
            return _cx;
        }
    }

    long IReferenceTypeProxy.ObjectId
    {
        get
        {
            return _oid;
        }
    }

    /// <summary>
    /// Clears every field so that a property missing from a later update falls back to null, 0 or
    /// false instead of keeping its earlier value.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite___value = null;
        _backing__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite___count = 0;
        _backing__Eldelin_Broker_Api_BrowserItem_isloaded = false;
        _backing__Eldelin_Broker_Api_BrowserItem_loadstate = 0;
        _backing__Eldelin_Broker_Api_BrowserItem_sortkey = null;
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
       // Only later fills reset; the initial fill starts from the field initializers' defaults.
       if (!initial) {
          WriteBarrier(false);
          Reset();
       }

       int k;

       // A key of 0 ends the stream. Each nonzero key indexes props directly, so a key outside the
       // array throws IndexOutOfRangeException. For example, with keys a, b, 0 where
       // props[a].LocalId is 2 and props[b].LocalId is 5, the loop reads the count, then the sort
       // key, then stops.
       while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
       {
          PropertyMapping prop = props[k];
          switch (prop.LocalId)
          {
           case 1:
              _backing__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite___value = (WorkLite)_cx.GetObject(r, ref pos);
              continue;
           case 2:
              _backing__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite___count = RemotingUtils.ReadInteger(r, ref pos);
              continue;
           case 3:
              _backing__Eldelin_Broker_Api_BrowserItem_isloaded = RemotingUtils.ReadBoolean(r, ref pos);
              continue;
           case 4:
              // The load state arrives as a plain integer and is cast without checking that it is
              // a defined BrowserItemLoadState value.
              _backing__Eldelin_Broker_Api_BrowserItem_loadstate = (BrowserItemLoadState)RemotingUtils.ReadInteger(r, ref pos);
              continue;
           case 5:
              _backing__Eldelin_Broker_Api_BrowserItem_sortkey = RemotingUtils.ReadString(r, ref pos);
              continue;
           default:
              // An unknown local id breaks out to prop.Skip, which advances pos past its value.
              // Known cases use continue to bypass Skip, because their value has already been
              // consumed.
              break;
           }
          prop.Skip(r, ref pos);
       }

       if (!initial) {
          // The event is raised once, after all properties are decoded, so handlers see the whole
          // update rather than a partial one.
          FireEvent<Action<BrowserItem>>(Eldelin_Broker_Api_BrowserItem_ChangedEvent, h => h(this));
       }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
         default:
            throw new MissingEventException("unknown event id: " + eid);
        }
    }

    event Action<BrowserItem> BrowserItem.Changed
    {
        add
        {
            AddHandler(Eldelin_Broker_Api_BrowserItem_ChangedEvent, value);
        }
        remove
        {
            RemoveHandler(Eldelin_Broker_Api_BrowserItem_ChangedEvent, value);
        }
    }

    WorkLite HistogramBrowserItem<WorkLite>.Value
    {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite___value);
        }
    }

    int HistogramBrowserItem<WorkLite>.Count
    {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_HistogramBrowserItem__Eldelin_Broker_Api_WorkLite___count);
        }
    }

    bool BrowserItem.IsLoaded
    {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_BrowserItem_isloaded);
        }
    }

    BrowserItemLoadState BrowserItem.LoadState
    {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_BrowserItem_loadstate);
        }
    }

    string BrowserItem.SortKey
    {
        get {
            return Read(self => self._backing__Eldelin_Broker_Api_BrowserItem_sortkey);
        }
    }

    /// <summary>
    /// This is static, so one key is shared by every instance, and AddHandler and RemoveHandler
    /// file handlers per instance under it.
    /// </summary>
    private static readonly Event<Action<BrowserItem>> Eldelin_Broker_Api_BrowserItem_ChangedEvent = new Event<Action<BrowserItem>>();
}
