/*
 * Turns an EditList of CreditEdit items into a tagged binary form and back for the remoting layer.
 * Serialize writes each set field as its numeric id and its value, then closes with a zero.
 * Populate reads id-value pairs until that zero and resolves each key through the PropertyMapping
 * array. The two list fields carry a leading integer and an item count, and their items are
 * written and read through the shared remoting context. No remote calls are offered: Bind and
 * Unbind do nothing and Call answers NotSupported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;

[TypeAdapterFactory("Eldelin.Broker.Api.EditList<Eldelin.Broker.Api.CreditEdit>")]
public class Eldelin_Broker_Api_EditList__Eldelin_Broker_Api_CreditEdit___Adapter : ITypeAdapter
{
    /// <summary>
    /// Shared remoting context; Serialize and Populate pass each CreditEdit in the two list fields
    /// through it.
    /// </summary>
    readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_EditList__Eldelin_Broker_Api_CreditEdit___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(Int64 oid)
    {
        var obj = new Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.CreditEdit>();
        return obj;
    }

    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var x = (Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.CreditEdit>)obj;
        int k;
        // Zero ends the object, so field ids start at 1. The key indexes props, and the mapping's
        // LocalId, not the key itself, picks the field. A LocalId this switch does not know goes
        // to Skip, so the read position still moves past its value.
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            PropertyMapping p = props[k];
            switch (p.LocalId)
            {
                case 1:
                    x.ClearBaseValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 2:
                    x.ClearEdits = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 3:
                    x.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 4:
                    x.ClearPreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5:
                    // Reads and discards the integer ahead of the count, which sits where
                    // Serialize calls BeginLengthPrefix before writing the count.
                    RemotingUtils.ReadInteger(r, ref pos);
                    int t5 = RemotingUtils.ReadInteger(r, ref pos);
                    // Capacity is clamped to the bytes left and to zero, so a bad count cannot
                    // force a huge allocation. A count of 1,000,000 with 40 bytes left reserves 40
                    // slots. A count of -3 reserves none, and the loop below runs zero times.
                    x.AddValues = new List<Zalsabex.Broker.Api.CreditEdit>(Math.Max(0, Math.Min(t5, r.Length - pos)));
                    for (int i = 0; i < t5; i++)
                    {
                        var v = (Zalsabex.Broker.Api.CreditEdit)_cx.GetObject(r, ref pos);
                        x.AddValues.Add(v);
                    }
                    break;
                case 6:
                    RemotingUtils.ReadInteger(r, ref pos);
                    int t6 = RemotingUtils.ReadInteger(r, ref pos);
                    x.RemoveValues = new List<Zalsabex.Broker.Api.CreditEdit>(Math.Max(0, Math.Min(t6, r.Length - pos)));
                    for (int i = 0; i < t6; i++)
                    {
                        var v = (Zalsabex.Broker.Api.CreditEdit)_cx.GetObject(r, ref pos);
                        x.RemoveValues.Add(v);
                    }
                    break;
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    public void Serialize(object obj, Stream stream)
    {
        var x = (Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.CreditEdit>)obj;
        // Fields are written only when set, in id order. A null optional or a false flag is
        // omitted, and Populate then leaves that field of the target as it was.
        if (x.ClearBaseValue.HasValue)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteOptionalBoolean(x.ClearBaseValue, stream);
        }
        if (x.ClearEdits)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteBoolean(x.ClearEdits, stream);
        }
        if (x.PreferLocalValue.HasValue)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteOptionalBoolean(x.PreferLocalValue, stream);
        }
        if (x.ClearPreferLocalValue)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(x.ClearPreferLocalValue, stream);
        }
        // A null list is omitted, while an empty one is written with count 0 and read back as a
        // new empty list.
        if (x.AddValues != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            int p5 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(x.AddValues.Count, stream);
            foreach (var v in x.AddValues)
            {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, p5);
        }
        if (x.RemoveValues != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            int p6 = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(x.RemoveValues.Count, stream);
            foreach (var v in x.RemoveValues)
            {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, p6);
        }
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj)
    {
    }

    public void Unbind(object obj)
    {
    }

    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Base.Status.NotSupported);
    }
}
