/*
 * Converts ChannelData objects to and from the remoting format, a run of id/value pairs ended by a
 * zero id. Most fields are strings; there is also a Sooid, an optional DateTime and a nested
 * Image, which passes through the IRemotingContext. Ids 7, 11 and 12 hold lists, which Serialize
 * wraps in a length prefix followed by an item count and the items. Populate maps each incoming id
 * through props to a local id and rebuilds each list from its count, and any local id without a
 * case goes to the mapping's Skip. Call always answers NotSupported.
 */
using Base;
using System;
using System.IO;
using System.Collections.Generic;
using MusicDb;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex;
// EmitClientAdapterClass()
public class Eldelin_Broker_Api_ChannelData_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_ChannelData_Adapter(IRemotingContext cx) { _cx = cx; }

    public object Create(long oid) { return new Zalsabex.Broker.Api.ChannelData(); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.ChannelData h = (Zalsabex.Broker.Api.ChannelData)obj;

        int propid;
        while ((propid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p = props[propid];
            // DeserializeProperties()
            switch (p.LocalId)
            {
                case 1: h.ChannelId = RemotingUtils.ReadSooid(r, ref pos); break;
                case 2: h.Name = RemotingUtils.ReadString(r, ref pos); break;
                case 3: h.ImportDate = RemotingUtils.ReadOptionalDateTime(r, ref pos); break;
                case 4: h.Description = RemotingUtils.ReadString(r, ref pos); break;
                case 5: h.Image = (Zalsabex.Broker.Api.Image)_cx.GetObject(r, ref pos); break;
                case 6: h.Website = RemotingUtils.ReadString(r, ref pos); break;
                // The first integer read is the length prefix that Serialize marks with
                // BeginLengthPrefix and completes with EndLengthPrefix. It is discarded here, and
                // the count that follows drives the loop.
                case 7:
                {
                    // DeserializeCollection(mm:Optional,cm:List)
                    RemotingUtils.ReadInteger(r, ref pos);
                    int count = RemotingUtils.ReadInteger(r, ref pos);
                    // Capacity is clamped to the bytes left and to at least zero, so a wild count
                    // cannot preallocate a huge list. For example, a count of 1000000 with 40
                    // bytes left starts at capacity 40, and a count of -3 gives 0 and the loop
                    // never runs.
                    h.Languages = new List<string>(Math.Max(0, Math.Min(count, r.Length - pos)));
                    for(int i = 0; i < count; ++i)
                    {
                        string item = RemotingUtils.ReadString(r, ref pos);
                        h.Languages.Add(item); 
                    }
                    break;
                }
                case 8: h.Location = RemotingUtils.ReadString(r, ref pos); break;
                case 9: h.Frequency = RemotingUtils.ReadString(r, ref pos); break;
                case 10: h.Band = RemotingUtils.ReadString(r, ref pos); break;
                // Same list layout as case 7. The read replaces whatever MediaUrls list the object
                // held.
                case 11:
                {
                    // DeserializeCollection(mm:Optional,cm:List)
                    RemotingUtils.ReadInteger(r, ref pos);
                    int count = RemotingUtils.ReadInteger(r, ref pos);
                    h.MediaUrls = new List<string>(Math.Max(0, Math.Min(count, r.Length - pos)));
                    for(int i = 0; i < count; ++i)
                    {
                        string item = RemotingUtils.ReadString(r, ref pos);
                        h.MediaUrls.Add(item); 
                    }
                    break;
                }
                // Same layout again, with Sooid items read by ReadSooid.
                case 12:
                {
                    // DeserializeCollection(mm:Optional,cm:List)
                    RemotingUtils.ReadInteger(r, ref pos);
                    int count = RemotingUtils.ReadInteger(r, ref pos);
                    h.SourceIds = new List<Sooid>(Math.Max(0, Math.Min(count, r.Length - pos)));
                    for(int i = 0; i < count; ++i)
                    {
                        Sooid item = RemotingUtils.ReadSooid(r, ref pos);
                        h.SourceIds.Add(item); 
                    }
                    break;
                }
                default: p.Skip(r, ref pos); break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.ChannelData h = (Zalsabex.Broker.Api.ChannelData)obj;
        // SerializeProperties()
        if(h.ChannelId != default(System.Sooid))
        {
            // A ChannelId equal to default(Sooid) is left off the wire, as is every null string,
            // every null list and an ImportDate without a value.
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteSooid(h.ChannelId, stream); 
        }
        if(h.Name != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(h.Name, stream); 
        }
        if(h.ImportDate.HasValue)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteOptionalDateTime(h.ImportDate, stream); 
        }
        if(h.Description != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(h.Description, stream); 
        }
        if(h.Image != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(h.Image, stream, false); 
        }
        if(h.Website != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(h.Website, stream); 
        }
        // A null list is omitted. An empty list is written with count 0 and read back as an empty
        // list, so the reader can tell the two apart.
        if(h.Languages != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            // start records where the prefix begins. EndLengthPrefix gets it back after the items
            // are written so the length can be filled in, and Populate reads and skips that value.
            int start = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.Languages.Count, stream);
            foreach(string item in h.Languages)
            {
                RemotingUtils.WriteString(item, stream); 
            } 
            RemotingUtils.EndLengthPrefix(stream, start); 
        }
        if(h.Location != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteString(h.Location, stream); 
        }
        if(h.Frequency != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteString(h.Frequency, stream); 
        }
        if(h.Band != null)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteString(h.Band, stream); 
        }
        if(h.MediaUrls != null)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            int start = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.MediaUrls.Count, stream);
            foreach(string item in h.MediaUrls)
            {
                RemotingUtils.WriteString(item, stream); 
            } 
            RemotingUtils.EndLengthPrefix(stream, start); 
        }
        if(h.SourceIds != null)
        {
            RemotingUtils.WriteFlexInt(12, stream);
            int start = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.SourceIds.Count, stream);
            foreach(Sooid item in h.SourceIds)
            {
                RemotingUtils.WriteSooid(item, stream); 
            } 
            RemotingUtils.EndLengthPrefix(stream, start); 
        }
        // The zero id closes the list, and Populate's loop stops on it.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj){}
    public void Unbind(object obj){}
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
}
