/*
 * Converts ExplicitTagLite objects to and from the broker's remoting byte format. Create wraps a
 * remote object id in a proxy, and Populate passes incoming bytes to that proxy. Serialize writes
 * a local instance as numbered fields and ends with a zero. The type has no events and no callable
 * methods, so Bind and Unbind do nothing and Call rejects every method id.
 */
using System;
using System.IO;
using Base;
using MusicDb;
using MusicDb;
using Interval = System.Int64;
using VoiceDetail = System.Int32;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_ExplicitTagLite_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Context supplied at construction; Create hands it to each new proxy and Serialize uses it to
    /// write nested objects.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    
    public Eldelin_Broker_Api_ExplicitTagLite_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        this._cx = cx;
    }
    
    /// <summary>
    /// Builds a new proxy for the given object id on every call; nothing here caches or reuses
    /// proxies by id.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_ExplicitTagLite_Proxy(_cx, oid);
    }

    /// <summary>
    /// The cast throws InvalidCastException for any object that is not this type's proxy; the proxy
    /// reads r from pos onward and moves pos past what it consumed.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_ExplicitTagLite_Proxy @this = (Eldelin_Broker_Api_ExplicitTagLite_Proxy)obj;
        @this.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Each property that has a value is written as its field number followed by the value, in this
    /// fixed order; properties without a value write nothing.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.ExplicitTagLite @this = (Zalsabex.Broker.Api.ExplicitTagLite)obj;
        if (null != @this.FilterKey)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(@this.FilterKey, stream);
        }
        if (null != @this.SortKey)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(@this.SortKey, stream);
        }
        if (null != @this.Name)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(@this.Name, stream);
        }
        if (null != @this.Profile)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            // Object-valued properties (Profile, Tags, Broker) go through the context's PutObject
            // rather than a RemotingUtils writer.
            _cx.PutObject(@this.Profile, stream, false);
        }
        if (null != @this.Type)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(@this.Type, stream);
        }
        if (null != @this.Subtype)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(@this.Subtype, stream);
        }
        // A false flag is skipped just like a null string, so only true flags appear; for example
        // IsReadOnly true and IsDeletable false writes field 7 and no field 8.
        if (@this.IsReadOnly)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteBoolean(@this.IsReadOnly, stream);
        }
        if (@this.IsDeletable)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteBoolean(@this.IsDeletable, stream);
        }
        if (@this.IsAvailable)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteBoolean(@this.IsAvailable, stream);
        }
        // A time equal to default(DateTime) counts as unset and is omitted.
        if (default != @this.CreatedTime)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteDateTime(@this.CreatedTime, stream);
        }
        if (default != @this.ModifiedTime)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteDateTime(@this.ModifiedTime, stream);
        }
        if (null != @this.Tags)
        {
            RemotingUtils.WriteFlexInt(12, stream);
            _cx.PutObject(@this.Tags, stream, false);
        }
        // TagId is omitted when it equals its type's default value.
        if (default != @this.TagId)
        {
            RemotingUtils.WriteFlexInt(13, stream);
            RemotingUtils.WriteSooid(@this.TagId, stream);
        }
        if (null != @this.Broker)
        {
            RemotingUtils.WriteFlexInt(14, stream);
            _cx.PutObject(@this.Broker, stream, false);
        }
        // Field number 0 ends the record, which is why property numbers start at 1.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// There are no events to attach, so binding and unbinding do nothing.
    /// </summary>
    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }
    
    /// <summary>
    /// The switch has only a default branch, so every method id throws MissingMethodException and
    /// cb_result is never called.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.ExplicitTagLite @this = (Zalsabex.Broker.Api.ExplicitTagLite)obj;
        switch (methodid)
        {
        default:
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
