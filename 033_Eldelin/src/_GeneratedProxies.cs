using System;
using Eldelin;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Eldelin.Broker.Messaging;
using Eldelin.Broker.Remoting;
using Eldelin.Broker.Api;
using System.Collections.Generic;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy, Eldelin.Broker.RemotingThread>, Eldelin.Broker.Remoting.IReferenceTypeProxy, Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.PerformerWithExtras>, System.Collections.Generic.IList<Eldelin.Broker.Api.PerformerWithExtras>, System.Collections.Generic.ICollection<Eldelin.Broker.Api.PerformerWithExtras>, System.Collections.Generic.IEnumerable<Eldelin.Broker.Api.PerformerWithExtras>, System.Collections.IEnumerable, System.IDataSource
{
    // constructor
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy(Eldelin.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }


	//the remoting context
    readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

	//the oid for this object
    readonly long _oid;

    private List<Eldelin.Broker.Api.PerformerWithExtras> _backing = new List<Eldelin.Broker.Api.PerformerWithExtras>();

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy Copy()
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy)this.MemberwiseClone();

        // Shallow copy anything that needs it
        _backing = new List<Eldelin.Broker.Api.PerformerWithExtras>(_backing);

        return copy;
    }

	
    Eldelin.Broker.Remoting.IRemotingContext Eldelin.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
    long Eldelin.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }


	
    private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();


	
    /// <summary>
    /// Reads a count, then that many objects from r, starting at pos. pos ends just past the last
    /// object, so the caller can keep reading the same buffer.
    /// </summary>
    internal void Populate( PropertyMapping[] props, bool initial, byte[] r, ref int pos) {

        // A count of zero gives an empty list. A negative count makes the List constructor throw
        // before any object is read.
        int ccount = RemotingUtils.ReadInteger(r, ref pos);

        // Builds a fresh list rather than refilling _backing. A reader then sees either the whole
        // old list or the whole new one, never a half-filled one.
        List<Eldelin.Broker.Api.PerformerWithExtras> newd = new List<Eldelin.Broker.Api.PerformerWithExtras>(ccount);



        for (int h=0; h<ccount; h++) {
            Eldelin.Broker.Api.PerformerWithExtras o = (Eldelin.Broker.Api.PerformerWithExtras)_cx.GetObject(r, ref pos);
            newd.Add(o);
        }


        // The first fill happens before any listener can hold this list, so it skips the barrier
        // and raises no Changed event.
        if (initial) {
            _backing = newd;
        }
        else {

            // Comes before the swap so the write follows the SharedObject rules that Read relies
            // on.
            WriteBarrier(false);

            _backing = newd;

            // Fires only after _backing points to the new list, so a handler reading the list sees
            // the update.
            FireEvent<System.DataSourceChangedDelegate>(ChangedEvent, delegate(System.DataSourceChangedDelegate h) { h(this); });
        }
    }


    /// <summary>
    /// This list declares no remote events, so every event id is refused.
    /// </summary>
    void Eldelin.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        throw new Eldelin.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }

    

    event System.DataSourceChangedDelegate System.IDataSource.Changed { add { AddHandler<System.DataSourceChangedDelegate>(ChangedEvent, value); } remove { RemoveHandler<System.DataSourceChangedDelegate>(ChangedEvent, value); } }

    public bool IsLoading {
        get { return false; }
    }

    /// <summary>
    /// The list mirrors remote state and is read-only: every edit throws NotSupportedException,
    /// matching IsReadOnly.
    /// </summary>
    public void Insert(int index, Eldelin.Broker.Api.PerformerWithExtras item)
    { throw new System.NotSupportedException(); }

    public void RemoveAt(int index)
    { throw new System.NotSupportedException(); }

    public void Add(Eldelin.Broker.Api.PerformerWithExtras item)
    { throw new System.NotSupportedException(); }

    public void Clear()
    { throw new System.NotSupportedException(); }

    public bool Remove(Eldelin.Broker.Api.PerformerWithExtras item)
    { throw new System.NotSupportedException(); }

    /// <summary>
    /// Copies from the list reference taken inside Read. Populate replaces that list rather than
    /// changing it, so the copy is one consistent snapshot.
    /// </summary>
    public void CopyTo(Eldelin.Broker.Api.PerformerWithExtras[] array,int arrayIndex)
    { Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy self) { return self._backing; }).CopyTo(array, arrayIndex); }

    public int Count {
        get { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy self) { return self._backing.Count; }); }
    }

    public bool IsReadOnly {
        get { return true; }
    }

    public int IndexOf(Eldelin.Broker.Api.PerformerWithExtras item)
    { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy self) { return self._backing.IndexOf(item); }); }

    /// <summary>
    /// An index outside 0..Count-1 throws ArgumentOutOfRangeException. subscript_get returns null
    /// instead.
    /// </summary>
    public Eldelin.Broker.Api.PerformerWithExtras this[int index] {
        get { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy self) { return self._backing[index]; }); }
        set { throw new System.NotSupportedException(); }
    }

    public bool Contains(Eldelin.Broker.Api.PerformerWithExtras item)
    { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy self) { return self._backing.Contains(item); }); }

    /// <summary>
    /// Enumerates the list held when the call was made. A later Populate swaps in a new list and
    /// leaves this one untouched, so enumeration does not see the change.
    /// </summary>
    public IEnumerator<Eldelin.Broker.Api.PerformerWithExtras> GetEnumerator()
    { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy self) { return self._backing; }).GetEnumerator(); }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy self) { return self._backing; }).GetEnumerator(); }

    object System.IDataSource.this[int index] {
        get { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy self) { return self._backing; })[index]; }
    }

    public int property_count {
        get { return Count; }
    }

    /// <summary>
    /// Bounds-checked lookup: with 3 items, idx -1 or 3 gives null, and idx 2 gives the last item.
    /// </summary>
    public object subscript_get(int idx) {
        return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_PerformerWithExtras___Proxy self) {

            if (idx<0 || idx >= self._backing.Count) return null;
            else return self._backing[idx];


        });
    }


}


