/*
 * Adapts a VirtualQueryElement of AlbumLite to the remoting layer. Create builds a proxy for an
 * object id, and Populate passes incoming property bytes to that proxy. Serialize writes the live
 * element as tagged fields. The element forwards no events and exposes no callable methods.
 */
using System;
using System.IO;
using Eldelin.Broker.Api;
using Eldelin.Broker.Api.Remote;

public class Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Set once by the constructor and kept for the adapter's lifetime. Create passes it to each
    /// proxy, and Serialize uses it to write the Data object.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___Proxy(_cx, oid);
    }

    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___Proxy ob = (Eldelin_Broker_Api_VirtualQueryElement__Eldelin_Broker_Api_AlbumLite___Proxy)obj;
        ob.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, System.IO.Stream stream)
    {
        // Each field is written as a tag followed by its value, but only when it differs from its
        // default. A false IsSelected or a null Data is therefore conveyed by leaving its tag out.
        // For example, a selected element with no Data writes tag 1, true, then tag 0.
        Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.AlbumLite> ob = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.AlbumLite>)obj;
        if (ob.IsSelected) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(ob.IsSelected, stream);
        }

        if (((object)ob.Data) != null) {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject((object)ob.Data, stream, false);
        }

        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// No events are subscribed, so Bind and its counterpart Unbind have nothing to attach or
    /// detach.
    /// </summary>
    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.AlbumLite> nob = (Zalsabex.Broker.Api.VirtualQueryElement<Zalsabex.Broker.Api.AlbumLite>)obj;
        switch (methodid) {
        default:
            // Every method id reaches this branch, because the element has no callable operations.
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }

}
