/*
 * Moves a list of discs between the remoting context and the byte stream. Serialize writes the
 * element count and then each disc through the context. The disc proxy's Populate reads them back
 * in that same order. Create builds that proxy for an object id, and Populate forwards received
 * bytes to it. No methods are exposed, so Call throws for any id.
 */
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Sends an album's discs by reference, as the remoting generator (Codegen) writes it for
/// DataList&lt;Disc&gt;, which AlbumLite carries.
/// </summary>
public class Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Disc___Adapter : ITypeAdapter {
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Disc___Adapter(IRemotingContext cx) {
        _cx = cx;
    }

    public object Create(long oid) {
        return new Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Disc___Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {
        var o = (Eldelin_Broker_Api_DataList__Eldelin_Broker_Api_Disc___Proxy)obj;
        o.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream) {
        var o = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Disc>)obj;
        RemotingUtils.WriteInteger(o.Count, stream);
        foreach (var _item in o) {
            _cx.PutObject(_item, stream, false);
        }
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result) {
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
