/*
 * Converts TrackLite objects to and from the remoting wire form. Create returns a proxy that holds
 * the shared context and an object id. Populate passes a byte buffer and a read position to that
 * proxy so it can fill its properties. Serialize walks the track's fields in a fixed order and
 * writes a tag number and then the value for each one that is set, ending with tag 0. References
 * go through the context's PutObject and structured values through custom-value writers. Call
 * dispatches one remote method id and rejects the rest.
 */
using Eldelin;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;
using Zalsabex;

public class Eldelin_Broker_Api_TrackLite_Adapter : ITypeAdapter
{
    /// <summary>
    /// Shared remoting context: Create passes it into every proxy, and Serialize uses it to write
    /// referenced objects.
    /// </summary>
    private readonly IRemotingContext _cx;

    public Eldelin_Broker_Api_TrackLite_Adapter (IRemotingContext cx)
    {
        _cx = cx;
    }

    /// <summary>
    /// Create only constructs the proxy from the context and the id; nothing is read from a buffer
    /// here.
    /// </summary>
    public object Create(long oid)
    {
        return new Eldelin_Broker_Api_TrackLite_Proxy(_cx, oid);
    }

    /// <summary>
    /// obj must be the proxy type that Create returns, otherwise the cast throws. pos is passed by
    /// reference, so the proxy's reads advance the caller's position.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
    {
        Eldelin_Broker_Api_TrackLite_Proxy b = (Eldelin_Broker_Api_TrackLite_Proxy) obj;
        b.Populate(props, initial, r, ref pos);
    }

