/*
 * Client-side proxy for a remote element that pairs a selected flag with a HistoryPlay payload,
 * addressed by a remoting context and a numeric object id. Populate decodes a byte buffer of
 * property entries into two backing fields. On updates that are not the initial fill, it calls
 * WriteBarrier and clears both fields before decoding, and raises Changed afterwards. The
 * IsSelected and Data getters read those fields through the SharedObject Read helper. Incoming
 * event notifications have no recognised ids and always throw.
 */
using System;
using System.Linq;
using Eldelin.Broker;
using Eldelin.Msg.Metadata;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>
{
  private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
  private readonly long _oid;
  private bool _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___isselected;
  private Zalsabex.Broker.Api.HistoryPlay _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___data;
  internal Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
  {
    _cx = cx;
    _oid = oid;
  }
  protected override Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___Proxy Copy()
  {
    // MemberwiseClone copies fields shallowly, so the copy keeps the same context, object id and
    // HistoryPlay reference and still refers to the same remote object.
    Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___Proxy h = (Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___Proxy)this.MemberwiseClone();
    return h;
  }
  Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
  {
    get
    {
      return _cx;
    }
  }
  long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
  {
    get
    {
      return _oid;
    }
  }
  /// <summary>
  /// Clearing before a non-initial decode means any property missing from an update reads back as
  /// false or null rather than keeping its previous value.
  /// </summary>
  internal void Reset()
  {
    _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___isselected = false;
    _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___data = null;
  }
  internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
  {
    if(!initial)
    {
      WriteBarrier(false);
      Reset();
    }
    int k;
    // Entries are read until a zero index ends the list. For example, a non-initial buffer
    // encoding 1, true, 0 sets the selected flag to true and leaves Data null.
    while((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
    {
      // The read index selects the mapping from props, and an index past the end of props throws
      // IndexOutOfRangeException.
      Zalsabex.Broker.Remoting.PropertyMapping p = props[k];
      switch(p.LocalId)
      {
      case 1:
        _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___isselected = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
        break;
      case 2:
        _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___data = (Zalsabex.Broker.Api.HistoryPlay)_cx.GetObject(r, ref pos);
        break;
      default:
        // Unrecognised properties are still consumed through Skip, which keeps pos aligned with
        // the next entry.
        p.Skip(r, ref pos);
        break;
      }
    }
    if(!initial)
    {
      // Changed fires only after every entry has been decoded, so handlers receiving this proxy
      // see the complete new state.
      FireEvent<System.Action<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>>>(Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___ChangedEvent, h => h.Invoke(this));
    }
  }
  void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
  {
    {
      int h;
      // With no cases in the switch, every event id reaches the MissingEventException below.
      switch(eid)
      {
      }
      throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid.ToString());
    }
  }
  event System.Action<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>> Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>.Changed
  {
    add
    {
      AddHandler<System.Action<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>>>(Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___ChangedEvent, value);
    }
    remove
    {
      RemoveHandler<System.Action<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>>>(Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___ChangedEvent, value);
    }
  }
  bool Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>.IsSelected
  {
    get
    {
      return Read<bool>(self => self._backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___isselected);
    }
  }
  Zalsabex.Broker.Api.HistoryPlay Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>.Data
  {
    get
    {
      return Read<Zalsabex.Broker.Api.HistoryPlay>(self => self._backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___data);
    }
  }
  /// <summary>
  /// A single static descriptor, shared by all instances, names the Changed event for AddHandler,
  /// RemoveHandler and FireEvent.
  /// </summary>
  private static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>>> Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_HistoryPlay___ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.HistoryPlay>>>();
}
