// Generated C# adapters for these types:
// Eldelin.Broker.Api.TrackEditInfo
// Eldelin.Broker.Api.PerformanceEdit
// Eldelin.Broker.Api.PerformanceEditInfo
// Eldelin.Broker.Api.WorkEdit
// Eldelin.Broker.Api.WorkEditInfo
// Eldelin.Broker.Api.GenreEdit
// Eldelin.Broker.Api.GenreEditInfo

using Zalsabex.Broker.Remoting;
using System.IO;

//
// Factory and serialization methods for Eldelin.Broker.Api.TrackEditInfo.
//
public class Eldelin_Broker_Api_TrackEditInfo_Adapter: ITypeAdapter {
    /// <summary>
    /// Remoting context shared by Populate and Serialize. Nested objects are read through its
    /// GetObject and written through its PutObject, so every reference-typed field except the two
    /// dates passes through it rather than being encoded here.
    /// </summary>
    readonly IRemotingContext _cx;
    /// <summary>
    /// Keeps the context for all later nested reads and writes; _cx is the only state the adapter
    /// holds.
    /// </summary>
    public Eldelin_Broker_Api_TrackEditInfo_Adapter(IRemotingContext cx) {
        _cx = cx;
    }
    /// <summary>
    /// Returns a new, empty TrackEditInfo whose fields Populate fills afterwards from the incoming
    /// bytes.
    /// </summary>
    public object Create(long oid) {

        return new Zalsabex.Broker.Api.TrackEditInfo();

    }
    /// <summary>
    /// Reads a tagged field list from r starting at pos and advances pos past it. Each tag is a
    /// flex int, and a zero tag ends the list, so no field uses tag zero. Fields whose tags do not
    /// appear keep whatever value obj already held. If a tag appears twice, the later value
    /// overwrites the earlier one.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {

        // The cast throws InvalidCastException if the caller passes an object of another type.
        var h = (Zalsabex.Broker.Api.TrackEditInfo)obj;

        // The loop reads the tag and tests it for zero in one step. Because of that, the
        // terminator is consumed and pos ends just after it.
        for (int i; (i = RemotingUtils.ReadFlexInt(r, ref pos)) != 0; ) {
            // The tag is used as an index into props, not as the field id. An index outside the
            // array throws IndexOutOfRangeException before any case runs.
            PropertyMapping p = props[i];
            // Dispatch is on the mapping's LocalId. A tag n written by Serialize lands in case n
            // only where props[n] carries LocalId n.
            switch (p.LocalId) {
            case 1:
                // The context decodes the nested object and moves pos over it. The cast to the
                // declared field type throws InvalidCastException if the context returns something
                // else.
                h.Track = (Zalsabex.Broker.Api.TrackLite)_cx.GetObject(r, ref pos);
                break;

            case 2:
                h.AlbumId = (Zalsabex.Broker.Api.EditRequiredValInfo<long>)_cx.GetObject(r, ref pos);
                break;

            case 3:
                h.MetadataTrackId = (Zalsabex.Broker.Api.EditOptionalValInfo<long>)_cx.GetObject(r, ref pos);
                break;

            case 4:
                h.Performance = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.PerformanceLite>)_cx.GetObject(r, ref pos);
                break;

            case 5:
                h.Title = (Zalsabex.Broker.Api.EditRequiredRefInfo<string>)_cx.GetObject(r, ref pos);
                break;

            case 6:
                h.TrackNumber = (Zalsabex.Broker.Api.EditRequiredValInfo<int>)_cx.GetObject(r, ref pos);
                break;

            case 7:
                h.MediaNumber = (Zalsabex.Broker.Api.EditRequiredValInfo<int>)_cx.GetObject(r, ref pos);
                break;

            case 8:
                h.IsPick = (Zalsabex.Broker.Api.EditOptionalValInfo<bool>)_cx.GetObject(r, ref pos);
                break;

            case 9:
                h.ContainsExplicitContent = (Zalsabex.Broker.Api.EditOptionalValInfo<bool>)_cx.GetObject(r, ref pos);
                break;

            case 10:
                h.Credits = (Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.Credit>)_cx.GetObject(r, ref pos);
                break;

            case 11:
                h.ImportDate = (Zalsabex.Broker.Api.EditRequiredValInfo<System.DateTime>)_cx.GetObject(r, ref pos);
                break;

            case 12:
                h.IsUserHidden = (Zalsabex.Broker.Api.EditOptionalValInfo<bool>)_cx.GetObject(r, ref pos);
                break;

            case 13:
                h.IsLive = (Zalsabex.Broker.Api.EditOptionalValInfo<bool>)_cx.GetObject(r, ref pos);
                break;

            case 14:
                h.PerformanceLocation = (Zalsabex.Broker.Api.EditOptionalRefInfo<string>)_cx.GetObject(r, ref pos);
                break;

            case 15:
                h.PerformanceStartDate = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.NullDate>)_cx.GetObject(r, ref pos);
                break;

