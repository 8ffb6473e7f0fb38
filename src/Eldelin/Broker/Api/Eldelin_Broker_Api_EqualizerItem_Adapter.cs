/*
 * Adapts EqualizerItem for remoting in the same shape as the other adapters here. Create and
 * Populate work on the proxy type, while Serialize and Call work on the local EqualizerItem. _cx,
 * the remoting context given at construction, is used both to create proxies and to write the
 * nested Bands object.
 */
using System;

using System.IO;

using Messaging;

using Zalsabex.Broker.Remoting;
using Base;

namespace Eldelin.Broker.Api
{
public class Eldelin_Broker_Api_EqualizerItem_Adapter : ITypeAdapter {

  public Eldelin_Broker_Api_EqualizerItem_Adapter(IRemotingContext cx) {
    _cx = cx;
  }
  public object Create(long oid) {
    return new Eldelin_Broker_Api_EqualizerItem_Proxy(_cx, oid);
  }
  
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
    var o = (Eldelin_Broker_Api_EqualizerItem_Proxy)obj;
    o.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, System.IO.Stream stream) {
    var o = (Zalsabex.Broker.Api.EqualizerItem)obj;
    // Bands is an object rather than a number, so it goes through the context's PutObject instead
    // of a raw write, and it is left out entirely when null.
    if (o.Bands != null) {
        RemotingUtils.WriteFlexInt(1, stream);
        _cx.PutObject(o.Bands, stream,false);
    }
    if (o.MinPreampGainDb != 0) {
        RemotingUtils.WriteFlexInt(2, stream);
        RemotingUtils.WriteDouble(o.MinPreampGainDb, stream);
    }
    if (o.MaxPreampGainDb != 0) {
        RemotingUtils.WriteFlexInt(3, stream);
        RemotingUtils.WriteDouble(o.MaxPreampGainDb, stream);
    }
    if (o.PreampGainDb != 0) {
        RemotingUtils.WriteFlexInt(4, stream);
        RemotingUtils.WriteDouble(o.PreampGainDb, stream);
    }
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj) {
  }

  public void Unbind(object obj) {
  }

  /// <summary>
  /// Both methods report success as an empty byte array and wrap a failed result as
  /// Result&lt;byte[]&gt;. ResetAll reads no arguments, so pos is not advanced for it.
  /// </summary>
  public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
    var o = (Zalsabex.Broker.Api.EqualizerItem)obj;
switch (methodid) {
        // SetPreampGainDb
        case 387: {
          var __a0 = RemotingUtils.ReadDouble(r, ref pos);
          o.SetPreampGainDb(__a0, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
        }
        break;
        // ResetAll
        case 388: {
          o.ResetAll(result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
        }
        break;
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }

  IRemotingContext _cx;
}

}
