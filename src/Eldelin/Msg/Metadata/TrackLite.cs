/*
 * Holds the short form of one track: two required ids, a list of source ids, many optional scalar
 * values and four kinds of nested message. It is converted in two ways: a positional binary layout
 * through Serialize(Stream) and Deserialize, and a named-field form written by
 * Serialize(IMessageWriter) and rebuilt through MakeObjectField and SetField. MakeObjectField
 * supplies each nested object or list entry, and SetField takes plain values; names matching no
 * field go into a DynamicMessage that is created on first use. _setFlag0 records whether TrackId
 * and AlbumId were ever assigned, Validate throws if either is not, and Clone makes a deep copy
 * that keeps those bits.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// The short form of a track that lists and search results carry.
/// </summary>
public class TrackLite : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    /// <summary>
    /// Stays null until a name matching no field reaches SetField or MakeObjectField. Once it is
    /// non-null, HasUnknownFields returns true, Clone copies it, and Serialize(IMessageWriter)
    /// writes its fields after the known ones.
    /// </summary>
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    /// <summary>
    /// Required field, tracked by bit 1u of _setFlag0. The setter is the only place in this class
    /// that sets the bit.
    /// </summary>
    System.Sooid _TrackId;
    public System.Sooid TrackId {
        get { return _TrackId; }
        set { _TrackId = value; _setFlag0 |= 1u; }
    }

    /// <summary>
    /// The getter returns the live list, so callers and Clone append through it. The setter copies
    /// the given sequence into a new list, so later changes to the caller's collection are not seen
    /// here.
    /// </summary>
    List<System.Sooid> _SourceTrackIds = new List<System.Sooid>();
    public IList<System.Sooid> SourceTrackIds {
        get { return _SourceTrackIds; }
        set { _SourceTrackIds = new List<System.Sooid>(value); }
    }

    /// <summary>
    /// Required field, tracked by bit 2u of _setFlag0, in the same way as TrackId.
    /// </summary>
    System.Sooid _AlbumId;
    public System.Sooid AlbumId {
        get { return _AlbumId; }
        set { _AlbumId = value; _setFlag0 |= 2u; }
    }

    /// <summary>
    /// For this and every other nullable field, null means absent. The binary writer uses its
    /// Optional form for these fields, and the named writer skips them.
    /// </summary>
    int? _TrackNumber = null;
    public int? TrackNumber {
        get { return _TrackNumber; }
        set { _TrackNumber = value; }
    }

    int? _MediaNumber = null;
    public int? MediaNumber {
        get { return _MediaNumber; }
        set { _MediaNumber = value; }
    }

    int? _MediaCount = null;
    public int? MediaCount {
        get { return _MediaCount; }
        set { _MediaCount = value; }
    }

    string _Title;
    public string Title {
        get { return _Title; }
        set { _Title = value; }
    }

    int? _LengthSeconds = null;
    public int? LengthSeconds {
        get { return _LengthSeconds; }
        set { _LengthSeconds = value; }
    }

    bool? _IsPick = null;
    public bool? IsPick {
        get { return _IsPick; }
        set { _IsPick = value; }
    }

    bool? _ContainsExplicitContent = null;
    public bool? ContainsExplicitContent {
        get { return _ContainsExplicitContent; }
        set { _ContainsExplicitContent = value; }
    }

    System.Sooid? _PerformanceId = null;
    public System.Sooid? PerformanceId {
        get { return _PerformanceId; }
        set { _PerformanceId = value; }
    }

    string _PerformanceLocation;
    public string PerformanceLocation {
        get { return _PerformanceLocation; }
        set { _PerformanceLocation = value; }
    }

    /// <summary>
    /// Nested message with its own unknown fields and validation. HasUnknownFields, Validate and
    /// Clone all reach into it when it is not null.
    /// </summary>
    PerformanceDates _PerformanceDates;
    public PerformanceDates PerformanceDates {
        get { return _PerformanceDates; }
        set { _PerformanceDates = value; }
    }

    string _PartName;
    public string PartName {
        get { return _PartName; }
        set { _PartName = value; }
    }

    string _SectionName;
    public string SectionName {
        get { return _SectionName; }
        set { _SectionName = value; }
    }

    /// <summary>
    /// The setter copies the list but not the Credit objects in it, so the elements stay shared
    /// with the caller; Clone is what copies each element.
    /// </summary>
    List<Credit> _Credits = new List<Credit>();
    public IList<Credit> Credits {
        get { return _Credits; }
        set { _Credits = new List<Credit>(value); }
    }

    bool? _HasLyrics = null;
    public bool? HasLyrics {
        get { return _HasLyrics; }
        set { _HasLyrics = value; }
    }

    bool? _HasLRC = null;
    public bool? HasLRC {
        get { return _HasLRC; }
        set { _HasLRC = value; }
    }

    bool? _IsStreamable = null;
    public bool? IsStreamable {
        get { return _IsStreamable; }
        set { _IsStreamable = value; }
    }

    TidalTrackData _TidalData;
    public TidalTrackData TidalData {
        get { return _TidalData; }
        set { _TidalData = value; }
    }

    bool? _IsLive = null;
    public bool? IsLive {
        get { return _IsLive; }
        set { _IsLive = value; }
    }

    TrackFormat _TrackFormat;
    public TrackFormat TrackFormat {
        get { return _TrackFormat; }
        set { _TrackFormat = value; }
    }

    double? _TrackGain = null;
    public double? TrackGain {
        get { return _TrackGain; }
        set { _TrackGain = value; }
    }

    double? _TrackPeak = null;
    public double? TrackPeak {
        get { return _TrackPeak; }
        set { _TrackPeak = value; }
    }

    double? _Popularity = null;
    public double? Popularity {
        get { return _Popularity; }
        set { _Popularity = value; }
    }

    double? _Weight = null;
    public double? Weight {
        get { return _Weight; }
        set { _Weight = value; }
    }

    public TrackLite() 
    {
    }

    /// <summary>
    /// Both are virtual constants reported for this type.
    /// </summary>
    public virtual int TypeId { get { return 6; } }
    public virtual int SchemaId { get { return 2; } }
    /// <summary>
    /// Every call returns the same object, held in a static field of the nested class. A change
    /// made to it is seen by all callers.
    /// </summary>
    public static TrackLite Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static TrackLite Instance = new TrackLite();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    /// <summary>
    /// Checks this message first, then each nested message in declaration order. It stops at the
    /// first one that reports unknown fields.
    /// </summary>
    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            if (_PerformanceDates != null && _PerformanceDates.HasUnknownFields) return true;
            // Any credit carrying unknown fields makes the whole track report them, even when
            // every other part is known.
            for (var e = _Credits.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            if (_TidalData != null && _TidalData.HasUnknownFields) return true;
            if (_TrackFormat != null && _TrackFormat.HasUnknownFields) return true;
            return false;
        }
    }

    /// <summary>
    /// This field order is the wire format. Deserialize reads in the same order, and any change to
    /// one must be made in the other.
    /// </summary>
    public virtual void Serialize(Stream s)
    {
        // Each write here must match the read at the same position in Deserialize in both kind and
        // order. For example, TrackNumber is the fourth field, written with WriteOptionalInteger
        // and read with ReadOptionalInteger. TrackId and AlbumId use the non-optional Sooid writer
        // and are written even if never set. Nothing from _dynamicmessage is written in this form.
        BinaryMessageUtils.WriteSooid(TrackId, s);
        BinaryMessageUtils.WriteSooidArray(SourceTrackIds, s);
        BinaryMessageUtils.WriteSooid(AlbumId, s);
        BinaryMessageUtils.WriteOptionalInteger(TrackNumber, s);
        BinaryMessageUtils.WriteOptionalInteger(MediaNumber, s);
        BinaryMessageUtils.WriteOptionalInteger(MediaCount, s);
        BinaryMessageUtils.WriteOptionalString(Title, s);
        BinaryMessageUtils.WriteOptionalInteger(LengthSeconds, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsPick, s);
        BinaryMessageUtils.WriteOptionalBoolean(ContainsExplicitContent, s);
        BinaryMessageUtils.WriteOptionalSooid(PerformanceId, s);
        BinaryMessageUtils.WriteOptionalString(PerformanceLocation, s);
        BinaryMessageUtils.WriteOptionalObject(PerformanceDates, s);
        BinaryMessageUtils.WriteOptionalString(PartName, s);
        BinaryMessageUtils.WriteOptionalString(SectionName, s);
        // Credits uses an array writer, as SourceTrackIds does above, rather than an Optional
        // writer.
        BinaryMessageUtils.WriteObjectArray(Credits, s);
        BinaryMessageUtils.WriteOptionalBoolean(HasLyrics, s);
        BinaryMessageUtils.WriteOptionalBoolean(HasLRC, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsStreamable, s);
        BinaryMessageUtils.WriteOptionalObject(TidalData, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsLive, s);
        BinaryMessageUtils.WriteOptionalObject(TrackFormat, s);
        BinaryMessageUtils.WriteOptionalDouble(TrackGain, s);
        BinaryMessageUtils.WriteOptionalDouble(TrackPeak, s);
        BinaryMessageUtils.WriteOptionalDouble(Popularity, s);
        BinaryMessageUtils.WriteOptionalDouble(Weight, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        // Each read advances pos past the bytes it consumed, so every read starts where the
        // previous one ended. On return, pos points just past Weight. Going through the TrackId
        // and AlbumId setters sets both bits of _setFlag0.
        TrackId = BinaryMessageUtils.ReadSooid(r, ref pos);
        // The setter copies the returned array or list into a fresh List, replacing whatever list
        // the object held before.
        SourceTrackIds = BinaryMessageUtils.ReadSooidArray(r, ref pos);
        AlbumId = BinaryMessageUtils.ReadSooid(r, ref pos);
        TrackNumber = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        MediaNumber = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        MediaCount = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        Title = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        LengthSeconds = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        IsPick = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        ContainsExplicitContent = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        PerformanceId = BinaryMessageUtils.ReadOptionalSooid(r, ref pos);
        PerformanceLocation = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        // The two numbers and the full type name are passed to the reader together with the
        // buffer, and the result is cast to the field's type. The same pattern is used for
        // Credits, TidalData and TrackFormat.
        PerformanceDates = (PerformanceDates)
          BinaryMessageUtils.ReadOptionalObject(
            2, 19, "Eldelin.Msg.Metadata.PerformanceDates",
            r, ref pos);
        PartName = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        SectionName = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        Credits =
          BinaryMessageUtils.ReadObjectArray<Credit>(
            2, 4, "Eldelin.Msg.Metadata.Credit",
            r, ref pos);
        HasLyrics = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        HasLRC = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        IsStreamable = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        TidalData = (TidalTrackData)
          BinaryMessageUtils.ReadOptionalObject(
            2, 33, "Eldelin.Msg.Metadata.TidalTrackData",
            r, ref pos);
        IsLive = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        TrackFormat = (TrackFormat)
          BinaryMessageUtils.ReadOptionalObject(
            2, 35, "Eldelin.Msg.Metadata.TrackFormat",
            r, ref pos);
        TrackGain = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        TrackPeak = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        Popularity = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        Weight = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        // Switching on the first character picks the small group of names to compare in full. An
        // empty name throws IndexOutOfRangeException at name[0], and a null name throws
        // NullReferenceException.
        switch (name[0]) {
          case 'T': {
            if (name == "TrackId") {
                TrackId = (System.Sooid)value;
                break;
            }
            if (name == "TrackNumber") {
                // The casts in this method unbox, so value must be a boxed value of exactly that
                // type. A boxed long passed for TrackNumber throws InvalidCastException, and null
                // throws NullReferenceException. The int result then converts to int? implicitly.
                TrackNumber = (int)value;
                break;
            }
            if (name == "Title") {
                Title = (string)value;
                break;
            }
            if (name == "TidalData") {
                TidalData = (TidalTrackData)value;
                break;
            }
            if (name == "TrackFormat") {
                TrackFormat = (TrackFormat)value;
                break;
            }
            if (name == "TrackGain") {
                TrackGain = (double)value;
                break;
            }
            if (name == "TrackPeak") {
                TrackPeak = (double)value;
                break;
            }
            goto default;
          }
          case 'S': {
            if (name == "SourceTrackIds") {
                // Appends one element per call instead of replacing the list.
                _SourceTrackIds.Add((System.Sooid)value);
                break;
            }
            if (name == "SectionName") {
                SectionName = (string)value;
                break;
            }
            goto default;
          }
          case 'A': {
            if (name == "AlbumId") {
                AlbumId = (System.Sooid)value;
                break;
            }
            goto default;
          }
          case 'M': {
            if (name == "MediaNumber") {
                MediaNumber = (int)value;
                break;
            }
            if (name == "MediaCount") {
                MediaCount = (int)value;
                break;
            }
            goto default;
          }
          case 'L': {
            if (name == "LengthSeconds") {
                LengthSeconds = (int)value;
                break;
            }
            goto default;
          }
          case 'I': {
            if (name == "IsPick") {
                IsPick = (bool)value;
                break;
            }
            if (name == "IsStreamable") {
                IsStreamable = (bool)value;
                break;
            }
            if (name == "IsLive") {
                IsLive = (bool)value;
                break;
            }
            goto default;
          }
          case 'C': {
            if (name == "ContainsExplicitContent") {
                ContainsExplicitContent = (bool)value;
                break;
            }
            if (name == "Credits") {
                // Appends one element per call instead of replacing the list.
                _Credits.Add((Credit)value);
                break;
            }
            goto default;
          }
          case 'P': {
            if (name == "PerformanceId") {
                PerformanceId = (System.Sooid)value;
                break;
            }
            if (name == "PerformanceLocation") {
                PerformanceLocation = (string)value;
                break;
            }
            if (name == "PerformanceDates") {
                PerformanceDates = (PerformanceDates)value;
                break;
            }
            if (name == "PartName") {
                PartName = (string)value;
                break;
            }
            if (name == "Popularity") {
                Popularity = (double)value;
                break;
            }
            goto default;
          }
          case 'H': {
            if (name == "HasLyrics") {
                HasLyrics = (bool)value;
                break;
            }
            if (name == "HasLRC") {
                HasLRC = (bool)value;
                break;
            }
            goto default;
          }
          case 'W': {
            if (name == "Weight") {
                Weight = (double)value;
                break;
            }
            goto default;
          }
          // Names that match no field, or a name that only shares a first letter with one, are
          // stored as unknown fields.
          default: {
            // The dynamic message is created on first use, so a message that never sees an unknown
            // name keeps it null.
            if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
            _dynamicmessage.SetField(name, value);
            break;
          }
        }
    }

    public object Clone()
    {
        // The new object starts with _setFlag0 at zero. Bits are copied only by calling the
        // setters below, and only for fields set in the source.
        var o = new TrackLite();
        // If TrackId was never set on the source, the copy also leaves it unset, so Validate on
        // the copy throws just as it would on the source.
        if ((_setFlag0 & 1u) != 0u) o.TrackId = TrackId;
        // Sooid is a value type, since it is also used as Sooid?, so each Add copies the id into
        // the clone's own list.
        for (var e = _SourceTrackIds.GetEnumerator(); e.MoveNext(); )
            o.SourceTrackIds.Add(e.Current);
        if ((_setFlag0 & 2u) != 0u) o.AlbumId = AlbumId;
        // Strings and nullable value types are copied straight into the backing fields. Strings
        // cannot change, so sharing them is harmless, and the nullable values are copied by value.
        o._TrackNumber = _TrackNumber;
        o._MediaNumber = _MediaNumber;
        o._MediaCount = _MediaCount;
        o._Title = _Title;
        o._LengthSeconds = _LengthSeconds;
        o._IsPick = _IsPick;
        o._ContainsExplicitContent = _ContainsExplicitContent;
        o._PerformanceId = _PerformanceId;
        o._PerformanceLocation = _PerformanceLocation;
        // Nested messages are cloned rather than shared, so changing the copy's PerformanceDates
        // leaves this one unchanged.
        if (_PerformanceDates != null) o._PerformanceDates = (PerformanceDates)_PerformanceDates.Clone();
        o._PartName = _PartName;
        o._SectionName = _SectionName;
        // Each credit is cloned, unlike in the Credits setter, which keeps the caller's Credit
        // objects.
        for (var e = _Credits.GetEnumerator(); e.MoveNext(); )
            o.Credits.Add((Credit)e.Current.Clone());
        o._HasLyrics = _HasLyrics;
        o._HasLRC = _HasLRC;
        o._IsStreamable = _IsStreamable;
        if (_TidalData != null) o._TidalData = (TidalTrackData)_TidalData.Clone();
        o._IsLive = _IsLive;
        if (_TrackFormat != null) o._TrackFormat = (TrackFormat)_TrackFormat.Clone();
        o._TrackGain = _TrackGain;
        o._TrackPeak = _TrackPeak;
        o._Popularity = _Popularity;
        o._Weight = _Weight;
        // Unknown fields are copied too, so the clone reports HasUnknownFields exactly as the
        // source does.
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        // TrackId and AlbumId are written unconditionally. A field that was never set goes out as
        // the default Sooid.
        writer.WriteField("TrackId", _TrackId);
        writer.BeginArray("SourceTrackIds");
        for (var e = _SourceTrackIds.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("SourceTrackIds", e.Current);
        writer.EndArray("SourceTrackIds");
        writer.WriteField("AlbumId", _AlbumId);
        // The cast unwraps the nullable, which the null test just above makes safe.
        if (_TrackNumber != null) writer.WriteField("TrackNumber", (int)_TrackNumber);
        if (_MediaNumber != null) writer.WriteField("MediaNumber", (int)_MediaNumber);
        if (_MediaCount != null) writer.WriteField("MediaCount", (int)_MediaCount);
        if (_Title != null) writer.WriteField("Title", _Title);
        if (_LengthSeconds != null) writer.WriteField("LengthSeconds", (int)_LengthSeconds);
        if (_IsPick != null) writer.WriteField("IsPick", (bool)_IsPick);
        if (_ContainsExplicitContent != null) writer.WriteField("ContainsExplicitContent", (bool)_ContainsExplicitContent);
        if (_PerformanceId != null) writer.WriteField("PerformanceId", (System.Sooid)_PerformanceId);
        if (_PerformanceLocation != null) writer.WriteField("PerformanceLocation", _PerformanceLocation);
        if (_PerformanceDates != null) writer.WriteObject("PerformanceDates", _PerformanceDates);
        if (_PartName != null) writer.WriteField("PartName", _PartName);
        if (_SectionName != null) writer.WriteField("SectionName", _SectionName);
        writer.BeginArray("Credits");
        for (var e = _Credits.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Credits", e.Current);
        writer.EndArray("Credits");
        if (_HasLyrics != null) writer.WriteField("HasLyrics", (bool)_HasLyrics);
        if (_HasLRC != null) writer.WriteField("HasLRC", (bool)_HasLRC);
        if (_IsStreamable != null) writer.WriteField("IsStreamable", (bool)_IsStreamable);
        if (_TidalData != null) writer.WriteObject("TidalData", _TidalData);
        if (_IsLive != null) writer.WriteField("IsLive", (bool)_IsLive);
        if (_TrackFormat != null) writer.WriteObject("TrackFormat", _TrackFormat);
        if (_TrackGain != null) writer.WriteField("TrackGain", (double)_TrackGain);
        if (_TrackPeak != null) writer.WriteField("TrackPeak", (double)_TrackPeak);
        if (_Popularity != null) writer.WriteField("Popularity", (double)_Popularity);
        if (_Weight != null) writer.WriteField("Weight", (double)_Weight);
        // Unknown fields come last, after every known field and array.
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        // Called by a reader that needs a nested message to fill in. The reader gets back the
        // instance that is already stored in this object, so filling it fills this track.
        switch (name) {
          // A single-object field is replaced by a new empty instance, discarding any earlier
          // value of that field.
          case "PerformanceDates": {
            _PerformanceDates = new PerformanceDates();
            return _PerformanceDates;
          }
          // A list field gains one new element per call, so a reader calls this once for each
          // array entry.
          case "Credits": {
            var tmp = new Credit();
            _Credits.Add(tmp);
            return tmp;
          }
          case "TidalData": {
            _TidalData = new TidalTrackData();
            return _TidalData;
          }
          case "TrackFormat": {
            _TrackFormat = new TrackFormat();
            return _TrackFormat;
          }
          default: {
            if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
            return _dynamicmessage.MakeObjectField(name);
          }
        }
    }

    /// <summary>
    /// Checks required fields in declaration order and throws at the first one missing.
    /// </summary>
    public void Validate(string prefix)
    {
        // Only TrackId and AlbumId are required; the optional fields may be null. With prefix
        // "Root" and TrackId unset, the message is "Non-nullable field Root/TrackId is missing",
        // and AlbumId is not checked.
        if ((_setFlag0 & 1u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/TrackId is missing", prefix));
        if ((_setFlag0 & 2u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/AlbumId is missing", prefix));
        // Nested messages are validated only after both required ids pass. Each gets a path that
        // extends the prefix.
        if (_PerformanceDates != null) _PerformanceDates.Validate(prefix + "/PerformanceDates");
        {
            var index = 0;
            for (var e = _Credits.GetEnumerator(); e.MoveNext(); ) {
                // The index comes before the field name. With prefix "P", the third credit is
                // validated as "P[2]/Credits".
                e.Current.Validate(prefix + "[" + index + "]" + "/Credits");
                ++index;
            }
        }
        if (_TidalData != null) _TidalData.Validate(prefix + "/TidalData");
        if (_TrackFormat != null) _TrackFormat.Validate(prefix + "/TrackFormat");
    }

    public void Clear()
    {
        // The required ids go back to the default Sooid value. Only the values are reset here:
        // _setFlag0 and _dynamicmessage are not touched.
        _TrackId = new System.Sooid();
        // The lists are cleared in place, so a reference obtained earlier from the SourceTrackIds
        // or Credits getter now sees an empty list.
        _SourceTrackIds.Clear();
        _AlbumId = new System.Sooid();
        _TrackNumber = null;
        _MediaNumber = null;
        _MediaCount = null;
        _Title = null;
        _LengthSeconds = null;
        _IsPick = null;
        _ContainsExplicitContent = null;
        _PerformanceId = null;
        _PerformanceLocation = null;
        _PerformanceDates = null;
        _PartName = null;
        _SectionName = null;
        _Credits.Clear();
        _HasLyrics = null;
        _HasLRC = null;
        _IsStreamable = null;
        _TidalData = null;
        _IsLive = null;
        _TrackFormat = null;
        _TrackGain = null;
        _TrackPeak = null;
        _Popularity = null;
        _Weight = null;
    }

}
}
