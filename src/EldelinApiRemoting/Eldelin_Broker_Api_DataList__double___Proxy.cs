/*
 * Mirrors a remote list of doubles as a read-only local IList, keyed by a remoting context and
 * object id. Populate reads an element count and that many doubles from a byte buffer, builds a
 * new list and swaps it in, raising Changed only on updates after the initial load. Every read
 * member reads the current list through the base class Read call, and every mutating member throws
 * NotSupportedException.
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


public class Eldelin_Broker_Api_DataList__double___Proxy : SharedObject<Eldelin_Broker_Api_DataList__double___Proxy, RemotingThread>, IReferenceTypeProxy, DataList<double>, IList<double>, ICollection<double>, IEnumerable<double>, System.Collections.IEnumerable, IDataSource {

        private readonly IRemotingContext _cx;

private readonly long _oid;

/// <summary>
/// Only ever swapped for a new list, so an enumerator over an earlier list is not disturbed by a
/// later Populate.
/// </summary>
private List<double> _backing = new List<double>();

              internal Eldelin_Broker_Api_DataList__double___Proxy( IRemotingContext cx,  long oid) : base() {

    _cx = cx;
_oid = oid;

}

protected override Eldelin_Broker_Api_DataList__double___Proxy Copy() {

    var r = (Eldelin_Broker_Api_DataList__double___Proxy)base.MemberwiseClone();

          _backing = new List<double>(_backing);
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
/// Reads an integer count then that many doubles, advancing pos past them; for example, count 3
/// consumes three ReadDouble calls.
/// </summary>
internal  void  Populate ( PropertyMapping[] props,  bool initial,  byte[] r, ref int pos) {

    int count = RemotingUtils.ReadInteger(r, ref pos); // elements

    var newData = new List<double>(count);
    for (int i = 0; i < count; ++i) {
        var p0 = RemotingUtils.ReadDouble(r, ref pos);
        newData.Add(p0);
    }
    // Initial loads skip WriteBarrier and the event; on later loads the event fires only once the
    // new list is in place.
    if (initial) {
        _backing = newData;
    } else {
        WriteBarrier(false);
        _backing = newData;
        FireEvent(ChangedEvent, list => list.Invoke ( this ) );
    }

}

/// <summary>
/// No remote events exist for this list, so any id raises MissingEventException.
/// </summary>
void IReferenceTypeProxy.NotifyEvent ( int eid,  byte[] r, ref int pos) {

    throw new MissingEventException("unknown event id: " + eid);

}

       event DataSourceChangedDelegate IDataSource.Changed { add { AddHandler(ChangedEvent, value); } remove { RemoveHandler(ChangedEvent, value); } }

private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();

public         bool IsLoading { get { return false; } }

/// <summary>
/// All mutators throw, consistent with IsReadOnly.
/// </summary>
public         void  Insert ( int index,  double item) {

          throw new NotSupportedException();

}
public         void  RemoveAt ( int index) {

          throw new NotSupportedException();

}
public         void  Add ( double item) {

          throw new NotSupportedException();

}
public         void  Clear () {

          throw new NotSupportedException();

}
public         bool  Remove ( double item) {

          throw new NotSupportedException();

}
public         void  CopyTo ( double[] array,  int arrayIndex) {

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
public         int  IndexOf ( double item) {

          return Read(self => self._backing.IndexOf(item));

}
public         double this[int index]{

get {

          // An index outside 0 to Count minus 1 throws ArgumentOutOfRangeException from the list
          // indexer.
          return Read(self => self._backing[index]);

}

set {

          throw new NotSupportedException();

}

}
public         bool  Contains ( double item) {

          return Read(self => self._backing.Contains(item));

}
public         System.Collections.Generic.IEnumerator<double> GetEnumerator(){

          return Read(self => self._backing).GetEnumerator();

}
         System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator(){

          return Read(self => self._backing).GetEnumerator();

}
         object IDataSource.this[int index]{

get {

          return Read(self => self._backing)[index];

}

}
public         int property_count{

get {

          return this.Count;

}

}
public         object subscript_get ( int idx) {

          // The cast to object gives both lambda returns a common type, since null and double have
          // none; out-of-range indexes return null.
          return Read(self => { if ( idx < 0 || idx >= self._backing.Count) return null; else return (object)self._backing[idx]; } );

}
}
