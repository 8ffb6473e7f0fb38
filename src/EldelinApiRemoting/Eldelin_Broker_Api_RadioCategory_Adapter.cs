/*
 * Encodes a radio category for remoting and routes incoming data to its proxy. When they are not
 * default, Serialize writes the id, name, image and description under tags 1 to 4, passing the
 * image to the context's PutObject, and closes with a 0 tag. Create builds the proxy and Populate
 * fills it, both using the shared context.
 */
using System;
using System.IO;
using Base;
using Base;
using Eldelin;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using MusicDb;
using Zalsabex.Broker.Remoting;
using Eldelin.Broker.Api;

public class Eldelin_Broker_Api_RadioCategory_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_RadioCategory_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_RadioCategory_Proxy(_cx, oid);
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        // Passing any object that is not this proxy type makes the cast throw
        // InvalidCastException.
        var dest = (Eldelin_Broker_Api_RadioCategory_Proxy)obj;
        dest.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        var src = (Zalsabex.Broker.Api.RadioCategory)obj;

        if (src.CategoryId != default(Sooid)) { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteSooid(src.CategoryId, stream); }
        if (src.Name != null) { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteString(src.Name, stream); }
        // The image is written through the context rather than inline; only its tag 3 is written
        // here.
        if (src.Image != null) { RemotingUtils.WriteFlexInt(3, stream); _cx.PutObject(src.Image, stream, false); }
        if (src.Description != null) { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteString(src.Description, stream); }

        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        var o = (Zalsabex.Broker.Api.RadioCategory)obj;

        // There are no cases, so every method id ends in the throw below.
        switch (methodid)
        {
            // no interface methods
        }
        throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString());
    }
}
