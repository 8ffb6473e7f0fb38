/*
 * A read-only list proxy of histogram items keyed by Location, whose contents arrive as bytes
 * through a remoting context. Populate decodes a count and that many objects, then swaps in the
 * new list; on any call after the first it calls WriteBarrier before the swap and raises Changed
 * afterwards. Every read member goes through Read, and every IList member that would change the
 * list throws NotSupportedException. NotifyEvent handles no event ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Location = Zalsabex.Broker.Api.Location;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_Location_____Proxy : 
    SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_Location_____Proxy, RemotingThread>, 
    Zalsabex.Broker.Remoting.IReferenceTypeProxy,
    DataList<HistogramItem<Location>>,
    IList<HistogramItem<Location>>, System.IDataSource {

    /// <summary>
    /// The context decodes each element in Populate and is exposed with _oid through
    /// IReferenceTypeProxy.
    /// </summary>
    private readonly IRemotingContext _cx;
    private readonly long _oid;
    /// <summary>
    /// Only assigned whole, in Populate and Copy; this class never adds to or removes from it.
    /// </summary>
    private List<HistogramItem<Location>> _backing = new List<HistogramItem<Location>>();
    
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_Location_____Proxy(IRemotingContext cx, long oid) {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_Location_____Proxy Copy() {
        var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_HistogramItem__Eldelin_Broker_Api_Location_____Proxy)MemberwiseClone();
        _backing = new List<HistogramItem<Location>>(_backing);
        return copy;
    }

    IRemotingContext IReferenceTypeProxy.Context {
        get { return _cx; }
    }

    long IReferenceTypeProxy.ObjectId {
        get { return _oid; }
    }

    /// <summary>
    /// Reads an integer count n, then n objects each decoded by the context, leaving pos just past
    /// the last one. For example, a count of 3 reads three objects into a list of capacity 3.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        int n = RemotingUtils.ReadInteger(r, ref pos);
        var list = new List<HistogramItem<Location>>(n);
        for (int i = 0; i < n; i++) {
            var elt = (HistogramItem<Location>)_cx.GetObject(r, ref pos);
            list.Add(elt);
        }

        // The first population sets the list directly, with no WriteBarrier call and no Changed
        // event.
        if (initial) {
            _backing = list;
            return;
        }
        // Later updates call WriteBarrier before replacing the list and notify Changed handlers
        // only after the new list is in place.
        WriteBarrier(false);
        _backing = list;
        FireEvent<DataSourceChangedDelegate>(ChangedEvent, h => h(this));
    }

    /// <summary>
    /// This proxy defines no events, so any id throws MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        throw new MissingEventException("unknown event id: " + eid);
    }

    /// <summary>
    /// A static key shared by all instances, passed to AddHandler, RemoveHandler and FireEvent.
    /// </summary>
    private static readonly Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

    event DataSourceChangedDelegate System.IDataSource.Changed {
        add {
            AddHandler(ChangedEvent, value);
        }
        remove {
            RemoveHandler(ChangedEvent, value);
        }
    }

    public bool IsLoading {
        get { return false; }
    }

    /// <summary>
    /// The list is read-only: IsReadOnly returns true, and Insert, RemoveAt, Add, Clear, Remove and
    /// the indexer setter throw.
    /// </summary>
    public void Insert( int index, HistogramItem<Location> item ) {
        throw new System.NotSupportedException();
    }
	 
    public void RemoveAt( int index ) {
        throw new System.NotSupportedException();
    }
	 
    public void Add( HistogramItem<Location> item ) {
        throw new System.NotSupportedException();
    }
	 
    public void Clear() {
        throw new System.NotSupportedException();
    }
	 
    public bool Remove( HistogramItem<Location> item ) {
        throw new System.NotSupportedException();
    }
	 
    public void CopyTo( HistogramItem<Location>[] array, int arrayIndex ) {
        Read(self => self._backing).CopyTo(array, arrayIndex);
    }
	 
    public int Count {
        get { return Read(self => self._backing.Count); }
    }
	 
    public bool IsReadOnly {
        get { return true; }
    }
	 
    public int IndexOf( HistogramItem<Location> item ) {
        return Read(self => self._backing.IndexOf(item));
    }
	 
    public HistogramItem<Location> this[int index] {
        get { return Read(self => self._backing[index]); }
        set { throw new System.NotSupportedException(); }
    }
	 
    public bool Contains( HistogramItem<Location> item ) {
        return Read(self => self._backing.Contains(item));
    }
	 
    public IEnumerator<HistogramItem<Location>> GetEnumerator() {
        return Read(self => self._backing).GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator() {
        return Read(self => self._backing).GetEnumerator();
    }

    /// <summary>
    /// Unlike subscript_get, an index outside the list throws from the list's indexer.
    /// </summary>
    object System.IDataSource.this[int index] {
        get { return Read(self => self._backing)[index]; }
    }

    /// <summary>
    /// Returns the same value as Count.
    /// </summary>
    public int property_count {
        get { return Count; }
    }

    /// <summary>
    /// Returns null rather than throwing when idx is out of range, such as -1 or idx equal to
    /// Count.
    /// </summary>
    public object subscript_get( int idx ) {
        return Read(self => {
                if (idx < 0 || idx >= self._backing.Count) return null;
                return self._backing[idx];
        });
    }
}
