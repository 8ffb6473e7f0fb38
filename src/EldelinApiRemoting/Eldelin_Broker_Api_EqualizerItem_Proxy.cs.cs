/*
 * Mirrors a remote equalizer item locally. Populate decodes a stream of property id/value pairs
 * into four cached fields, and the property getters return those cached values through Read
 * without contacting the remote side. An update after the first fill clears the cache, refills it,
 * then fires Changed with this proxy. SetPreampGainDb and ResetAll post actions that encode their
 * arguments and send a numbered method call through the context. The reply goes back to an
 * optional callback through the caller-side context.
 */
using System;
using System.IO;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using SC = System.Collections;
using SCG = System.Collections.Generic;


public class Eldelin_Broker_Api_EqualizerItem_Proxy
   : SharedObject<Eldelin_Broker_Api_EqualizerItem_Proxy, RemotingThread>,
     IReferenceTypeProxy,
     Zalsabex.Broker.Api.EqualizerItem
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;

    /// <summary>
    /// Cached property values, written only by Populate and Reset; getters return them as they were
    /// left by the last Populate.
    /// </summary>
    private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.EqualizerBand> _backing__Eldelin_Broker_Api_EqualizerItem_bands;
    private double _backing__Eldelin_Broker_Api_EqualizerItem_minpreampgaindb;
    private double _backing__Eldelin_Broker_Api_EqualizerItem_maxpreampgaindb;
    private double _backing__Eldelin_Broker_Api_EqualizerItem_preampgaindb;

    internal Eldelin_Broker_Api_EqualizerItem_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_EqualizerItem_Proxy Copy()
    {
        // MemberwiseClone is shallow, so the clone shares the same bands list reference as well as
        // the context and object id.
        var clone = (Eldelin_Broker_Api_EqualizerItem_Proxy) MemberwiseClone();
        return clone;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }

    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    /// <summary>
    /// Clears every cached value to null or 0.0, so a property missing from an update message reads
    /// as null or zero afterwards.
    /// </summary>
    internal void Reset()
    {
        _backing__Eldelin_Broker_Api_EqualizerItem_bands = null;
        _backing__Eldelin_Broker_Api_EqualizerItem_minpreampgaindb = 0;
        _backing__Eldelin_Broker_Api_EqualizerItem_maxpreampgaindb = 0;
        _backing__Eldelin_Broker_Api_EqualizerItem_preampgaindb = 0;
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // The first fill skips the clear and the event; a later update runs WriteBarrier then
        // Reset before decoding, so omitted properties fall back to defaults.
        if ( !initial )
        {
            WriteBarrier();
            Reset();
        }

        int id;
        // A zero id ends the list; e.g. ids 2 then 0 set only the minimum preamp gain, reading one
        // double after the 2. Each id indexes props, so it must lie inside that array, and the
        // mapping's LocalId, not the wire id, picks the field.
        while ( (id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0 )
        {
            var mapping = props[id];
            switch (mapping.LocalId)
            {
   case 1:
      _backing__Eldelin_Broker_Api_EqualizerItem_bands = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.EqualizerBand>)_cx.GetObject(r, ref pos);
      break;

   case 2:
      _backing__Eldelin_Broker_Api_EqualizerItem_minpreampgaindb = RemotingUtils.ReadDouble(r, ref pos);
      break;

   case 3:
      _backing__Eldelin_Broker_Api_EqualizerItem_maxpreampgaindb = RemotingUtils.ReadDouble(r, ref pos);
      break;

   case 4:
      _backing__Eldelin_Broker_Api_EqualizerItem_preampgaindb = RemotingUtils.ReadDouble(r, ref pos);
      break;
                default:
                    // Skipping by the mapping consumes the unknown value so pos stays aligned for
                    // the next id.
                    mapping.Skip(r, ref pos);
                    break;
            }
        }

        if (!initial)
        {
      // Fires only after every field is decoded, so handlers see the complete new state.
      FireEvent<Action<Zalsabex.Broker.Api.EqualizerItem>>(Eldelin_Broker_Api_EqualizerItem_ChangedEvent, h => h(this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
            default:
                // No events are handled for this type, so any event id throws.
                throw new MissingEventException("unknown event id: " + eid);
        }
    }
   /// <summary>
   /// Static key shared by all instances of this type; the Changed accessors and FireEvent all go
   /// through it.
   /// </summary>
   private static Event<Action<Zalsabex.Broker.Api.EqualizerItem>> Eldelin_Broker_Api_EqualizerItem_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.EqualizerItem>>();
   event Action<Zalsabex.Broker.Api.EqualizerItem> Zalsabex.Broker.Api.EqualizerItem.Changed { add { AddHandler(Eldelin_Broker_Api_EqualizerItem_ChangedEvent, value); } remove { RemoveHandler(Eldelin_Broker_Api_EqualizerItem_ChangedEvent, value); } }
   void Zalsabex.Broker.Api.EqualizerItem.SetPreampGainDb(double @gain_db, Base.ResultCallback @cb_result)
   {
       Post((clientcx) =>
           {
              using ( var mem = new MemoryStream() )
              {
                 // The gain is the only argument, written as one double.
                 RemotingUtils.WriteDouble((double)@gain_db, mem);
                 _cx.CallMethod(_oid, 383, mem.ToArray(),
                         (result) =>
                             {
                                 // With a null callback the reply is dropped; otherwise the result
                                 // is wrapped and posted through clientcx rather than run inside
                                 // the reply handler.
                                 if (@cb_result != null)
                                     clientcx.Post(() => @cb_result(new Base.Result(result)));
                             });
              }
           });
   }

   void Zalsabex.Broker.Api.EqualizerItem.ResetAll(Base.ResultCallback @cb_result)
   {
       Post((clientcx) =>
           {
              using ( var mem = new MemoryStream() )
              {
                 // No arguments, so an empty payload is sent.
                 _cx.CallMethod(_oid, 384, mem.ToArray(),
                         (result) =>
                             {
                                 if (@cb_result != null)
                                     clientcx.Post(() => @cb_result(new Base.Result(result)));
                             });
              }
           });
   }

   Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.EqualizerBand> Zalsabex.Broker.Api.EqualizerItem.Bands { get { return Read(self => self._backing__Eldelin_Broker_Api_EqualizerItem_bands); } }

   double Zalsabex.Broker.Api.EqualizerItem.MinPreampGainDb { get { return Read(self => self._backing__Eldelin_Broker_Api_EqualizerItem_minpreampgaindb); } }

   double Zalsabex.Broker.Api.EqualizerItem.MaxPreampGainDb { get { return Read(self => self._backing__Eldelin_Broker_Api_EqualizerItem_maxpreampgaindb); } }

   double Zalsabex.Broker.Api.EqualizerItem.PreampGainDb { get { return Read(self => self._backing__Eldelin_Broker_Api_EqualizerItem_preampgaindb); } }
}