            case 16:
                h.PerformanceEndDate = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.NullDate>)_cx.GetObject(r, ref pos);
                break;

            case 17:
                // Tags 17 and 18 hold dates encoded inline with the optional-date helper, not
                // through the context. This matches the WriteOptionalDateTime calls in Serialize.
                h.FileCreationTime = RemotingUtils.ReadOptionalDateTime(r, ref pos);
                break;

            case 18:
                h.FileModificationTime = RemotingUtils.ReadOptionalDateTime(r, ref pos);
                break;

            default:
                // An unrecognised LocalId is not an error. The mapping skips its encoded value so
                // pos lands on the next tag and later fields still decode.
                p.Skip(r, ref pos);
                break;
            }
        }

    }
    /// <summary>
    /// Writes each present field as its tag followed by its value, in ascending tag order, then a
    /// zero tag. For example, an object with only Title and FileCreationTime set produces 5, the
    /// Title object, 17, the date, 0. Null fields send nothing, so Populate on the other side
    /// leaves them as they were.
    /// </summary>
    public void Serialize(object obj, Stream stream) {

        var h = (Zalsabex.Broker.Api.TrackEditInfo)obj;

        // The tag must come before the value, because Populate reads the tag first to decide how
        // to decode what follows.
        if (h.Track != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Track, stream, false);
        }

        if (h.AlbumId != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.AlbumId, stream, false);
        }

        if (h.MetadataTrackId != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.MetadataTrackId, stream, false);
        }

        if (h.Performance != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(h.Performance, stream, false);
        }

        if (h.Title != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(h.Title, stream, false);
        }

        if (h.TrackNumber != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(h.TrackNumber, stream, false);
        }

        if (h.MediaNumber != null) {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(h.MediaNumber, stream, false);
        }

        if (h.IsPick != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(h.IsPick, stream, false);
        }

        if (h.ContainsExplicitContent != null) {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(h.ContainsExplicitContent, stream, false);
        }

        if (h.Credits != null) {
            RemotingUtils.WriteFlexInt(10, stream);
            _cx.PutObject(h.Credits, stream, false);
        }

        if (h.ImportDate != null) {
            RemotingUtils.WriteFlexInt(11, stream);
            _cx.PutObject(h.ImportDate, stream, false);
        }

        if (h.IsUserHidden != null) {
            RemotingUtils.WriteFlexInt(12, stream);
            _cx.PutObject(h.IsUserHidden, stream, false);
        }

        if (h.IsLive != null) {
            RemotingUtils.WriteFlexInt(13, stream);
            _cx.PutObject(h.IsLive, stream, false);
        }

        if (h.PerformanceLocation != null) {
            RemotingUtils.WriteFlexInt(14, stream);
            _cx.PutObject(h.PerformanceLocation, stream, false);
        }

        if (h.PerformanceStartDate != null) {
            RemotingUtils.WriteFlexInt(15, stream);
            _cx.PutObject(h.PerformanceStartDate, stream, false);
        }

        if (h.PerformanceEndDate != null) {
            RemotingUtils.WriteFlexInt(16, stream);
            _cx.PutObject(h.PerformanceEndDate, stream, false);
        }

        // FileCreationTime is a nullable value, so HasValue decides presence instead of a null
        // check. An empty date sends no tag at all.
        if (h.FileCreationTime.HasValue) {
            RemotingUtils.WriteFlexInt(17, stream);
            RemotingUtils.WriteOptionalDateTime(h.FileCreationTime, stream);
        }

        if (h.FileModificationTime.HasValue) {
            RemotingUtils.WriteFlexInt(18, stream);
            RemotingUtils.WriteOptionalDateTime(h.FileModificationTime, stream);
        }

        // This zero tag is what stops the loop in Populate. Without it, the reader would take the
        // following bytes as another field tag.
        RemotingUtils.WriteFlexInt(0, stream);

    }
    /// <summary>
    /// Binding and unbinding leave the object unchanged.
    /// </summary>
    public void Bind(object obj) {}
    public void Unbind(object obj) {}
    /// <summary>
    /// No method is callable on this type. Any methodid is answered at once, through the callback,
    /// with a NotSupported status, and args is not read.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        cb_result((Base.Result<byte[]>)Base.Status.NotSupported);
    }
}

