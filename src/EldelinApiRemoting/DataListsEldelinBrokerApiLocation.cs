/*
 * Two read-only list proxies, one of BumpMachine and one of Location, mirror a remote list known
 * by a remoting context and an object id. Populate decodes an integer count and then that many
 * objects from a byte buffer, moving a shared position forward, and builds a new list that
 * replaces the held one. After the first fill, each later Populate calls WriteBarrier before the
 * swap and then fires the Changed event. Queries run through Read on the held list, and every
 * mutating IList member throws NotSupportedException, so the contents change only through
 * Populate.
 */
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using System;
using System.Collections.Generic;
using Location = Zalsabex.Broker.Api.Location;
/// <summary>
/// Mirror of a remote list of BumpMachine objects; the context and object id are exposed only
/// through the explicit IReferenceTypeProxy members.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BumpMachine___Proxy: SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BumpMachine___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<BumpMachine>, System.Collections.Generic.IList<BumpMachine>, System.Collections.Generic.ICollection<BumpMachine>, System.Collections.Generic.IEnumerable<BumpMachine>, IDataSource {
    IRemotingContext _cx;
    long _oid;
    List<BumpMachine> _backing=new List<BumpMachine>();
    /// <summary>
    /// Static, so one Event serves every instance of this class; handlers attached through
    /// IDataSource.Changed are called with the proxy that changed.
    /// </summary>
    static Event<DataSourceChangedDelegate> ChangedEvent=new Event<DataSourceChangedDelegate>(); 
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BumpMachine___Proxy(IRemotingContext cx, long oid){
        _cx = cx;
        _oid = oid;
    }
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BumpMachine___Proxy Copy(){
        var ret = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BumpMachine___Proxy)MemberwiseClone();
        _backing = new List<BumpMachine>(_backing);
        return ret;
    }
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }
    /// <summary>
    /// Reads from r starting at pos and leaves pos just past the last decoded object, so the caller
    /// can keep decoding from there. For a count of 3 it makes three GetObject calls, each moving
    /// pos on. A negative count makes the List constructor throw ArgumentOutOfRangeException before
    /// anything is replaced.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos){
        var count = RemotingUtils.ReadInteger(r, ref pos);
        var backing = new List<BumpMachine>(count);
        for(var i=0; i<count; ++i){
            var val = (BumpMachine)_cx.GetObject(r, ref pos);
            backing.Add(val);
        }
        // The initial fill swaps in the new list with no barrier and no event; later fills call
        // WriteBarrier first and raise Changed only once the new list is in place.
        if(initial){
            _backing = backing;
        } else { 
            WriteBarrier(false);
            _backing = backing;
            FireEvent(ChangedEvent, h=>h(this));
        }
    }
    /// <summary>
    /// No event ids are handled, so any id sent for this object throws MissingEventException.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos){
        switch(eid){
            default: throw new MissingEventException("unknown event id: "+eid);
        }
    }
    event DataSourceChangedDelegate IDataSource.Changed{ 
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }
    public bool IsLoading{
        get{
            return false;
        }
    }
    /// <summary>
    /// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all throw, in line with
    /// IsReadOnly returning true.
    /// </summary>
    public void Insert(int index, BumpMachine item){
        throw new NotSupportedException();
    }
    public void RemoveAt(int index){
        throw new NotSupportedException();
    }
    public void Add(BumpMachine item){
        throw new NotSupportedException();
    }
    public void Clear(){
        throw new NotSupportedException();
    }
    public bool Remove(BumpMachine item){
        throw new NotSupportedException();
    }
    public void CopyTo(BumpMachine[] array, int arrayIndex){
        Read(self=>self._backing).CopyTo(array, arrayIndex);
    }
    public int Count{
        get{
            return Read(self=>self._backing.Count);
        }
    }
    public bool IsReadOnly{
        get{
            return true;
        }
    }
    public int IndexOf(BumpMachine item){
        return Read(self=>self._backing.IndexOf(item));
    }
    /// <summary>
    /// An index outside 0 to Count-1 throws ArgumentOutOfRangeException from List, unlike
    /// subscript_get.
    /// </summary>
    public BumpMachine this[int index]{
        get{
            return Read(self=>self._backing[index]);
        }
        set{
            throw new NotSupportedException();
        }
    }
    public bool Contains(BumpMachine item){
        return Read(self=>self._backing.Contains(item));
    }
    public System.Collections.Generic.IEnumerator<BumpMachine> GetEnumerator(){
        return Read(self=>self._backing).GetEnumerator();
    }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator(){
        return Read(self=>self._backing).GetEnumerator();
    }
    /// <summary>
    /// Reads the list through Read and then indexes it outside the lambda; a bad index throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    object IDataSource.this[int index]{
        get{
            return Read(self=>self._backing)[index];
        }
    }
    public int property_count { get { return Count; } } 
    /// <summary>
    /// Returns null instead of throwing on a bad index: with two items, idx 2 or -1 gives null.
    /// </summary>
    public object subscript_get(int idx){ 
        return Read((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_BumpMachine___Proxy self) => {   
        if(idx < 0 || idx >= self._backing.Count) return null;
        return self._backing[idx];
    } ); 
    }
}
/// <summary>
/// Same decoding, read-only behaviour and Changed notification as the BumpMachine proxy, for the
/// Location type picked by the alias above.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Location___Proxy: SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Location___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<Location>, System.Collections.Generic.IList<Location>, System.Collections.Generic.ICollection<Location>, System.Collections.Generic.IEnumerable<Location>, IDataSource {
    IRemotingContext _cx;
    long _oid;
    List<Location> _backing=new List<Location>();
    static Event<DataSourceChangedDelegate> ChangedEvent=new Event<DataSourceChangedDelegate>(); 
    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Location___Proxy(IRemotingContext cx, long oid){
        _cx = cx;
        _oid = oid;
    }
    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Location___Proxy Copy(){
        var ret = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Location___Proxy)MemberwiseClone();
        _backing = new List<Location>(_backing);
        return ret;
    }
    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
    long IReferenceTypeProxy.ObjectId { get { return _oid; } }
    /// <summary>
    /// Decodes a count and then objects, casting each to Location; an object of another type makes
    /// the cast throw InvalidCastException before the held list is replaced.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos){
        var count = RemotingUtils.ReadInteger(r, ref pos);
        var backing = new List<Location>(count);
        for(var i=0; i<count; ++i){
            var val = (Location)_cx.GetObject(r, ref pos);
            backing.Add(val);
        }
        // Only non-initial fills call WriteBarrier and raise Changed after the swap.
        if(initial){
            _backing = backing;
        } else { 
            WriteBarrier(false);
            _backing = backing;
            FireEvent(ChangedEvent, h=>h(this));
        }
    }
    /// <summary>
    /// Any event id throws MissingEventException, since none are handled.
    /// </summary>
    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos){
        switch(eid){
            default: throw new MissingEventException("unknown event id: "+eid);
        }
    }
    event DataSourceChangedDelegate IDataSource.Changed{ 
        add { AddHandler(ChangedEvent, value); }
        remove { RemoveHandler(ChangedEvent, value); }
    }
    public bool IsLoading{
        get{
            return false;
        }
    }
    /// <summary>
    /// Every mutator here throws; the list changes only through Populate.
    /// </summary>
    public void Insert(int index, Location item){
        throw new NotSupportedException();
    }
    public void RemoveAt(int index){
        throw new NotSupportedException();
    }
    public void Add(Location item){
        throw new NotSupportedException();
    }
    public void Clear(){
        throw new NotSupportedException();
    }
    public bool Remove(Location item){
        throw new NotSupportedException();
    }
    public void CopyTo(Location[] array, int arrayIndex){
        Read(self=>self._backing).CopyTo(array, arrayIndex);
    }
    public int Count{
        get{
            return Read(self=>self._backing.Count);
        }
    }
    public bool IsReadOnly{
        get{
            return true;
        }
    }
    public int IndexOf(Location item){
        return Read(self=>self._backing.IndexOf(item));
    }
    /// <summary>
    /// Out-of-range indexes throw from List; use subscript_get for a null result instead.
    /// </summary>
    public Location this[int index]{
        get{
            return Read(self=>self._backing[index]);
        }
        set{
            throw new NotSupportedException();
        }
    }
    public bool Contains(Location item){
        return Read(self=>self._backing.Contains(item));
    }
    public System.Collections.Generic.IEnumerator<Location> GetEnumerator(){
        return Read(self=>self._backing).GetEnumerator();
    }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator(){
        return Read(self=>self._backing).GetEnumerator();
    }
    /// <summary>
    /// Indexes the list returned by Read outside the lambda; a bad index throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    object IDataSource.this[int index]{
        get{
            return Read(self=>self._backing)[index];
        }
    }
    public int property_count { get { return Count; } } 
    /// <summary>
    /// Bounds are checked inside Read, so an index below 0 or at or past Count gives null.
    /// </summary>
    public object subscript_get(int idx){ 
        return Read((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Location___Proxy self) => {   
        if(idx < 0 || idx >= self._backing.Count) return null;
        return self._backing[idx];
    } ); 
    }
}
