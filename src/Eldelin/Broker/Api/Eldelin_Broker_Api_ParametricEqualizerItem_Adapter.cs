/*
 * Adapts ParametricEqualizerItem for remoting. Create makes a proxy for an object id, and Populate
 * passes property bytes to it. Serialize writes the single Spec field followed by the closing 0,
 * and Call maps three method ids onto the local item. Object arguments are read back through the
 * same remoting context that writes Spec.
 */
using System;

using System.IO;

using Messaging;

using Zalsabex.Broker.Remoting;
using Base;

namespace Eldelin.Broker.Api
{
public class Eldelin_Broker_Api_ParametricEqualizerItem_Adapter : ITypeAdapter {

  public Eldelin_Broker_Api_ParametricEqualizerItem_Adapter(IRemotingContext cx) {
    _cx = cx;
  }
  public object Create(long oid) {
    return new Eldelin_Broker_Api_ParametricEqualizerItem_Proxy(_cx, oid);
  }
  
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
    var o = (Eldelin_Broker_Api_ParametricEqualizerItem_Proxy)obj;
    o.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, System.IO.Stream stream) {
    var o = (Zalsabex.Broker.Api.ParametricEqualizerItem)obj;
    // A null Spec writes no field, leaving just the terminating 0.
    if (o.Spec != null) {
        RemotingUtils.WriteFlexInt(1, stream);
        _cx.PutObject(o.Spec, stream,false);
    }
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj) {
  }

  public void Unbind(object obj) {
  }

  public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
    var o = (Zalsabex.Broker.Api.ParametricEqualizerItem)obj;
switch (methodid) {
        // SetSpec
        case 384: {
          // The spec object is read first and the boolean after it, so this order must match the
          // order in which the caller wrote them.
          var __a0 = (Zalsabex.Broker.Api.ParametricEqualizerSpec)_cx.GetObject(r, ref pos);
          var __a1 = RemotingUtils.ReadBoolean(r, ref pos);
          o.SetSpec(__a0, __a1, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
        }
        break;
        // LoadPreset
        case 385: {
          var __a0 = (Zalsabex.Broker.Api.ParametricEqualizerPreset)_cx.GetObject(r, ref pos);
          o.LoadPreset(__a0, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
        }
        break;
        // ResetToDefault
        case 386: {
          // ResetToDefault takes no arguments, so nothing is read from r and pos stays where it
          // was.
          o.ResetToDefault(result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
        }
        break;
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }

  IRemotingContext _cx;
}

}
