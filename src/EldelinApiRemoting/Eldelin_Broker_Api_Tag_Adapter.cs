/*
 * Converts Tag objects to and from the broker's remoting byte format, and forwards the Tag's
 * events and one remote method. Create and Populate work through the Tag proxy. Serialize writes
 * Image, Description and SampleImages as fields 1 to 3, which pushes the fields shared with
 * TagLite to 4 to 17. Bind subscribes to Deleted and Unbind removes that subscription, so
 * ev_Deleted reports deletions through the context. Call dispatches method id 852 to GetImages and
 * returns the encoded result through cb_result.
 */
using System;
using System.IO;
using Base;
using MusicDb;
using MusicDb;
using Interval = System.Int64;
using VoiceDetail = System.Int32;
using Zalsabex.Broker.Remoting;

public class Eldelin_Broker_Api_Tag_Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Context used by proxies, by nested object writes, by event notification and by the encoding
    /// of method results.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
    
    public Eldelin_Broker_Api_Tag_Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        this._cx = cx;
    }
    
    /// <summary>
    /// Returns a new proxy on each call; ids are not looked up or cached here.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_Tag_Proxy(_cx, oid);
    }

    /// <summary>
    /// The cast throws InvalidCastException unless obj is a Tag proxy; the proxy reads from r at
    /// pos and advances pos.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_Tag_Proxy @this = (Eldelin_Broker_Api_Tag_Proxy)obj;
        @this.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Writes each set property as its field number and value in a fixed order, then a zero. Unset
    /// properties, false flags and default times or ids write nothing.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.Tag @this = (Zalsabex.Broker.Api.Tag)obj;
        // Image and SampleImages are objects and go through the context; Description is written
        // inline as a string.
        if (null != @this.Image)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(@this.Image, stream, false);
        }
        if (null != @this.Description)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(@this.Description, stream);
        }
        if (null != @this.SampleImages)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(@this.SampleImages, stream, false);
        }
        if (null != @this.FilterKey)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(@this.FilterKey, stream);
        }
        if (null != @this.SortKey)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(@this.SortKey, stream);
        }
        if (null != @this.Name)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(@this.Name, stream);
        }
        if (null != @this.Profile)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(@this.Profile, stream, false);
        }
        if (null != @this.Type)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteString(@this.Type, stream);
        }
        if (null != @this.Subtype)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteString(@this.Subtype, stream);
        }
        // Flags appear only when true; IsReadOnly true with IsDeletable false writes field 10 and
        // no field 11.
        if (@this.IsReadOnly)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteBoolean(@this.IsReadOnly, stream);
        }
        if (@this.IsDeletable)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteBoolean(@this.IsDeletable, stream);
        }
        if (@this.IsAvailable)
        {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteBoolean(@this.IsAvailable, stream);
        }
        if (default != @this.CreatedTime)
        {
            RemotingUtils.WriteFlexInt(13, stream);
            RemotingUtils.WriteDateTime(@this.CreatedTime, stream);
        }
        if (default != @this.ModifiedTime)
        {
            RemotingUtils.WriteFlexInt(14, stream);
            RemotingUtils.WriteDateTime(@this.ModifiedTime, stream);
        }
        if (null != @this.Tags)
        {
            RemotingUtils.WriteFlexInt(15, stream);
            _cx.PutObject(@this.Tags, stream, false);
        }
        if (default != @this.TagId)
        {
            RemotingUtils.WriteFlexInt(16, stream);
            RemotingUtils.WriteSooid(@this.TagId, stream);
        }
        if (null != @this.Broker)
        {
            RemotingUtils.WriteFlexInt(17, stream);
            _cx.PutObject(@this.Broker, stream, false);
        }
        // Zero terminates the field list, so fields start at 1.
        RemotingUtils.WriteFlexInt(0, stream);
    }
    
    /// <summary>
    /// Subscribes ev_Deleted so that deletions of this Tag reach the context; Unbind must later be
    /// called with the same object to remove the handler.
    /// </summary>
    public void Bind(object obj)
    {
        Zalsabex.Broker.Api.Tag @this = (Zalsabex.Broker.Api.Tag)obj;
        @this.Deleted += new Action<Zalsabex.Broker.Api.Tag>(ev_Deleted);
    }

    /// <summary>
    /// Removal works even though a new delegate is created here, because .NET delegates compare
    /// equal when they share target and method.
    /// </summary>
    public void Unbind(object obj)
    {
        Zalsabex.Broker.Api.Tag @this = (Zalsabex.Broker.Api.Tag)obj;
        @this.Deleted -= new Action<Zalsabex.Broker.Api.Tag>(ev_Deleted);
    }

    /// <summary>
    /// Sends event id 156 for obj with an empty payload; the event carries no data beyond the
    /// object itself.
    /// </summary>
    public void ev_Deleted(Zalsabex.Broker.Api.Tag obj)
    {
        _cx.NotifyEvent(obj, 156, RemotingUtils.EmptyBytes);
    }
    
    /// <summary>
    /// Decodes the arguments for methodid from r at pos, starts the call, and passes the encoded
    /// result or failure to cb_result. For method 852, cb_result runs when GetImages reports back
    /// rather than before Call returns.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.Tag @this = (Zalsabex.Broker.Api.Tag)obj;
        switch (methodid)
        {
        case 852:
            // Reads the single integer argument and advances pos past it.
            int arg = RemotingUtils.ReadInteger(r, ref pos);
            @this.GetImages(arg,
                result =>
                {
                    if (result.IsSuccess)
                    {
                        using (var stream = new MemoryStream())
                        {
                            // The reserved prefix is filled by EndLengthPrefix with the length of
                            // what follows. For example, 2 images produce the count 2 and then 2
                            // PutObject entries inside that prefix.
                            int prefix = RemotingUtils.BeginLengthPrefix(stream);
                            // The count is written first so the reader knows how many objects
                            // follow.
                            RemotingUtils.WriteInteger(result.Value.Count, stream);
                            foreach (var item in result.Value)
                            {
                                _cx.PutObject(item, stream, false);
                            }
                            RemotingUtils.EndLengthPrefix(stream, prefix);
                            cb_result(new Result<byte[]>(stream.ToArray()));
                        }
                    }
                    else
                    {
                        // A failed result is wrapped as a byte[] result, so the failure reaches
                        // the caller without any bytes being written.
                        cb_result(new Result<byte[]>(result));
                    }
                });
            break;
        default:
            // Any id other than 852 throws MissingMethodException and cb_result is not called.
            throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