//
// Factory and serialization methods for Eldelin.Broker.Api.PerformanceEdit.
//
public class Eldelin_Broker_Api_PerformanceEdit_Adapter: ITypeAdapter {
    /// <summary>
    /// Context used here only for the Work field. PerformanceId and ClearMetadataEdits are
    /// primitives written inline.
    /// </summary>
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_PerformanceEdit_Adapter(IRemotingContext cx) {
        _cx = cx;
    }
    /// <summary>
    /// Returns a new, empty PerformanceEdit for Populate to fill.
    /// </summary>
    public object Create(long oid) {

        return new Zalsabex.Broker.Api.PerformanceEdit();

    }
    /// <summary>
    /// Same tag loop as the other adapters: read tags until zero, map each through props, and skip
    /// unknown LocalIds. Here tags 1 and 3 are primitives decoded directly, and only tag 2 goes
    /// through the context.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {

        var h = (Zalsabex.Broker.Api.PerformanceEdit)obj;

        for (int i; (i = RemotingUtils.ReadFlexInt(r, ref pos)) != 0; ) {
            PropertyMapping p = props[i];
            switch (p.LocalId) {
            case 1:
                // PerformanceId is read as a raw long with no context involvement, mirroring
                // WriteLong in Serialize.
                h.PerformanceId = RemotingUtils.ReadLong(r, ref pos);
                break;

            case 2:
                h.Work = (Zalsabex.Broker.Api.EditRequiredVal<long>)_cx.GetObject(r, ref pos);
                break;

            case 3:
                // Tag 3 only ever arrives carrying true, since Serialize omits it when false.
                // Reading it therefore sets the flag.
                h.ClearMetadataEdits = RemotingUtils.ReadBoolean(r, ref pos);
                break;

            default:
                p.Skip(r, ref pos);
                break;
            }
        }

    }
    /// <summary>
    /// Writes present fields, then a zero tag. For example, PerformanceId 42, Work null and
    /// ClearMetadataEdits true produce 1, 42 as a long, 3, true, 0.
    /// </summary>
    public void Serialize(object obj, Stream stream) {

        var h = (Zalsabex.Broker.Api.PerformanceEdit)obj;

        // A PerformanceId of 0 counts as unset and is not sent, so the receiver cannot tell an
        // explicit zero from a missing id.
        if (h.PerformanceId != 0) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteLong(h.PerformanceId, stream);
        }

        if (h.Work != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Work, stream, false);
        }

        // False is conveyed by leaving the tag out. Populate then leaves the receiving property as
        // it was rather than writing false to it.
        if (h.ClearMetadataEdits) {
            RemotingUtils.WriteFlexInt(3, stream);
            RemotingUtils.WriteBoolean(h.ClearMetadataEdits, stream);
        }

        RemotingUtils.WriteFlexInt(0, stream);

    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}
    /// <summary>
    /// Answers every call with NotSupported through the callback; this type exposes no methods.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        cb_result((Base.Result<byte[]>)Base.Status.NotSupported);
    }
}

//
// Factory and serialization methods for Eldelin.Broker.Api.PerformanceEditInfo.
//
public class Eldelin_Broker_Api_PerformanceEditInfo_Adapter: ITypeAdapter {
    /// <summary>
    /// Context through which both fields of PerformanceEditInfo are read and written.
    /// </summary>
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_PerformanceEditInfo_Adapter(IRemotingContext cx) {
        _cx = cx;
    }
    /// <summary>
    /// Returns a new, empty PerformanceEditInfo.
    /// </summary>
    public object Create(long oid) {

        return new Zalsabex.Broker.Api.PerformanceEditInfo();

    }
    /// <summary>
    /// Decodes up to two tags, both nested objects obtained from the context. Unknown LocalIds are
    /// skipped so newer senders stay readable.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {

