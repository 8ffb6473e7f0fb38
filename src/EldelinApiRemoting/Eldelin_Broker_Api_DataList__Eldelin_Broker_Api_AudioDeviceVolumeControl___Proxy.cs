/*
 * Mirrors a remote list of AudioDeviceVolumeControl objects as a read-only local IList, tied to a
 * remoting context and object id. Populate decodes a count and that many object references from a
 * byte buffer and swaps in a new list, raising Changed on every load after the first. Readers go
 * through the base class Read call on the current list, and every mutating member throws
 * NotSupportedException, so contents change only when Populate replaces the whole list.
 */
using System;
using Eldelin.Concurrency;
using System.Collections.Generic;
using Zalsabex.Broker.Api;
using System.Linq;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;


public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudioDeviceVolumeControl___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudioDeviceVolumeControl___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<AudioDeviceVolumeControl>, IList<AudioDeviceVolumeControl>, ICollection<AudioDeviceVolumeControl>, IEnumerable<AudioDeviceVolumeControl>, System.Collections.IEnumerable, IDataSource {

        private readonly IRemotingContext _cx;

private readonly long _oid;

/// <summary>
/// Replaced wholesale by Populate and never altered in place by the members shown, so a list
/// already handed to a reader or enumerator keeps its old contents.
/// </summary>
private List<AudioDeviceVolumeControl> _backing = new List<AudioDeviceVolumeControl>();

              internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudioDeviceVolumeControl___Proxy( IRemotingContext cx,  long oid) : base() {

    _cx = cx;
_oid = oid;

}

protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudioDeviceVolumeControl___Proxy Copy() {

    var r = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AudioDeviceVolumeControl___Proxy)base.MemberwiseClone();

          _backing = new List<AudioDeviceVolumeControl>(_backing);
          return r;

}

IRemotingContext IReferenceTypeProxy.Context {

get {

          return _cx;

}

}
long IReferenceTypeProxy.ObjectId {

get {

          return _oid;

}

}

/// <summary>
/// Expects pos at an integer element count; advances pos past the count and every element it reads.
/// </summary>
internal  void  Populate ( PropertyMapping[] props,  bool initial,  byte[] r, ref int pos) {

    int count = RemotingUtils.ReadInteger(r, ref pos); // elements

    // A negative count makes the List constructor throw ArgumentOutOfRangeException; zero yields
    // an empty list.
    var newData = new List<AudioDeviceVolumeControl>(count);
    for (int i = 0; i < count; ++i) {
        // Each element is an object reference resolved through the context; a reference to some
        // other type fails the cast with InvalidCastException.
        var p0 = (AudioDeviceVolumeControl)_cx.GetObject(r, ref pos);
        newData.Add(p0);
    }
    // The first fill assigns directly and raises no Changed event; later fills call WriteBarrier
    // before the swap and raise the event after it.
    if (initial) {
        _backing = newData;
    } else {
        WriteBarrier(false);
        _backing = newData;
        FireEvent(ChangedEvent, list => list.Invoke ( this ) );
    }

}

/// <summary>
/// The list declares no remote events, so every event id is rejected.
/// </summary>
void IReferenceTypeProxy.NotifyEvent ( int eid,  byte[] r, ref int pos) {

    throw new MissingEventException("unknown event id: " + eid);

}

       event DataSourceChangedDelegate IDataSource.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }

/// <summary>
/// Static, so one event key object is shared by every instance; handlers are added and removed
/// through AddHandler and RemoveHandler.
/// </summary>
private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

public         bool IsLoading { get { return false; } }

/// <summary>
/// Insert, RemoveAt, Add, Clear, Remove and the indexer setter all throw, matching IsReadOnly
/// returning true.
/// </summary>
public         void  Insert ( int index,  AudioDeviceVolumeControl item) {

          throw new NotSupportedException();

}
public         void  RemoveAt ( int index) {

          throw new NotSupportedException();

}
public         void  Add ( AudioDeviceVolumeControl item) {

          throw new NotSupportedException();

}
public         void  Clear () {

          throw new NotSupportedException();

}
public         bool  Remove ( AudioDeviceVolumeControl item) {

          throw new NotSupportedException();

}
public         void  CopyTo ( AudioDeviceVolumeControl[] array,  int arrayIndex) {

          Read(self => self._backing).CopyTo(array, arrayIndex);

}
public         int Count {

get {

      return Read(self => self._backing.Count);

}

}
public         bool IsReadOnly {

get {

          return true;

}

}
public         int  IndexOf ( AudioDeviceVolumeControl item) {

          return Read(self => self._backing.IndexOf(item));

}
public         AudioDeviceVolumeControl this[int index]{

get {

          return Read(self => self._backing[index]);

}

set {

          throw new NotSupportedException();

}

}
public         bool  Contains ( AudioDeviceVolumeControl item) {

          return Read(self => self._backing.Contains(item));

}
public         System.Collections.Generic.IEnumerator<AudioDeviceVolumeControl> GetEnumerator(){

          return Read(self => self._backing).GetEnumerator();

}
         System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator(){

          return Read(self => self._backing).GetEnumerator();

}
         object IDataSource.this[int index]{

get {

          // The list is fetched inside Read but indexed outside it, so an out-of-range index
          // throws ArgumentOutOfRangeException.
          return Read(self => self._backing)[index];

}

}
public         int property_count{

get {

          return this.Count;

}

}
/// <summary>
/// Unlike the indexers, returns null for an out-of-range index instead of throwing: with 2
/// elements, idx 2 or -1 gives null.
/// </summary>
public         object subscript_get ( int idx) {

          return Read(self => { if ( idx < 0 || idx >= self._backing.Count) return null; else return self._backing[idx]; } );

}
}
