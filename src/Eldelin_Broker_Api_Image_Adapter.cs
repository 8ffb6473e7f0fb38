/*
 * Converts Eldelin.Broker.Api.Image objects to and from the remoting wire format. Create and
 * Populate hand incoming object ids and property bytes to Eldelin_Broker_Api_Image_Proxy, while
 * Serialize writes a local Image as numbered tag/value pairs ended by tag 0. The shared
 * IRemotingContext is passed to each proxy and also writes the nested Broker and OriginalFeatures
 * objects. Call handles no method ids, so every invocation ends in MissingMethodException.
 */
using System;
using System.IO;
using Eldelin.Broker.Remoting;

/// <summary>
/// Remoting adapter for Eldelin.Broker.Api.Image
/// </summary>
public class Eldelin_Broker_Api_Image_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_Image_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        // Each call returns a new proxy for the given oid; nothing here caches proxies by oid.
        return new Eldelin_Broker_Api_Image_Proxy(_cx, oid);
    }

    public void Populate(
        PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var inst = (Eldelin_Broker_Api_Image_Proxy) obj;
        // Decoding is left to the proxy, and pos is passed by ref so the caller's read position
        // follows whatever the proxy consumes. The cast throws InvalidCastException if obj is not
        // this adapter's proxy type.
        inst.Populate(props, initial, r, ref pos);
    }

    public void Serialize(object obj, Stream stream)
    {
        var inst = (Eldelin.Broker.Api.Image) obj;
        // Each property is written only when non-null, as its tag (1 to 11) followed by its value.
        // Null properties produce no bytes at all.
        if (inst.Url != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(inst.Url, stream);
        }
        if (inst.TempKey != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(inst.TempKey, stream);
        }
        if (inst.Broker != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(inst.Broker, stream, false);
        }
        if (inst.ImageId != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteOptionalLong(inst.ImageId, stream);
        }
        if (inst.Seq != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteOptionalInteger(inst.Seq, stream);
        }
        if (inst.OriginalWidth != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteOptionalInteger(inst.OriginalWidth, stream);
        }
        if (inst.OriginalHeight != null) {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteOptionalInteger(inst.OriginalHeight, stream);
        }
        if (inst.Sizes != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteOptionalInteger(inst.Sizes, stream);
        }
        if (inst.OriginalFormat != null) {
            RemotingUtils.WriteFlexInt(9, stream);
            // The cast to int? sends the value through the same optional-integer writer as Seq and
            // the dimensions.
            RemotingUtils.WriteOptionalInteger(inst.OriginalFormat != null ? (int?) inst.OriginalFormat : null, stream);
        }
        if (inst.OriginalFeatures != null) {
            RemotingUtils.WriteFlexInt(10, stream);
            _cx.PutObject(inst.OriginalFeatures, stream, false);
        }
        if (inst.DefaultAspect != null) {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteString(inst.DefaultAspect, stream);
        }
        // Tag 0 ends the record. For an Image with only Url and Seq set, the stream holds 1, the
        // url, 5, the seq, then 0.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }
    
    public void Unbind(object obj)
    {
    }
    
    public void Call(
       object obj, int methodid,
       byte[] r, ref int pos,
       Base.ResultCallback<byte[]> cb_result)
    {
        var inst = (Eldelin.Broker.Api.Image) obj;
        switch (methodid) {
    }

        // The switch has no cases, so every methodid reaches this throw.
        throw new Eldelin.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
    }
}
