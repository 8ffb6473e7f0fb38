/*
 * Converts EditListInfo<PerformerRelationship> objects to and from the remoting byte format used
 * through IRemotingContext. Serialize writes a sequence of field id and value pairs ending with a
 * zero id, and leaves out null lists, false flags and a PreferLocalValues with no value. Populate
 * reads the same sequence back and turns each incoming index into a local field id through the
 * PropertyMapping array. Each list element is written or read by the shared context, so this
 * adapter only handles the list framing around the elements. Create supplies the empty instance
 * that Populate fills, and the type offers no callable methods.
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

public class Eldelin_Broker_Api_EditListInfo__Eldelin_Broker_Api_PerformerRelationship___Adapter : ITypeAdapter
{
    /// <summary>
    /// Context kept for the adapter's lifetime; every list element goes through its GetObject or
    /// PutObject, so the element encoding is handled there and not here.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_EditListInfo__Eldelin_Broker_Api_PerformerRelationship___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Returns a new empty instance without reading any data; its fields keep their defaults until
    /// Populate runs.
    /// </summary>
    public object Create(long oid)
    {
        var v = new global::Zalsabex.Broker.Api.EditListInfo<global::Zalsabex.Broker.Api.PerformerRelationship>();
        return v;
    }

    /// <summary>
    /// Reads pairs of a flex-int index and a value until it reads an index of zero, which ends the
    /// object. The index picks an entry of props, and that entry's LocalId decides which field is
    /// set. Fields absent from the data keep the value obj already had, so a field that Serialize
    /// left out, such as a null list or a false flag, is not reset here.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        var v = (global::Zalsabex.Broker.Api.EditListInfo<global::Zalsabex.Broker.Api.PerformerRelationship>)obj;
        int k;
        while ((k = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // Zero never reaches this check because it ends the loop; a negative or too-large
            // index is rejected before props is indexed, e.g. k = 13 with 13 entries in props
            // throws.
            if (k < 0 || k >= props.Length)
                throw new InvalidDataException("Property index out of range.");
            PropertyMapping p = props[k];
            switch (p.LocalId)
            {
                case 1:
                    {
                        // The length written through BeginLengthPrefix and EndLengthPrefix is read
                        // and dropped, because the count and the elements follow directly after
                        // it.
                        RemotingUtils.ReadInteger(r, ref pos); // length-prefix.
                        int n = ReadCount(r, ref pos);
                        // The list is replaced rather than appended to, so if a field appears
                        // twice in one stream only its last occurrence is kept.
                        v.LocalValues = new List<global::Zalsabex.Broker.Api.PerformerRelationship>(n);
                        for (int i = 0; i < n; i++)
                        {
                            // The explicit cast throws InvalidCastException if the context returns
                            // an object of another type.
                            var av = (global::Zalsabex.Broker.Api.PerformerRelationship)_cx.GetObject(r, ref pos);
                            v.LocalValues.Add(av);
                        }
                        break;
                    }
                case 2:
                    {
                        RemotingUtils.ReadInteger(r, ref pos); // length-prefix.
                        int n = ReadCount(r, ref pos);
                        v.MetadataValues = new List<global::Zalsabex.Broker.Api.PerformerRelationship>(n);
                        for (int i = 0; i < n; i++)
                        {
                            var av = (global::Zalsabex.Broker.Api.PerformerRelationship)_cx.GetObject(r, ref pos);
                            v.MetadataValues.Add(av);
                        }
                        break;
                    }
                case 3:
                    {
                        RemotingUtils.ReadInteger(r, ref pos); // length-prefix.
                        int n = ReadCount(r, ref pos);
                        v.BaseValues = new List<global::Zalsabex.Broker.Api.PerformerRelationship>(n);
                        for (int i = 0; i < n; i++)
                        {
                            var av = (global::Zalsabex.Broker.Api.PerformerRelationship)_cx.GetObject(r, ref pos);
                            v.BaseValues.Add(av);
                        }
                        break;
                    }
                case 4:
                    // Serialize writes this flag only when it is true, but Populate stores
                    // whatever value was sent.
                    v.ClearBaseValues = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5:
                    v.BasePreferLocalValues = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 6:
                    // Nullable flag with its own encoding; Serialize writes it only when the
                    // property holds a value.
                    v.PreferLocalValues = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 7:
                    {
                        RemotingUtils.ReadInteger(r, ref pos); // length-prefix.
                        int n = ReadCount(r, ref pos);
                        v.AddValues = new List<global::Zalsabex.Broker.Api.PerformerRelationship>(n);
                        for (int i = 0; i < n; i++)
                        {
                            var av = (global::Zalsabex.Broker.Api.PerformerRelationship)_cx.GetObject(r, ref pos);
                            v.AddValues.Add(av);
                        }
                        break;
                    }
                case 8:
                    {
                        RemotingUtils.ReadInteger(r, ref pos); // length-prefix.
                        int n = ReadCount(r, ref pos);
                        v.RemoveValues = new List<global::Zalsabex.Broker.Api.PerformerRelationship>(n);
                        for (int i = 0; i < n; i++)
                        {
                            var av = (global::Zalsabex.Broker.Api.PerformerRelationship)_cx.GetObject(r, ref pos);
                            v.RemoveValues.Add(av);
                        }
                        break;
                    }
                case 9:
                    {
                        RemotingUtils.ReadInteger(r, ref pos); // length-prefix.
                        int n = ReadCount(r, ref pos);
                        v.Values = new List<global::Zalsabex.Broker.Api.PerformerRelationship>(n);
                        for (int i = 0; i < n; i++)
                        {
                            var av = (global::Zalsabex.Broker.Api.PerformerRelationship)_cx.GetObject(r, ref pos);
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
                // A mapping with no known local field is passed over by its own Skip, so data that
                // carries extra fields still parses.
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Reads an element count and rejects it if it is negative or larger than the number of bytes
    /// left after pos. This limit stops a corrupt count from sizing a huge list before any element
    /// is read; for example, with r.Length 100 and pos 90, a count of 15 throws and a count of 10
    /// is accepted.
    /// </summary>
    private static int ReadCount(byte[] r, ref int pos)
    {
        int n = RemotingUtils.ReadInteger(r, ref pos);
        if (n < 0 || n > r.Length - pos)
            throw new InvalidDataException("Element count out of range.");
        return n;
    }

    /// <summary>
    /// Writes fields in ascending id order from 1 to 12 and then the zero terminator that Populate
    /// stops at. A field is written only when its list is non-null, its flag is true, or the
    /// nullable flag has a value.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        var v = (global::Zalsabex.Broker.Api.EditListInfo<global::Zalsabex.Broker.Api.PerformerRelationship>)obj;
        if (v.LocalValues != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            // The value from BeginLengthPrefix is handed back to EndLengthPrefix after the count
            // and elements, which completes the length prefix that Populate reads and discards.
            int n = RemotingUtils.BeginLengthPrefix(stream);
            // The count comes before the elements so the reader knows how many objects to read and
            // can size the list.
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
        // Zero ends the object; without it Populate would read the bytes that follow as more field
        // indexes.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Bind and Unbind do nothing for this type.
    /// </summary>
    public void Bind(object obj) { }

    public void Unbind(object obj) { }

    /// <summary>
    /// The type has no remote methods, so every call gets Status.NotSupported at once through the
    /// callback, whatever methodid is passed.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result)
    {
        cb_result(Status.NotSupported);
    }
}
