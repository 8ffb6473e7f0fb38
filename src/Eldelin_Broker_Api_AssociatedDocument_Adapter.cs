/*
 * Adapter that lets the remoting layer handle the AssociatedDocument type. Create builds a proxy
 * bound to the context and object id, and Populate hands incoming bytes to that proxy. Serialize
 * writes the single AuxFile property as id 1, followed by a 0 terminator. Calls are rejected for
 * every method id.
 */
using System;
using System.IO;
using Base;
using Eldelin.Concurrency;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_AssociatedDocument_Adapter : ITypeAdapter {
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_AssociatedDocument_Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new Eldelin_Broker_Api_AssociatedDocument_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        Eldelin_Broker_Api_AssociatedDocument_Proxy target = (Eldelin_Broker_Api_AssociatedDocument_Proxy)obj;
        target.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream) {
        Eldelin.Broker.Api.AssociatedDocument target = (Eldelin.Broker.Api.AssociatedDocument)obj;
        if (target.AuxFile != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(target.AuxFile, stream, false);
        }
        // The 0 ends the property list, so a document with no AuxFile is written as just this
        // terminator.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) {
    }

    public void Unbind(object obj) {
    }

    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
        Eldelin.Broker.Api.AssociatedDocument target = (Eldelin.Broker.Api.AssociatedDocument)obj;
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
