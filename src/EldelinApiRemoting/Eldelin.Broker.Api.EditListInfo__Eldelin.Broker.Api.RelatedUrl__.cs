/*
 * Encodes and decodes EditListInfo<RelatedUrl> objects for the remoting layer reached through
 * IRemotingContext. Serialize emits field id and value pairs in fixed id order and closes them
 * with a zero id, leaving out null lists, false flags and a PreferLocalValues with no value.
 * Populate walks the same pairs, looks up each index in the PropertyMapping array, and sets the
 * field named by its LocalId. The individual RelatedUrl elements are read and written by the
 * shared context, while this adapter writes the length prefix and count around each list. Create
 * provides the blank object that Populate fills, and remote calls on it are refused.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Base;
using Zalsabex.Broker.Remoting;

// ReSharper restore RedundantUsingDirective
// ReSharper disable RedundantCast
#pragma warning disable 1591

public class Eldelin_Broker_Api_EditListInfo__Eldelin_Broker_Api_RelatedUrl___Adapter : ITypeAdapter
{
    /// <summary>
    /// Shared context used for every RelatedUrl element in both directions; this adapter does not
    /// encode elements itself.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_EditListInfo__Eldelin_Broker_Api_RelatedUrl___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Builds a blank instance and reads nothing; Populate sets its fields afterwards.
    /// </summary>
    public object Create(long oid)
    {
        var v = new global::Zalsabex.Broker.Api.EditListInfo<global::Zalsabex.Broker.Api.RelatedUrl>();
        return v;
    }

    /// <summary>
    /// Loops over flex-int field indexes, each followed by its value, and stops at an index of
    /// zero. Each index is resolved through props to a LocalId that chooses the field. A field not
    /// present in the stream keeps its current value on obj.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var v = (global::Zalsabex.Broker.Api.EditListInfo<global::Zalsabex.Broker.Api.RelatedUrl>)obj;
        int k;
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // Guards the props lookup: zero has already ended the loop, so only negative indexes
            // or indexes at or beyond props.Length reach the throw, e.g. k = -1 fails.
            if (k < 0 || k >= props.Length)
                throw new InvalidDataException("Property index out of range.");
            PropertyMapping p = props[k];
            switch (p.LocalId)
            {
                case 1:
                    {
                        // Consumes the length prefix without using it, since the count and
                        // elements are parsed directly.
                        RemotingUtils.ReadInteger(r, ref pos); // length-prefix.
                        int n = ReadCount(r, ref pos);
                        // A new list takes the place of any earlier one, so a field repeated in
                        // the stream keeps only its final contents.
                        v.LocalValues = new List<global::Zalsabex.Broker.Api.RelatedUrl>(n);
                        for (int i = 0; i < n; i++)
                        {
                            // The explicit cast throws InvalidCastException if the context yields
                            // an object that is not a RelatedUrl.
                            var av = (global::Zalsabex.Broker.Api.RelatedUrl)_cx.GetObject(r, ref pos);
                            v.LocalValues.Add(av);
                        }
                        break;
                    }
                case 2:
                    {
                        RemotingUtils.ReadInteger(r, ref pos); // length-prefix.
                        int n = ReadCount(r, ref pos);
                        v.MetadataValues = new List<global::Zalsabex.Broker.Api.RelatedUrl>(n);
                        for (int i = 0; i < n; i++)
                        {
                            var av = (global::Zalsabex.Broker.Api.RelatedUrl)_cx.GetObject(r, ref pos);
                            v.MetadataValues.Add(av);
                        }
                        break;
                    }
                case 3:
                    {
                        RemotingUtils.ReadInteger(r, ref pos); // length-prefix.
                        int n = ReadCount(r, ref pos);
                        v.BaseValues = new List<global::Zalsabex.Broker.Api.RelatedUrl>(n);
                        for (int i = 0; i < n; i++)
                        {
                            var av = (global::Zalsabex.Broker.Api.RelatedUrl)_cx.GetObject(r, ref pos);
                            v.BaseValues.Add(av);
                        }
                        break;
                    }
                case 4:
                    // This arrives only when Serialize saw true, but the value read is stored as
                    // sent.
                    v.ClearBaseValues = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5:
                    v.BasePreferLocalValues = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 6:
                    // Uses the optional-boolean encoding, which Serialize emits only when the
                    // property has a value.
                    v.PreferLocalValues = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 7:
                    {
                        RemotingUtils.ReadInteger(r, ref pos); // length-prefix.
                        int n = ReadCount(r, ref pos);
                        v.AddValues = new List<global::Zalsabex.Broker.Api.RelatedUrl>(n);
                        for (int i = 0; i < n; i++)
                        {
                            var av = (global::Zalsabex.Broker.Api.RelatedUrl)_cx.GetObject(r, ref pos);
                            v.AddValues.Add(av);
                        }
                        break;
                    }
                case 8:
                    {
                        RemotingUtils.ReadInteger(r, ref pos); // length-prefix.
                        int n = ReadCount(r, ref pos);
                        v.RemoveValues = new List<global::Zalsabex.Broker.Api.RelatedUrl>(n);
                        for (int i = 0; i < n; i++)
                        {
                            var av = (global::Zalsabex.Broker.Api.RelatedUrl)_cx.GetObject(r, ref pos);
                            v.RemoveValues.Add(av);
                        }
                        break;
                    }
                case 9:
                    {
                        RemotingUtils.ReadInteger(r, ref pos); // length-prefix.
                        int n = ReadCount(r, ref pos);
                        v.Values = new List<global::Zalsabex.Broker.Api.RelatedUrl>(n);
                        for (int i = 0; i < n; i++)
                        {
                            var av = (global::Zalsabex.Broker.Api.RelatedUrl)_cx.GetObject(r, ref pos);
                            v.Values.Add(av);
                        }
                        break;
                    }
                case 10:
                    v.HasLocalLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 11:
                    v.HasMetadataLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 12:
                    v.HasEditLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                // Unknown local ids are passed over by the mapping's Skip, so fields this adapter
                // does not know about do not stop parsing.
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Checks an element count against the bytes still unread: a negative count, or one larger than
    /// r.Length - pos, throws before any list is allocated. For example, with 20 bytes remaining a
    /// count of 21 is rejected and a count of 20 passes.
    /// </summary>
    private static int ReadCount(byte[] r, ref int pos)
    {
        int n = RemotingUtils.ReadInteger(r, ref pos);
        if (n < 0 || n > r.Length - pos)
            throw new InvalidDataException("Element count out of range.");
        return n;
    }

    /// <summary>
    /// Emits fields 1 through 12 in order and then a zero, which Populate needs to stop reading.
    /// Lists are emitted only if non-null, flags only if true, and PreferLocalValues only if it has
    /// a value.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        var v = (global::Zalsabex.Broker.Api.EditListInfo<global::Zalsabex.Broker.Api.RelatedUrl>)obj;
        if (v.LocalValues != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            // BeginLengthPrefix reserves the prefix and returns the value that EndLengthPrefix
            // needs to complete it once the list body has been written.
            int n = RemotingUtils.BeginLengthPrefix(stream);
            // The count is written ahead of the elements so the reader knows how many objects
            // follow.
            RemotingUtils.WriteInteger(v.LocalValues.Count, stream);
            foreach (var av in v.LocalValues)
            {
                _cx.PutObject(av, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, n);
        }
        if (v.MetadataValues != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            int n = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(v.MetadataValues.Count, stream);
            foreach (var av in v.MetadataValues)
            {
                _cx.PutObject(av, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, n);
        }
        if (v.BaseValues != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            int n = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(v.BaseValues.Count, stream);
            foreach (var av in v.BaseValues)
            {
                _cx.PutObject(av, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, n);
        }
        if (v.ClearBaseValues)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(v.ClearBaseValues, stream);
        }
        if (v.BasePreferLocalValues)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(v.BasePreferLocalValues, stream);
        }
        if (v.PreferLocalValues.HasValue)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteOptionalBoolean(v.PreferLocalValues, stream);
        }
        if (v.AddValues != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            int n = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(v.AddValues.Count, stream);
            foreach (var av in v.AddValues)
            {
                _cx.PutObject(av, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, n);
        }
        if (v.RemoveValues != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            int n = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(v.RemoveValues.Count, stream);
            foreach (var av in v.RemoveValues)
            {
                _cx.PutObject(av, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, n);
        }
        if (v.Values != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            int n = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(v.Values.Count, stream);
            foreach (var av in v.Values)
            {
                _cx.PutObject(av, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, n);
        }
        if (v.HasLocalLayer)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteBoolean(v.HasLocalLayer, stream);
        }
        if (v.HasMetadataLayer)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteBoolean(v.HasMetadataLayer, stream);
        }
        if (v.HasEditLayer)
        {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteBoolean(v.HasEditLayer, stream);
        }
        // Terminating zero; without it Populate would read the following bytes as further field
        // indexes.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// No binding work is needed for this type, so Bind and Unbind are empty.
    /// </summary>
    public void Bind(object obj) { }

    public void Unbind(object obj) { }

    /// <summary>
    /// Every remote call on this type is answered with Status.NotSupported through the callback,
    /// whatever methodid is given.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
}
