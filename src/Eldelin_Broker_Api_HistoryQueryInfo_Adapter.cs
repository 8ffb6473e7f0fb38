/*
 * Converts HistoryQueryInfo values for the remoting layer. Create and Populate build and fill a
 * proxy for a remote object id. Serialize writes a local value as tagged fields ending in a 0 tag,
 * and Call dispatches incoming method ids on a local object.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker;
using Eldelin.Broker.Api;
using Eldelin.Broker.Remoting;

public class Eldelin_Broker_Api_HistoryQueryInfo_Adapter : ITypeAdapter 
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_HistoryQueryInfo_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_HistoryQueryInfo_Proxy(_cx, oid);
    }
	public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
	{
	    var h = (Eldelin_Broker_Api_HistoryQueryInfo_Proxy) obj;
		h.Populate(props, initial, r, ref pos);
	}
    public void Serialize(object obj, Stream stream)
    {
        var h = (HistoryQueryInfo)obj;
        // PlayDate is written under tag 1 only when it is non-null; when it is null, the output is
        // just the 0 terminator.
        if (h.PlayDate != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.PlayDate, stream, false);
        }
        
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj)
    {

    }
    public void Unbind(object obj)
    {

    }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        var h = (HistoryQueryInfo) obj;
            
        switch (methodid)
        {
            // Id 991 reads no arguments from r and never calls cb_result.
            case 991:
                ((IDisposable)h).Dispose();
                break;
            default:
                throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }

    }
}
