/*
 * Mirrors a remote parametric equalizer item that also acts as a parametric equalizer
 * configuration. A single cached spec backs the Spec getter, and Populate decodes property
 * id/value pairs into it. An update after the first fill clears the cache, refills it, then fires
 * the item's Changed event with this proxy. The config methods post actions that encode their
 * arguments and send a numbered method call through the context. The reply returns to an optional
 * callback via the caller-side context.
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


public class Eldelin_Broker_Api_ParametricEqualizerItem_Proxy
   : SharedObject<Eldelin_Broker_Api_ParametricEqualizerItem_Proxy, RemotingThread>,
     IReferenceTypeProxy,
     Zalsabex.Broker.Api.ParametricEqualizerItem, Zalsabex.Broker.Api.ParametricEqualizerConfig
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;

   /// <summary>
   /// Only Populate and Reset write this field; Spec reads it without a remote call.
   /// </summary>
   private Zalsabex.Broker.Api.ParametricEqualizerSpec _backing__Eldelin_Broker_Api_ParametricEqualizerConfig_spec;

    internal Eldelin_Broker_Api_ParametricEqualizerItem_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_ParametricEqualizerItem_Proxy Copy()
    {
        // Shallow clone: the copy shares the same spec reference, context and object id.
        var clone = (Eldelin_Broker_Api_ParametricEqualizerItem_Proxy) MemberwiseClone();
        return clone;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }

    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    internal void Reset()
    {
		// After this a message that omits the spec leaves Spec null.
		_backing__Eldelin_Broker_Api_ParametricEqualizerConfig_spec = null;
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        // WriteBarrier and Reset run only on updates, before any decoding, so the first fill
        // neither clears nor raises Changed.
        if ( !initial )
        {
            WriteBarrier();
            Reset();
        }

        int id;
        // Reads ids until zero; e.g. an update holding only the terminating zero leaves Spec null
        // and still fires Changed. Each id indexes props, and LocalId 1 selects the spec.
        while ( (id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0 )
        {
            var mapping = props[id];
            switch (mapping.LocalId)
            {
				case 1:
					_backing__Eldelin_Broker_Api_ParametricEqualizerConfig_spec = (Zalsabex.Broker.Api.ParametricEqualizerSpec)_cx.GetObject(r, ref pos);
					break;
                default:
                    // The mapping skips the unknown value so pos stays on the next id.
                    mapping.Skip(r, ref pos);
                    break;
            }
        }

        if (!initial)
        {
      // Runs after decoding finishes, passing this proxy to each handler as the item.
      FireEvent<Action<Zalsabex.Broker.Api.ParametricEqualizerItem>>(Eldelin_Broker_Api_ParametricEqualizerItem_ChangedEvent, h => h(this));
        }
    }

    void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
    {
        switch (eid)
        {
            default:
                // No events are handled, so any id throws.
                throw new MissingEventException("unknown event id: " + eid);
        }
    }
   /// <summary>
   /// Static key shared by every instance of this type, used by the Changed accessors and
   /// FireEvent.
   /// </summary>
   private static Event<Action<Zalsabex.Broker.Api.ParametricEqualizerItem>> Eldelin_Broker_Api_ParametricEqualizerItem_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.ParametricEqualizerItem>>();
   event Action<Zalsabex.Broker.Api.ParametricEqualizerItem> Zalsabex.Broker.Api.ParametricEqualizerItem.Changed { add { AddHandler(Eldelin_Broker_Api_ParametricEqualizerItem_ChangedEvent, value); } remove { RemoveHandler(Eldelin_Broker_Api_ParametricEqualizerItem_ChangedEvent, value); } }
   void Zalsabex.Broker.Api.ParametricEqualizerConfig.SetSpec(Zalsabex.Broker.Api.ParametricEqualizerSpec @spec, bool @apply, Base.ResultCallback @cb_result)
   {
       Post((clientcx) =>
           {
              using ( var mem = new MemoryStream() )
              {
										// The spec object is written first and the apply flag
										// after it.
										_cx.PutObject((object)@spec, mem, false);
                 RemotingUtils.WriteBoolean((bool)@apply, mem);
                 // The same SetSpec call goes out under 380 here and 377 from the standalone
                 // config proxy.
                 _cx.CallMethod(_oid, 380, mem.ToArray(),
                         (result) =>
                             {
                                 // A null callback drops the reply; otherwise the wrapped result
                                 // is posted through clientcx.
                                 if (@cb_result != null)
                                     clientcx.Post(() => @cb_result(new Base.Result(result)));
                             });
              }
           });
   }

   void Zalsabex.Broker.Api.ParametricEqualizerConfig.LoadPreset(Zalsabex.Broker.Api.ParametricEqualizerPreset @preset, Base.ResultCallback @cb_result)
   {
       Post((clientcx) =>
           {
              using ( var mem = new MemoryStream() )
              {
										// The preset object is the only argument in the buffer.
										_cx.PutObject((object)@preset, mem, false);
                 _cx.CallMethod(_oid, 381, mem.ToArray(),
                         (result) =>
                             {
                                 if (@cb_result != null)
                                     clientcx.Post(() => @cb_result(new Base.Result(result)));
                             });
              }
           });
   }

   void Zalsabex.Broker.Api.ParametricEqualizerConfig.ResetToDefault(Base.ResultCallback @cb_result)
   {
       Post((clientcx) =>
           {
              using ( var mem = new MemoryStream() )
              {
                 // No arguments, so the payload is empty.
                 _cx.CallMethod(_oid, 382, mem.ToArray(),
                         (result) =>
                             {
                                 if (@cb_result != null)
                                     clientcx.Post(() => @cb_result(new Base.Result(result)));
                             });
              }
           });
   }

   /// <summary>
   /// Returns the cached spec through Read; it stays as the last Populate left it.
   /// </summary>
   Zalsabex.Broker.Api.ParametricEqualizerSpec Zalsabex.Broker.Api.ParametricEqualizerConfig.Spec { get { return Read(self => self._backing__Eldelin_Broker_Api_ParametricEqualizerConfig_spec); } }
}
