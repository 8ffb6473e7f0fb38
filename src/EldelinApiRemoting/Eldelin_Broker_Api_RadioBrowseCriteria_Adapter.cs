/*
 * Converts RadioBrowseCriteria objects to and from the remoting format of id/value pairs closed by
 * a zero id. Serialize sends the ordering enum as an integer, the four boolean filters only when
 * true, and the RequireLanguages string list wrapped in a length prefix and item count. It also
 * sends an optional MaxDistance, a nested RadioCategory through the IRemotingContext and a Genre
 * string, and leaves out anything at its default. Populate maps each incoming id through props to
 * a local id and reads the value in the matching format. Call always answers NotSupported, and
 * Bind and Unbind do nothing.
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
public class Eldelin_Broker_Api_RadioBrowseCriteria_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_RadioBrowseCriteria_Adapter(IRemotingContext cx) { _cx = cx; }

    public object Create(long oid) { return new Zalsabex.Broker.Api.RadioBrowseCriteria(); }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.RadioBrowseCriteria h = (Zalsabex.Broker.Api.RadioBrowseCriteria)obj;

        int propid;
        // The loop runs until id 0. Each value must be read in full so that pos lands on the next
        // id, which is why unmatched local ids go to Skip.
        while ((propid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p = props[propid];
            // DeserializeProperties()
            switch (p.LocalId)
            {
                case 1: h.Ordering = (Zalsabex.Broker.Api.RadioBrowseOrdering)RemotingUtils.ReadInteger(r, ref pos); break;
                case 2: h.RequireIsExplicit = RemotingUtils.ReadBoolean(r, ref pos); break;
                case 3: h.ExcludeIsExplicit = RemotingUtils.ReadBoolean(r, ref pos); break;
                case 4: h.RequireHasAdvertising = RemotingUtils.ReadBoolean(r, ref pos); break;
                case 5: h.ExcludeHasAdvertising = RemotingUtils.ReadBoolean(r, ref pos); break;
                // The leading integer is the length prefix written by Serialize and is not used
                // here, since the items are read by count.
                case 6:
                {
                    // DeserializeCollection(mm:Optional,cm:List)
                    RemotingUtils.ReadInteger(r, ref pos);
                    int count = RemotingUtils.ReadInteger(r, ref pos);
                    // Capacity is capped by the bytes remaining and floored at 0. For example, a
                    // count of 500 with 12 bytes left allocates room for 12, and the list grows as
                    // more items are added.
                    h.RequireLanguages = new List<string>(Math.Max(0, Math.Min(count, r.Length - pos)));
                    for(int i = 0; i < count; ++i)
                    {
                        string item = RemotingUtils.ReadString(r, ref pos);
                        h.RequireLanguages.Add(item); 
                    }
                    break;
                }
                // MaxDistance is written only when it has a value, so an unset distance arrives as
                // no id 7 at all.
                case 7: h.MaxDistance = RemotingUtils.ReadOptionalInteger(r, ref pos); break;
                case 8: h.Category = (Zalsabex.Broker.Api.RadioCategory)_cx.GetObject(r, ref pos); break;
                case 9: h.Genre = RemotingUtils.ReadString(r, ref pos); break;
                default: p.Skip(r, ref pos); break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.RadioBrowseCriteria h = (Zalsabex.Broker.Api.RadioBrowseCriteria)obj;
        // SerializeProperties()
        if(h.Ordering != default(Zalsabex.Broker.Api.RadioBrowseOrdering))
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteInteger((int)h.Ordering, stream); 
        }
        // The Require and Exclude flags travel as separate ids 2 to 5, each written only when
        // true.
        if(h.RequireIsExplicit)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(h.RequireIsExplicit, stream); 
        }
        if(h.ExcludeIsExplicit)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(h.ExcludeIsExplicit, stream); 
        }
        if(h.RequireHasAdvertising)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(h.RequireHasAdvertising, stream); 
        }
        if(h.ExcludeHasAdvertising)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(h.ExcludeHasAdvertising, stream); 
        }
        // A null list is left out, while an empty one is sent with count 0.
        if(h.RequireLanguages != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            int start = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.RequireLanguages.Count, stream);
            foreach(string item in h.RequireLanguages)
            {
                RemotingUtils.WriteString(item, stream); 
            } 
            RemotingUtils.EndLengthPrefix(stream, start); 
        }
        if(h.MaxDistance.HasValue)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteOptionalInteger(h.MaxDistance, stream); 
        }
        if(h.Category != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(h.Category, stream, false); 
        }
        if(h.Genre != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteString(h.Genre, stream); 
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj){}
    public void Unbind(object obj){}
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
}