public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy, Eldelin.Broker.RemotingThread>, Eldelin.Broker.Remoting.IReferenceTypeProxy, Eldelin.Broker.Api.DataList<Eldelin.Broker.Api.AlbumWithExtras>, System.Collections.Generic.IList<Eldelin.Broker.Api.AlbumWithExtras>, System.Collections.Generic.ICollection<Eldelin.Broker.Api.AlbumWithExtras>, System.Collections.Generic.IEnumerable<Eldelin.Broker.Api.AlbumWithExtras>, System.Collections.IEnumerable, System.IDataSource
{
    // constructor
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy(Eldelin.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }


	//the remoting context
    readonly Eldelin.Broker.Remoting.IRemotingContext _cx;

	//the oid for this object
    readonly long _oid;

    private List<Eldelin.Broker.Api.AlbumWithExtras> _backing = new List<Eldelin.Broker.Api.AlbumWithExtras>();

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy Copy()
    {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy)this.MemberwiseClone();

        // Shallow copy anything that needs it
        _backing = new List<Eldelin.Broker.Api.AlbumWithExtras>(_backing);

        return copy;
    }

	
    Eldelin.Broker.Remoting.IRemotingContext Eldelin.Broker.Remoting.IReferenceTypeProxy.Context { get { return _cx; } }
    long Eldelin.Broker.Remoting.IReferenceTypeProxy.ObjectId { get { return _oid; } }


	
    private static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();


	
    /// <summary>
    /// Reads a count, then that many objects from r, starting at pos. pos ends just past the last
    /// object, so the caller can keep reading the same buffer.
    /// </summary>
    internal void Populate( PropertyMapping[] props, bool initial, byte[] r, ref int pos) {

        // A count of zero gives an empty list. A negative count makes the List constructor throw
        // before any object is read.
        int ccount = RemotingUtils.ReadInteger(r, ref pos);

        // Builds a fresh list rather than refilling _backing. A reader then sees either the whole
        // old list or the whole new one, never a half-filled one.
        List<Eldelin.Broker.Api.AlbumWithExtras> newd = new List<Eldelin.Broker.Api.AlbumWithExtras>(ccount);



        for (int h=0; h<ccount; h++) {
            Eldelin.Broker.Api.AlbumWithExtras o = (Eldelin.Broker.Api.AlbumWithExtras)_cx.GetObject(r, ref pos);
            newd.Add(o);
        }


        // The first fill happens before any listener can hold this list, so it skips the barrier
        // and raises no Changed event.
        if (initial) {
            _backing = newd;
        }
        else {

            // Comes before the swap so the write follows the SharedObject rules that Read relies
            // on.
            WriteBarrier(false);

            _backing = newd;

            // Fires only after _backing points to the new list, so a handler reading the list sees
            // the update.
            FireEvent<System.DataSourceChangedDelegate>(ChangedEvent, delegate(System.DataSourceChangedDelegate h) { h(this); });
        }
    }


    /// <summary>
    /// This list declares no remote events, so every event id is refused.
    /// </summary>
    void Eldelin.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        throw new Eldelin.Broker.Remoting.MissingEventException("unknown event id: " + eid);
    }

    

    event System.DataSourceChangedDelegate System.IDataSource.Changed { add { AddHandler<System.DataSourceChangedDelegate>(ChangedEvent, value); } remove { RemoveHandler<System.DataSourceChangedDelegate>(ChangedEvent, value); } }

    public bool IsLoading {
        get { return false; }
    }

    /// <summary>
    /// The list mirrors remote state and is read-only: every edit throws NotSupportedException,
    /// matching IsReadOnly.
    /// </summary>
    public void Insert(int index, Eldelin.Broker.Api.AlbumWithExtras item)
    { throw new System.NotSupportedException(); }

    public void RemoveAt(int index)
    { throw new System.NotSupportedException(); }

    public void Add(Eldelin.Broker.Api.AlbumWithExtras item)
    { throw new System.NotSupportedException(); }

    public void Clear()
    { throw new System.NotSupportedException(); }

    public bool Remove(Eldelin.Broker.Api.AlbumWithExtras item)
    { throw new System.NotSupportedException(); }

    /// <summary>
    /// Copies from the list reference taken inside Read. Populate replaces that list rather than
    /// changing it, so the copy is one consistent snapshot.
    /// </summary>
    public void CopyTo(Eldelin.Broker.Api.AlbumWithExtras[] array,int arrayIndex)
    { Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy self) { return self._backing; }).CopyTo(array, arrayIndex); }

    public int Count {
        get { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy self) { return self._backing.Count; }); }
    }

    public bool IsReadOnly {
        get { return true; }
    }

    public int IndexOf(Eldelin.Broker.Api.AlbumWithExtras item)
    { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy self) { return self._backing.IndexOf(item); }); }

    /// <summary>
    /// An index outside 0..Count-1 throws ArgumentOutOfRangeException. subscript_get returns null
    /// instead.
    /// </summary>
    public Eldelin.Broker.Api.AlbumWithExtras this[int index] {
        get { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy self) { return self._backing[index]; }); }
        set { throw new System.NotSupportedException(); }
    }

    public bool Contains(Eldelin.Broker.Api.AlbumWithExtras item)
    { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy self) { return self._backing.Contains(item); }); }

    /// <summary>
    /// Enumerates the list held when the call was made. A later Populate swaps in a new list and
    /// leaves this one untouched, so enumeration does not see the change.
    /// </summary>
    public IEnumerator<Eldelin.Broker.Api.AlbumWithExtras> GetEnumerator()
    { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy self) { return self._backing; }).GetEnumerator(); }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy self) { return self._backing; }).GetEnumerator(); }

    object System.IDataSource.this[int index] {
        get { return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy self) { return self._backing; })[index]; }
    }

    public int property_count {
        get { return Count; }
    }

    /// <summary>
    /// Bounds-checked lookup: with 3 items, idx -1 or 3 gives null, and idx 2 gives the last item.
    /// </summary>
    public object subscript_get(int idx) {
        return Read(delegate(Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumWithExtras___Proxy self) {

            if (idx<0 || idx >= self._backing.Count) return null;
            else return self._backing[idx];


        });
    }


}