        var h = (Zalsabex.Broker.Api.PerformanceEditInfo)obj;

        for (int i; (i = RemotingUtils.ReadFlexInt(r, ref pos)) != 0; ) {
            PropertyMapping p = props[i];
            switch (p.LocalId) {
            case 1:
                // Performance arrives as a PerformanceLite object, decoded by the context.
                h.Performance = (Zalsabex.Broker.Api.PerformanceLite)_cx.GetObject(r, ref pos);
                break;

            case 2:
                // Work is wrapped in EditRequiredRefInfo<WorkLite>, not a bare WorkLite.
                h.Work = (Zalsabex.Broker.Api.EditRequiredRefInfo<Zalsabex.Broker.Api.WorkLite>)_cx.GetObject(r, ref pos);
                break;

            default:
                p.Skip(r, ref pos);
                break;
            }
        }

    }
    /// <summary>
    /// Emits tag 1 and tag 2 only for non-null fields, then zero. An object with both fields null
    /// encodes as the single zero tag.
    /// </summary>
    public void Serialize(object obj, Stream stream) {

        var h = (Zalsabex.Broker.Api.PerformanceEditInfo)obj;

        if (h.Performance != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Performance, stream, false);
        }

        if (h.Work != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Work, stream, false);
        }

        RemotingUtils.WriteFlexInt(0, stream);

    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}
    /// <summary>
    /// Call always reports NotSupported, without reading args.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        cb_result((Base.Result<byte[]>)Base.Status.NotSupported);
    }
}

//
// Factory and serialization methods for Eldelin.Broker.Api.WorkEdit.
//
public class Eldelin_Broker_Api_WorkEdit_Adapter: ITypeAdapter {
    /// <summary>
    /// Context for the nested edit wrappers. WorkId and ClearMetadataEdits bypass it and are
    /// written inline.
    /// </summary>
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_WorkEdit_Adapter(IRemotingContext cx) {
        _cx = cx;
    }
    /// <summary>
    /// Returns a new, empty WorkEdit.
    /// </summary>
    public object Create(long oid) {

        return new Zalsabex.Broker.Api.WorkEdit();

    }
    /// <summary>
    /// Reads tags 1 to 12 in any order until the zero terminator. WorkId and ClearMetadataEdits are
    /// decoded inline and every other field through the context. Fields left out of the stream keep
    /// their current values on obj.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {

        var h = (Zalsabex.Broker.Api.WorkEdit)obj;

        for (int i; (i = RemotingUtils.ReadFlexInt(r, ref pos)) != 0; ) {
            PropertyMapping p = props[i];
            switch (p.LocalId) {
            case 1:
                // WorkId is read as a raw long, paired with WriteLong in Serialize.
                h.WorkId = RemotingUtils.ReadLong(r, ref pos);
                break;

            case 2:
                // Composers arrives as an EditList<long>, so composers travel as long values here,
                // not as objects.
                h.Composers = (Zalsabex.Broker.Api.EditList<long>)_cx.GetObject(r, ref pos);
                break;

            case 3:
                h.Title = (Zalsabex.Broker.Api.EditRequiredRef<string>)_cx.GetObject(r, ref pos);
                break;

            case 4:
                h.Type = (Zalsabex.Broker.Api.EditOptionalRef<string>)_cx.GetObject(r, ref pos);
                break;

            case 5:
                h.Period = (Zalsabex.Broker.Api.EditOptionalRef<string>)_cx.GetObject(r, ref pos);
                break;

            case 6:
                h.Form = (Zalsabex.Broker.Api.EditOptionalRef<string>)_cx.GetObject(r, ref pos);
                break;

            case 7:
                h.CompositionStartDate = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.NullDate>)_cx.GetObject(r, ref pos);
                break;

            case 8:
                h.CompositionEndDate = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.NullDate>)_cx.GetObject(r, ref pos);
                break;

