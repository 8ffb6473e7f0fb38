/*
 * Keeps a read-only, client-side copy of a remote list of FeaturedPerformer objects, tied to the
 * remoting context and object id it is built with. Populate decodes a count followed by that many
 * entries from a byte buffer, builds a fresh list and swaps it into _backing. Every Populate call
 * made with initial false also raises Changed. Readers go through the base class's Read with a
 * lambda over self, and every mutating list member throws NotSupportedException. The same contents
 * are offered as a generic IList, as IDataSource and through property_count and subscript_get.
 */
using Eldelin;
using Zalsabex.Broker.Remoting;
using System;
using System.Collections.Generic;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedPerformer___Proxy :
    Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedPerformer___Proxy, Zalsabex.Broker.RemotingThread>,
    Zalsabex.Broker.Remoting.IReferenceTypeProxy,
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedPerformer>,
    System.Collections.Generic.IList<Zalsabex.Broker.Api.FeaturedPerformer>,
    System.Collections.Generic.ICollection<Zalsabex.Broker.Api.FeaturedPerformer>,
    System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.FeaturedPerformer>,
    System.Collections.IEnumerable,
    System.IDataSource /* primary interface */
{
    /// <summary>
    /// Remoting context that Populate uses to decode each entry, also returned as
    /// IReferenceTypeProxy.Context.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    /// <summary>
    /// Remote object id, fixed at construction and only handed back through
    /// IReferenceTypeProxy.ObjectId.
    /// </summary>
    private readonly long _oid;

    /// <summary>
    /// Starts empty, so Count is 0 and enumeration yields nothing until Populate first runs.
    /// </summary>
    private List<Zalsabex.Broker.Api.FeaturedPerformer> _backing = new List<Zalsabex.Broker.Api.FeaturedPerformer>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedPerformer___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /* turn multi-inheritance into ICloneable.Copy */
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedPerformer___Proxy Copy()
    {
        /* do a shallow copy, but make sure to copy the backing list */
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedPerformer___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedPerformer___Proxy)this.MemberwiseClone();
        this._backing = new List<Zalsabex.Broker.Api.FeaturedPerformer>(this._backing);
        return h;
    }

    /* IReferenceTypeProxy implementation */
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // The buffer carries the element count first; pos is a shared cursor, so each read below
        // advances it and the caller's pos ends just past the last entry.
        int n = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
        // n only presizes the list; a negative count makes the List constructor throw before
        // anything is changed.
        List<Zalsabex.Broker.Api.FeaturedPerformer> backing = new List<Zalsabex.Broker.Api.FeaturedPerformer>(n);

        for (int i = 0; i < n; ++i)
        {
            // Each entry is decoded by the context and cast, and a wrong type throws
            // InvalidCastException. For n = 3 there are three GetObject calls, each starting where
            // the previous one left pos.
            Zalsabex.Broker.Api.FeaturedPerformer entry = (Zalsabex.Broker.Api.FeaturedPerformer)_cx.GetObject(r, ref pos);
            backing.Add(entry);
        }

        // The new list is complete before it is assigned, so a failure while decoding leaves the
        // old _backing in place.
        if (initial)
        {
            // The first fill assigns without the write barrier and without raising Changed.
            _backing = backing;
        }
        else
        {
            // Later updates pass the base class's write barrier before replacing the list, then
            // call Changed handlers with this proxy as the argument.
            this.WriteBarrier(false);
            _backing = backing;
            this.FireEvent(ChangedEvent,
                eh => eh(this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // The list proxy declares no remote events, so any event id that reaches it is rejected.
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }

    /* event getters/putters/invokers */
    event System.DataSourceChangedDelegate System.IDataSource.Changed
    {
        add
        {
            // Handlers are stored through the base class under the shared static ChangedEvent,
            // which is what Populate fires.
            this.AddHandler(ChangedEvent, value);
        }
        remove
        {
            this.RemoveHandler(ChangedEvent, value);
        }
    }

    /* IDataSource properties */
    public bool IsLoading
    {
        get
        {
            // Contents arrive whole in Populate, so this never reports a pending load.
            return false;
        }
    }

    /* IListProperty implementation as a .NET IList. */
    // IList
    public void Insert(int index, Zalsabex.Broker.Api.FeaturedPerformer item)
    {
        // Every mutating member throws, matching IsReadOnly; the contents change only through
        // Populate.
        throw new NotSupportedException();
    }
    public void RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    // ICollection
    public void Add(Zalsabex.Broker.Api.FeaturedPerformer item)
    {
        throw new NotSupportedException();
    }
    public void Clear()
    {
        throw new NotSupportedException();
    }
    public bool Remove(Zalsabex.Broker.Api.FeaturedPerformer item)
    {
        throw new NotSupportedException();
    }
    public void CopyTo(Zalsabex.Broker.Api.FeaturedPerformer[] array, int arrayIndex)
    {
        // Read returns the current list reference and the copy is made from it; a short array or
        // bad arrayIndex throws as List.CopyTo does.
        Read(self => self._backing).CopyTo(array, arrayIndex);
    }
    public int Count
    {
        get
        {
            return Read(self => self._backing.Count);
        }
    }
    public bool IsReadOnly
    {
        get
        {
            return true;
        }
    }

    public int IndexOf(Zalsabex.Broker.Api.FeaturedPerformer item)
    {
        return Read(self => self._backing.IndexOf(item));
    }

    public Zalsabex.Broker.Api.FeaturedPerformer this[int index]
    {
        get
        {
            // An index outside 0..Count-1 throws ArgumentOutOfRangeException from List, unlike
            // subscript_get.
            return Read(self => self._backing[index]);
        }
        set
        {
            throw new NotSupportedException();
        }
    }
    public bool Contains(Zalsabex.Broker.Api.FeaturedPerformer item)
    {
        return Read(self => self._backing.Contains(item));
    }

    /* IEnumerable<> */
    public IEnumerator<Zalsabex.Broker.Api.FeaturedPerformer> GetEnumerator()
    {
        // Populate replaces the list instead of editing it, so this enumerator keeps walking the
        // list that was current when it was taken, even if an update arrives mid-loop.
        return Read(self => self._backing).GetEnumerator();
    }
    System.Collections.IEnumerator
        System.Collections.IEnumerable.GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }

    /* IDataSource implementation as a .NET IDataSource */
    object System.IDataSource.this[int index] { get { return Read(self => self._backing)[index]; } }

    /* Binder.Web/BinderWeb compatibility */
    public int property_count
    {
        get
        {
            // Same value as Count, read through Read.
            return this.Count;
        }
    }

    public object subscript_get(int idx)
    {
        // Out-of-range indices give null instead of throwing: with 2 entries, idx 2 or -1 returns
        // null, while idx 1 returns the second entry.
        return this.Read<Object>(self => (idx >= 0 && idx < self._backing.Count) ? (Object)self._backing[idx] : null);
    }

    /// <summary>
    /// Static, so one Event descriptor serves every instance of this class.
    /// </summary>
    static Eldelin.Concurrency.Event<
        System.DataSourceChangedDelegate
    > ChangedEvent = new Eldelin.Concurrency.Event<
        System.DataSourceChangedDelegate>();
}
