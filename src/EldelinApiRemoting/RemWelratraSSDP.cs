/*
 * Client-side proxies for two remote read-only lists of audio device objects, one class per
 * element type, with the same code in each. Each proxy is bound to a remoting context and a remote
 * object id, and gets its contents only through Populate. Populate decodes a count-prefixed run of
 * object references from a byte buffer and swaps in a whole new list. Readers go through the
 * shared-object base's Read, and updates after the first one raise the IDataSource Changed event
 * once the swap is done. Every mutating IList member throws, so the contents change only when a
 * new snapshot is decoded.
 */
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using System.Collections.Generic;
using Eldelin.Concurrency;
#pragma warning disable 109
/// <summary>
/// Read-only proxy for a remote list of CastAudioDevice objects. Its element list is replaced as a
/// whole and never edited in place.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CastAudioDevice___Proxy
   : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CastAudioDevice___Proxy, RemotingThread>
   , IReferenceTypeProxy
   , DataList<Zalsabex.Broker.Api.CastAudioDevice>
   , IList<Zalsabex.Broker.Api.CastAudioDevice>
   , System.IDataSource
{
   /// <summary>
   /// Context used to decode element references in Populate. It is also exposed through
   /// IReferenceTypeProxy.Context.
   /// </summary>
   private readonly IRemotingContext _cx;
   /// <summary>
   /// Id of the remote object this proxy stands for, exposed through IReferenceTypeProxy.ObjectId.
   /// </summary>
   private readonly long _oid;

  // ============================================================================ 
   internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CastAudioDevice___Proxy(IRemotingContext cx, long oid)
   {
      _cx = cx;
      _oid = oid;
   }

   protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CastAudioDevice___Proxy Copy()
   {
      var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_CastAudioDevice___Proxy)MemberwiseClone();
      _backing = new List<Zalsabex.Broker.Api.CastAudioDevice>(_backing);
      return copy;
   }

  // ============================================================================ 
   IRemotingContext IReferenceTypeProxy.Context
   {
      get { return _cx; }
   }

   long IReferenceTypeProxy.ObjectId
   {
      get { return _oid; }
   }

   private List<Zalsabex.Broker.Api.CastAudioDevice> _backing = new List<Zalsabex.Broker.Api.CastAudioDevice>();

   /// <summary>
   /// Reads a length, then exactly that many objects through the context, with each GetObject call
   /// advancing pos past its own bytes. For example, a length of 3 gives three GetObject calls,
   /// leaving pos just after the third object. A length of 0 yields an empty list that still
   /// replaces the old one. The list is fully built before it is assigned, so _backing never holds
   /// a partly decoded snapshot.
   /// </summary>
   internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
   {
      int length = RemotingUtils.ReadInteger(r, ref pos);
      var v = new List<Zalsabex.Broker.Api.CastAudioDevice>(length);
      for (int i = 0; i < length; i++) {
         var o = (Zalsabex.Broker.Api.CastAudioDevice)_cx.GetObject(r, ref pos);
         v.Add(o);
      }

      // The first population assigns directly, with no barrier and no event. Later updates call
      // the base class's WriteBarrier(false) before the swap, and fire Changed only after the new
      // list is in place, so handlers see the new contents.
      if (initial)
         _backing = v;
      else {
         WriteBarrier(false);
         _backing = v;
         FireEvent(ChangedEvent, h=>h(this));
      }

   }

   /// <summary>
   /// The list declares no remote events, so any event id that reaches it is rejected with an
   /// exception.
   /// </summary>
   void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
   {
      throw new MissingEventException("unknown event id: " + eid);
   }

  // ============================================================================ 
   public bool IsLoading
   {
      get { return false; }
   }

   event System.DataSourceChangedDelegate System.IDataSource.Changed
   {
      add { AddHandler(ChangedEvent, value); }
      remove { RemoveHandler(ChangedEvent, value); }
   }
   /// <summary>
   /// Static key passed to AddHandler, RemoveHandler and FireEvent for the IDataSource.Changed
   /// event.
   /// </summary>
   static readonly Event<System.DataSourceChangedDelegate> ChangedEvent = new Event<System.DataSourceChangedDelegate>();

  // ============================================================================ 
   public void Insert(int index, Zalsabex.Broker.Api.CastAudioDevice item)
   {
      // Insert and the other mutators throw NotSupportedException, matching IsReadOnly returning
      // true.
      throw new NotSupportedException();
   }

   public void RemoveAt(int index)
   {
      throw new NotSupportedException();
   }

   public void Add(Zalsabex.Broker.Api.CastAudioDevice item)
   {
      throw new NotSupportedException();
   }

   public void Clear()
   {
      throw new NotSupportedException();
   }

   public bool Remove(Zalsabex.Broker.Api.CastAudioDevice item)
   {
      throw new NotSupportedException();
   }

   public void CopyTo(Zalsabex.Broker.Api.CastAudioDevice[] array, int arrayIndex)
   {
      // Read only supplies the current list reference, and the copy itself runs after that call
      // returns.
      Read(self => self._backing).CopyTo(array, arrayIndex);
   }

   public int Count
   {
      get { return Read(self => self._backing.Count); }
   }

   public bool IsReadOnly
   {
      get { return true; }
   }

   public int IndexOf(Zalsabex.Broker.Api.CastAudioDevice item)
   {
      return Read(self => self._backing.IndexOf(item));
   }

   public Zalsabex.Broker.Api.CastAudioDevice this[int index]
   {
      get { return Read(self => self._backing[index]); }
      set { throw new NotSupportedException(); }
   }

   public bool Contains(Zalsabex.Broker.Api.CastAudioDevice item)
   {
      return Read(self => self._backing.Contains(item));
   }

   public IEnumerator<Zalsabex.Broker.Api.CastAudioDevice> GetEnumerator()
   {
      // The enumerator walks the list that was current when it was obtained. A later Populate
      // assigns a new list rather than editing this one, so the enumerator keeps walking the old
      // snapshot.
      return Read(self => self._backing).GetEnumerator();
   }

   System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
   {
      return Read(self => self._backing).GetEnumerator();
   }

   object System.IDataSource.this[int index]
   {
      // An out-of-range index throws from List's indexer here, unlike subscript_get, which returns
      // null.
      get { return Read(self => self._backing)[index]; }
   }

   public int property_count
   {
      get { return Count; }
   }

   /// <summary>
   /// return the collection's property at indicated offset, which should be a Proxy object
   /// </summary>
   public object subscript_get(int idx)
   {
      // Bounds are checked against the list seen inside Read. For example, with Count 2, an idx of
      // 2 or -1 returns null instead of throwing.
      return Read((self) => {
                     if (idx < 0 || idx >= self._backing.Count) 
                        return null;
                     return self._backing[idx];
                  });
   }
}
#pragma warning restore 109
#pragma warning disable 109
/// <summary>
/// Read-only proxy for a remote list of JalvonoAudioDevice objects. It works like the
/// CastAudioDevice proxy above.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_JalvonoAudioDevice___Proxy
   : SharedObject<Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_JalvonoAudioDevice___Proxy, RemotingThread>
   , IReferenceTypeProxy
   , DataList<Zalsabex.Broker.Api.JalvonoAudioDevice>
   , IList<Zalsabex.Broker.Api.JalvonoAudioDevice>
   , System.IDataSource
{
   private readonly IRemotingContext _cx;
   private readonly long _oid;

  // ============================================================================ 
   internal Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_JalvonoAudioDevice___Proxy(IRemotingContext cx, long oid)
   {
      _cx = cx;
      _oid = oid;
   }

   protected override Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_JalvonoAudioDevice___Proxy Copy()
   {
      var copy = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_JalvonoAudioDevice___Proxy)MemberwiseClone();
      _backing = new List<Zalsabex.Broker.Api.JalvonoAudioDevice>(_backing);
      return copy;
   }

  // ============================================================================ 
   IRemotingContext IReferenceTypeProxy.Context
   {
      get { return _cx; }
   }

   long IReferenceTypeProxy.ObjectId
   {
      get { return _oid; }
   }

   private List<Zalsabex.Broker.Api.JalvonoAudioDevice> _backing = new List<Zalsabex.Broker.Api.JalvonoAudioDevice>();

   /// <summary>
   /// Decodes a count followed by that many object references, advancing pos through the buffer. It
   /// then replaces the whole element list with the decoded one.
   /// </summary>
   internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
   {
      int length = RemotingUtils.ReadInteger(r, ref pos);
      var v = new List<Zalsabex.Broker.Api.JalvonoAudioDevice>(length);
      for (int i = 0; i < length; i++) {
         var o = (Zalsabex.Broker.Api.JalvonoAudioDevice)_cx.GetObject(r, ref pos);
         v.Add(o);
      }

      // On the initial load the list is assigned silently. Later loads go through
      // WriteBarrier(false), assign the new list, and only then notify Changed handlers.
      if (initial)
         _backing = v;
      else {
         WriteBarrier(false);
         _backing = v;
         FireEvent(ChangedEvent, h=>h(this));
      }

   }

   void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
   {
      // No event ids are defined for this list, so every id throws MissingEventException.
      throw new MissingEventException("unknown event id: " + eid);
   }

  // ============================================================================ 
   public bool IsLoading
   {
      get { return false; }
   }

   event System.DataSourceChangedDelegate System.IDataSource.Changed
   {
      add { AddHandler(ChangedEvent, value); }
      remove { RemoveHandler(ChangedEvent, value); }
   }
   static readonly Event<System.DataSourceChangedDelegate> ChangedEvent = new Event<System.DataSourceChangedDelegate>();

  // ============================================================================ 
   public void Insert(int index, Zalsabex.Broker.Api.JalvonoAudioDevice item)
   {
      throw new NotSupportedException();
   }

   public void RemoveAt(int index)
   {
      throw new NotSupportedException();
   }

   public void Add(Zalsabex.Broker.Api.JalvonoAudioDevice item)
   {
      throw new NotSupportedException();
   }

   public void Clear()
   {
      throw new NotSupportedException();
   }

   public bool Remove(Zalsabex.Broker.Api.JalvonoAudioDevice item)
   {
      throw new NotSupportedException();
   }

   public void CopyTo(Zalsabex.Broker.Api.JalvonoAudioDevice[] array, int arrayIndex)
   {
      Read(self => self._backing).CopyTo(array, arrayIndex);
   }

   public int Count
   {
      get { return Read(self => self._backing.Count); }
   }

   public bool IsReadOnly
   {
      get { return true; }
   }

   public int IndexOf(Zalsabex.Broker.Api.JalvonoAudioDevice item)
   {
      return Read(self => self._backing.IndexOf(item));
   }

   public Zalsabex.Broker.Api.JalvonoAudioDevice this[int index]
   {
      get { return Read(self => self._backing[index]); }
      set { throw new NotSupportedException(); }
   }

   public bool Contains(Zalsabex.Broker.Api.JalvonoAudioDevice item)
   {
      return Read(self => self._backing.Contains(item));
   }

   public IEnumerator<Zalsabex.Broker.Api.JalvonoAudioDevice> GetEnumerator()
   {
      return Read(self => self._backing).GetEnumerator();
   }

   System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
   {
      return Read(self => self._backing).GetEnumerator();
   }

   object System.IDataSource.this[int index]
   {
      // Indexing through IDataSource throws for an out-of-range index, as List's indexer does.
      get { return Read(self => self._backing)[index]; }
   }

   public int property_count
   {
      get { return Count; }
   }

   /// <summary>
   /// return the collection's property at indicated offset, which should be a Proxy object
   /// </summary>
   public object subscript_get(int idx)
   {
      // Any index below 0 or at or beyond Count yields null rather than an exception.
      return Read((self) => {
                     if (idx < 0 || idx >= self._backing.Count) 
                        return null;
                     return self._backing[idx];
                  });
   }
}
#pragma warning restore 109
