/*
 * Mirrors a remote list of EqualizerBand objects as a read-only local list, tied to a remoting
 * context and an object id. Populate decodes a count and that many objects from a byte buffer,
 * then swaps them in as a whole new list. Each fill after the first also raises the Changed event.
 * Reads go through Read on the shared-object base, and every mutating member throws
 * NotSupportedException, so only Populate changes the contents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Eldelin.Concurrency;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;


public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_EqualizerBand___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_EqualizerBand___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<EqualizerBand>, IDataSource {
    private readonly IRemotingContext _cx;
    private readonly Int64 _oid;
    private List<EqualizerBand> _backing = new List<EqualizerBand>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_EqualizerBand___Proxy( IRemotingContext cx, Int64 oid ) {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// Clones the fields shallowly, then gives this instance a new list holding the same items, so
    /// the clone and this instance end up with separate list objects.
    /// </summary>
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_EqualizerBand___Proxy Copy() {
        Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_EqualizerBand___Proxy ret = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_EqualizerBand___Proxy) MemberwiseClone();
        _backing = new List<EqualizerBand>(_backing);
        return ret;
    }

    IRemotingContext IReferenceTypeProxy.Context {
        get { return _cx; }
    }

    Int64 IReferenceTypeProxy.ObjectId {
        get { return _oid; }
    }

    /// <summary>
    /// Expects at pos an integer count followed by that many encoded objects, each read by the
    /// context, which advances pos. A count of 0 gives an empty list, and a negative count makes
    /// the List constructor throw. The new list is built fully before _backing is replaced, so a
    /// decoding failure leaves the old items in place.
    /// </summary>
    internal void Populate(
        PropertyMapping[] props, Boolean initial, Byte[] r, ref Int32 pos ) {
        Int32 v5_count = RemotingUtils.ReadInteger( r, ref pos );
        List<EqualizerBand> v5 = new List<EqualizerBand>( v5_count );
        {
            for ( Int32 v5_i = 0 ; v5_i < v5_count ; ++v5_i ) {
                EqualizerBand v5_EqualizerBand = (EqualizerBand) _cx.GetObject( r, ref pos );
                v5.Add( v5_EqualizerBand );
            }
        }
        // The first fill assigns directly, with no barrier and no event. Later fills call
        // WriteBarrier first, replace the list, and then notify Changed handlers with this proxy.
        if ( initial ) {
            _backing = v5;
        }
        else {
            WriteBarrier( false );
            _backing = v5;
            FireEvent( ChangedEvent, h => h(this) );
        }
    }

    /// <summary>
    /// This list defines no remote events, so any event id is rejected.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent( Int32 eid, Byte[] r, ref Int32 pos ) {
        throw new MissingEventException( "unknown event id: " + eid );
    }

    private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
    
    event DataSourceChangedDelegate 
    IDataSource.Changed { 
        add { AddHandler( ChangedEvent, value ); }
        remove { RemoveHandler( ChangedEvent, value ); }
    }

    public Boolean IsLoading { get {
        return false;
    } }
    public void Insert( Int32 index, EqualizerBand item ) {
        throw new NotSupportedException();
    }
    public void RemoveAt( Int32 index ) {
        throw new NotSupportedException();
    }
    public void Add( EqualizerBand item ) {
        throw new NotSupportedException();
    }
    public void Clear() {
        throw new NotSupportedException();
    }
    public Boolean Remove( EqualizerBand item ) {
        throw new NotSupportedException();
    }
    public void CopyTo( EqualizerBand[] array, Int32 arrayIndex ) {
        Read( (_0) => _0._backing ).CopyTo(array,arrayIndex);
    }
    public Int32 Count { get {
        return Read( (_0) => _0._backing.Count ); 
    } }
    public Boolean IsReadOnly { get {
        return true;
    } }
    public Int32 IndexOf( EqualizerBand item ) {
        return Read( (_0) => _0._backing.IndexOf(item) );
    }
    public EqualizerBand this[Int32 index] { get {
        return Read( (_0) => _0._backing[index] );
    } set {
        throw new NotSupportedException();
    } }
    public Boolean Contains( EqualizerBand item ) {
        return Read( (_0) => _0._backing.Contains(item) );
    }
    /// <summary>
    /// Enumerates the list that is current at the call. Populate replaces the list rather than
    /// editing it, so a later update does not disturb this enumerator.
    /// </summary>
    public IEnumerator<EqualizerBand> GetEnumerator() {
        return Read( (_0) => _0._backing.GetEnumerator() );
    }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
        return Read( (_0) => _0._backing.GetEnumerator() );
    }

    Object IDataSource.this[Int32 index] { get {
        return Read( (_0) => _0._backing[index] );
    } }

    public Int32 property_count { get {
        return Count;
    } }
    /// <summary>
    /// Unlike the indexer, this returns null for an out-of-range index instead of throwing: with 3
    /// items, idx 3 or -1 gives null, and idx 2 gives the last item.
    /// </summary>
    public Object subscript_get( Int32 idx ) {
        return Read( (_0) => idx >= 0 && idx < _0._backing.Count ? _0._backing[idx] : null );
    }
}
