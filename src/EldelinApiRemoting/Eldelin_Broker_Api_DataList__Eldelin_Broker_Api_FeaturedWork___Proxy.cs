/*
 * Keeps a read-only, client-side copy of a remote list of FeaturedWork objects, bound to the
 * remoting context and object id given at construction. Populate reads an element count, then that
 * many entries from a byte buffer, builds a new list and swaps it into _backing. Each Populate
 * call made with initial false also raises Changed. All reads pass a lambda over self to the base
 * class's Read, and every member that would modify the list throws NotSupportedException. The
 * contents are exposed as a generic IList, as IDataSource and through property_count and
 * subscript_get.
 */
using Eldelin;
using Zalsabex.Broker.Remoting;
using System;
using System.Collections.Generic;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedWork___Proxy :
    Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedWork___Proxy, Zalsabex.Broker.RemotingThread>,
    Zalsabex.Broker.Remoting.IReferenceTypeProxy,
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.FeaturedWork>,
    System.Collections.Generic.IList<Zalsabex.Broker.Api.FeaturedWork>,
    System.Collections.Generic.ICollection<Zalsabex.Broker.Api.FeaturedWork>,
    System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.FeaturedWork>,
    System.Collections.IEnumerable,
    System.IDataSource /* primary interface */
{
    /// <summary>
    /// Context that decodes each entry in Populate, also exposed as IReferenceTypeProxy.Context.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    /// <summary>
    /// Remote object id, set once in the constructor and only read back through
    /// IReferenceTypeProxy.ObjectId.
    /// </summary>
    private readonly long _oid;

    /// <summary>
    /// Empty until the first Populate, so early readers see zero items rather than null.
    /// </summary>
    private List<Zalsabex.Broker.Api.FeaturedWork> _backing = new List<Zalsabex.Broker.Api.FeaturedWork>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedWork___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    /* turn multi-inheritance into ICloneable.Copy */
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedWork___Proxy Copy()
    {
        /* do a shallow copy, but make sure to copy the backing list */
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedWork___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_FeaturedWork___Proxy)this.MemberwiseClone();
        this._backing = new List<Zalsabex.Broker.Api.FeaturedWork>(this._backing);
        return h;
    }

    /* IReferenceTypeProxy implementation */
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // The count comes first in the buffer; pos is passed by reference, so each read moves it
        // forward and the caller resumes right after the last entry.
        int n = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
        // n sets the initial capacity; a negative n makes the List constructor throw before
        // _backing is touched.
        List<Zalsabex.Broker.Api.FeaturedWork> backing = new List<Zalsabex.Broker.Api.FeaturedWork>(n);

        for (int i = 0; i < n; ++i)
        {
            // Every entry is decoded through the context and cast, throwing InvalidCastException
            // on a mismatched type. With n = 2, two GetObject calls run, the second starting where
            // the first left pos.
            Zalsabex.Broker.Api.FeaturedWork entry = (Zalsabex.Broker.Api.FeaturedWork)_cx.GetObject(r, ref pos);
            backing.Add(entry);
        }

        // The list is fully built before assignment, so an exception while decoding keeps the
        // previous contents.
        if (initial)
        {
            // The first fill assigns directly, with no write barrier and no Changed notification.
            _backing = backing;
        }
        else
        {
            // Subsequent updates pass the base class's write barrier, replace the list, then call
            // Changed handlers with this proxy.
            this.WriteBarrier(false);
            _backing = backing;
            this.FireEvent(ChangedEvent,
                eh => eh(this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        // This list proxy has no remote events, so any incoming event id is refused.
        throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }

    /* event getters/putters/invokers */
    event System.DataSourceChangedDelegate System.IDataSource.Changed
    {
        add
        {
            // Handlers are kept by the base class under the static ChangedEvent, the same one
            // Populate fires.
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
            // Contents arrive complete in Populate, so loading is never reported.
            return false;
        }
    }

    /* IListProperty implementation as a .NET IList. */
    // IList
    public void Insert(int index, Zalsabex.Broker.Api.FeaturedWork item)
    {
        // Mutating members all throw, in line with IsReadOnly; only Populate changes the contents.
        throw new NotSupportedException();
    }
    public void RemoveAt(int index)
    {
        throw new NotSupportedException();
    }

    // ICollection
    public void Add(Zalsabex.Broker.Api.FeaturedWork item)
    {
        throw new NotSupportedException();
    }
    public void Clear()
    {
        throw new NotSupportedException();
    }
    public bool Remove(Zalsabex.Broker.Api.FeaturedWork item)
    {
        throw new NotSupportedException();
    }
    public void CopyTo(Zalsabex.Broker.Api.FeaturedWork[] array, int arrayIndex)
    {
        // Copies from the list reference Read returns; a short array or bad arrayIndex throws as
        // List.CopyTo does.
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

    public int IndexOf(Zalsabex.Broker.Api.FeaturedWork item)
    {
        return Read(self => self._backing.IndexOf(item));
    }

    public Zalsabex.Broker.Api.FeaturedWork this[int index]
    {
        get
        {
            // Outside 0..Count-1 this throws ArgumentOutOfRangeException from List, unlike
            // subscript_get.
            return Read(self => self._backing[index]);
        }
        set
        {
            throw new NotSupportedException();
        }
    }
    public bool Contains(Zalsabex.Broker.Api.FeaturedWork item)
    {
        return Read(self => self._backing.Contains(item));
    }

    /* IEnumerable<> */
    public IEnumerator<Zalsabex.Broker.Api.FeaturedWork> GetEnumerator()
    {
        // Because Populate swaps in a new list rather than modifying the old one, this enumerator
        // finishes over the list it started on even if an update lands mid-loop.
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
        // Out-of-range indices yield null rather than an exception: with 3 entries, idx 3 or -1
        // gives null, while idx 0 gives the first entry.
        return this.Read<Object>(self => (idx >= 0 && idx < self._backing.Count) ? (Object)self._backing[idx] : null);
    }

    /// <summary>
    /// Static, so a single Event descriptor is shared by every instance of this class.
    /// </summary>
    static Eldelin.Concurrency.Event<
        System.DataSourceChangedDelegate
    > ChangedEvent = new Eldelin.Concurrency.Event<
        System.DataSourceChangedDelegate>();
}
