/*
 * Converts five generic value types to and from a tagged binary format: a paged list of artist
 * objects, and the string and genre forms of two optional-edit types. Each adapter has the same
 * shape. Create makes an empty instance, Populate reads tagged fields from a byte array until a
 * zero tag, and Serialize writes only the fields that differ from their default, then a zero tag.
 * Nested objects go through the shared remoting context passed to each constructor, while
 * booleans, integers and strings use the static read and write helpers. None of the adapters
 * supports remote method calls.
 */
using Base;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Adapter for a paged list of artist objects, with its items, the offset of the page and the total
/// count.
/// </summary>
public class Eldelin_Broker_Api_PartialList__Eldelin_Broker_Api_ZenvenexArtist___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    /// <summary>
    /// Remoting context given at construction; it decodes each artist element in Populate and
    /// encodes it in Serialize.
    /// </summary>
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_PartialList__Eldelin_Broker_Api_ZenvenexArtist___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// The object id is not used; the fresh instance starts with every field at its default, and
    /// the caller fills it through Populate.
    /// </summary>
    public object Create(long oid)
    {
        return new global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.ZenvenexArtist>();
    }

    /// <summary>
    /// Reads field records until a zero key; each key picks a mapping from props, and the mapping's
    /// LocalId decides which field is assigned, so only the fields present in the data change on
    /// obj and the rest keep their values; the initial flag is not read here.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.ZenvenexArtist> o = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.ZenvenexArtist>)obj;

        int key;
        // A key of zero ends this object's fields, so pos is left just past the terminator for
        // whoever reads next.
        while ((key = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // The key read from the data indexes props, so props needs an entry at every key the
            // peer sends; this maps the peer's numbering onto the local ids used in the switch.
            Zalsabex.Broker.Remoting.PropertyMapping p = props[key];
            switch (p.LocalId)
            {
                case 1: // Items
                    {
                        // Serialize writes a byte length before the count; this reader reads it
                        // and drops it, and relies on the element count instead.
                        Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); // consume byte length
                        int _count = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                        // The initial capacity is the count, capped by the bytes left in r and
                        // floored at zero; for example, a count of 1000 with 40 bytes left
                        // reserves 40 slots, and a negative count reserves none and also skips the
                        // loop below.
                        o.Items = new System.Collections.Generic.List<global::Zalsabex.Broker.Api.ZenvenexArtist>(Math.Max(0, Math.Min(_count, r.Length - pos)));
                        // Each GetObject call moves pos past one element, so the elements must be
                        // read in the order they were written.
                        for (int i = 0; i < _count; i++)
                        {
                            global::Zalsabex.Broker.Api.ZenvenexArtist v = (global::Zalsabex.Broker.Api.ZenvenexArtist)_cx.GetObject(r, ref pos);
                            o.Items.Add(v);
                        }
                        break;
                    }
                case 2: // Offset
                    o.Offset = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                case 3: // TotalCount
                    o.TotalCount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
                    break;
                // Unknown local ids are still consumed through the mapping's Skip, which keeps pos
                // in step with the next key.
                default:
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Writes each field as its tag followed by its value, in ascending tag order, leaving out
    /// defaults; for example, Items null, Offset 20 and TotalCount 0 give tag 2, the integer 20,
    /// then the closing 0.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.ZenvenexArtist> o = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.ZenvenexArtist>)obj;

        // A null Items list is left out completely, while an empty list is still written as tag 1
        // with a count of 0, so after a read into a fresh instance the two come back as null and
        // as an empty list.
        if (o.Items != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            // The context from BeginLengthPrefix has to be passed to EndLengthPrefix once every
            // element is written, so that the byte length covers the count and all the elements.
            int _lenctx_Items = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(o.Items.Count, stream);
            foreach (global::Zalsabex.Broker.Api.ZenvenexArtist v in o.Items)
            {
                _cx.PutObject(v, stream, false);
            }
            Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(stream, _lenctx_Items);
        }
        // A zero Offset or TotalCount is not written, so a reader cannot tell it apart from a
        // field that was never set.
        if (o.Offset != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(o.Offset, stream);
        }
        if (o.TotalCount != 0)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(o.TotalCount, stream);
        }
        // The zero tag closes the object; without it Populate would keep reading the data that
        // follows as further fields.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// No binding work is done for this type.
    /// </summary>
    public void Bind(object obj) { }
    public void Unbind(object obj) { }

    /// <summary>
    /// Every method id gets NotSupported through the callback, and args and pos are not read.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // No method RRs defined on this class
        cb_result.Invoke(Base.Status.NotSupported);
    }
}
/// <summary>
/// Adapter for the optional-edit info type with genre values, which carries eleven tagged fields:
/// five genre objects, five booleans and one optional boolean.
/// </summary>
public class Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_GenreLite___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_EditOptionalRefInfo__Eldelin_Broker_Api_GenreLite___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// The object id is not used; Populate fills the empty instance afterwards.
    /// </summary>
    public object Create(long oid)
    {
        return new global::Zalsabex.Broker.Api.EditOptionalRefInfo<global::Zalsabex.Broker.Api.GenreLite>();
    }

    /// <summary>
    /// Same reading loop as the list adapter: genre fields are decoded through the context, plain
    /// booleans through ReadBoolean, and PreferLocalValue through ReadOptionalBoolean, which allows
    /// a third, null state.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        global::Zalsabex.Broker.Api.EditOptionalRefInfo<global::Zalsabex.Broker.Api.GenreLite> o = (global::Zalsabex.Broker.Api.EditOptionalRefInfo<global::Zalsabex.Broker.Api.GenreLite>)obj;

        int key;
        while ((key = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            // Keys are looked up in props first, so the numbering in the data may differ from the
            // local ids 1 to 11 in the switch.
            Zalsabex.Broker.Remoting.PropertyMapping p = props[key];
            switch (p.LocalId)
            {
                case 1: // LocalValue
                    o.LocalValue = (global::Zalsabex.Broker.Api.GenreLite)_cx.GetObject(r, ref pos);
                    break;
                case 2: // MetadataValue
                    o.MetadataValue = (global::Zalsabex.Broker.Api.GenreLite)_cx.GetObject(r, ref pos);
                    break;
                case 3: // BaseValue
                    o.BaseValue = (global::Zalsabex.Broker.Api.GenreLite)_cx.GetObject(r, ref pos);
                    break;
                case 4: // ClearBaseValue
                    o.ClearBaseValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5: // BasePreferLocalValue
                    o.BasePreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 6: // PreferLocalValue
                    // PreferLocalValue is the only optional boolean here; the other flags in this
                    // type are plain booleans.
                    o.PreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 7: // EditValue
                    o.EditValue = (global::Zalsabex.Broker.Api.GenreLite)_cx.GetObject(r, ref pos);
                    break;
                case 8: // Value
                    o.Value = (global::Zalsabex.Broker.Api.GenreLite)_cx.GetObject(r, ref pos);
                    break;
                case 9: // HasLocalLayer
                    o.HasLocalLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 10: // HasMetadataLayer
                    o.HasMetadataLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 11: // HasEditLayer
                    o.HasEditLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                default:
                    // Fields this adapter does not know are skipped, so a peer with extra fields
                    // can still be read.
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Writes tags 1 to 11 in order, skipping null genres and false flags; for example, only Value
    /// set and HasEditLayer true give tag 8, the genre object, tag 11, true, then 0.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        global::Zalsabex.Broker.Api.EditOptionalRefInfo<global::Zalsabex.Broker.Api.GenreLite> o = (global::Zalsabex.Broker.Api.EditOptionalRefInfo<global::Zalsabex.Broker.Api.GenreLite>)obj;

        // A null genre is not written, so on reading it stays at whatever the target object
        // already holds.
        if (o.LocalValue != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(o.LocalValue, stream, false);
        }
        if (o.MetadataValue != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(o.MetadataValue, stream, false);
        }
        if (o.BaseValue != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(o.BaseValue, stream, false);
        }
        // False flags are not written; the reader leaves the field as it is, which is false on an
        // instance from Create.
        if (o.ClearBaseValue != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.ClearBaseValue, stream);
        }
        if (o.BasePreferLocalValue != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.BasePreferLocalValue, stream);
        }
        // Only null is left out here, so a PreferLocalValue of false is still written, unlike the
        // plain flags.
        if (o.PreferLocalValue != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(o.PreferLocalValue, stream);
        }
        if (o.EditValue != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(o.EditValue, stream, false);
        }
        if (o.Value != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(o.Value, stream, false);
        }
        if (o.HasLocalLayer != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.HasLocalLayer, stream);
        }
        if (o.HasMetadataLayer != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.HasMetadataLayer, stream);
        }
        if (o.HasEditLayer != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.HasEditLayer, stream);
        }
        // The closing zero tag ends the object for Populate.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }

    /// <summary>
    /// Every method id is answered with NotSupported.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // No method RRs defined on this class
        cb_result.Invoke(Base.Status.NotSupported);
    }
}
/// <summary>
/// String form of the optional-edit info adapter: the same eleven tags, with the five values read
/// and written as strings instead of going through the remoting context.
/// </summary>
public class Eldelin_Broker_Api_EditOptionalRefInfo__string___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_EditOptionalRefInfo__string___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        // The object id is not used.
        return new global::Zalsabex.Broker.Api.EditOptionalRefInfo<string>();
    }

    /// <summary>
    /// Same loop and tag meanings as the genre info adapter, with ReadString in place of the
    /// context's GetObject for the five value fields.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        global::Zalsabex.Broker.Api.EditOptionalRefInfo<string> o = (global::Zalsabex.Broker.Api.EditOptionalRefInfo<string>)obj;

        int key;
        while ((key = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[key];
            switch (p.LocalId)
            {
                case 1: // LocalValue
                    // Each ReadString moves pos past one encoded string, so a wrong field type
                    // here would throw off every later key.
                    o.LocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 2: // MetadataValue
                    o.MetadataValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 3: // BaseValue
                    o.BaseValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 4: // ClearBaseValue
                    o.ClearBaseValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5: // BasePreferLocalValue
                    o.BasePreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 6: // PreferLocalValue
                    o.PreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 7: // EditValue
                    o.EditValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 8: // Value
                    o.Value = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                case 9: // HasLocalLayer
                    o.HasLocalLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 10: // HasMetadataLayer
                    o.HasMetadataLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 11: // HasEditLayer
                    o.HasEditLayer = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                default:
                    // Unknown fields are consumed through the mapping so that reading stays
                    // aligned.
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Null strings and false flags are left out, and PreferLocalValue is left out only when null.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        global::Zalsabex.Broker.Api.EditOptionalRefInfo<string> o = (global::Zalsabex.Broker.Api.EditOptionalRefInfo<string>)obj;

        // Only null is checked, so an empty string is still written under its tag.
        if (o.LocalValue != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(o.LocalValue, stream);
        }
        if (o.MetadataValue != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(o.MetadataValue, stream);
        }
        if (o.BaseValue != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(o.BaseValue, stream);
        }
        if (o.ClearBaseValue != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.ClearBaseValue, stream);
        }
        if (o.BasePreferLocalValue != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.BasePreferLocalValue, stream);
        }
        if (o.PreferLocalValue != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(6, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(o.PreferLocalValue, stream);
        }
        if (o.EditValue != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(7, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(o.EditValue, stream);
        }
        if (o.Value != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(8, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(o.Value, stream);
        }
        if (o.HasLocalLayer != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(9, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.HasLocalLayer, stream);
        }
        if (o.HasMetadataLayer != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(10, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.HasMetadataLayer, stream);
        }
        if (o.HasEditLayer != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(11, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.HasEditLayer, stream);
        }
        // Zero tag that ends the object.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }

    /// <summary>
    /// Every method id is answered with NotSupported.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // No method RRs defined on this class
        cb_result.Invoke(Base.Status.NotSupported);
    }
}
/// <summary>
/// Adapter for the optional-edit request type with a genre value: five fields, two optional
/// booleans, two plain booleans and the genre being edited.
/// </summary>
public class Eldelin_Broker_Api_EditOptionalRef__Eldelin_Broker_Api_GenreLite___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_EditOptionalRef__Eldelin_Broker_Api_GenreLite___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// The object id is not used.
    /// </summary>
    public object Create(long oid)
    {
        return new global::Zalsabex.Broker.Api.EditOptionalRef<global::Zalsabex.Broker.Api.GenreLite>();
    }

    /// <summary>
    /// Reads the five fields until the zero key; here ClearBaseValue is an optional boolean,
    /// whereas in the info type it is a plain boolean.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        global::Zalsabex.Broker.Api.EditOptionalRef<global::Zalsabex.Broker.Api.GenreLite> o = (global::Zalsabex.Broker.Api.EditOptionalRef<global::Zalsabex.Broker.Api.GenreLite>)obj;

        int key;
        while ((key = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[key];
            switch (p.LocalId)
            {
                case 1: // ClearBaseValue
                    // The optional form keeps null, true and false apart, so an unset
                    // ClearBaseValue is not read back as false.
                    o.ClearBaseValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 2: // ClearEdits
                    o.ClearEdits = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 3: // PreferLocalValue
                    o.PreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 4: // ClearPreferLocalValue
                    o.ClearPreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5: // EditValue
                    // The edited genre is decoded through the shared context.
                    o.EditValue = (global::Zalsabex.Broker.Api.GenreLite)_cx.GetObject(r, ref pos);
                    break;
                default:
                    // Unknown fields are consumed so that pos stays on the next key.
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Optional booleans are written whenever they are not null and plain booleans only when true;
    /// for example, ClearBaseValue false and ClearEdits false give tag 1 with an optional false,
    /// then 0, and tag 2 is left out.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        global::Zalsabex.Broker.Api.EditOptionalRef<global::Zalsabex.Broker.Api.GenreLite> o = (global::Zalsabex.Broker.Api.EditOptionalRef<global::Zalsabex.Broker.Api.GenreLite>)obj;

        if (o.ClearBaseValue != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(o.ClearBaseValue, stream);
        }
        if (o.ClearEdits != false)
        {
            // A false ClearEdits or ClearPreferLocalValue is not written, so on reading it stays
            // at its current value.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.ClearEdits, stream);
        }
        if (o.PreferLocalValue != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(o.PreferLocalValue, stream);
        }
        if (o.ClearPreferLocalValue != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.ClearPreferLocalValue, stream);
        }
        if (o.EditValue != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            // The genre goes through the context, as in Populate, so the two sides stay matched.
            _cx.PutObject(o.EditValue, stream, false);
        }
        // Zero tag that ends the object.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }

    /// <summary>
    /// Every method id is answered with NotSupported.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // No method RRs defined on this class
        cb_result.Invoke(Base.Status.NotSupported);
    }
}
/// <summary>
/// String form of the optional-edit request adapter: the same five tags, with the edited value read
/// and written as a string.
/// </summary>
public class Eldelin_Broker_Api_EditOptionalRef__string___Adapter : Zalsabex.Broker.Remoting.ITypeAdapter
{
    private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;

    public Eldelin_Broker_Api_EditOptionalRef__string___Adapter(Zalsabex.Broker.Remoting.IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        // The object id is not used.
        return new global::Zalsabex.Broker.Api.EditOptionalRef<string>();
    }

    /// <summary>
    /// Same loop as the genre request adapter, with ReadString for EditValue.
    /// </summary>
    public void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        global::Zalsabex.Broker.Api.EditOptionalRef<string> o = (global::Zalsabex.Broker.Api.EditOptionalRef<string>)obj;

        int key;
        while ((key = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
        {
            Zalsabex.Broker.Remoting.PropertyMapping p = props[key];
            switch (p.LocalId)
            {
                case 1: // ClearBaseValue
                    o.ClearBaseValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 2: // ClearEdits
                    o.ClearEdits = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 3: // PreferLocalValue
                    o.PreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadOptionalBoolean(r, ref pos);
                    break;
                case 4: // ClearPreferLocalValue
                    o.ClearPreferLocalValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos);
                    break;
                case 5: // EditValue
                    // An empty string read here is kept as a value, since Serialize leaves out
                    // only null.
                    o.EditValue = Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
                    break;
                default:
                    // Unknown fields are consumed through their mapping.
                    p.Skip(r, ref pos);
                    break;
            }
        }
    }

    /// <summary>
    /// Same rules as the genre request adapter: optional booleans are left out only when null,
    /// plain booleans only when false, and EditValue only when null.
    /// </summary>
    public void Serialize(object obj, System.IO.Stream stream)
    {
        global::Zalsabex.Broker.Api.EditOptionalRef<string> o = (global::Zalsabex.Broker.Api.EditOptionalRef<string>)obj;

        if (o.ClearBaseValue != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(1, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(o.ClearBaseValue, stream);
        }
        if (o.ClearEdits != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(2, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.ClearEdits, stream);
        }
        if (o.PreferLocalValue != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(3, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteOptionalBoolean(o.PreferLocalValue, stream);
        }
        if (o.ClearPreferLocalValue != false)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(4, stream);
            Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(o.ClearPreferLocalValue, stream);
        }
        if (o.EditValue != null)
        {
            Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(5, stream);
            // The string helper is used on both sides, so a change here has to be made in Populate
            // as well.
            Zalsabex.Broker.Remoting.RemotingUtils.WriteString(o.EditValue, stream);
        }
        // The closing zero tag ends the object for Populate.
        Zalsabex.Broker.Remoting.RemotingUtils.WriteFlexInt(0, stream);
    }

    public void Bind(object obj) { }
    public void Unbind(object obj) { }

    /// <summary>
    /// Every method id gets NotSupported, and args are not read.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {
        // No method RRs defined on this class
        cb_result.Invoke(Base.Status.NotSupported);
    }
}
