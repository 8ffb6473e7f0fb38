/*
 * Adapts RestoreStatus objects for remoting. Serialize writes the progress state, result status
 * and progress percent as tagged fields 1 to 3, each only when present, followed by a 0 end tag.
 * Call forwards two commands that take no arguments to the local object. Create and Populate build
 * and fill the proxy for a remote id.
 */
using System;
using System.IO;
using Eldelin.Broker.Api;

public class Zalsabex_Broker_Api_RestoreStatus_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Zalsabex_Broker_Api_RestoreStatus_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }
    
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_RestoreStatus_Proxy(_cx, oid);
    }
    
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var impl = (Eldelin_Broker_Api_RestoreStatus_Proxy)obj;
        impl.Populate(props, initial, r, ref pos);
    }
    
    public void Serialize(object obj, System.IO.Stream stream)
    {
        var impl = (Zalsabex.Broker.Api.RestoreStatus)obj;
        if (impl.ProgressState != null) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1,stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteString(impl.ProgressState,stream);
        }
        if (impl.ResultStatus != null) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2,stream);
        Zalsabex.Broker.Remoting.RemotingUtils.WriteString(impl.ResultStatus,stream);
        }
        if (impl.ProgressPercent != null) {
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3,stream);
        // ProgressPercent uses the optional-integer encoding rather than a plain integer write.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalInteger(impl.ProgressPercent,stream);
        }
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0,stream);
    }
    
    public void Bind(object obj)
    {}
    
    public void Unbind(object obj)
    {}
    
    public void Call(object obj,int methodid,byte[] r,ref int pos,Base.ResultCallback<byte[]> cb_result)
    {
        var impl = (Zalsabex.Broker.Api.RestoreStatus)obj;
        switch(methodid){
            // Cancel and BreakDelay take no arguments, so r and pos are left untouched. Neither
            // case calls cb_result.
            case 204: impl.Cancel(); break;
            case 205: impl.BreakDelay(); break;
            default: throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+methodid);
        }
    }
}