            case 9:
                // Description, like Instrumentation below, is an EditOptionalRef around a
                // structured type rather than a string.
                h.Description = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Description>)_cx.GetObject(r, ref pos);
                break;

            case 10:
                h.CatalogNumbers = (Zalsabex.Broker.Api.EditList<Zalsabex.Broker.Api.CatalogNumber>)_cx.GetObject(r, ref pos);
                break;

            case 11:
                h.Instrumentation = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.Instrumentation>)_cx.GetObject(r, ref pos);
                break;

            case 12:
                // Tag 12 only arrives when the sender's flag was true.
                h.ClearMetadataEdits = RemotingUtils.ReadBoolean(r, ref pos);
                break;

            default:
                p.Skip(r, ref pos);
                break;
            }
        }

    }
    /// <summary>
    /// Writes present fields in tag order 1 to 12, then zero. For example, WorkId 7 with only Title
    /// set produces 1, 7 as a long, 3, the Title object, 0.
    /// </summary>
    public void Serialize(object obj, Stream stream) {

        var h = (Zalsabex.Broker.Api.WorkEdit)obj;

        // A WorkId of 0 is treated as absent and not sent.
        if (h.WorkId != 0) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteLong(h.WorkId, stream);
        }

        if (h.Composers != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Composers, stream, false);
        }

        if (h.Title != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.Title, stream, false);
        }

        if (h.Type != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(h.Type, stream, false);
        }

        if (h.Period != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(h.Period, stream, false);
        }

        if (h.Form != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(h.Form, stream, false);
        }

        if (h.CompositionStartDate != null) {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(h.CompositionStartDate, stream, false);
        }

        if (h.CompositionEndDate != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(h.CompositionEndDate, stream, false);
        }

        if (h.Description != null) {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(h.Description, stream, false);
        }

        if (h.CatalogNumbers != null) {
            RemotingUtils.WriteFlexInt(10, stream);
            _cx.PutObject(h.CatalogNumbers, stream, false);
        }

        if (h.Instrumentation != null) {
            RemotingUtils.WriteFlexInt(11, stream);
            _cx.PutObject(h.Instrumentation, stream, false);
        }

        // The flag is written only when true; false and absent look identical to the reader.
        if (h.ClearMetadataEdits) {
            RemotingUtils.WriteFlexInt(12, stream);
            RemotingUtils.WriteBoolean(h.ClearMetadataEdits, stream);
        }

        // The zero terminator ends Populate's loop.
        RemotingUtils.WriteFlexInt(0, stream);

    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}
    /// <summary>
    /// Reports NotSupported for any methodid.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        cb_result((Base.Result<byte[]>)Base.Status.NotSupported);
    }
}

//
// Factory and serialization methods for Eldelin.Broker.Api.WorkEditInfo.
//
public class Eldelin_Broker_Api_WorkEditInfo_Adapter: ITypeAdapter {
    /// <summary>
    /// Context for all eleven fields, every one of which is a nested object.
    /// </summary>
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_WorkEditInfo_Adapter(IRemotingContext cx) {
        _cx = cx;
    }
    /// <summary>
    /// Returns a new, empty WorkEditInfo.
    /// </summary>
    public object Create(long oid) {

        return new Zalsabex.Broker.Api.WorkEditInfo();

    }
    /// <summary>
    /// Decodes tags 1 to 11 through the context and skips unknown ones. There is no
    /// ClearMetadataEdits tag here, unlike WorkEdit.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {

        var h = (Zalsabex.Broker.Api.WorkEditInfo)obj;

        for (int i; (i = RemotingUtils.ReadFlexInt(r, ref pos)) != 0; ) {
            PropertyMapping p = props[i];
            switch (p.LocalId) {
            case 1:
                // Work is a WorkLite object, where WorkEdit carries a numeric WorkId at the same
                // tag.
                h.Work = (Zalsabex.Broker.Api.WorkLite)_cx.GetObject(r, ref pos);
                break;

            case 2:
                // Composers arrives as EditListInfo<PerformerLite>, where WorkEdit uses
                // EditList<long>, so the two types are not interchangeable on the wire.
                h.Composers = (Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.PerformerLite>)_cx.GetObject(r, ref pos);
                break;

            case 3:
                h.Title = (Zalsabex.Broker.Api.EditRequiredRefInfo<string>)_cx.GetObject(r, ref pos);
                break;

            case 4:
                h.Type = (Zalsabex.Broker.Api.EditOptionalRefInfo<string>)_cx.GetObject(r, ref pos);
                break;

            case 5:
                h.Period = (Zalsabex.Broker.Api.EditOptionalRefInfo<string>)_cx.GetObject(r, ref pos);
                break;

            case 6:
                h.Form = (Zalsabex.Broker.Api.EditOptionalRefInfo<string>)_cx.GetObject(r, ref pos);
                break;

            case 7:
                h.CompositionStartDate = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.NullDate>)_cx.GetObject(r, ref pos);
                break;

            case 8:
                h.CompositionEndDate = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.NullDate>)_cx.GetObject(r, ref pos);
                break;

