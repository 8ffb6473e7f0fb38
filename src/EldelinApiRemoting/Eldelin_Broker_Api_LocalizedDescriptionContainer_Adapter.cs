/*
 * Encodes and decodes LocalizedDescriptionContainer objects for the broker remoting stream. Each
 * property that is set is written as its id followed by its value, and the object ends with a 0
 * id. Populate walks those ids back into an object from Create, dispatching on the mapped LocalId.
 * Blobs and SelectedBlob are single objects handled by the remoting context. Images is a
 * string-keyed map written inline as a length-prefixed block: a count, then alternating key
 * strings and context-encoded Image objects.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using RemotingUtils = Zalsabex.Broker.Remoting.RemotingUtils;
using IRemotingContext = Zalsabex.Broker.Remoting.IRemotingContext;
using PropertyMapping = Zalsabex.Broker.Remoting.PropertyMapping;

using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_LocalizedDescriptionContainer_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_LocalizedDescriptionContainer_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new LocalizedDescriptionContainer();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial,byte[] r, ref int pos)
    {
        LocalizedDescriptionContainer target = (LocalizedDescriptionContainer)obj;

        int localid;
        while ((localid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The wire id indexes props, and the mapping's LocalId, not the raw wire id, selects
            // the case, so the two numberings may differ.
            PropertyMapping prop = props[localid];
            switch (prop.LocalId)
            { 
                case 1: 
                    target.Blobs = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.LocalizedDescriptionText>)_cx.GetObject(r, ref pos);
                    break;
                case 2: 
                {
                    // This integer matches the length slot that Serialize reserves with
                    // BeginLengthPrefix; it is read only to move past it, and the entry count
                    // follows.
                    RemotingUtils.ReadInteger(r, ref pos);
                    int bytelen = RemotingUtils.ReadInteger(r, ref pos);
                    // A new dictionary replaces any earlier one, so Images never merges with a
                    // previous value; a count of 0 or less gives an empty map.
                    target.Images = new System.Collections.Generic.Dictionary<string, Zalsabex.Broker.Api.Image>();
                    for (int i = 0; i < bytelen; i++)
                    {
                        string key;
                        Zalsabex.Broker.Api.Image keyvalue;
                        key = RemotingUtils.ReadString(r, ref pos);
                        keyvalue = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos);
                        // Add throws ArgumentException on a repeated key, so the stream must not
                        // carry the same image key twice.
                        target.Images.Add(key, keyvalue);
                    }
                    break;
                }
                case 3: 
                    target.SelectedBlob = (Zalsabex.Broker.Api.LocalizedDescriptionText)_cx.GetObject(r, ref pos);
                    break;
                default:
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        LocalizedDescriptionContainer target = (LocalizedDescriptionContainer)obj;

        if (target.Blobs != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(target.Blobs, stream, false);
        }
        if (target.Images != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            // The returned position is later handed to EndLengthPrefix, which closes the block
            // after the count and all entries are written.
            int pos = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(target.Images.Count, stream);
            foreach (var kv in target.Images)
            {
                RemotingUtils.WriteString(kv.Key, stream);
                _cx.PutObject(kv.Value, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if (target.SelectedBlob != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(target.SelectedBlob, stream, false);
        }
        // Null properties are omitted entirely, so a reader keeps whatever Create's fresh object
        // holds for them.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    { }

    public void Unbind(object obj)
    { }

    public void Call(object obj, 
                     int methodid, 
                     byte[] args, 
                     ref int pos, 
                     Base.ResultCallback<byte[]> cb_result)
    {
        switch ((methodid))
        { 
            default: 
                cb_result(Base.Status.NotSupported);
                break;
        }
    }
}
