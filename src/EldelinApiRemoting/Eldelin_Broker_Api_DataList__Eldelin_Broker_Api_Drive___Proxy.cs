/*
 * Exposes a remote list of Drive objects, identified by a remoting context and an object id, as a
 * read-only IList and IDataSource. Populate decodes a count followed by that many objects from a
 * byte buffer and swaps in a whole new backing list. After the first load it also raises the
 * Changed event. Reading members go through Read on the backing list, and every mutating member
 * throws NotSupportedException, so the contents change only through Populate.
 */
#nullable disable
using System;
using System.Collections.Generic;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Drive___Proxy :
    Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Drive___Proxy,
                              Zalsabex.Broker.RemotingThread>,
    IReferenceTypeProxy,
    Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Drive>,
    System.Collections.Generic.IList<Zalsabex.Broker.Api.Drive>,
    System.Collections.Generic.ICollection<Zalsabex.Broker.Api.Drive>,
    System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.Drive>,
    System.Collections.IEnumerable,
    System.IDataSource
{
    private readonly IRemotingContext _cx;
    private readonly long             _oid;

    /// <summary>
    /// Populate replaces this list wholesale and never edits it, so a list obtained earlier through
    /// Read, or an enumerator over it, keeps the old contents after an update.
    /// </summary>
    private List<Zalsabex.Broker.Api.Drive> _backing = new List<Zalsabex.Broker.Api.Drive>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Drive___Proxy(IRemotingContext cx, long oid)
    { 
        _cx = cx; 
        _oid = oid; 
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Drive___Proxy Copy()
    {
        var ret = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Drive___Proxy)MemberwiseClone();

        _backing = new List<Zalsabex.Broker.Api.Drive>(_backing);

        return ret;
    }

    #region IReferenceTypeProxy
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
    /// Wire layout at pos is an integer count, then that many objects, each decoded by the context.
    /// pos is left just past the last object. For a count of 2 the loop calls GetObject twice, and
    /// the new list holds both objects in wire order. props is not read here.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    { 
        int    s0 = RemotingUtils.ReadInteger(r, ref pos);
        List<Zalsabex.Broker.Api.Drive>    v0 = new List<Zalsabex.Broker.Api.Drive>(s0);
        for(int i0 = 0; i0 < s0; ++i0)
        {
           Zalsabex.Broker.Api.Drive a0 = (Zalsabex.Broker.Api.Drive)_cx.GetObject(r, ref pos);
            v0.Add(a0);
        }
        // The new list is fully built before it is assigned, so if decoding throws, the current
        // contents stay as they were. The initial load assigns directly, with no barrier and no
        // notification. Later loads call WriteBarrier first, then assign, then raise Changed with
        // this proxy as the argument.
        if(initial)
            { this._backing = v0; }
        else
        {
            WriteBarrier(false);
            this._backing = v0;
            FireEvent(ChangedEvent,
                      h => h.Invoke(this));
        }
    }

    /// <summary>
    /// No event ids are defined for this type, so every notification is rejected.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    { 
        throw new MissingEventException("unknown event id: " + eid.ToString()); 
    }
    #endregion

    #region IDataSource implementation

    /// <summary>
    /// Static, so a single event object is shared by all instances of this class and passed to
    /// AddHandler and RemoveHandler.
    /// </summary>
    static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent
                                       = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();

    event System.DataSourceChangedDelegate IDataSource.Changed
    { 
        add { AddHandler    (ChangedEvent, value); } 
        remove { RemoveHandler (ChangedEvent, value); } 
    }

    #endregion

    public bool IsLoading
    {
        get
        {
            return false;
        }
    }

    /// <summary>
    /// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all throw, which matches
    /// IsReadOnly returning true.
    /// </summary>
    public void Insert(int index, Zalsabex.Broker.Api.Drive item)
    {
        throw new System.NotSupportedException();
    }

    public void RemoveAt(int index)
    {
        throw new System.NotSupportedException();
    }

    public void Add(Zalsabex.Broker.Api.Drive item)
    {
        throw new System.NotSupportedException();
    }

    public void Clear()
    {
        throw new System.NotSupportedException();
    }

    public bool Remove(Zalsabex.Broker.Api.Drive item)
    {
        throw new System.NotSupportedException();
    }

    public void CopyTo(Zalsabex.Broker.Api.Drive[] array, int arrayIndex)
    {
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

    public int IndexOf(Zalsabex.Broker.Api.Drive item)
    {
        return Read(self => self._backing.IndexOf(item));
    }

    /// <summary>
    /// An out-of-range index throws from List; subscript_get returns null instead.
    /// </summary>
    public Zalsabex.Broker.Api.Drive this[int index]
    {
        get
        {
            return Read(self => self._backing[index]);
        }
        set
        {
            throw new System.NotSupportedException();
        }
    }

    public bool Contains(Zalsabex.Broker.Api.Drive item)
    {
        return Read(self => self._backing.Contains(item));
    }

    public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.Drive> GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return Read(self => self._backing).GetEnumerator();
    }

    object System.IDataSource.this[int index]
    {
        get
        {
            return Read(self => self._backing)[index];
        }
    }

    public int property_count
    {
        get
        {
            return Count;
        }
    }

    /// <summary>
    /// Bounds-checked lookup: with three items, idx 3 or -1 returns null instead of throwing as the
    /// indexer does.
    /// </summary>
    public object subscript_get(int idx)
    {
        return Read(self =>
        {
            if(idx < 0 || idx >= self._backing.Count)
                return null;
            return self._backing[idx];
        });
    }
}
