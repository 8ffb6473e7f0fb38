/*
 * Holds remoting adapters for four link types and AppType, and all of them follow one pattern.
 * Create builds an empty instance, Populate fills it from a byte buffer of tag-value pairs ended
 * by 0, and Serialize writes the same format in reverse. Incoming tags map through the
 * PropertyMapping array to local ids, so a reader skips fields it does not handle. Broker
 * references go through the shared IRemotingContext instead of being written inline. None of the
 * adapters exposes callable methods, and Bind and Unbind do nothing.
 */
using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;



public class Eldelin_Broker_Api_MixLink_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_MixLink_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// The oid is not used. The new MixLink keeps its initial field values for any tag that is
    /// absent from the buffer Populate later reads.
    /// </summary>
    public object Create(long oid)
    {
        return new MixLink();
    }


    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        MixLink o = (MixLink) obj;

        int propmask;
        // A zero flex int ends the loop, which matches the 0 that Serialize writes last. The value
        // read is an index into props, not the LocalId itself.
        while ((propmask = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping map = props[propmask];
            switch (map.LocalId) {
case  1: o.MixId = RemotingUtils.ReadSooid(r, ref pos); break;
case  2: o.Broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject(r, ref pos); break;
// Skip moves pos past a value whose LocalId this adapter does not handle, so the next tag is read
// from the right place.
default: map.Skip(r, ref pos); break;
}
        }
    }


    public void Serialize(object obj,  Stream stream)
    {
        MixLink o = (MixLink) obj;

        // A MixId equal to a default Sooid is omitted, so a reader keeps whatever the instance
        // from Create holds. Tag 1 comes before the value, as Populate expects.
        if (o.MixId!=new Sooid())         { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteSooid(o.MixId, stream); }
        // The Broker is written by the context's PutObject, which Populate reads back with
        // GetObject. A null Broker writes nothing.
        if (o.Broker!=null)                     { RemotingUtils.WriteFlexInt(2, stream); _cx.PutObject(o.Broker,stream,false); }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }


    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
// Every methodid gets NotSupported through the callback, so callers receive a failed result for
// any method.
cb_result ((Result<byte[]>)Status.NotSupported);
    }
}



public class Eldelin_Broker_Api_PlaylistLink_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_PlaylistLink_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new PlaylistLink();
    }


    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        PlaylistLink o = (PlaylistLink) obj;

        int propmask;
        while ((propmask = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping map = props[propmask];
            switch (map.LocalId) {
case  1: o.PlaylistId = RemotingUtils.ReadSooid(r, ref pos); break;
case  2: o.Broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject(r, ref pos); break;
default: map.Skip(r, ref pos); break;
}
        }
    }


    public void Serialize(object obj,  Stream stream)
    {
        PlaylistLink o = (PlaylistLink) obj;

        // This follows the same rule as the other link types: only a non-default PlaylistId and a
        // non-null Broker are written, each after its tag, and then the closing 0.
        if (o.PlaylistId!=new Sooid())         { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteSooid(o.PlaylistId, stream); }
        if (o.Broker!=null)                     { RemotingUtils.WriteFlexInt(2, stream); _cx.PutObject(o.Broker,stream,false); }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }


    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
cb_result ((Result<byte[]>)Status.NotSupported);
    }
}



public class Eldelin_Broker_Api_PerformerLink_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_PerformerLink_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new PerformerLink();
    }


    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        PerformerLink o = (PerformerLink) obj;

        int propmask;
        while ((propmask = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping map = props[propmask];
            switch (map.LocalId) {
// Unlike the other links, PerformerId travels as a long, so the writer must use WriteLong to keep
// pos aligned.
case  1: o.PerformerId = RemotingUtils.ReadLong(r, ref pos); break;
case  2: o.Broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject(r, ref pos); break;
default: map.Skip(r, ref pos); break;
}
        }
    }


    public void Serialize(object obj,  Stream stream)
    {
        PerformerLink o = (PerformerLink) obj;

        // A PerformerId of 0 is not sent, and a reader then keeps the value held by the instance
        // from Create.
        if (o.PerformerId!=0)         { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteLong(o.PerformerId, stream); }
        if (o.Broker!=null)                     { RemotingUtils.WriteFlexInt(2, stream); _cx.PutObject(o.Broker,stream,false); }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }


    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
cb_result ((Result<byte[]>)Status.NotSupported);
    }
}



public class Eldelin_Broker_Api_AppType_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_AppType_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new AppType();
    }


    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        AppType o = (AppType) obj;

        int propmask;
        while ((propmask = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            PropertyMapping map = props[propmask];
            switch (map.LocalId) {
// Tags 2 to 9 are all booleans, and Name is the only string field.
case  1: o.Name = RemotingUtils.ReadString(r, ref pos); break;
case  2: o.IsSyncClient = RemotingUtils.ReadBoolean(r, ref pos); break;
case  3: o.SupportsSyncClients = RemotingUtils.ReadBoolean(r, ref pos); break;
case  4: o.SupportsRemoteControl = RemotingUtils.ReadBoolean(r, ref pos); break;
case  5: o.ControlsOthers = RemotingUtils.ReadBoolean(r, ref pos); break;
case  6: o.LibrarySupported = RemotingUtils.ReadBoolean(r, ref pos); break;
case  7: o.SharesZones = RemotingUtils.ReadBoolean(r, ref pos); break;
case  8: o.IsDiscoverable = RemotingUtils.ReadBoolean(r, ref pos); break;
case  9: o.DiscoversOthers = RemotingUtils.ReadBoolean(r, ref pos); break;
default: map.Skip(r, ref pos); break;
}
        }
    }


    public void Serialize(object obj,  Stream stream)
    {
        AppType o = (AppType) obj;

        // Only true flags and a non-null Name are written. For example, Name "Hub" with only
        // IsSyncClient true gives 1, "Hub", 2, true, 0. Reading that back leaves the other seven
        // flags as Create set them.
        if (o.Name!=null)         { RemotingUtils.WriteFlexInt(1, stream); RemotingUtils.WriteString(o.Name, stream); }
        if (o.IsSyncClient)         { RemotingUtils.WriteFlexInt(2, stream); RemotingUtils.WriteBoolean(o.IsSyncClient, stream); }
        if (o.SupportsSyncClients)         { RemotingUtils.WriteFlexInt(3, stream); RemotingUtils.WriteBoolean(o.SupportsSyncClients, stream); }
        if (o.SupportsRemoteControl)         { RemotingUtils.WriteFlexInt(4, stream); RemotingUtils.WriteBoolean(o.SupportsRemoteControl, stream); }
        if (o.ControlsOthers)         { RemotingUtils.WriteFlexInt(5, stream); RemotingUtils.WriteBoolean(o.ControlsOthers, stream); }
        if (o.LibrarySupported)         { RemotingUtils.WriteFlexInt(6, stream); RemotingUtils.WriteBoolean(o.LibrarySupported, stream); }
        if (o.SharesZones)         { RemotingUtils.WriteFlexInt(7, stream); RemotingUtils.WriteBoolean(o.SharesZones, stream); }
        if (o.IsDiscoverable)         { RemotingUtils.WriteFlexInt(8, stream); RemotingUtils.WriteBoolean(o.IsDiscoverable, stream); }
        if (o.DiscoversOthers)         { RemotingUtils.WriteFlexInt(9, stream); RemotingUtils.WriteBoolean(o.DiscoversOthers, stream); }
        // The trailing 0 ends Populate's loop. Without it, the reader would treat the following
        // bytes as more tags.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }


    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
cb_result ((Result<byte[]>)Status.NotSupported);
    }
}
