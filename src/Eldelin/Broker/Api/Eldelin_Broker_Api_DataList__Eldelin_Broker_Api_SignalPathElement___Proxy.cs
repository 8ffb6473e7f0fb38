using System;
using System.Collections.Generic;

namespace Eldelin.Broker.Api
{
  /// <summary>
  /// Read-only client-side mirror of a remote list of SignalPathElement items. Every mutating member throws
  /// NotSupportedException.
  /// </summary>
  public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SignalPathElement___Proxy
    : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SignalPathElement___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SignalPathElement>, System.Collections.Generic.IList<Zalsabex.Broker.Api.SignalPathElement>, System.Collections.Generic.ICollection<Zalsabex.Broker.Api.SignalPathElement>, System.Collections.Generic.IEnumerable<Zalsabex.Broker.Api.SignalPathElement>, System.Collections.IEnumerable, System.IDataSource
  {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;
    private List<Zalsabex.Broker.Api.SignalPathElement> _backing = new List<Zalsabex.Broker.Api.SignalPathElement>();

    internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SignalPathElement___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
      _cx = cx;
      _oid = oid;
    }

    protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SignalPathElement___Proxy Copy()
    {
      var copy = ((Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SignalPathElement___Proxy)(MemberwiseClone()));
      // This replaces the list on the original object, not on the copy. After the call the copy
      // holds the old list instance, and the original gets a fresh duplicate of it.
      this._backing = new List<Zalsabex.Broker.Api.SignalPathElement>(_backing);
      return copy;
    }

    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get {return _cx; } }
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get {return _oid; } }

    /// <summary>
    /// The wire format is a count followed by that many objects. The new list is fully built before
    /// it replaces the old one, so readers never see a half-filled list. A count of zero gives an
    /// empty list.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
      var count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
      var backing = new List<Zalsabex.Broker.Api.SignalPathElement>(count);
      for (int i = 0; i < count; i++)
      {
        var element = ((Zalsabex.Broker.Api.SignalPathElement)_cx.GetObject(r, ref pos));
        backing.Add(element);
      }
      if (initial)
      {
        this._backing = backing;
      }
      else
      {
        // Updates go through the write barrier before the list is swapped, and Changed fires only
        // after the swap. The initial fill skips both.
        WriteBarrier(false);
        this._backing = backing;
        FireEvent(ChangedEvent, h => h(this));
      }
    }

    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
      switch (eid)
      {
        default:
          throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
      }
    }

    event System.DataSourceChangedDelegate System.IDataSource.Changed
    {
      add {AddHandler(ChangedEvent, value);}
      remove {RemoveHandler(ChangedEvent, value);}
    }

    public bool IsReadOnly
    {
      get {return true;}
    }

    public bool IsLoading
    {
      get {return false;}
    }

    public void Insert(int index, Zalsabex.Broker.Api.SignalPathElement item)
    {
      throw new NotSupportedException();
    }

    public void RemoveAt(int index)
    {
      throw new NotSupportedException();
    }

    public void Add(Zalsabex.Broker.Api.SignalPathElement item)
    {
      throw new NotSupportedException();
    }

    public void Clear()
    {
      throw new NotSupportedException();
    }

    public bool Remove(Zalsabex.Broker.Api.SignalPathElement item)
    {
      throw new NotSupportedException();
    }

    public void CopyTo(Zalsabex.Broker.Api.SignalPathElement[] array, int arrayIndex)
    {
      // Read returns the list itself, so the copy happens outside the Read call.
      Read(self => self._backing).CopyTo(array, arrayIndex);
    }

    public int Count
    {
      get {return Read(self => self._backing.Count);}
    }

    public int IndexOf(Zalsabex.Broker.Api.SignalPathElement item)
    {
      return Read(self => self._backing.IndexOf(item));
    }

    public Zalsabex.Broker.Api.SignalPathElement this[int index]
    {
      get {return Read(self => self._backing[index]);}
      set {throw new NotSupportedException();}
    }

    public bool Contains(Zalsabex.Broker.Api.SignalPathElement item)
    {
      return Read(self => self._backing.Contains(item));
    }

    public System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.SignalPathElement> GetEnumerator()
    {
      // The enumerator belongs to the list that is current at call time. Later updates install a
      // new list rather than modifying that one.
      return ((System.Collections.Generic.IEnumerator<Zalsabex.Broker.Api.SignalPathElement>)(Read(self => self._backing).GetEnumerator()));
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return Read(self => self._backing).GetEnumerator();
    }

    object System.IDataSource.this[int index]
    {
      // Unlike subscript_get, an out-of-range index here throws from the list indexer.
      get {return Read(self => self._backing)[index];}
    }

    public int property_count
    {
      get {return Count;}
    }

    /// <summary>
    /// Returns null for any index outside 0..Count-1 instead of throwing. For example, on a list of
    /// 3 items, indexes -1 and 3 both give null.
    /// </summary>
    public object subscript_get(int idx)
    {
      return Read<object>(self =>
        {
          if (idx < 0 || idx >= self._backing.Count)
          {
            return null;
          }
          else
          {
            return self._backing[idx];
          }
        });
    }

    static Eldelin.Concurrency.Event<System.DataSourceChangedDelegate> ChangedEvent = new Eldelin.Concurrency.Event<System.DataSourceChangedDelegate>();
  } // Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_SignalPathElement___Proxy
}
