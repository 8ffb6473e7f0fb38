/*
 * Keeps a read-only local copy of a remote list of AlbumLite objects, tied to an object id in a
 * remoting context. Populate decodes a count-prefixed run of objects from a byte buffer and swaps
 * in a new list. On updates after the first fill, it calls WriteBarrier before the swap and raises
 * the IDataSource Changed event after it. Readers go through the base class's Read.
 */
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using System;
using System.Collections;
using System.Collections.Generic;

public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLite___Proxy : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLite___Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AlbumLite>, IList<Zalsabex.Broker.Api.AlbumLite>, ICollection<Zalsabex.Broker.Api.AlbumLite>, IEnumerable<Zalsabex.Broker.Api.AlbumLite>, IEnumerable, IDataSource
{
   private readonly IRemotingContext _cx;
   private readonly long _oid;
   /// <summary>
   /// Populate replaces this list as a whole and nothing changes it in place, so a list already
   /// handed out by Read stays as it was.
   /// </summary>
   private List<Zalsabex.Broker.Api.AlbumLite> _backing = new List<Zalsabex.Broker.Api.AlbumLite>();

   internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLite___Proxy(IRemotingContext cx, long oid)
   {
      _cx = cx;
      _oid = oid;
   }

   protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLite___Proxy Copy()
   {
      Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLite___Proxy h = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_AlbumLite___Proxy)MemberwiseClone();
      _backing = new List<Zalsabex.Broker.Api.AlbumLite>(_backing);
      return h;
   }

   IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }

   long IReferenceTypeProxy.ObjectId { get { return _oid; } }

   internal void Populate(PropertyMapping[] props, bool initial,
                          byte[] r, ref int pos)
   {
      // Reads an element count, then that many objects, each decoded by the context, which moves
      // pos forward. Capacity is capped at the bytes left, so a corrupt count cannot force a huge
      // allocation: k = 1000 with 40 bytes left reserves 40, and a negative k reserves 0 and adds
      // nothing.
      int k = RemotingUtils.ReadInteger(r, ref pos);
      List<Zalsabex.Broker.Api.AlbumLite> p = new List<Zalsabex.Broker.Api.AlbumLite>(Math.Max(0, Math.Min(k, r.Length - pos)));
      for (int i = 0; i < k; i++) { Zalsabex.Broker.Api.AlbumLite y = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(r, ref pos); p.Add(y); }
      // The first fill assigns the list directly, with no barrier and no event. Later fills call
      // WriteBarrier before the swap and notify Changed handlers only after it.
      if (initial)
      {
         _backing = p;
      }
      else
      {
         WriteBarrier(false);
         _backing = p;
         FireEvent(ChangedEvent, h => h.Invoke(this));
      }
   }

   void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
   {
      // This type defines no remote events, so every event id is rejected.
      throw new MissingEventException("unknown event id: " + eid);
   }

   private static Event<DataSourceChangedDelegate> ChangedEvent = new Event<DataSourceChangedDelegate>();
   event DataSourceChangedDelegate IDataSource.Changed
   {
      add { AddHandler(ChangedEvent, value); }
      remove { RemoveHandler(ChangedEvent, value); }
   }

   public bool IsLoading { get { return false; } }

   /// <summary>
   /// Every mutator, including the indexer setter, throws NotSupportedException, so only Populate
   /// changes the contents.
   /// </summary>
   public void Insert(int index, Zalsabex.Broker.Api.AlbumLite item)
   {
      throw new NotSupportedException();
   }

   public void RemoveAt(int index)
   {
      throw new NotSupportedException();
   }

   public void Add(Zalsabex.Broker.Api.AlbumLite item)
   {
      throw new NotSupportedException();
   }

   public void Clear()
   {
      throw new NotSupportedException();
   }

   public bool Remove(Zalsabex.Broker.Api.AlbumLite item)
   {
      throw new NotSupportedException();
   }

   public void CopyTo(Zalsabex.Broker.Api.AlbumLite[] array, int arrayIndex)
   {
      Read(self => self._backing).CopyTo(array, arrayIndex);
   }

   public int Count { get { return Read(self => self._backing.Count); } }

   public bool IsReadOnly { get { return true; } }

   public int IndexOf(Zalsabex.Broker.Api.AlbumLite item)
   {
      return Read(self => self._backing.IndexOf(item));
   }

   public Zalsabex.Broker.Api.AlbumLite this[int index]
   {
      get { return Read(self => self._backing[index]); }
      set { throw new NotSupportedException(); }
   }

   public bool Contains(Zalsabex.Broker.Api.AlbumLite item)
   {
      return Read(self => self._backing.Contains(item));
   }

   /// <summary>
   /// Enumerates the list that is current at the call. A later Populate installs a new list and
   /// leaves this enumerator on the old one.
   /// </summary>
   public IEnumerator<Zalsabex.Broker.Api.AlbumLite> GetEnumerator()
   {
      return Read(self => self._backing).GetEnumerator();
   }

   IEnumerator IEnumerable.GetEnumerator()
   {
      return Read(self => self._backing).GetEnumerator();
   }

   object IDataSource.this[int index]
   {
      get { return Read(self => self._backing)[index]; }
   }

   public int property_count { get { return Count; } }

   /// <summary>
   /// Returns null instead of throwing when the index is out of range: with 3 items, idx 3 or -1
   /// gives null.
   /// </summary>
   public object subscript_get(int idx)
   {
      return Read(self => (idx < 0 || idx >= self._backing.Count) ? null : self._backing[idx]);
   }

}
