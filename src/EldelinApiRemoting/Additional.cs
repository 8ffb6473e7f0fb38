/*
 * Adapters that let the remoting layer create, fill and write three generic edit-info types: a
 * list of PerformerLite values, a required string reference and an optional NullDate reference. In
 * each adapter, Create returns an empty instance and Populate reads tagged fields from a byte
 * buffer into it. Serialize writes the same fields to a stream, each as a flex-int tag and its
 * value, and ends with a zero tag. On the reading side each incoming tag goes through a
 * PropertyMapping table to a local id, so a tag with no known local id is skipped instead of
 * derailing the read. Nested PerformerLite elements go through the shared IRemotingContext and
 * NullDate values through a registered custom value codec, while none of the adapters supports
 * binding or method calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;

/// <summary>
/// Custom ITypeAdapter implementations for the three generic Eldelin.Broker.Api types exposed via remoting:
///   EditListInfo&lt;PerformerLite&gt;
///   EditRequiredRefInfo&lt;string&gt;
///   EditOptionalRefInfo&lt;NullDate&gt;
/// </summary>
public class Eldelin_Broker_Api_EditListInfo__Eldelin_Broker_Api_PerformerLite___Adapter : ITypeAdapter
{
    /// <summary>
    /// Remoting context used to read and write each PerformerLite element of the list fields; the
    /// scalar fields never touch it.
    /// </summary>
    private readonly IRemotingContext _cx;
    /// <summary>
    /// Only the context is stored, so one adapter instance holds no per-object state and can
    /// populate or serialize any number of objects.
    /// </summary>
    public Eldelin_Broker_Api_EditListInfo__Eldelin_Broker_Api_PerformerLite___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// The oid is ignored; the result has every field at its default (null lists, false flags,
    /// absent preference) until Populate fills it.
    /// </summary>
    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.PerformerLite>();
    }

    /// <summary>
    /// Reads an element count and rejects it if it is negative or larger than the bytes left after
    /// it, which treats every element as taking at least one byte. This keeps a corrupt count from
    /// becoming the capacity passed to the List constructors below.
    /// </summary>
    private static int ReadCount(byte[] r, ref int pos)
    {
        int count = RemotingUtils.ReadInteger(r, ref pos);
        // Example: r.Length is 100 and pos is 90 after the count is read, so 10 bytes remain; a
        // count of 10 passes and a count of 20 throws InvalidDataException.
        if (count < 0 || count > r.Length - pos)
            throw new InvalidDataException("Element count exceeds the remaining data.");
        return count;
    }

    /// <summary>
    /// Reads tag/value pairs until a zero tag and assigns each value to the field chosen by the
    /// mapped local id. pos is advanced past everything consumed, so the caller can keep reading
    /// after this object.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.PerformerLite> h = (Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.PerformerLite>)obj;
        int prop;
        // Tag 0 ends the object, matching the final WriteFlexInt(0) in Serialize; fields may come
        // in any order, and a repeated tag simply overwrites the earlier value.
        while ((prop = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // props translates the sender's tag into a mapping whose LocalId selects the field;
            // props[0] is never used because 0 ends the loop, and a tag at or beyond props.Length
            // throws IndexOutOfRangeException.
            PropertyMapping p = props[prop];
            switch (p.LocalId)
            {
                case 1: // LocalValues
                    {
                        // Serialize puts a length prefix at this spot; the integer read here only
                        // moves pos past it and its value is not used.
                        RemotingUtils.ReadInteger(r, ref pos);
                        int count = ReadCount(r, ref pos);
                        // A new list replaces any earlier one, sized by the validated count, which
                        // is also the exact number of elements read next.
                        h.LocalValues = new List<Zalsabex.Broker.Api.PerformerLite>(count);
                        for (int i = 0; i < count; i++)
                        {
                            // GetObject advances pos past each element; the cast throws
                            // InvalidCastException if the context returns an object of another
                            // type.
                            Zalsabex.Broker.Api.PerformerLite e = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
                            h.LocalValues.Add(e);
                        }
                    }
                    break;
                case 2: // MetadataValues
                    {
                        RemotingUtils.ReadInteger(r, ref pos);
                        int count = ReadCount(r, ref pos);
                        h.MetadataValues = new List<Zalsabex.Broker.Api.PerformerLite>(count);
                        for (int i = 0; i < count; i++)
                        {
                            Zalsabex.Broker.Api.PerformerLite e = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
                            h.MetadataValues.Add(e);
                        }
                    }
                    break;
                case 3: // BaseValues
                    {
                        RemotingUtils.ReadInteger(r, ref pos);
                        int count = ReadCount(r, ref pos);
                        h.BaseValues = new List<Zalsabex.Broker.Api.PerformerLite>(count);
                        for (int i = 0; i < count; i++)
                        {
                            Zalsabex.Broker.Api.PerformerLite e = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
                            h.BaseValues.Add(e);
                        }
                    }
                    break;
                case 4: // ClearBaseValues
                    h.ClearBaseValues = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5: // BasePreferLocalValues
                    h.BasePreferLocalValues = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 6: // PreferLocalValues
                    // The preference is three-state: true, false, or absent when the tag never
                    // arrives.
                    h.PreferLocalValues = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 7: // AddValues
                    {
                        RemotingUtils.ReadInteger(r, ref pos);
                        int count = ReadCount(r, ref pos);
                        h.AddValues = new List<Zalsabex.Broker.Api.PerformerLite>(count);
                        for (int i = 0; i < count; i++)
                        {
                            Zalsabex.Broker.Api.PerformerLite e = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
                            h.AddValues.Add(e);
                        }
                    }
                    break;
                case 8: // RemoveValues
                    {
                        RemotingUtils.ReadInteger(r, ref pos);
                        int count = ReadCount(r, ref pos);
                        h.RemoveValues = new List<Zalsabex.Broker.Api.PerformerLite>(count);
                        for (int i = 0; i < count; i++)
                        {
                            Zalsabex.Broker.Api.PerformerLite e = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
                            h.RemoveValues.Add(e);
                        }
                    }
                    break;
                case 9: // Values
                    {
                        RemotingUtils.ReadInteger(r, ref pos);
                        int count = ReadCount(r, ref pos);
                        h.Values = new List<Zalsabex.Broker.Api.PerformerLite>(count);
                        for (int i = 0; i < count; i++)
                        {
                            Zalsabex.Broker.Api.PerformerLite e = (Zalsabex.Broker.Api.PerformerLite)_cx.GetObject(r, ref pos);
                            h.Values.Add(e);
                        }
                    }
                    break;
                case 10: // HasLocalLayer
                    h.HasLocalLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 11: // HasMetadataLayer
                    h.HasMetadataLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 12: // HasEditLayer
                    h.HasEditLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                // An unknown local id is consumed through the mapping's Skip so pos lands on the
                // next tag; without it the remaining bytes would be misread as tags.
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Writes tags 1 to 12 in ascending order, omitting null lists, an absent preference and false
    /// flags, then the zero terminator. Example: with only Values holding two elements and
    /// HasEditLayer true, the output is tag 9, length prefix, count 2, both elements, tag 12, true,
    /// tag 0.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.PerformerLite> h = (Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.PerformerLite>)obj;
        if (h.LocalValues != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            // The position returned here must be passed to EndLengthPrefix after the count and
            // elements, so the two calls stay paired around exactly this field's data.
            int p = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.LocalValues.Count, stream);
            foreach (Zalsabex.Broker.Api.PerformerLite v in h.LocalValues)
            {
                // Each element goes through the context, which Populate mirrors with GetObject.
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, p);
        }
        if (h.MetadataValues != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            int p = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.MetadataValues.Count, stream);
            foreach (Zalsabex.Broker.Api.PerformerLite v in h.MetadataValues)
            {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, p);
        }
        if (h.BaseValues != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            int p = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.BaseValues.Count, stream);
            foreach (Zalsabex.Broker.Api.PerformerLite v in h.BaseValues)
            {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, p);
        }
        // A false flag is not written, so a reader starting from a fresh instance leaves it at its
        // default false.
        if (h.ClearBaseValues)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(h.ClearBaseValues, stream);
        }
        if (h.BasePreferLocalValues)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(h.BasePreferLocalValues, stream);
        }
        // Only a present preference is written, including an explicit false.
        if (h.PreferLocalValues != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteOptionalBoolean(h.PreferLocalValues, stream);
        }
        if (h.AddValues != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            int p = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.AddValues.Count, stream);
            foreach (Zalsabex.Broker.Api.PerformerLite v in h.AddValues)
            {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, p);
        }
        if (h.RemoveValues != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            int p = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.RemoveValues.Count, stream);
            foreach (Zalsabex.Broker.Api.PerformerLite v in h.RemoveValues)
            {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, p);
        }
        if (h.Values != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            int p = RemotingUtils.BeginLengthPrefix(stream);
            RemotingUtils.WriteInteger(h.Values.Count, stream);
            foreach (Zalsabex.Broker.Api.PerformerLite v in h.Values)
            {
                _cx.PutObject(v, stream, false);
            }
            RemotingUtils.EndLengthPrefix(stream, p);
        }
        if (h.HasLocalLayer)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteBoolean(h.HasLocalLayer, stream);
        }
        if (h.HasMetadataLayer)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteBoolean(h.HasMetadataLayer, stream);
        }
        if (h.HasEditLayer)
        {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteBoolean(h.HasEditLayer, stream);
        }
        // The zero tag is what stops Populate's loop; leaving it out would make the reader take
        // the next bytes as further tags.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Bind and Unbind do nothing, since these edit-info objects carry no live binding.
    /// </summary>
    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    /// <summary>
    /// Every method id is answered with NotSupported through the callback, without reading args or
    /// moving pos.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        cb_result.Invoke((Base.Result<byte[]>)Base.Status.NotSupported);
    }
}

/// <summary>
/// Same tag scheme for a string reference, but strings are written directly with no length prefix,
/// and with no clear flag the local ids after PreferLocalValue differ from the list adapter
/// (EditValue 6, Value 7, layer flags 8 to 10).
/// </summary>
public class Eldelin_Broker_Api_EditRequiredRefInfo__string___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    /// <summary>
    /// Only the context is stored; no string field uses it.
    /// </summary>
    public Eldelin_Broker_Api_EditRequiredRefInfo__string___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// The oid is ignored; all strings start null and all flags false.
    /// </summary>
    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.EditRequiredRefInfo<string>();
    }

    /// <summary>
    /// Reads tagged values until a zero tag and stores each in the field selected by the mapped
    /// local id; unknown ids are skipped through the mapping.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.EditRequiredRefInfo<string> h = (Zalsabex.Broker.Api.EditRequiredRefInfo<string>)obj;
        int prop;
        while ((prop = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The tag is an index into props; a tag at or past props.Length throws
            // IndexOutOfRangeException.
            PropertyMapping p = props[prop];
            switch (p.LocalId)
            {
                case 1: // LocalValue
                    // ReadString consumes the string's bytes and moves pos to the next tag.
                    h.LocalValue = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 2: // MetadataValue
                    h.MetadataValue = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 3: // BaseValue
                    h.BaseValue = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 4: // BasePreferLocalValue
                    h.BasePreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5: // PreferLocalValue
                    // Absent, true or false, depending on whether the tag arrives and its value.
                    h.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 6: // EditValue
                    h.EditValue = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 7: // Value
                    h.Value = RemotingUtils.ReadString(r, ref pos);
                    break;
                case 8: // HasLocalLayer
                    h.HasLocalLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 9: // HasMetadataLayer
                    h.HasMetadataLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 10: // HasEditLayer
                    h.HasEditLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                // Skip keeps the read aligned when the sender has a field this side does not map.
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Writes tags 1 to 10 in ascending order, skipping null strings, an absent preference and
    /// false flags, then the zero terminator. Example: with only Value set and HasLocalLayer true,
    /// the output is tag 7, the string, tag 8, true, tag 0.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.EditRequiredRefInfo<string> h = (Zalsabex.Broker.Api.EditRequiredRefInfo<string>)obj;
        if (h.LocalValue != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(h.LocalValue, stream);
        }
        if (h.MetadataValue != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteString(h.MetadataValue, stream);
        }
        if (h.BaseValue != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(h.BaseValue, stream);
        }
        // A false flag is not written and reads back as the default false.
        if (h.BasePreferLocalValue)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(h.BasePreferLocalValue, stream);
        }
        if (h.PreferLocalValue != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteOptionalBoolean(h.PreferLocalValue, stream);
        }
        if (h.EditValue != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(h.EditValue, stream);
        }
        if (h.Value != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteString(h.Value, stream);
        }
        if (h.HasLocalLayer)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteBoolean(h.HasLocalLayer, stream);
        }
        if (h.HasMetadataLayer)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteBoolean(h.HasMetadataLayer, stream);
        }
        if (h.HasEditLayer)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteBoolean(h.HasEditLayer, stream);
        }
        // The zero tag ends the object for Populate.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    /// <summary>
    /// Method calls are not supported; the callback always gets NotSupported.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        cb_result.Invoke((Base.Result<byte[]>)Base.Status.NotSupported);
    }
}

/// <summary>
/// Same tag scheme for an optional NullDate reference; each date value sits inside a length prefix
/// and is encoded by the registered NullDate custom value codec, and the clear flag makes the ids
/// match the list adapter up to tag 6 (EditValue 7, Value 8, layer flags 9 to 11).
/// </summary>
public class Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_NullDate___Adapter : ITypeAdapter
{
    private readonly IRemotingContext _cx;
    /// <summary>
    /// Only the context is stored; date values go through the static codec instead.
    /// </summary>
    public Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_NullDate___Adapter(IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// The oid is ignored; every date field starts at its default.
    /// </summary>
    public object Create(long oid)
    {
        return new Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.NullDate>();
    }

    /// <summary>
    /// Reads tagged values until a zero tag; each date field first passes over its length prefix
    /// and then lets the codec parse the value and advance pos.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.NullDate> h = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.NullDate>)obj;
        int prop;
        while ((prop = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The tag indexes props; a tag at or past props.Length throws
            // IndexOutOfRangeException.
            PropertyMapping p = props[prop];
            switch (p.LocalId)
            {
                case 1: // LocalValue
                    // Moves pos past the length prefix that Serialize writes before the codec
                    // output; its value is not used.
                    RemotingUtils.ReadInteger(r, ref pos);
                    // The codec is fetched from CustomValues and cast to its NullDate interface on
                    // every read.
                    h.LocalValue = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                    break;
                case 2: // MetadataValue
                    RemotingUtils.ReadInteger(r, ref pos);
                    h.MetadataValue = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                    break;
                case 3: // BaseValue
                    RemotingUtils.ReadInteger(r, ref pos);
                    h.BaseValue = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                    break;
                case 4: // ClearBaseValue
                    h.ClearBaseValue = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5: // BasePreferLocalValue
                    h.BasePreferLocalValue = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 6: // PreferLocalValue
                    // The preference stays absent unless its tag arrives.
                    h.PreferLocalValue = RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 7: // EditValue
                    RemotingUtils.ReadInteger(r, ref pos);
                    h.EditValue = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                    break;
                case 8: // Value
                    RemotingUtils.ReadInteger(r, ref pos);
                    h.Value = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read(r, ref pos);
                    break;
                case 9: // HasLocalLayer
                    h.HasLocalLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 10: // HasMetadataLayer
                    h.HasMetadataLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 11: // HasEditLayer
                    h.HasEditLayer = RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                // Unknown local ids are skipped so the following tag is read at the right offset.
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Writes tags 1 to 11 in ascending order, omitting null dates, an absent preference and false
    /// flags, then the zero terminator. Example: with only EditValue set and HasEditLayer true, the
    /// output is tag 7, length prefix, codec bytes, tag 11, true, tag 0.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.NullDate> h = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.NullDate>)obj;
        // Only a non-null date is written; otherwise the tag is left out entirely and the reader
        // keeps its default.
        if (h.LocalValue != null)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            // The prefix opened here is closed after the codec writes, so it spans exactly that
            // date's encoded bytes.
            int p = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(h.LocalValue, stream);
            RemotingUtils.EndLengthPrefix(stream, p);
        }
        if (h.MetadataValue != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            int p = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(h.MetadataValue, stream);
            RemotingUtils.EndLengthPrefix(stream, p);
        }
        if (h.BaseValue != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            int p = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(h.BaseValue, stream);
            RemotingUtils.EndLengthPrefix(stream, p);
        }
        // A false clear flag is not written and reads back as false on a fresh instance.
        if (h.ClearBaseValue)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(h.ClearBaseValue, stream);
        }
        if (h.BasePreferLocalValue)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteBoolean(h.BasePreferLocalValue, stream);
        }
        if (h.PreferLocalValue != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteOptionalBoolean(h.PreferLocalValue, stream);
        }
        if (h.EditValue != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            int p = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(h.EditValue, stream);
            RemotingUtils.EndLengthPrefix(stream, p);
        }
        if (h.Value != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            int p = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(h.Value, stream);
            RemotingUtils.EndLengthPrefix(stream, p);
        }
        if (h.HasLocalLayer)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            RemotingUtils.WriteBoolean(h.HasLocalLayer, stream);
        }
        if (h.HasMetadataLayer)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            RemotingUtils.WriteBoolean(h.HasMetadataLayer, stream);
        }
        if (h.HasEditLayer)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            RemotingUtils.WriteBoolean(h.HasEditLayer, stream);
        }
        // Terminating zero tag that ends Populate's loop.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }
    /// <summary>
    /// No methods are callable on this type; NotSupported is reported through the callback.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        cb_result.Invoke((Base.Result<byte[]>)Base.Status.NotSupported);
    }
}
