/*
 * Connects a source-control object to the remoting layer. Create builds a proxy for a remote
 * object id, and Populate passes incoming property bytes to that proxy. Serialize writes a local
 * object's non-default properties as tag and value pairs. Call reads a method id from the wire and
 * invokes the matching method on the local object; in this adapter only ConvenienceSwitch reports
 * back through cb_result.
 */
using Zalsabex.Broker.Remoting;
using Base;
using System;
using System.IO;

public class Eldelin_Broker_Api_SourceControl_Adapter:ITypeAdapter {
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_SourceControl_Adapter(IRemotingContext cx) {
        _cx=cx;
    }

    public object Create(long oid) {
        return new Eldelin_Broker_Api_SourceControl_Proxy(_cx,oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var proxy=(Eldelin_Broker_Api_SourceControl_Proxy)obj;
        proxy.Populate(props,initial,r,ref pos);
    }

    public void Serialize(object obj, Stream stream) {
        var src=(Zalsabex.Broker.Api.SourceControl)obj;
        // A property equal to its default (null string, false) is left out. For example, an object
        // whose only set value is SupportsStandby emits tag 3, the boolean, then tag 0.
        if(src.Status!=default) {
            RemotingUtils.WriteFlexInt( 1, stream);
            RemotingUtils.WriteString(src.Status,stream);
        }
        if(src.DisplayName!=default) {
            RemotingUtils.WriteFlexInt( 2, stream);
            RemotingUtils.WriteString(src.DisplayName,stream);
        }
        if(src.SupportsStandby) {
            RemotingUtils.WriteFlexInt( 3, stream);
            RemotingUtils.WriteBoolean(src.SupportsStandby,stream);
        }
        if(src.ControlKey!=default) {
            RemotingUtils.WriteFlexInt( 4, stream);
            RemotingUtils.WriteString(src.ControlKey,stream);
        }
        // No property uses tag 0, so it closes the list.
        RemotingUtils.WriteFlexInt( 0,stream);
    }

    public void Bind(object obj) {}

    public void Unbind(object obj) {}

    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
        var proxy=(Zalsabex.Broker.Api.SourceControl)obj;
        switch(methodid) {
            // Standby and ToggleStandby take no callback, so these ids return without calling
            // cb_result.
            case( 125) : {
                proxy.Standby();
                break;
            }
            case( 126) : {
                proxy.ToggleStandby();
                break;
            }
            case( 127) : {
                // Success becomes an empty byte payload; a failure is wrapped so its error reaches
                // cb_result.
                proxy.ConvenienceSwitch((Result result)=>{if(result.IsSuccess){cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));}else{cb_result(new Result<byte[]>(result));}});
                break;
            }
            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid);
        }
    }
}
