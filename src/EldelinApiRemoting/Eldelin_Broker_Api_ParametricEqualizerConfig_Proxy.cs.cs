/*
 * Mirrors a remote parametric equalizer configuration. Populate decodes property id/value pairs
 * into one cached spec, which the Spec getter returns through Read without a remote call. Unlike
 * the item proxies, an update after the first fill only clears and refills the cache and raises no
 * event. SetSpec, LoadPreset and ResetToDefault each post an action that encodes the arguments
 * into a buffer and sends a numbered method call. The reply goes to the optional callback through
 * the caller-side context.
 */
using System.IO;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using SC = System.Collections;
using SCG = System.Collections.Generic;


public class Eldelin_Broker_Api_ParametricEqualizerConfig_Proxy
   : SharedObject<Eldelin_Broker_Api_ParametricEqualizerConfig_Proxy, RemotingThread>,
     IReferenceTypeProxy,
     Zalsabex.Broker.Api.ParametricEqualizerConfig
{
    private readonly IRemotingContext _cx;
    private readonly long _oid;

   private Zalsabex.Broker.Api.ParametricEqualizerSpec _backing__Eldelin_Broker_Api_ParametricEqualizerConfig_spec;

    internal Eldelin_Broker_Api_ParametricEqualizerConfig_Proxy(IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_ParametricEqualizerConfig_Proxy Copy()
    {
        var clone = (Eldelin_Broker_Api_ParametricEqualizerConfig_Proxy) MemberwiseClone();
        return clone;
    }

    IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }

    long IReferenceTypeProxy.ObjectId { get { return _oid; } }

    internal void Reset()
    {
		// Clearing means a later update that omits the spec leaves Spec null.
		_backing__Eldelin_Broker_Api_ParametricEqualizerConfig_spec = null;
    }

    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
        if ( !initial )
        {
            // Only updates after the first fill clear the cache; the first fill decodes straight
            // into the fields.
            WriteBarrier();
            Reset();
        }

        int id;
        // A zero id ends the list; every other id indexes props, and the mapping's LocalId, where
        // 1 is the spec, chooses the field.
        while ( (id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0 )
        {
            var mapping = props[id];
            switch (mapping.LocalId)
            {
				case 1:
					_backing__Eldelin_Broker_Api_ParametricEqualizerConfig_spec = (Zalsabex.Broker.Api.ParametricEqualizerSpec)_cx.GetObject(r, ref pos);
					break;
                default:
                    // Skipping through the mapping keeps pos aligned for the next id.
                    mapping.Skip(r, ref pos);
                    break;
            }
        }

        // Nothing runs here, because this type has no Changed event to raise.
        if (!initial)
        {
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
   void Zalsabex.Broker.Api.ParametricEqualizerConfig.SetSpec(Zalsabex.Broker.Api.ParametricEqualizerSpec @spec, bool @apply, Base.ResultCallback @cb_result)
   {
       Post((clientcx) =>
           {
              using ( var mem = new MemoryStream() )
              {
										// Arguments go into the buffer in parameter order: the
										// spec object first, then the apply flag.
										_cx.PutObject((object)@spec, mem, false);
                 RemotingUtils.WriteBoolean((bool)@apply, mem);
                 // Ids 377 to 379 address this type's three calls; the item proxy sends the same
                 // calls under 380 to 382.
                 _cx.CallMethod(_oid, 377, mem.ToArray(),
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
										_cx.PutObject((object)@preset, mem, false);
                 _cx.CallMethod(_oid, 378, mem.ToArray(),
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
                 // ResetToDefault has no arguments, so the payload is empty.
                 _cx.CallMethod(_oid, 379, mem.ToArray(),
                         (result) =>
                             {
                                 if (@cb_result != null)
                                     clientcx.Post(() => @cb_result(new Base.Result(result)));
                             });
              }
           });
   }

   Zalsabex.Broker.Api.ParametricEqualizerSpec Zalsabex.Broker.Api.ParametricEqualizerConfig.Spec { get { return Read(self => self._backing__Eldelin_Broker_Api_ParametricEqualizerConfig_spec); } }
}
