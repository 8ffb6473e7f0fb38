/*
 * Adapts the EqualizerBand type for remoting. Create builds a proxy for a remote object id, and
 * Populate hands incoming property bytes to that proxy. Serialize writes a local band as numbered
 * fields. Call decodes an incoming method call by id, runs it on the local object and reports the
 * outcome through a callback.
 */
using System;

using System.IO;

using Messaging;

using Zalsabex.Broker.Remoting;
using Base;

namespace Eldelin.Broker.Api
{
public class Eldelin_Broker_Api_EqualizerBand_Adapter : ITypeAdapter {

  public Eldelin_Broker_Api_EqualizerBand_Adapter(IRemotingContext cx) {
    _cx = cx;
  }
  public object Create(long oid) {
    return new Eldelin_Broker_Api_EqualizerBand_Proxy(_cx, oid);
  }
  
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
    var o = (Eldelin_Broker_Api_EqualizerBand_Proxy)obj;
    o.Populate(props, initial, r, ref pos);
  }

  /// <summary>
  /// Each double is written as its field number and then its value, and is skipped when it equals
  /// zero. A band with Frequency 1000 and all gains 0 produces only field 1 followed by the closing
  /// 0. Negative zero compares equal to 0 and is skipped, while NaN does not and is written.
  /// </summary>
  public void Serialize(object obj, System.IO.Stream stream) {
    var o = (Zalsabex.Broker.Api.EqualizerBand)obj;
    if (o.Frequency != 0) {
        RemotingUtils.WriteFlexInt(1, stream);
        RemotingUtils.WriteDouble(o.Frequency, stream);
    }
    if (o.MinGainDb != 0) {
        RemotingUtils.WriteFlexInt(2, stream);
        RemotingUtils.WriteDouble(o.MinGainDb, stream);
    }
    if (o.MaxGainDb != 0) {
        RemotingUtils.WriteFlexInt(3, stream);
        RemotingUtils.WriteDouble(o.MaxGainDb, stream);
    }
    if (o.GainDb != 0) {
        RemotingUtils.WriteFlexInt(4, stream);
        RemotingUtils.WriteDouble(o.GainDb, stream);
    }
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj) {
  }

  public void Unbind(object obj) {
  }

  public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
    var o = (Zalsabex.Broker.Api.EqualizerBand)obj;
switch (methodid) {
        // SetGainDb
        case 389: {
          var __a0 = RemotingUtils.ReadDouble(r, ref pos);
          o.SetGainDb(__a0, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
        }
        break;
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }

  IRemotingContext _cx;
}

}