            case 9:
                h.Description = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Description>)_cx.GetObject(r, ref pos);
                break;

            case 10:
                h.CatalogNumbers = (Zalsabex.Broker.Api.EditListInfo<Zalsabex.Broker.Api.CatalogNumber>)_cx.GetObject(r, ref pos);
                break;

            case 11:
                h.Instrumentation = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.Instrumentation>)_cx.GetObject(r, ref pos);
                break;

            default:
                p.Skip(r, ref pos);
                break;
            }
        }

    }
    /// <summary>
    /// Writes each non-null field as tag then object, then zero. A WorkEditInfo with every field
    /// null encodes as just the terminator.
    /// </summary>
    public void Serialize(object obj, Stream stream) {

        var h = (Zalsabex.Broker.Api.WorkEditInfo)obj;

        // Only non-null fields are tagged; a null field is simply not sent.
        if (h.Work != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Work, stream, false);
        }

        if (h.Composers != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Composers, stream, false);
        }

        if (h.Title != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.Title, stream, false);
        }

        if (h.Type != null) {
            RemotingUtils.WriteFlexInt(4, stream);
            _cx.PutObject(h.Type, stream, false);
        }

        if (h.Period != null) {
            RemotingUtils.WriteFlexInt(5, stream);
            _cx.PutObject(h.Period, stream, false);
        }

        if (h.Form != null) {
            RemotingUtils.WriteFlexInt(6, stream);
            _cx.PutObject(h.Form, stream, false);
        }

        if (h.CompositionStartDate != null) {
            RemotingUtils.WriteFlexInt(7, stream);
            _cx.PutObject(h.CompositionStartDate, stream, false);
        }

        if (h.CompositionEndDate != null) {
            RemotingUtils.WriteFlexInt(8, stream);
            _cx.PutObject(h.CompositionEndDate, stream, false);
        }

        if (h.Description != null) {
            RemotingUtils.WriteFlexInt(9, stream);
            _cx.PutObject(h.Description, stream, false);
        }

        if (h.CatalogNumbers != null) {
            RemotingUtils.WriteFlexInt(10, stream);
            _cx.PutObject(h.CatalogNumbers, stream, false);
        }

        if (h.Instrumentation != null) {
            RemotingUtils.WriteFlexInt(11, stream);
            _cx.PutObject(h.Instrumentation, stream, false);
        }

        // Terminator read by Populate's loop condition.
        RemotingUtils.WriteFlexInt(0, stream);

    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}
    /// <summary>
    /// Reports NotSupported for any call.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        cb_result((Base.Result<byte[]>)Base.Status.NotSupported);
    }
}

//
// Factory and serialization methods for Eldelin.Broker.Api.GenreEdit.
//
public class Eldelin_Broker_Api_GenreEdit_Adapter: ITypeAdapter {
    /// <summary>
    /// Context for Parent and Description. Genre is a plain string written inline.
    /// </summary>
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_GenreEdit_Adapter(IRemotingContext cx) {
        _cx = cx;
    }
    /// <summary>
    /// Returns a new, empty GenreEdit.
    /// </summary>
    public object Create(long oid) {

        return new Zalsabex.Broker.Api.GenreEdit();

    }
    /// <summary>
    /// Reads tags 1 to 4 until zero. Genre and ClearMetadataEdits are decoded inline and the other
    /// two through the context.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {

        var h = (Zalsabex.Broker.Api.GenreEdit)obj;

