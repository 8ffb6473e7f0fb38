/*
 * Converts WorkLite objects to and from the remoting wire form. Create wraps an object id and the
 * shared context in a proxy. Populate lets that proxy read its properties from a buffer at a
 * position the caller owns. Serialize writes each set field as a tag number followed by its value
 * and ends with tag 0. Referenced objects pass through the context and structured values through
 * custom-value writers, while Call accepts no method id.
 */
using Eldelin;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;
using Zalsabex;

public class Eldelin_Broker_Api_WorkLite_Adapter : ITypeAdapter
{
    /// <summary>
    /// Context shared by the proxies that Create makes and by the PutObject calls in Serialize.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_WorkLite_Adapter (IRemotingContext cx)
    {
        _cx = cx;
    }

    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_WorkLite_Proxy(_cx, oid);
    }

    /// <summary>
    /// The cast requires the proxy type that Create returns; the ref pos lets the caller keep
    /// reading after the proxy's fields.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_WorkLite_Proxy b = (Eldelin_Broker_Api_WorkLite_Proxy) obj;
        b.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Tags go from 1 to 0x1c in ascending order; 15 is followed by 0x10 (16), and 0x13 by 20
    /// (0x14). A work with only WorkId 7 set writes tag 0x1a, the long 7, then tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        WorkLite b = (WorkLite) obj;
        if (b.ZalsabexWorkId.HasValue)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteOptionalLong(b.ZalsabexWorkId, stream);
        }
        // Composers, Description, Images, Instrumentation, CatalogNumbers, Tags and Broker are
        // written by reference through PutObject and skipped only when null.
        if (b.Composers != null)
        {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(b.Composers, stream, false);
        }
        if (b.Title != null)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteString(b.Title, stream);
        }
        if (b.SortKey != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(b.SortKey, stream);
        }
        if (b.FilterKey != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(b.FilterKey, stream);
        }
        if (b.Period != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(b.Period, stream);
        }
        // Each NullDate value sits between BeginLengthPrefix and EndLengthPrefix. The int from
        // Begin must reach the matching End, which is why each block keeps its own local.
        if (b.CompositionStartDate != null)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            int num = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<NullDate>) CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(b.CompositionStartDate, stream);
            RemotingUtils.EndLengthPrefix(stream, num);
        }
        if (b.CompositionEndDate != null)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            int num2 = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<NullDate>) CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(b.CompositionEndDate, stream);
            RemotingUtils.EndLengthPrefix(stream, num2);
        }
        if (b.Description != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(b.Description, stream, false);
        }
        if (b.Images != null)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            _cx.PutObject(b.Images, stream, false);
        }
        if (b.Instrumentation != null)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            _cx.PutObject(b.Instrumentation, stream, false);
        }
        if (b.Form != null)
        {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteString(b.Form, stream);
        }
        if (b.PerformanceCount.HasValue)
        {
            RemotingUtils.WriteFlexInt(13, stream);
            RemotingUtils.WriteOptionalInteger(b.PerformanceCount, stream);
        }
        if (b.PerformanceCountIncludingHidden.HasValue)
        {
            RemotingUtils.WriteFlexInt(14, stream);
            RemotingUtils.WriteOptionalInteger(b.PerformanceCountIncludingHidden, stream);
        }
        // Flags are sent only when true, so false and missing read the same on the wire.
        if (b.HasWorkLevelMetadata)
        {
            RemotingUtils.WriteFlexInt(15, stream);
            RemotingUtils.WriteBoolean(b.HasWorkLevelMetadata, stream);
        }
        if (b.IsWorkInteresting)
        {
            RemotingUtils.WriteFlexInt(0x10, stream);
            RemotingUtils.WriteBoolean(b.IsWorkInteresting, stream);
        }
        // The three ProfileData<bool> fields are tested only for null, so any non-null value is
        // written whatever it holds.
        if (b.IsFavorite != null)
        {
            RemotingUtils.WriteFlexInt(0x11, stream);
            int num3 = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<ProfileData<bool>>) CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo(b.IsFavorite, stream);
            RemotingUtils.EndLengthPrefix(stream, num3);
        }
        if (b.IsBanned != null)
        {
            RemotingUtils.WriteFlexInt(0x12, stream);
            int num4 = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<ProfileData<bool>>) CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo(b.IsBanned, stream);
            RemotingUtils.EndLengthPrefix(stream, num4);
        }
        if (b.IsListenLater != null)
        {
            RemotingUtils.WriteFlexInt(0x13, stream);
            int num5 = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<ProfileData<bool>>) CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo(b.IsListenLater, stream);
            RemotingUtils.EndLengthPrefix(stream, num5);
        }
        if (b.IsExportSupported)
        {
            RemotingUtils.WriteFlexInt(20, stream);
            RemotingUtils.WriteBoolean(b.IsExportSupported, stream);
        }
        if (b.CatalogNumbers != null)
        {
            RemotingUtils.WriteFlexInt(0x15, stream);
            _cx.PutObject(b.CatalogNumbers, stream, false);
        }
        if (b.Tags != null)
        {
            RemotingUtils.WriteFlexInt(0x16, stream);
            _cx.PutObject(b.Tags, stream, false);
        }
        // LengthSeconds is nullable here, so 0 is still written when set; only a missing value is
        // skipped.
        if (b.LengthSeconds.HasValue)
        {
            RemotingUtils.WriteFlexInt(0x17, stream);
            RemotingUtils.WriteOptionalInteger(b.LengthSeconds, stream);
        }
        if (b.IsHidden)
        {
            RemotingUtils.WriteFlexInt(0x18, stream);
            RemotingUtils.WriteBoolean(b.IsHidden, stream);
        }
        if (b.Popularity.HasValue)
        {
            RemotingUtils.WriteFlexInt(0x19, stream);
            RemotingUtils.WriteOptionalDouble(b.Popularity, stream);
        }
        // A WorkId of 0 is treated as unset and not written.
        if (b.WorkId != 0L)
        {
            RemotingUtils.WriteFlexInt(0x1a, stream);
            RemotingUtils.WriteLong(b.WorkId, stream);
        }
        if (b.Broker != null)
        {
            RemotingUtils.WriteFlexInt(0x1b, stream);
            _cx.PutObject(b.Broker, stream, false);
        }
        // Zero (no source) is the default and is omitted; any other value goes out as its integer, so
        // reordering the enum would change the wire values.
        if (b.Source != default(MediaSource))
        {
            RemotingUtils.WriteFlexInt(0x1c, stream);
            RemotingUtils.WriteInteger((int) b.Source, stream);
        }
        // Tag 0 closes the record, so no field may use it.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// No per-object work is needed when a WorkLite is bound or unbound.
    /// </summary>
    public void Bind (object obj)
    {
    }

    public void Unbind (object obj)
    {
    }

    /// <summary>
    /// The cast to WorkLite runs first, so an object of the wrong type throws InvalidCastException
    /// before the method id is checked.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {

        WorkLite b = (WorkLite)obj;
        // With no cases, every method id ends in MissingMethodException, including negative ids
        // that the uint cast turns into large values.
        switch (((uint)methodid))
        {
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
