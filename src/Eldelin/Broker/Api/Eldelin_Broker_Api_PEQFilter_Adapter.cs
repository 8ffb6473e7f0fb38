/*
 * Adapts PEQFilter for remoting. Create returns a proxy bound to an object id, and Populate
 * forwards property bytes to that proxy. Serialize writes a local filter as numbered fields ending
 * in 0, and Call runs the one supported method on the local filter. Seven of the eight fields are
 * nested objects written through the shared remoting context.
 */
using System;

using System.IO;

using Messaging;

using Zalsabex.Broker.Remoting;
using Base;

namespace Eldelin.Broker.Api
{
public class Eldelin_Broker_Api_PEQFilter_Adapter : ITypeAdapter {

  public Eldelin_Broker_Api_PEQFilter_Adapter(IRemotingContext cx) {
    _cx = cx;
  }
  public object Create(long oid) {
    return new Eldelin_Broker_Api_PEQFilter_Proxy(_cx, oid);
  }
  
  public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
    var o = (Eldelin_Broker_Api_PEQFilter_Proxy)obj;
    o.Populate(props, initial, r, ref pos);
  }

  public void Serialize(object obj, System.IO.Stream stream) {
    var o = (Zalsabex.Broker.Api.PEQFilter)obj;
    // IsEnabled is written only when true, so false and absent look the same on the wire. The
    // remaining fields are omitted when null.
    if (o.IsEnabled) {
        RemotingUtils.WriteFlexInt(1, stream);
        RemotingUtils.WriteBoolean(o.IsEnabled, stream);
    }
    if (o.ParametricEqualizer != null) {
        RemotingUtils.WriteFlexInt(2, stream);
        _cx.PutObject(o.ParametricEqualizer, stream,false);
    }
    if (o.Delay != null) {
        RemotingUtils.WriteFlexInt(3, stream);
        _cx.PutObject(o.Delay, stream,false);
    }
    if (o.SOS != null) {
        RemotingUtils.WriteFlexInt(4, stream);
        _cx.PutObject(o.SOS, stream,false);
    }
    if (o.Remix != null) {
        RemotingUtils.WriteFlexInt(5, stream);
        _cx.PutObject(o.Remix, stream,false);
    }
    if (o.Gain != null) {
        RemotingUtils.WriteFlexInt(6, stream);
        _cx.PutObject(o.Gain, stream,false);
    }
    if (o.InvertPhase != null) {
        RemotingUtils.WriteFlexInt(7, stream);
        _cx.PutObject(o.InvertPhase, stream,false);
    }
    if (o.Mute != null) {
        RemotingUtils.WriteFlexInt(8, stream);
        _cx.PutObject(o.Mute, stream,false);
    }
    RemotingUtils.WriteFlexInt(0, stream);
  }

  public void Bind(object obj) {
  }

  public void Unbind(object obj) {
  }

  public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
    var o = (Zalsabex.Broker.Api.PEQFilter)obj;
switch (methodid) {
        // SetEnabled
        case 397: {
          // Reads one boolean at pos and advances pos past it. The callback turns success into an
          // empty reply and wraps a failure as Result<byte[]>.
          var __a0 = RemotingUtils.ReadBoolean(r, ref pos);
          o.SetEnabled(__a0, result => { if (result.IsSuccess) { cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes)); } else { cb_result(new Result<byte[]>(result)); } });
        }
        break;
        default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
  }

  IRemotingContext _cx;
}

}
