/*
 * Holds a remote element made of a selected flag and a PerformerLite payload, filled from a byte
 * buffer by Populate and read through Read-wrapped explicit interface properties. Populate walks
 * tagged property records until it reaches a zero tag, mapping each tag through props to a local
 * id. On every update after the first, it calls WriteBarrier(false) and clears both fields before
 * reading, so a field missing from the update ends at false or null. It raises Changed once all
 * records are read. No remote event ids are handled.
 */
using System;

namespace Eldelin.Broker.Api
{
  public class Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___Proxy
    : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>
  {
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    private readonly long _oid;

    private bool _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___isselected;
    private Zalsabex.Broker.Api.PerformerLite _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___data;
    
    internal Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
      _cx = cx;
      _oid = oid;
    }

    /// <summary>
    /// Both fields are a value type or a reference, so MemberwiseClone copies everything this proxy
    /// holds.
    /// </summary>
    protected override Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___Proxy Copy()
    {
      var copy = ((Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___Proxy)(MemberwiseClone()));
      return copy;
    }

    Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context { get {return _cx; } }
    long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId { get {return _oid; } }

    /// <summary>
    /// Returns both fields to false and null, so an update starts from empty values rather than the
    /// previous ones.
    /// </summary>
    internal void Reset()
    {
      _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___isselected = default(bool);
      _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___data = default(Zalsabex.Broker.Api.PerformerLite);
    }

    /// <summary>
    /// The tag k indexes props directly, so every nonzero tag in the buffer must be a valid index
    /// into props.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
      if (!initial)
      {
        WriteBarrier(false);
        Reset();
      }
      int k;
      // A zero tag ends the record list. For example, a buffer holding a tag that maps to local id
      // 1, then true, then 0 sets the flag and leaves the payload null after the Reset.
      while ((k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
      {
        var p = props[k];
        switch (p.LocalId)
        {
          case 1:
            _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___isselected = ((bool)Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos));
            break;
          case 2:
            _backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___data = ((Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos));
            break;
          // An unknown local id is skipped through its mapping so that pos stays aligned with the
          // next tag.
          default:
            p.Skip(r, ref pos);
            break;
        }
      }
      // Raised only for updates, after both fields are set, so handlers never see a half-read
      // state.
      if (!initial)
        FireEvent(Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___ChangedEvent, h => h(this));
    }

    /// <summary>
    /// Any event id throws MissingEventException, since this proxy declares no events beyond
    /// Changed.
    /// </summary>
    void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
      switch (eid)
      {
        default:
          throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
      }
    }

    event Action<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>> Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>.Changed
    {
      add {AddHandler(Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___ChangedEvent, value);}
      remove {RemoveHandler(Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___ChangedEvent, value);}
    }

    bool Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>.IsSelected
    {
      get {return Read(self => self._backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___isselected);}
    }

    Zalsabex.Broker.Api.PerformerLite Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>.Data
    {
      get {return Read(self => self._backing__Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___data);}
    }

    /// <summary>
    /// Static key shared by all instances; handlers are registered against it together with the
    /// instance through AddHandler.
    /// </summary>
    static Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>>> Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___ChangedEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.PerformerLite>>>();
  } // Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_PerformerLite___Proxy
}
