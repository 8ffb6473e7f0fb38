/*
 * Connects the broker's Queue type to the remoting context, serializing queue state and
 * dispatching remote method calls by numeric id. Call reads each argument from r in order and
 * moves the shared pos forward, so arguments must be decoded in exactly the sequence the caller
 * wrote them. Methods that return nothing just run and give no reply through cb_result. MoveItems,
 * ItemsQuery and GetItems answer through cb_result from their completion delegates, either with
 * encoded bytes or with the failure passed on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Base;
using Eldelin.Broker.Api;

public class Eldelin_Broker_Api_Queue_Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_Queue_Adapter(IRemotingContext cx) { _cx = cx; }
    /// <summary>
    /// Bounds a list's starting capacity by the bytes left in r, clamped at zero. For example, a
    /// count of 1,000,000 with 40 bytes left gives 40, and a negative count or a pos past the end
    /// gives 0. Only the capacity is limited; the read loop still runs count times.
    /// </summary>
    private static int InitialCapacity(int count, byte[] r, int pos)
    {
        int remaining = r.Length - pos;
        return Math.Max(0, Math.Min(count, remaining));
    }
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_Queue_Proxy(_cx, oid);
    }
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_Queue_Proxy o = (Eldelin_Broker_Api_Queue_Proxy)obj;
        o.Populate(props, initial, r, ref pos);
    }
    /// <summary>
    /// Nullable fields are written when they have a value, so a CurrentItemIndex of 0 is still sent
    /// under tag 2. Plain int fields are skipped when zero, so a Count of 0 produces no bytes and
    /// looks the same as an absent field.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        Zalsabex.Broker.Api.Queue o = (Zalsabex.Broker.Api.Queue)obj;
        if (o.Zone != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(o.Zone, stream, false);
        }
        if (o.CurrentItemIndex.HasValue)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteOptionalInteger(o.CurrentItemIndex, stream);
        }
        if (o.LengthSeconds != default(int))
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteInteger(o.LengthSeconds, stream);
        }
        if (o.Count != default(int))
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteInteger(o.Count, stream);
        }
        if (o.LengthSecondsRemaining != default(int))
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteInteger(o.LengthSecondsRemaining, stream);
        }
        if (o.TrackCountRemaining != default(int))
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteInteger(o.TrackCountRemaining, stream);
        }
        
        RemotingUtils.WriteFlexInt(0, stream);
    }
    public void Bind(object obj)
    {
    }
    public void Unbind(object obj)
    {
    }
    /// <summary>
    /// The cast to Queue happens before dispatch, so a wrong object type fails before the method id
    /// is examined.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
    {
        Zalsabex.Broker.Api.Queue o = (Zalsabex.Broker.Api.Queue)obj;
        switch (methodid)
        {
            // Ids 156 and 157 both call Play but decode different argument types, so the id alone
            // chooses which overload runs and must match the object the caller sent.
            case 156:
            {
                Zalsabex.Broker.Api.TransportItem arg = (Zalsabex.Broker.Api.TransportItem)_cx.GetObject(r, ref pos);
                o.Play(arg);
                break;
            }
            case 157:
            {
                Zalsabex.Broker.Api.TransportTrack arg = (Zalsabex.Broker.Api.TransportTrack)_cx.GetObject(r, ref pos);
                o.Play(arg);
                break;
            }
            case 158:
            {
                Zalsabex.Broker.Api.TransportItem arg = (Zalsabex.Broker.Api.TransportItem)_cx.GetObject(r, ref pos);
                o.PlayFromHere(arg);
                break;
            }
            case 159:
            {
                Zalsabex.Broker.Api.TransportTrack arg = (Zalsabex.Broker.Api.TransportTrack)_cx.GetObject(r, ref pos);
                o.PlayFromHere(arg);
                break;
            }
            // This overload takes a raw long read straight from r rather than an object reference.
            case 160:
            {
                long arg = RemotingUtils.ReadLong(r, ref pos);
                o.PlayFromHere(arg);
                break;
            }
            // The first integer is read only to move pos past it. The second is the element count,
            // and exactly that many object references are then read in order.
            case 161:
            {
                RemotingUtils.ReadInteger(r, ref pos);
                int count2 = RemotingUtils.ReadInteger(r, ref pos);
                List<Zalsabex.Broker.Api.TransportItem> list2 = new List<Zalsabex.Broker.Api.TransportItem>(InitialCapacity(count2, r, pos));
                for (int i2 = 0; i2 < count2; i2++)
                {
                    Zalsabex.Broker.Api.TransportItem w2 = (Zalsabex.Broker.Api.TransportItem)_cx.GetObject(r, ref pos);
                    list2.Add(w2);
                }
                IEnumerable<Zalsabex.Broker.Api.TransportItem> items = (IEnumerable<Zalsabex.Broker.Api.TransportItem>)list2;
                
                o.RemoveItems(items);
                break;
            }
            case 162:
            {
                RemotingUtils.ReadInteger(r, ref pos);
                int count2 = RemotingUtils.ReadInteger(r, ref pos);
                List<Zalsabex.Broker.Api.TransportItem> list2 = new List<Zalsabex.Broker.Api.TransportItem>(InitialCapacity(count2, r, pos));
                for (int i2 = 0; i2 < count2; i2++)
                {
                    Zalsabex.Broker.Api.TransportItem w2 = (Zalsabex.Broker.Api.TransportItem)_cx.GetObject(r, ref pos);
                    list2.Add(w2);
                }
                IEnumerable<Zalsabex.Broker.Api.TransportItem> items = (IEnumerable<Zalsabex.Broker.Api.TransportItem>)list2;
                
                // Position is read after the item list and before the existing item, so this order
                // must match the caller's encoding.
                InsertionPoint position = (InsertionPoint)RemotingUtils.ReadInteger(r, ref pos);
                Zalsabex.Broker.Api.TransportItem existing = (Zalsabex.Broker.Api.TransportItem)_cx.GetObject(r, ref pos);
                
                // On success the reply is empty bytes. On failure the failed Result is wrapped, so
                // the error travels back instead of a payload.
                o.MoveItems(items, position, existing, delegate(Result result)
                {
                    if (result.IsSuccess)
                    {
                        cb_result(new Result<byte[]>(RemotingUtils.EmptyBytes));
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            case 163:
            {
                // The resulting query object is encoded as a single object reference into a fresh
                // buffer, and those bytes become the reply.
                o.ItemsQuery(delegate(Result<Query<Zalsabex.Broker.Api.TransportItem>> result)
                {
                    if (result.IsSuccess)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            _cx.PutObject(result.Value, ms, false);
                        
                            cb_result(new Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            case 164:
            {
                o.GetItems(delegate(Result<IList<Zalsabex.Broker.Api.TransportItem>> result)
                {
                    if (result.IsSuccess)
                    {
                        using (MemoryStream ms = new MemoryStream())
                        {
                            // The marker returned here is handed to EndLengthPrefix after the
                            // count and all items are written. An empty list still writes the
                            // marker, a count of 0 and no items.
                            int _olp = RemotingUtils.BeginLengthPrefix(ms);
                            RemotingUtils.WriteInteger(result.Value.Count, ms);
                            foreach (Zalsabex.Broker.Api.TransportItem item in result.Value)
                            {
                                _cx.PutObject(item, ms, false);
                            }
                            RemotingUtils.EndLengthPrefix(ms, _olp);
                                
                            cb_result(new Result<byte[]>(ms.ToArray()));
                        }
                    }
                    else
                    {
                        cb_result(new Result<byte[]>(result));
                    }
                });
                break;
            }
            // RemoveAll takes no arguments, so nothing is read from r.
            case 165:
            {
                o.RemoveAll();
                break;
            }
            // Ids outside 156 to 165 throw MissingMethodException.
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
