/*
 * Carries LocalizedTextLookup objects across the broker remoting stream. Three optional properties
 * are handled: List, a list of LocalizedText entries each encoded by the remoting context; Map, a
 * string-to-string dictionary; and Type, a plain string. Serialize writes each non-null property
 * as its id followed by its value. Both collections are written as a length-prefixed block holding
 * a count and the elements. The output ends with a 0 id. Populate reverses this, rebuilding fresh
 * collections on each occurrence.
 */
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using RemotingUtils = Zalsabex.Broker.Remoting.RemotingUtils;
using IRemotingContext = Zalsabex.Broker.Remoting.IRemotingContext;
using PropertyMapping = Zalsabex.Broker.Remoting.PropertyMapping;

using Zalsabex.Broker.Api;

public class Eldelin_Broker_Api_LocalizedTextLookup_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_LocalizedTextLookup_Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new LocalizedTextLookup();
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial,byte[] r, ref int pos)
    {
        LocalizedTextLookup target = (LocalizedTextLookup)obj;

        int localid;
        while ((localid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping prop = props[localid];
            switch (prop.LocalId)
            { 
                case 1: 
                {
                    // Skips the length slot that BeginLengthPrefix reserved; the element count is
                    // the second integer.
                    RemotingUtils.ReadInteger(r, ref pos);
                    int size = RemotingUtils.ReadInteger(r, ref pos);
                    // Initial capacity is the count clamped to the bytes left in the buffer and to
                    // at least 0. For example, a count of 1000 with 40 bytes left reserves 40
                    // slots, and a negative count reserves 0, in which case the loop below also
                    // never runs.
                    target.List = new System.Collections.Generic.List<Zalsabex.Broker.Api.LocalizedText>(Math.Max(0, Math.Min(size, r.Length - pos)));
                    for (int i = 0; i < size; i++)
                    {
                        Zalsabex.Broker.Api.LocalizedText entry;
                        // Each entry is decoded by the context; the cast throws
                        // InvalidCastException if the stream holds a different type at that point.
                        entry = (Zalsabex.Broker.Api.LocalizedText)_cx.GetObject(r, ref pos);
                        target.List.Add(entry);
                    }
                    break;
                }
                case 2: 
                {
                    // Same layout as List: the discarded length slot, then the number of key/value
                    // string pairs.
                    RemotingUtils.ReadInteger(r, ref pos);
                    int bytelen = RemotingUtils.ReadInteger(r, ref pos);
                    target.Map = new System.Collections.Generic.Dictionary<string, string>();
                    for (int i = 0; i < bytelen; i++)
                    {
                        string key;
                        string keyvalue;
                        key = RemotingUtils.ReadString(r, ref pos);
                        keyvalue = RemotingUtils.ReadString(r, ref pos);
                        // Duplicate keys make Add throw ArgumentException, ending the whole
                        // Populate call.
                        target.Map.Add(key, keyvalue);
                    }
                    break;
                }
                case 3: 
                    target.Type = RemotingUtils.ReadString(r, ref pos);
                    break;
                default:
                    prop.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        LocalizedTextLookup target = (LocalizedTextLookup)obj;

        if (target.List != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            // Each collection gets its own prefix slot; pos is local to its block, so the List and
            // Map blocks are closed independently.
            int pos = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(target.List.Count, stream);
            foreach (var v in target.List)
            {
                // Entries are written in list order, which Populate keeps by appending in read
                // order.
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if (target.Map != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            int pos = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(target.Map.Count, stream);
            foreach (var kv in target.Map)
            {
                RemotingUtils.WriteString(kv.Key, stream);
                RemotingUtils.WriteString(kv.Value, stream);
            }
            RemotingUtils.EndLengthPrefix(stream, pos);
        }
        if (target.Type != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(target.Type, stream);
        }
        // The terminating 0 lets Populate stop without knowing which of the three properties were
        // present.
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