        for (int i; (i = RemotingUtils.ReadFlexInt(r, ref pos)) != 0; ) {
            PropertyMapping p = props[i];
            switch (p.LocalId) {
            case 1:
                // Genre is read as a string with ReadString, matching WriteString in Serialize,
                // not as a context object.
                h.Genre = RemotingUtils.ReadString(r, ref pos);
                break;

            case 2:
                // Parent is an EditOptionalRef around a GenreLite object.
                h.Parent = (Zalsabex.Broker.Api.EditOptionalRef<Zalsabex.Broker.Api.GenreLite>)_cx.GetObject(r, ref pos);
                break;

            case 3:
                h.Description = (Zalsabex.Broker.Api.EditOptionalRef<string>)_cx.GetObject(r, ref pos);
                break;

            case 4:
                // Tag 4 is only present when the sender's flag was true.
                h.ClearMetadataEdits = RemotingUtils.ReadBoolean(r, ref pos);
                break;

            default:
                p.Skip(r, ref pos);
                break;
            }
        }

    }
    /// <summary>
    /// Writes present fields, then zero. For example, Genre set, Parent null and the flag true
    /// produce 1, the string, 4, true, 0.
    /// </summary>
    public void Serialize(object obj, Stream stream) {

        var h = (Zalsabex.Broker.Api.GenreEdit)obj;

        // A null Genre sends no tag, so Populate keeps the receiver's existing Genre.
        if (h.Genre != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            RemotingUtils.WriteString(h.Genre, stream);
        }

        if (h.Parent != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Parent, stream, false);
        }

        if (h.Description != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.Description, stream, false);
        }

        // False is expressed by omission, as in the other edit types.
        if (h.ClearMetadataEdits) {
            RemotingUtils.WriteFlexInt(4, stream);
            RemotingUtils.WriteBoolean(h.ClearMetadataEdits, stream);
        }

        RemotingUtils.WriteFlexInt(0, stream);

    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}
    /// <summary>
    /// Reports NotSupported for every call.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        cb_result((Base.Result<byte[]>)Base.Status.NotSupported);
    }
}

//
// Factory and serialization methods for Eldelin.Broker.Api.GenreEditInfo.
//
public class Eldelin_Broker_Api_GenreEditInfo_Adapter: ITypeAdapter {
    /// <summary>
    /// Context for all three fields of GenreEditInfo.
    /// </summary>
    readonly IRemotingContext _cx;
    public Eldelin_Broker_Api_GenreEditInfo_Adapter(IRemotingContext cx) {
        _cx = cx;
    }
    /// <summary>
    /// Returns a new, empty GenreEditInfo.
    /// </summary>
    public object Create(long oid) {

        return new Zalsabex.Broker.Api.GenreEditInfo();

    }
    /// <summary>
    /// Decodes up to three nested objects and skips unknown LocalIds.
    /// </summary>
    public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos) {

        var h = (Zalsabex.Broker.Api.GenreEditInfo)obj;

        for (int i; (i = RemotingUtils.ReadFlexInt(r, ref pos)) != 0; ) {
            PropertyMapping p = props[i];
            switch (p.LocalId) {
            case 1:
                // Genre here is a GenreLite object read through the context, whereas GenreEdit
                // carries Genre as a plain string.
                h.Genre = (Zalsabex.Broker.Api.GenreLite)_cx.GetObject(r, ref pos);
                break;

            case 2:
                h.Parent = (Zalsabex.Broker.Api.EditOptionalRefInfo<Zalsabex.Broker.Api.GenreLite>)_cx.GetObject(r, ref pos);
                break;

            case 3:
                h.Description = (Zalsabex.Broker.Api.EditOptionalRefInfo<string>)_cx.GetObject(r, ref pos);
                break;

            default:
                p.Skip(r, ref pos);
                break;
            }
        }

    }
    /// <summary>
    /// Emits tags 1 to 3 for non-null fields, then zero.
    /// </summary>
    public void Serialize(object obj, Stream stream) {

        var h = (Zalsabex.Broker.Api.GenreEditInfo)obj;

        // Genre goes through PutObject because it is an object here, not a string.
        if (h.Genre != null) {
            RemotingUtils.WriteFlexInt(1, stream);
            _cx.PutObject(h.Genre, stream, false);
        }

        if (h.Parent != null) {
            RemotingUtils.WriteFlexInt(2, stream);
            _cx.PutObject(h.Parent, stream, false);
        }

        if (h.Description != null) {
            RemotingUtils.WriteFlexInt(3, stream);
            _cx.PutObject(h.Description, stream, false);
        }

        // Ends the field list for Populate.
        RemotingUtils.WriteFlexInt(0, stream);

    }
    public void Bind(object obj) {}
    public void Unbind(object obj) {}
    /// <summary>
    /// Reports NotSupported; no methods are exposed.
    /// </summary>
    public void Call(object obj, int methodid, byte[] args, ref int pos, Base.ResultCallback<byte[]> cb_result) {
        cb_result((Base.Result<byte[]>)Base.Status.NotSupported);
    }
}
