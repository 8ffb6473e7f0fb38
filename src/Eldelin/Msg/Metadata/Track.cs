/*
 * Carries one track's metadata: two required ids (TrackId and AlbumId), many optional scalars,
 * lists of ids, lists of nested messages (Credits and LocalizedTitle), and optional nested
 * objects. The same field list is walked by parallel paths: binary Serialize and Deserialize,
 * SetField and MakeObjectField by name, Serialize(IMessageWriter), Clone, Clear, Validate and
 * HasUnknownFields. Adding, removing or reordering a field means changing each of these paths.
 * _setFlag0 is the state shared by the id setters, Clone and Validate. Unrecognised names are kept
 * in a DynamicMessage created on first use, which the writer path, Clone and HasUnknownFields
 * carry along.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// One track with its full metadata, in the field order of the promoted track columns.
/// </summary>
public class Track : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    /// <summary>
    /// Stays null until SetField or MakeObjectField meets a name outside its switch. From then on,
    /// HasUnknownFields returns true even if nothing else is unknown.
    /// </summary>
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    System.Sooid _TrackId;
    public System.Sooid TrackId {
        get { return _TrackId; }
        // Sets bit 1u even when the value equals the default Sooid, so assigning new
        // System.Sooid() still satisfies Validate. Writing _TrackId directly would leave the bit
        // clear.
        set { _TrackId = value; _setFlag0 |= 1u; }
    }

    /// <summary>
    /// Null means absent. Both output paths skip it or write it with the optional form, and Clone
    /// copies it as a plain value.
    /// </summary>
    System.Sooid? _ZalsabexTrackId = null;
    public System.Sooid? ZalsabexTrackId {
        get { return _ZalsabexTrackId; }
        set { _ZalsabexTrackId = value; }
    }

    /// <summary>
    /// The setter copies the given sequence into a new list, so the caller's list and this one are
    /// independent afterwards. Passing null makes the List constructor throw ArgumentNullException.
    /// The getter returns the live list, so Add through it changes this Track.
    /// </summary>
    List<System.Sooid> _SourceTrackIds = new List<System.Sooid>();
    public IList<System.Sooid> SourceTrackIds {
        get { return _SourceTrackIds; }
        set { _SourceTrackIds = new List<System.Sooid>(value); }
    }

    System.Sooid? _ZalsabexRecordingId = null;
    public System.Sooid? ZalsabexRecordingId {
        get { return _ZalsabexRecordingId; }
        set { _ZalsabexRecordingId = value; }
    }

    System.Sooid _AlbumId;
    public System.Sooid AlbumId {
        get { return _AlbumId; }
        // Bit 2u marks AlbumId. Validate checks it right after TrackId's bit 1u, so a Track
        // missing both reports TrackId first.
        set { _AlbumId = value; _setFlag0 |= 2u; }
    }

    /// <summary>
    /// Optional numbers are int? so that null (absent, skipped on output) is distinct from 0
    /// (present, written).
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

    string _Version;
    public string Version {
        get { return _Version; }
        set { _Version = value; }
    }

    int? _LengthSeconds = null;
    public int? LengthSeconds {
        get { return _LengthSeconds; }
        set { _LengthSeconds = value; }
    }

    string _WorkName;
    public string WorkName {
        get { return _WorkName; }
        set { _WorkName = value; }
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
    /// Each Credit is a nested message. HasUnknownFields asks each one in turn, Validate validates
    /// each with an indexed prefix, and Clone clones each one.
    /// </summary>
    List<Credit> _Credits = new List<Credit>();
    public IList<Credit> Credits {
        get { return _Credits; }
        set { _Credits = new List<Credit>(value); }
    }

    System.Sooid? _LyricsId = null;
    public System.Sooid? LyricsId {
        get { return _LyricsId; }
        set { _LyricsId = value; }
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

    bool? _IsPick = null;
    public bool? IsPick {
        get { return _IsPick; }
        set { _IsPick = value; }
    }

    bool? _IsPerformerPick = null;
    public bool? IsPerformerPick {
        get { return _IsPerformerPick; }
        set { _IsPerformerPick = value; }
    }

    int? _Rating = null;
    public int? Rating {
        get { return _Rating; }
        set { _Rating = value; }
    }

    bool? _IsLive = null;
    public bool? IsLive {
        get { return _IsLive; }
        set { _IsLive = value; }
    }

    bool? _IsBonusTrack = null;
    public bool? IsBonusTrack {
        get { return _IsBonusTrack; }
        set { _IsBonusTrack = value; }
    }

    bool? _IsRemix = null;
    public bool? IsRemix {
        get { return _IsRemix; }
        set { _IsRemix = value; }
    }

    bool? _IsMultimedia = null;
    public bool? IsMultimedia {
        get { return _IsMultimedia; }
        set { _IsMultimedia = value; }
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
    /// An optional nested message. Null means absent, and HasUnknownFields, Validate, Clone and
    /// both Serialize methods each test for null before using it.
    /// </summary>
    PerformanceDates _PerformanceDates;
    public PerformanceDates PerformanceDates {
        get { return _PerformanceDates; }
        set { _PerformanceDates = value; }
    }

    int? _WorkSequenceNumber = null;
    public int? WorkSequenceNumber {
        get { return _WorkSequenceNumber; }
        set { _WorkSequenceNumber = value; }
    }

    List<System.Sooid> _PartIds = new List<System.Sooid>();
    public IList<System.Sooid> PartIds {
        get { return _PartIds; }
        set { _PartIds = new List<System.Sooid>(value); }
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

    TrackFormat _TrackFormat;
    public TrackFormat TrackFormat {
        get { return _TrackFormat; }
        set { _TrackFormat = value; }
    }

    /// <summary>
    /// SetField unboxes with (double), so the value must be a boxed double. A boxed float or int
    /// throws InvalidCastException.
    /// </summary>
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

    /// <summary>
    /// SetField unboxes with (long), so a boxed int here throws InvalidCastException rather than
    /// widening.
    /// </summary>
    long? _ContentHash = null;
    public long? ContentHash {
        get { return _ContentHash; }
        set { _ContentHash = value; }
    }

    long? _Timestamp = null;
    public long? Timestamp {
        get { return _Timestamp; }
        set { _Timestamp = value; }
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

    string _Isrc;
    public string Isrc {
        get { return _Isrc; }
        set { _Isrc = value; }
    }

    string _MediaTitle;
    public string MediaTitle {
        get { return _MediaTitle; }
        set { _MediaTitle = value; }
    }

    /// <summary>
    /// A list of nested messages handled like Credits. Its Validate prefixes restart their index at
    /// 0.
    /// </summary>
    List<LocalizedText> _LocalizedTitle = new List<LocalizedText>();
    public IList<LocalizedText> LocalizedTitle {
        get { return _LocalizedTitle; }
        set { _LocalizedTitle = new List<LocalizedText>(value); }
    }

    /// <summary>
    /// Leaves _setFlag0 at zero, so a new Track fails Validate until TrackId and AlbumId are both
    /// assigned through their properties.
    /// </summary>
    public Track() 
    {
    }

    /// <summary>
    /// The pair (SchemaId 2, TypeId 5) is what readers pass to BinaryMessageUtils when embedding
    /// this type. For example, ReviewedAlbumLitesData passes (2, 3) for ReviewedAlbumLite, whose
    /// TypeId is 3. A change here has to be matched in those calls.
    /// </summary>
    public virtual int TypeId { get { return 5; } }
    public virtual int SchemaId { get { return 2; } }
    /// <summary>
    /// Shared instance: anything set on it is seen by every caller of Empty. Its _setFlag0 is zero,
    /// so Validate on it throws for TrackId.
    /// </summary>
    public static Track Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static Track Instance = new Track();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    /// <summary>
    /// Returns true at the first hit: the dynamic message, then each Credit, PerformanceDates,
    /// TidalData, TrackFormat, then each LocalizedTitle. The Sooid lists hold plain values and have
    /// nothing to ask.
    /// </summary>
    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            for (var e = _Credits.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            if (_PerformanceDates != null && _PerformanceDates.HasUnknownFields) return true;
            if (_TidalData != null && _TidalData.HasUnknownFields) return true;
            if (_TrackFormat != null && _TrackFormat.HasUnknownFields) return true;
            for (var e = _LocalizedTitle.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            return false;
        }
    }

    /// <summary>
    /// This field order is the wire format. Deserialize reads in the same order, and any change to
    /// one must be made in the other.
    /// </summary>
    public virtual void Serialize(Stream s)
    {
        // TrackId and AlbumId use the non-optional writers, so they take space even when their set
        // bits are clear. Nothing from _dynamicmessage is written here, so unknown fields survive
        // the IMessageWriter path but are lost in a binary round trip.
        BinaryMessageUtils.WriteSooid(TrackId, s);
        BinaryMessageUtils.WriteOptionalSooid(ZalsabexTrackId, s);
        // Arrays have no optional form. An empty list is still written and reads back as empty.
        BinaryMessageUtils.WriteSooidArray(SourceTrackIds, s);
        BinaryMessageUtils.WriteOptionalSooid(ZalsabexRecordingId, s);
        BinaryMessageUtils.WriteSooid(AlbumId, s);
        BinaryMessageUtils.WriteOptionalInteger(TrackNumber, s);
        BinaryMessageUtils.WriteOptionalInteger(MediaNumber, s);
        BinaryMessageUtils.WriteOptionalInteger(MediaCount, s);
        BinaryMessageUtils.WriteOptionalString(Title, s);
        BinaryMessageUtils.WriteOptionalString(Version, s);
        BinaryMessageUtils.WriteOptionalInteger(LengthSeconds, s);
        BinaryMessageUtils.WriteOptionalString(WorkName, s);
        BinaryMessageUtils.WriteOptionalString(PartName, s);
        BinaryMessageUtils.WriteOptionalString(SectionName, s);
        BinaryMessageUtils.WriteObjectArray(Credits, s);
        BinaryMessageUtils.WriteOptionalSooid(LyricsId, s);
        BinaryMessageUtils.WriteOptionalBoolean(HasLyrics, s);
        BinaryMessageUtils.WriteOptionalBoolean(HasLRC, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsPick, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsPerformerPick, s);
        BinaryMessageUtils.WriteOptionalInteger(Rating, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsLive, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsBonusTrack, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsRemix, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsMultimedia, s);
        BinaryMessageUtils.WriteOptionalBoolean(ContainsExplicitContent, s);
        BinaryMessageUtils.WriteOptionalSooid(PerformanceId, s);
        BinaryMessageUtils.WriteOptionalString(PerformanceLocation, s);
        // Each nested object uses the optional form, matching the optional reads that pass that
        // type's schema and type ids.
        BinaryMessageUtils.WriteOptionalObject(PerformanceDates, s);
        BinaryMessageUtils.WriteOptionalInteger(WorkSequenceNumber, s);
        BinaryMessageUtils.WriteSooidArray(PartIds, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsStreamable, s);
        BinaryMessageUtils.WriteOptionalObject(TidalData, s);
        BinaryMessageUtils.WriteOptionalObject(TrackFormat, s);
        BinaryMessageUtils.WriteOptionalDouble(TrackGain, s);
        BinaryMessageUtils.WriteOptionalDouble(TrackPeak, s);
        BinaryMessageUtils.WriteOptionalLong(ContentHash, s);
        BinaryMessageUtils.WriteOptionalLong(Timestamp, s);
        BinaryMessageUtils.WriteOptionalDouble(Popularity, s);
        BinaryMessageUtils.WriteOptionalDouble(Weight, s);
        BinaryMessageUtils.WriteOptionalString(Isrc, s);
        BinaryMessageUtils.WriteOptionalString(MediaTitle, s);
        BinaryMessageUtils.WriteObjectArray(LocalizedTitle, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        // Each read advances pos past what it consumed, so the next read starts where this one
        // ended. Every declared field is assigned, so reading into a reused Track replaces all of
        // them, while _dynamicmessage and already-set bits stay as they were.
        TrackId = BinaryMessageUtils.ReadSooid(r, ref pos);
        ZalsabexTrackId = BinaryMessageUtils.ReadOptionalSooid(r, ref pos);
        // Assigning through the setter copies the returned list into this Track's own list.
        SourceTrackIds = BinaryMessageUtils.ReadSooidArray(r, ref pos);
        ZalsabexRecordingId = BinaryMessageUtils.ReadOptionalSooid(r, ref pos);
        AlbumId = BinaryMessageUtils.ReadSooid(r, ref pos);
        TrackNumber = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        MediaNumber = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        MediaCount = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        Title = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        Version = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        LengthSeconds = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        WorkName = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        PartName = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        SectionName = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        // The arguments (2, 4, type name) name Credit for the reader, in the same pattern as
        // ReviewedAlbumLite reading Review with (2, 25), Review's SchemaId and TypeId.
        Credits =
          BinaryMessageUtils.ReadObjectArray<Credit>(
            2, 4, "Eldelin.Msg.Metadata.Credit",
            r, ref pos);
        LyricsId = BinaryMessageUtils.ReadOptionalSooid(r, ref pos);
        HasLyrics = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        HasLRC = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        IsPick = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        IsPerformerPick = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        Rating = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        IsLive = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        IsBonusTrack = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        IsRemix = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        IsMultimedia = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        ContainsExplicitContent = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        PerformanceId = BinaryMessageUtils.ReadOptionalSooid(r, ref pos);
        PerformanceLocation = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        PerformanceDates = (PerformanceDates)
          BinaryMessageUtils.ReadOptionalObject(
            2, 19, "Eldelin.Msg.Metadata.PerformanceDates",
            r, ref pos);
        WorkSequenceNumber = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        PartIds = BinaryMessageUtils.ReadSooidArray(r, ref pos);
        IsStreamable = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        TidalData = (TidalTrackData)
          BinaryMessageUtils.ReadOptionalObject(
            2, 33, "Eldelin.Msg.Metadata.TidalTrackData",
            r, ref pos);
        TrackFormat = (TrackFormat)
          BinaryMessageUtils.ReadOptionalObject(
            2, 35, "Eldelin.Msg.Metadata.TrackFormat",
            r, ref pos);
        TrackGain = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        TrackPeak = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        ContentHash = BinaryMessageUtils.ReadOptionalLong(r, ref pos);
        Timestamp = BinaryMessageUtils.ReadOptionalLong(r, ref pos);
        Popularity = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        Weight = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        Isrc = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        MediaTitle = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        LocalizedTitle =
          BinaryMessageUtils.ReadObjectArray<LocalizedText>(
            2, 40, "Eldelin.Msg.Metadata.LocalizedText",
            r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        // Dispatches on the first character, then tries exact names in order. Example: "TrackPeak"
        // enters case 'T' and fails TrackId, TrackNumber, Title, TidalData, TrackFormat and
        // TrackGain before it matches. "Tempo" fails all of them and falls to default. An empty
        // name throws IndexOutOfRangeException, and a null name throws NullReferenceException.
        switch (name[0]) {
          case 'T': {
            if (name == "TrackId") {
                // Goes through the property, so bit 1u is set just as in Deserialize. Unboxing a
                // null value throws NullReferenceException.
                TrackId = (System.Sooid)value;
                break;
            }
            if (name == "TrackNumber") {
                // The value must be a boxed int. A boxed long or a null throws before the field
                // changes, so SetField cannot clear an optional number.
                TrackNumber = (int)value;
                break;
            }
            if (name == "Title") {
                Title = (string)value;
                break;
            }
            if (name == "TidalData") {
                // Stores the given instance itself, not a copy, so later changes the caller makes
                // to it show in this Track.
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
            if (name == "Timestamp") {
                Timestamp = (long)value;
                break;
            }
            goto default;
          }
          case 'Z': {
            if (name == "ZalsabexTrackId") {
                // Unboxes to a non-nullable Sooid, so a null value throws and this optional id can
                // be set here but not cleared.
                ZalsabexTrackId = (System.Sooid)value;
                break;
            }
            if (name == "ZalsabexRecordingId") {
                ZalsabexRecordingId = (System.Sooid)value;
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
                // Through the property, so bit 2u is set.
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
            if (name == "MediaTitle") {
                MediaTitle = (string)value;
                break;
            }
            goto default;
          }
          case 'V': {
            if (name == "Version") {
                Version = (string)value;
                break;
            }
            goto default;
          }
          case 'L': {
            if (name == "LengthSeconds") {
                LengthSeconds = (int)value;
                break;
            }
            if (name == "LyricsId") {
                LyricsId = (System.Sooid)value;
                break;
            }
            if (name == "LocalizedTitle") {
                // Appends one element per call instead of replacing the list.
                _LocalizedTitle.Add((LocalizedText)value);
                break;
            }
            goto default;
          }
          case 'W': {
            if (name == "WorkName") {
                WorkName = (string)value;
                break;
            }
            if (name == "WorkSequenceNumber") {
                WorkSequenceNumber = (int)value;
                break;
            }
            if (name == "Weight") {
                Weight = (double)value;
                break;
            }
            goto default;
          }
          case 'P': {
            if (name == "PartName") {
                PartName = (string)value;
                break;
            }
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
            if (name == "PartIds") {
                // Appends one element per call instead of replacing the list.
                _PartIds.Add((System.Sooid)value);
                break;
            }
            if (name == "Popularity") {
                Popularity = (double)value;
                break;
            }
            goto default;
          }
          case 'C': {
            if (name == "Credits") {
                // Appends one element per call instead of replacing the list.
                _Credits.Add((Credit)value);
                break;
            }
            if (name == "ContainsExplicitContent") {
                // The value must be a boxed bool. A null throws, so SetField can never reset a
                // flag to absent.
                ContainsExplicitContent = (bool)value;
                break;
            }
            if (name == "ContentHash") {
                ContentHash = (long)value;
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
          case 'I': {
            if (name == "IsPick") {
                IsPick = (bool)value;
                break;
            }
            if (name == "IsPerformerPick") {
                IsPerformerPick = (bool)value;
                break;
            }
            if (name == "IsLive") {
                IsLive = (bool)value;
                break;
            }
            if (name == "IsBonusTrack") {
                IsBonusTrack = (bool)value;
                break;
            }
            if (name == "IsRemix") {
                IsRemix = (bool)value;
                break;
            }
            if (name == "IsMultimedia") {
                IsMultimedia = (bool)value;
                break;
            }
            if (name == "IsStreamable") {
                IsStreamable = (bool)value;
                break;
            }
            if (name == "Isrc") {
                Isrc = (string)value;
                break;
            }
            goto default;
          }
          case 'R': {
            if (name == "Rating") {
                Rating = (int)value;
                break;
            }
            goto default;
          }
          // Names that match no field, or a name that only shares a first letter with one, are
          // stored as unknown fields.
          default: {
            if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
            _dynamicmessage.SetField(name, value);
            break;
          }
        }
    }

    public object Clone()
    {
        var o = new Track();
        // Copies each required id only when its bit is set, and through the property, so the clone
        // gets the same bit. Example: _setFlag0 == 1u gives a clone with TrackId and bit 1u, while
        // AlbumId stays default with bit 2u clear, so the clone fails Validate the same way.
        if ((_setFlag0 & 1u) != 0u) o.TrackId = TrackId;
        // Strings and nullable value types are copied directly. Strings are immutable and the rest
        // are values, so the copy does not share any state.
        o._ZalsabexTrackId = _ZalsabexTrackId;
        // Sooid is a value type, so adding each element gives the clone its own list of equal ids.
        for (var e = _SourceTrackIds.GetEnumerator(); e.MoveNext(); )
            o.SourceTrackIds.Add(e.Current);
        o._ZalsabexRecordingId = _ZalsabexRecordingId;
        if ((_setFlag0 & 2u) != 0u) o.AlbumId = AlbumId;
        o._TrackNumber = _TrackNumber;
        o._MediaNumber = _MediaNumber;
        o._MediaCount = _MediaCount;
        o._Title = _Title;
        o._Version = _Version;
        o._LengthSeconds = _LengthSeconds;
        o._WorkName = _WorkName;
        o._PartName = _PartName;
        o._SectionName = _SectionName;
        // Credits are cloned one by one, so editing a clone's credit does not reach this Track.
        for (var e = _Credits.GetEnumerator(); e.MoveNext(); )
            o.Credits.Add((Credit)e.Current.Clone());
        o._LyricsId = _LyricsId;
        o._HasLyrics = _HasLyrics;
        o._HasLRC = _HasLRC;
        o._IsPick = _IsPick;
        o._IsPerformerPick = _IsPerformerPick;
        o._Rating = _Rating;
        o._IsLive = _IsLive;
        o._IsBonusTrack = _IsBonusTrack;
        o._IsRemix = _IsRemix;
        o._IsMultimedia = _IsMultimedia;
        o._ContainsExplicitContent = _ContainsExplicitContent;
        o._PerformanceId = _PerformanceId;
        o._PerformanceLocation = _PerformanceLocation;
        // A nested object is cloned only when present. Otherwise the clone keeps its own null.
        if (_PerformanceDates != null) o._PerformanceDates = (PerformanceDates)_PerformanceDates.Clone();
        o._WorkSequenceNumber = _WorkSequenceNumber;
        for (var e = _PartIds.GetEnumerator(); e.MoveNext(); )
            o.PartIds.Add(e.Current);
        o._IsStreamable = _IsStreamable;
        if (_TidalData != null) o._TidalData = (TidalTrackData)_TidalData.Clone();
        if (_TrackFormat != null) o._TrackFormat = (TrackFormat)_TrackFormat.Clone();
        o._TrackGain = _TrackGain;
        o._TrackPeak = _TrackPeak;
        o._ContentHash = _ContentHash;
        o._Timestamp = _Timestamp;
        o._Popularity = _Popularity;
        o._Weight = _Weight;
        o._Isrc = _Isrc;
        o._MediaTitle = _MediaTitle;
        for (var e = _LocalizedTitle.GetEnumerator(); e.MoveNext(); )
            o.LocalizedTitle.Add((LocalizedText)e.Current.Clone());
        // The dynamic message is cloned last, so unknown fields carry over and the clone's
        // HasUnknownFields matches.
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        // TrackId and AlbumId are written with no check of their set bits. A Track that was never
        // validated emits default ids here.
        writer.WriteField("TrackId", _TrackId);
        if (_ZalsabexTrackId != null) writer.WriteField("ZalsabexTrackId", (System.Sooid)_ZalsabexTrackId);
        // BeginArray and EndArray bracket the elements, each written under the same field name. An
        // empty list still produces the bracket pair.
        writer.BeginArray("SourceTrackIds");
        for (var e = _SourceTrackIds.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("SourceTrackIds", e.Current);
        writer.EndArray("SourceTrackIds");
        if (_ZalsabexRecordingId != null) writer.WriteField("ZalsabexRecordingId", (System.Sooid)_ZalsabexRecordingId);
        writer.WriteField("AlbumId", _AlbumId);
        if (_TrackNumber != null) writer.WriteField("TrackNumber", (int)_TrackNumber);
        if (_MediaNumber != null) writer.WriteField("MediaNumber", (int)_MediaNumber);
        if (_MediaCount != null) writer.WriteField("MediaCount", (int)_MediaCount);
        if (_Title != null) writer.WriteField("Title", _Title);
        if (_Version != null) writer.WriteField("Version", _Version);
        if (_LengthSeconds != null) writer.WriteField("LengthSeconds", (int)_LengthSeconds);
        if (_WorkName != null) writer.WriteField("WorkName", _WorkName);
        if (_PartName != null) writer.WriteField("PartName", _PartName);
        if (_SectionName != null) writer.WriteField("SectionName", _SectionName);
        writer.BeginArray("Credits");
        for (var e = _Credits.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Credits", e.Current);
        writer.EndArray("Credits");
        if (_LyricsId != null) writer.WriteField("LyricsId", (System.Sooid)_LyricsId);
        if (_HasLyrics != null) writer.WriteField("HasLyrics", (bool)_HasLyrics);
        if (_HasLRC != null) writer.WriteField("HasLRC", (bool)_HasLRC);
        if (_IsPick != null) writer.WriteField("IsPick", (bool)_IsPick);
        if (_IsPerformerPick != null) writer.WriteField("IsPerformerPick", (bool)_IsPerformerPick);
        if (_Rating != null) writer.WriteField("Rating", (int)_Rating);
        if (_IsLive != null) writer.WriteField("IsLive", (bool)_IsLive);
        if (_IsBonusTrack != null) writer.WriteField("IsBonusTrack", (bool)_IsBonusTrack);
        if (_IsRemix != null) writer.WriteField("IsRemix", (bool)_IsRemix);
        if (_IsMultimedia != null) writer.WriteField("IsMultimedia", (bool)_IsMultimedia);
        if (_ContainsExplicitContent != null) writer.WriteField("ContainsExplicitContent", (bool)_ContainsExplicitContent);
        if (_PerformanceId != null) writer.WriteField("PerformanceId", (System.Sooid)_PerformanceId);
        if (_PerformanceLocation != null) writer.WriteField("PerformanceLocation", _PerformanceLocation);
        if (_PerformanceDates != null) writer.WriteObject("PerformanceDates", _PerformanceDates);
        if (_WorkSequenceNumber != null) writer.WriteField("WorkSequenceNumber", (int)_WorkSequenceNumber);
        writer.BeginArray("PartIds");
        for (var e = _PartIds.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("PartIds", e.Current);
        writer.EndArray("PartIds");
        if (_IsStreamable != null) writer.WriteField("IsStreamable", (bool)_IsStreamable);
        if (_TidalData != null) writer.WriteObject("TidalData", _TidalData);
        if (_TrackFormat != null) writer.WriteObject("TrackFormat", _TrackFormat);
        if (_TrackGain != null) writer.WriteField("TrackGain", (double)_TrackGain);
        if (_TrackPeak != null) writer.WriteField("TrackPeak", (double)_TrackPeak);
        if (_ContentHash != null) writer.WriteField("ContentHash", (long)_ContentHash);
        if (_Timestamp != null) writer.WriteField("Timestamp", (long)_Timestamp);
        if (_Popularity != null) writer.WriteField("Popularity", (double)_Popularity);
        if (_Weight != null) writer.WriteField("Weight", (double)_Weight);
        if (_Isrc != null) writer.WriteField("Isrc", _Isrc);
        if (_MediaTitle != null) writer.WriteField("MediaTitle", _MediaTitle);
        writer.BeginArray("LocalizedTitle");
        for (var e = _LocalizedTitle.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("LocalizedTitle", e.Current);
        writer.EndArray("LocalizedTitle");
        // Unknown fields are written after all declared ones, so they always follow LocalizedTitle
        // in the output.
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        // Switches on the whole name. List fields append a new empty element and return it for the
        // caller to fill. Single object fields replace any existing value, dropping its contents.
        switch (name) {
          case "Credits": {
            var tmp = new Credit();
            _Credits.Add(tmp);
            return tmp;
          }
          case "PerformanceDates": {
            _PerformanceDates = new PerformanceDates();
            return _PerformanceDates;
          }
          case "TidalData": {
            _TidalData = new TidalTrackData();
            return _TidalData;
          }
          case "TrackFormat": {
            _TrackFormat = new TrackFormat();
            return _TrackFormat;
          }
          case "LocalizedTitle": {
            var tmp = new LocalizedText();
            _LocalizedTitle.Add(tmp);
            return tmp;
          }
          // Any other name creates an unknown field, including scalar names such as "Title", which
          // are set only through SetField.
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
        // The set bits are tested before any nested check. Example: with _setFlag0 == 2u and
        // prefix "t", this throws "Non-nullable field t/TrackId is missing".
        if ((_setFlag0 & 1u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/TrackId is missing", prefix));
        if ((_setFlag0 & 2u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/AlbumId is missing", prefix));
        {
            var index = 0;
            // Each element's prefix puts the index before the field name. For prefix "t", the
            // second credit is validated with "t[1]/Credits". An empty list validates nothing.
            for (var e = _Credits.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/Credits");
                ++index;
            }
        }
        // Nested objects are validated only when present, and their own failures propagate as
        // thrown exceptions.
        if (_PerformanceDates != null) _PerformanceDates.Validate(prefix + "/PerformanceDates");
        if (_TidalData != null) _TidalData.Validate(prefix + "/TidalData");
        if (_TrackFormat != null) _TrackFormat.Validate(prefix + "/TrackFormat");
        {
            var index = 0;
            for (var e = _LocalizedTitle.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/LocalizedTitle");
                ++index;
            }
        }
    }

    public void Clear()
    {
        // The ids go back to the default Sooid, but _setFlag0 is not reset. A Track whose ids were
        // set before Clear still passes Validate's bit checks, and Clone copies the default ids.
        _TrackId = new System.Sooid();
        _ZalsabexTrackId = null;
        // Lists are emptied in place, so a list obtained earlier through a getter is emptied too.
        _SourceTrackIds.Clear();
        _ZalsabexRecordingId = null;
        _AlbumId = new System.Sooid();
        _TrackNumber = null;
        _MediaNumber = null;
        _MediaCount = null;
        _Title = null;
        _Version = null;
        _LengthSeconds = null;
        _WorkName = null;
        _PartName = null;
        _SectionName = null;
        _Credits.Clear();
        _LyricsId = null;
        _HasLyrics = null;
        _HasLRC = null;
        _IsPick = null;
        _IsPerformerPick = null;
        _Rating = null;
        _IsLive = null;
        _IsBonusTrack = null;
        _IsRemix = null;
        _IsMultimedia = null;
        _ContainsExplicitContent = null;
        _PerformanceId = null;
        _PerformanceLocation = null;
        _PerformanceDates = null;
        _WorkSequenceNumber = null;
        _PartIds.Clear();
        _IsStreamable = null;
        _TidalData = null;
        _TrackFormat = null;
        _TrackGain = null;
        _TrackPeak = null;
        _ContentHash = null;
        _Timestamp = null;
        _Popularity = null;
        _Weight = null;
        _Isrc = null;
        _MediaTitle = null;
        // _dynamicmessage is left as it was, so HasUnknownFields can still return true after
        // Clear.
        _LocalizedTitle.Clear();
    }

}
}
