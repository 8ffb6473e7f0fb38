/*
 * Converts a PartialList<AlbumLite> to and from a tagged binary form. Serialize writes Items,
 * Offset and TotalCount as key and value pairs, leaving out a null list or a zero number, and ends
 * with a zero key. Populate reads keys until that zero and sets the property each key maps to. The
 * list elements are written and read one at a time through the remoting context.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using System.Collections.Generic;

public class Eldelin_Broker_Api_PartialList__Eldelin_Broker_Api_AlbumLite___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;


    public Eldelin_Broker_Api_PartialList__Eldelin_Broker_Api_AlbumLite___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public Object Create(Int64 oid)
    {
        return new Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>();
    }

    public void Populate(PropertyMapping[] props, Object obj, Boolean initial, Byte[] r, ref Int32 pos)
    {
        var h = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>)obj;

        Int32 k;
        // A zero key ends the loop, so any property missing from the payload keeps its current
        // value, such as a null Items on an object from Create.
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            var p = props[k];

            switch (p.LocalId)
            {
                case 1:
                {
                    // This integer is read and thrown away. It sits where Serialize places the
                    // length prefix, ahead of the item count.
                    RemotingUtils.ReadInteger(r,ref pos);
                    var z = RemotingUtils.ReadInteger(r,ref pos);

                    // The capacity is limited to the bytes that remain, so a huge or negative
                    // count cannot force a large or invalid allocation. For example, z = 1000000
                    // with 40 bytes left gives a capacity of 40, and z = -2 gives 0 and the loop
                    // never runs.
                    h.Items = new List<Zalsabex.Broker.Api.AlbumLite>(Math.Max(0, Math.Min(z, r.Length - pos)));

                    for (var i = 0; i < z; ++i)
                    {
                        // The cast throws if the context returns an object of another type.
                        var it = (Zalsabex.Broker.Api.AlbumLite)_cx.GetObject(r, ref pos);

                        h.Items.Add(it);
                    }
                }
                break;

                case 2:
                    h.Offset = RemotingUtils.ReadInteger(r,ref pos);
                    break;

                case 3:
                    h.TotalCount = RemotingUtils.ReadInteger(r,ref pos);
                    break;

                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(Object obj, Stream stream)
    {
        var h = (Zalsabex.Broker.Api.PartialList<Zalsabex.Broker.Api.AlbumLite>)obj;

        // A null Items is omitted altogether. An empty list is still written with count 0, so a
        // reader gets an empty list rather than null.
        if (h.Items != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            var prefix = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.Items.Count,stream);

            foreach (var it in h.Items)
            {
                _cx.PutObject(it, stream, false);
            }
            // The prefix opened before the count is closed only after every element has been
            // written.
            RemotingUtils.EndLengthPrefix(stream, prefix);
        }

        // Offset and TotalCount are written only when they are not zero.
        if (h.Offset != 0)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger(h.Offset,stream);
        }

        if (h.TotalCount != 0)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteInteger(h.TotalCount,stream);
        }

        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(Object obj)
    {
    }

    public void Unbind(Object obj)
    {
    }

    public void Call(Object obj, Int32 methodid, Byte[] args,
                        ref Int32 pos, Base.ResultCallback<Byte[]> cb_result)
    {
        cb_result(Base.Status.NotSupported);
    }
}