    /// <summary>
    /// Tags run from 1 to 0x38 in ascending order and mix decimal and hex literals: 15 is followed
    /// by 0x10 (16), 0x13 by 20 (0x14), 0x1d by 30 (0x1e), 0x27 by 40 (0x28) and 0x31 by 50 (0x32).
    /// A track with only Title set and IsPlayable true writes tag 4 and the string, then tag 0x11
    /// and true, then tag 0.
    /// </summary>
    public void Serialize(object obj, Stream stream)
    {
        TrackLite b = (TrackLite) obj;
        // Nullable fields are skipped when they have no value; otherwise they are written with the
        // matching WriteOptional helper.
        if (b.ZalsabexTrackId.HasValue)
        {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteOptionalLong(b.ZalsabexTrackId, stream);
        }
        if (b.ContentSource != default(MediaSource))
        {
            RemotingUtils.WriteFlexInt(2, stream);
            RemotingUtils.WriteInteger((int) b.ContentSource, stream);
        }
        // Booleans are written only when true, so a false flag and an absent one leave the same
        // bytes.
        if (b.IsDownloadSupported)
        {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(b.IsDownloadSupported, stream);
        }
        // Strings are skipped only when null; an empty string still produces its tag and value.
        if (b.Title != null)
        {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteString(b.Title, stream);
        }
        if (b.FilterKey != null)
        {
            RemotingUtils.WriteFlexInt(5, stream);
            RemotingUtils.WriteString(b.FilterKey, stream);
        }
        if (b.SortKey != null)
        {
            RemotingUtils.WriteFlexInt(6, stream);
            RemotingUtils.WriteString(b.SortKey, stream);
        }
        if (b.HasLyrics)
        {
            RemotingUtils.WriteFlexInt(7, stream);
            RemotingUtils.WriteBoolean(b.HasLyrics, stream);
        }
        if (b.HasLRC)
        {
            RemotingUtils.WriteFlexInt(8, stream);
            RemotingUtils.WriteBoolean(b.HasLRC, stream);
        }
        // Object-valued fields go through the context's PutObject rather than a RemotingUtils
        // writer.
        if (b.Album != null)
        {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(b.Album, stream, false);
        }
        if (b.Tags != null)
        {
            RemotingUtils.WriteFlexInt(10, stream);
            _cx.PutObject(b.Tags, stream, false);
        }
        if (b.Credits != null)
        {
            RemotingUtils.WriteFlexInt(11, stream);
            _cx.PutObject(b.Credits, stream, false);
        }
        // LengthSeconds is compared with 0, so a zero-length track writes nothing here. In
        // WorkLite, by contrast, a nullable LengthSeconds of 0 is still sent.
        if (b.LengthSeconds != 0)
        {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteInteger(b.LengthSeconds, stream);
        }
        if (b.IsPick)
        {
            RemotingUtils.WriteFlexInt(13, stream);
            RemotingUtils.WriteBoolean(b.IsPick, stream);
        }
        if (b.TrackNumber != 0)
        {
            RemotingUtils.WriteFlexInt(14, stream);
            RemotingUtils.WriteInteger(b.TrackNumber, stream);
        }
        if (b.MediaNumber != 0)
        {
            RemotingUtils.WriteFlexInt(15, stream);
            RemotingUtils.WriteInteger(b.MediaNumber, stream);
        }
        if (b.Popularity.HasValue)
        {
            RemotingUtils.WriteFlexInt(0x10, stream);
            RemotingUtils.WriteOptionalDouble(b.Popularity, stream);
        }
        if (b.IsPlayable)
        {
            RemotingUtils.WriteFlexInt(0x11, stream);
            RemotingUtils.WriteBoolean(b.IsPlayable, stream);
        }
        if (b.IsAvailable)
        {
            RemotingUtils.WriteFlexInt(0x12, stream);
            RemotingUtils.WriteBoolean(b.IsAvailable, stream);
        }
        if (b.IsIdentified)
        {
            RemotingUtils.WriteFlexInt(0x13, stream);
            RemotingUtils.WriteBoolean(b.IsIdentified, stream);
        }
        if (b.IsDuplicate)
        {
            RemotingUtils.WriteFlexInt(20, stream);
            RemotingUtils.WriteBoolean(b.IsDuplicate, stream);
        }
        if (b.IsHidden)
        {
            RemotingUtils.WriteFlexInt(0x15, stream);
            RemotingUtils.WriteBoolean(b.IsHidden, stream);
        }
        if (b.IsDeleted)
        {
            RemotingUtils.WriteFlexInt(0x16, stream);
            RemotingUtils.WriteBoolean(b.IsDeleted, stream);
        }
        if (b.ContainsExplicitContent)
        {
            RemotingUtils.WriteFlexInt(0x17, stream);
            RemotingUtils.WriteBoolean(b.ContainsExplicitContent, stream);
        }
        if (b.LibraryTrackId.HasValue)
        {
            RemotingUtils.WriteFlexInt(0x18, stream);
            RemotingUtils.WriteOptionalLong(b.LibraryTrackId, stream);
        }
        if (b.IsExportSupported)
        {
            RemotingUtils.WriteFlexInt(0x19, stream);
            RemotingUtils.WriteBoolean(b.IsExportSupported, stream);
        }
        if (b.IsCorrupt)
        {
            RemotingUtils.WriteFlexInt(0x1a, stream);
            RemotingUtils.WriteBoolean(b.IsCorrupt, stream);
        }
        if (b.IsLive)
        {
            RemotingUtils.WriteFlexInt(0x1b, stream);
            RemotingUtils.WriteBoolean(b.IsLive, stream);
        }
        if (b.LoudnessRange.HasValue)
        {
            RemotingUtils.WriteFlexInt(0x1c, stream);
            RemotingUtils.WriteOptionalDouble(b.LoudnessRange, stream);
        }
        if (b.ImportDate.HasValue)
        {
            RemotingUtils.WriteFlexInt(0x1d, stream);
            RemotingUtils.WriteOptionalDateTime(b.ImportDate, stream);
        }
        if (b.PerformanceStartDate != null)
        {
            RemotingUtils.WriteFlexInt(30, stream);
            // BeginLengthPrefix returns an int that must be handed to the matching EndLengthPrefix
            // after the custom value is written; the NullDate writer's bytes sit between the two
            // calls.
            int num = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<NullDate>) CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(b.PerformanceStartDate, stream);
            RemotingUtils.EndLengthPrefix(stream, num);
        }
        if (b.PerformanceEndDate != null)
        {
            RemotingUtils.WriteFlexInt(0x1f, stream);
            int num2 = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<NullDate>) CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo(b.PerformanceEndDate, stream);
            RemotingUtils.EndLengthPrefix(stream, num2);
        }
        if (b.PerformanceLocation != null)
        {
            RemotingUtils.WriteFlexInt(0x20, stream);
            RemotingUtils.WriteString(b.PerformanceLocation, stream);
        }
        if (b.RecordingId.HasValue)
        {
            RemotingUtils.WriteFlexInt(0x21, stream);
            RemotingUtils.WriteOptionalLong(b.RecordingId, stream);
        }
        if (b.Format != null)
        {
            RemotingUtils.WriteFlexInt(0x22, stream);
            RemotingUtils.WriteString(b.Format, stream);
        }
        if (b.FileFormat != null)
        {
            RemotingUtils.WriteFlexInt(0x23, stream);
            RemotingUtils.WriteString(b.FileFormat, stream);
        }
        if (b.SampleRate.HasValue)
        {
            RemotingUtils.WriteFlexInt(0x24, stream);
            RemotingUtils.WriteOptionalInteger(b.SampleRate, stream);
        }
        if (b.BitDepth.HasValue)
        {
            RemotingUtils.WriteFlexInt(0x25, stream);
            RemotingUtils.WriteOptionalInteger(b.BitDepth, stream);
        }
        if (b.Channels.HasValue)
        {
            RemotingUtils.WriteFlexInt(0x26, stream);
            RemotingUtils.WriteOptionalInteger(b.Channels, stream);
        }
        if (b.SectionName != null)
        {
            RemotingUtils.WriteFlexInt(0x27, stream);
            RemotingUtils.WriteString(b.SectionName, stream);
        }
        if (b.PartName != null)
        {
            RemotingUtils.WriteFlexInt(40, stream);
            RemotingUtils.WriteString(b.PartName, stream);
        }
        if (b.Performance != null)
        {
            RemotingUtils.WriteFlexInt(0x29, stream);
            _cx.PutObject(b.Performance, stream, false);
        }
        // IsFavorite, IsBanned and IsListenLater share the ProfileData<bool> custom writer, and
        // each has its own Begin/End pair and its own local.
        if (b.IsFavorite != null)
        {
            RemotingUtils.WriteFlexInt(0x2a, stream);
            int num3 = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<ProfileData<bool>>) CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo(b.IsFavorite, stream);
            RemotingUtils.EndLengthPrefix(stream, num3);
        }
        if (b.IsBanned != null)
        {
            RemotingUtils.WriteFlexInt(0x2b, stream);
            int num4 = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<ProfileData<bool>>) CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo(b.IsBanned, stream);
            RemotingUtils.EndLengthPrefix(stream, num4);
        }
        if (b.IsListenLater != null)
        {
            RemotingUtils.WriteFlexInt(0x2c, stream);
            int num5 = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<ProfileData<bool>>) CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo(b.IsListenLater, stream);
            RemotingUtils.EndLengthPrefix(stream, num5);
        }
        // Both play-info fields are skipped only when the reference is null; their contents are
        // not checked before writing.
        if (b.PlayInfo != null)
        {
            RemotingUtils.WriteFlexInt(0x2d, stream);
            int num6 = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<ProfileData<PlayInfo>>) CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue).WriteTo(b.PlayInfo, stream);
            RemotingUtils.EndLengthPrefix(stream, num6);
        }
        if (b.PlayInfoAggregated != null)
        {
            RemotingUtils.WriteFlexInt(0x2e, stream);
            int num7 = RemotingUtils.BeginLengthPrefix(stream);
            ((ICustomValue<ProfileData<PlayInfo>>) CustomValues.Eldelin_Broker_Api_ProfileData_PlayInfo_CustomValue).WriteTo(b.PlayInfoAggregated, stream);
            RemotingUtils.EndLengthPrefix(stream, num7);
        }
        if (b.DebugType != null)
        {
            RemotingUtils.WriteFlexInt(0x2f, stream);
            RemotingUtils.WriteString(b.DebugType, stream);
        }
        if (b.TrackId != 0L)
        {
            RemotingUtils.WriteFlexInt(0x30, stream);
            RemotingUtils.WriteLong(b.TrackId, stream);
        }
        // Broker and Source use tags 0x31 and 50 here, while PerformanceBase uses 2 and 3 for the
        // same properties. Tag numbers therefore belong to each type and can't be shared across
        // adapters.
        if (b.Broker != null)
        {
            RemotingUtils.WriteFlexInt(0x31, stream);
            _cx.PutObject(b.Broker, stream, false);
        }
        // The enum is compared with default(MediaSource) and, when different, written as its int
        // cast.
        if (b.Source != default(MediaSource))
        {
            RemotingUtils.WriteFlexInt(50, stream);
            RemotingUtils.WriteInteger((int) b.Source, stream);
        }
        if (b.PathName != null)
        {
            RemotingUtils.WriteFlexInt(0x33, stream);
            RemotingUtils.WriteString(b.PathName, stream);
        }
        if (b.FileSize.HasValue)
        {
            RemotingUtils.WriteFlexInt(0x34, stream);
            RemotingUtils.WriteOptionalLong(b.FileSize, stream);
        }
        if (b.TrackCount.HasValue)
        {
            RemotingUtils.WriteFlexInt(0x35, stream);
            RemotingUtils.WriteOptionalInteger(b.TrackCount, stream);
        }
        if (b.ModificationTime.HasValue)
        {
            RemotingUtils.WriteFlexInt(0x36, stream);
            RemotingUtils.WriteOptionalDateTime(b.ModificationTime, stream);
        }
        if (b.AddedTime.HasValue)
        {
            RemotingUtils.WriteFlexInt(0x37, stream);
            RemotingUtils.WriteOptionalDateTime(b.AddedTime, stream);
        }
        if (b.ContentLocation != null)
        {
            RemotingUtils.WriteFlexInt(0x38, stream);
            _cx.PutObject(b.ContentLocation, stream, false);
        }
        // Tag 0 ends the record; no field uses it, since field tags start at 1.
        RemotingUtils.WriteFlexInt(0, stream);
    }

    /// <summary>
    /// Binding and unbinding a TrackLite need no work in this adapter.
    /// </summary>
    public void Bind (object obj)
    {
    }

    public void Unbind (object obj)
    {
    }

    /// <summary>
    /// The object is cast to TrackLite before the switch, so an object of the wrong type throws
    /// InvalidCastException even for an unknown method id.
    /// </summary>
    public void Call(object obj, int methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result)
    {

        TrackLite b = (TrackLite)obj;
        switch (((uint)methodid))
        {
            // Method id 0x30a (778) reads a Guid from r at pos, which advances pos, and passes it
            // to GetIsListenLater on the object cast to ListenLaterLite. That cast throws if the
            // track is not one. Nothing is passed to cb_result on this path.
            case 0x30a:
                {
                    Guid resourceGuid = RemotingUtils.ReadGuid(r, ref pos);
                    ((ListenLaterLite)b).GetIsListenLater(resourceGuid);
                    return;
                }
            // Casting methodid to uint turns negative ids into large values, so none of them match
            // 0x30a and all of them reach this branch; the message shows the signed value.
            default:
                throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid);
        }
    }
}
