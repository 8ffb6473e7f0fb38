/*
 * Adapts SpeakerSetupRule for remoting. Create returns a proxy for an object id, and Populate
 * forwards property bytes to that proxy. Serialize writes the local rule's fields as number-value
 * pairs closed by 0, and Call decodes three setter calls by id. Each Call case reads exactly one
 * argument from r at pos and reports back through cb_result.
 */
using System;

using System.IO;

using Messaging;

using Zalsabex.Broker.Remoting;
using Base;

namespace Eldelin.Broker.Api
{
public class Eldelin_Broker_Api_SpeakerSetupRule_Adapter : ITypeAdapter {

  public Eldelin_Broker_Api_SpeakerSetupRule_Adapter(IRemotingContext cx) {
    _cx = cx;
  }
  public object Create(long oid) {
    return new Eldelin_Broker_Api_SpeakerSetupRule_Proxy(_cx, oid);
  }
  
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
    var o = (Eldelin_Broker_Api_SpeakerSetupRule_Proxy)obj;
    o.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, System.IO.Stream stream) {
    var o = (Zalsabex.Broker.Api.SpeakerSetupRule)obj;
    if (o.Channel != null) {
        RemotingUtils.WriteFlexInt(1, stream);
        _cx.PutObject(o.Channel, stream,false);
    }
    // The three doubles are skipped when equal to zero. A rule with GainDb -3, DistanceCm 0 and
    // ComputedDelayMs 0 writes only field 2 of these. ComputedDelayMs is sent here, but no Call
    // case sets it.
    if (o.GainDb != 0) {
        RemotingUtils.WriteFlexInt(2, stream);
        RemotingUtils.WriteDouble(o.GainDb, stream);
    }
    if (o.DistanceCm != 0) {
        RemotingUtils.WriteFlexInt(3, stream);
        RemotingUtils.WriteDouble(o.DistanceCm, stream);
    }
    if (o.ComputedDelayMs != 0) {
        RemotingUtils.WriteFlexInt(4, stream);
        RemotingUtils.WriteDouble(o.ComputedDelayMs, stream);
    }
    // InvertPhase is a boolean here and is written only when true.
    if (o.InvertPhase) {
        RemotingUtils.WriteFlexInt(5, stream);
        RemotingUtils.WriteBoolean(o.InvertPhase, stream);
    }
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj) {
  }

  public void Unbind(object obj) {
  }

  public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
    var o = (Zalsabex.Broker.Api.SpeakerSetupRule)obj;
switch (methodid) {
        // SetGainDb
        case 390: {
          var __a0 = RemotingUtils.ReadDouble(r, ref pos);
          o.SetGainDb(__a0, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
        }
        break;
        // SetDistanceCm
        case 391: {
          var __a0 = RemotingUtils.ReadDouble(r, ref pos);
          o.SetDistanceCm(__a0, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
        }
        break;
        // SetInvertPhase
        case 392: {
          var __a0 = RemotingUtils.ReadBoolean(r, ref pos);
          o.SetInvertPhase(__a0, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
        }
        break;
        // Any id other than 390 to 392 throws instead of calling back, so cb_result is never
        // invoked for it.
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }

  IRemotingContext _cx;
}

}
