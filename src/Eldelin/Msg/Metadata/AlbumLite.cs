/*
 * Holds the short form of an album and moves it through two paths. The binary path writes every
 * field in a fixed order with Serialize(Stream) and reads it back with Deserialize, which advances
 * a shared position. The named-field path is driven from outside: a reader calls SetField for
 * plain values and MakeObjectField for nested ones, and Serialize(IMessageWriter) writes the
 * fields back out by name. Names this class does not know go into a lazily created DynamicMessage,
 * which HasUnknownFields, Clone and the writer also use. The two Sooid fields that must be present
 * are tracked in _setFlag0, which Validate and Clone read.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// The short form of an album that lists and search results carry.
/// </summary>
public class AlbumLite : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    /// <summary>
    /// Stays null until SetField, MakeObjectField or the Type parser in SetField needs to store a
    /// field this class has no member for; once it exists, HasUnknownFields is true no matter what
    /// it holds.
    /// </summary>
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    System.Sooid _AlbumId;
    /// <summary>
    /// Any assignment through this setter, even of a default Sooid, sets bit 1u. Writing _AlbumId
    /// directly, as Clear does, leaves the bit as it was.
    /// </summary>
    public System.Sooid AlbumId {
        get { return _AlbumId; }
        set { _AlbumId = value; _setFlag0 |= 1u; }
    }

    /// <summary>
    /// The getter returns the live list, which SetField, MakeObjectField and Clone append to. The
    /// setter copies the given sequence into a new list, so later changes to the caller's
    /// collection do not reach this message, and passing null throws from the List constructor.
    /// </summary>
    List<System.Sooid> _SourceAlbumIds = new List<System.Sooid>();
    public IList<System.Sooid> SourceAlbumIds {
        get { return _SourceAlbumIds; }
        set { _SourceAlbumIds = new List<System.Sooid>(value); }
    }

    /// <summary>
    /// Required, but tracked by null rather than by a flag bit: Validate rejects only null, so an
    /// empty string passes.
    /// </summary>
    string _Title;
    public string Title {
        get { return _Title; }
        set { _Title = value; }
    }

    string _PerformedBy;
    public string PerformedBy {
        get { return _PerformedBy; }
        set { _PerformedBy = value; }
    }

    string _LastFirstPerformedBySortKey;
    public string LastFirstPerformedBySortKey {
        get { return _LastFirstPerformedBySortKey; }
        set { _LastFirstPerformedBySortKey = value; }
    }

    /// <summary>
    /// Required like AlbumId; assigning through this setter sets bit 2u, which Validate and Clone
    /// test.
    /// </summary>
    System.Sooid _MainPerformerId;
    public System.Sooid MainPerformerId {
        get { return _MainPerformerId; }
        set { _MainPerformerId = value; _setFlag0 |= 2u; }
    }

    List<System.Sooid> _MainPerformerIds = new List<System.Sooid>();
    public IList<System.Sooid> MainPerformerIds {
        get { return _MainPerformerIds; }
        set { _MainPerformerIds = new List<System.Sooid>(value); }
    }

    List<System.Sooid> _AllMainPerformerIds = new List<System.Sooid>();
    public IList<System.Sooid> AllMainPerformerIds {
        get { return _AllMainPerformerIds; }
        set { _AllMainPerformerIds = new List<System.Sooid>(value); }
    }

    /// <summary>
    /// Null means absent. On the binary path the enum travels as its integer value.
    /// </summary>
    AlbumType? _Type = null;
    public AlbumType? Type {
        get { return _Type; }
        set { _Type = value; }
    }

    /// <summary>
    /// A reference type, so null means absent here and in the three date fields below. Validate,
    /// Clone and both Serialize methods test for null before touching it.
    /// </summary>
    Eldelin.Msg.Common.DateTime _OriginalReleaseDate;
    public Eldelin.Msg.Common.DateTime OriginalReleaseDate {
        get { return _OriginalReleaseDate; }
        set { _OriginalReleaseDate = value; }
    }

    Eldelin.Msg.Common.DateTime _ReleaseDate;
    public Eldelin.Msg.Common.DateTime ReleaseDate {
        get { return _ReleaseDate; }
        set { _ReleaseDate = value; }
    }

    Eldelin.Msg.Common.DateTime _RecordingStartDate;
    public Eldelin.Msg.Common.DateTime RecordingStartDate {
        get { return _RecordingStartDate; }
        set { _RecordingStartDate = value; }
    }

    Eldelin.Msg.Common.DateTime _RecordingEndDate;
    public Eldelin.Msg.Common.DateTime RecordingEndDate {
        get { return _RecordingEndDate; }
        set { _RecordingEndDate = value; }
    }

    List<string> _Labels = new List<string>();
    public IList<string> Labels {
        get { return _Labels; }
        set { _Labels = new List<string>(value); }
    }

    List<Image> _Images = new List<Image>();
    public IList<Image> Images {
        get { return _Images; }
        set { _Images = new List<Image>(value); }
    }

    int? _Rating = null;
    public int? Rating {
        get { return _Rating; }
        set { _Rating = value; }
    }

    bool? _IsPick = null;
    public bool? IsPick {
        get { return _IsPick; }
        set { _IsPick = value; }
    }

    bool? _IsLive = null;
    public bool? IsLive {
        get { return _IsLive; }
        set { _IsLive = value; }
    }

    bool? _IsCompilation = null;
    public bool? IsCompilation {
        get { return _IsCompilation; }
        set { _IsCompilation = value; }
    }

    bool? _IsBootleg = null;
    public bool? IsBootleg {
        get { return _IsBootleg; }
        set { _IsBootleg = value; }
    }

    bool? _ContainsExplicitContent = null;
    public bool? ContainsExplicitContent {
        get { return _ContainsExplicitContent; }
        set { _ContainsExplicitContent = value; }
    }

    /// <summary>
    /// Optional despite not being declared nullable; every method that uses it first tests it
    /// against null.
    /// </summary>
    AlbumFormat _AlbumFormat;
    public AlbumFormat AlbumFormat {
        get { return _AlbumFormat; }
        set { _AlbumFormat = value; }
    }

    int? _TrackCount = null;
    public int? TrackCount {
        get { return _TrackCount; }
        set { _TrackCount = value; }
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

    public AlbumLite() 
    {
    }

    /// <summary>
    /// Both are virtual, so a subclass can report its own values.
    /// </summary>
    public virtual int TypeId { get { return 2; } }
    public virtual int SchemaId { get { return 2; } }
    /// <summary>
    /// Every call returns the same instance, so a change made to it through any caller is seen by
    /// all callers of Empty.
    /// </summary>
    public static AlbumLite Empty { get { return Singleton.Instance; } }

    /// <summary>
    /// Holds the shared instance in a static field initializer; the private constructor keeps
    /// Singleton itself from being created.
    /// </summary>
    internal class Singleton
    {
        Singleton() { }
        public static AlbumLite Instance = new AlbumLite();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    /// <summary>
    /// True when this message or any nested message it owns has stored an unknown field. The Sooid
    /// and string lists are not checked because their elements are not messages.
    /// </summary>
    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            if (_OriginalReleaseDate != null && _OriginalReleaseDate.HasUnknownFields) return true;
            if (_ReleaseDate != null && _ReleaseDate.HasUnknownFields) return true;
            if (_RecordingStartDate != null && _RecordingStartDate.HasUnknownFields) return true;
            if (_RecordingEndDate != null && _RecordingEndDate.HasUnknownFields) return true;
            // Elements are not tested for null, so a null entry in Images throws a
            // NullReferenceException here.
            for (var e = _Images.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            if (_AlbumFormat != null && _AlbumFormat.HasUnknownFields) return true;
            return false;
        }
    }

    /// <summary>
    /// This field order is the wire format. Deserialize reads in the same order, and any change to
    /// one must be made in the other.
    /// </summary>
    public virtual void Serialize(Stream s)
    {
        // AlbumId, Title and MainPerformerId use the non-optional writers, so they take up space
        // on the wire whether or not they were ever set.
        BinaryMessageUtils.WriteSooid(AlbumId, s);
        BinaryMessageUtils.WriteSooidArray(SourceAlbumIds, s);
        BinaryMessageUtils.WriteString(Title, s);
        BinaryMessageUtils.WriteOptionalString(PerformedBy, s);
        BinaryMessageUtils.WriteOptionalString(LastFirstPerformedBySortKey, s);
        BinaryMessageUtils.WriteSooid(MainPerformerId, s);
        BinaryMessageUtils.WriteSooidArray(MainPerformerIds, s);
        BinaryMessageUtils.WriteSooidArray(AllMainPerformerIds, s);
        // The enum is converted to its integer value; a null Type stays null and goes to the
        // optional writer.
        BinaryMessageUtils.WriteOptionalInteger(Type == null ? (int?)null : (int?)Type, s);
        // A null date is passed on as is, and the optional writer decides how absence is written.
        BinaryMessageUtils.WriteOptionalObject(OriginalReleaseDate, s);
        BinaryMessageUtils.WriteOptionalObject(ReleaseDate, s);
        BinaryMessageUtils.WriteOptionalObject(RecordingStartDate, s);
        BinaryMessageUtils.WriteOptionalObject(RecordingEndDate, s);
        BinaryMessageUtils.WriteStringArray(Labels, s);
        BinaryMessageUtils.WriteObjectArray(Images, s);
        BinaryMessageUtils.WriteOptionalInteger(Rating, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsPick, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsLive, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsCompilation, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsBootleg, s);
        BinaryMessageUtils.WriteOptionalBoolean(ContainsExplicitContent, s);
        BinaryMessageUtils.WriteOptionalObject(AlbumFormat, s);
        BinaryMessageUtils.WriteOptionalInteger(TrackCount, s);
        BinaryMessageUtils.WriteOptionalDouble(Popularity, s);
        BinaryMessageUtils.WriteOptionalDouble(Weight, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        // Each read advances pos past what it consumed. The next field starts where the last one
        // ended, so one read in the wrong order misplaces every field after it. Because pos is
        // passed by reference, the caller can go on reading from the same buffer after this
        // message.
        AlbumId = BinaryMessageUtils.ReadSooid(r, ref pos);
        SourceAlbumIds = BinaryMessageUtils.ReadSooidArray(r, ref pos);
        Title = BinaryMessageUtils.ReadString(r, ref pos);
        PerformedBy = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        LastFirstPerformedBySortKey = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        MainPerformerId = BinaryMessageUtils.ReadSooid(r, ref pos);
        MainPerformerIds = BinaryMessageUtils.ReadSooidArray(r, ref pos);
        AllMainPerformerIds = BinaryMessageUtils.ReadSooidArray(r, ref pos);
        // Read into a local first, because the nullable int must be mapped to a nullable enum
        // before it can be assigned.
        int? type = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        // The cast does not check the value, so an integer that matches no named AlbumType member
        // still becomes an AlbumType value.
        Type = type == null ? (AlbumType?)null : (AlbumType)type.Value;
        // The string argument names the type expected at this position, and the result is cast to
        // that type. The same call is repeated for each of the four dates.
        OriginalReleaseDate = (Eldelin.Msg.Common.DateTime)
          BinaryMessageUtils.ReadOptionalObject(
            1, 2, "Eldelin.Msg.Common.DateTime",
            r, ref pos);
        ReleaseDate = (Eldelin.Msg.Common.DateTime)
          BinaryMessageUtils.ReadOptionalObject(
            1, 2, "Eldelin.Msg.Common.DateTime",
            r, ref pos);
        RecordingStartDate = (Eldelin.Msg.Common.DateTime)
          BinaryMessageUtils.ReadOptionalObject(
            1, 2, "Eldelin.Msg.Common.DateTime",
            r, ref pos);
        RecordingEndDate = (Eldelin.Msg.Common.DateTime)
          BinaryMessageUtils.ReadOptionalObject(
            1, 2, "Eldelin.Msg.Common.DateTime",
            r, ref pos);
        Labels = BinaryMessageUtils.ReadStringArray(r, ref pos);
        // The list that is returned goes through the Images setter, which copies it into a new
        // list.
        Images =
          BinaryMessageUtils.ReadObjectArray<Image>(
            2, 26, "Eldelin.Msg.Metadata.Image",
            r, ref pos);
        Rating = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        IsPick = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        IsLive = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        IsCompilation = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        IsBootleg = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        ContainsExplicitContent = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        AlbumFormat = (AlbumFormat)
          BinaryMessageUtils.ReadOptionalObject(
            2, 36, "Eldelin.Msg.Metadata.AlbumFormat",
            r, ref pos);
        TrackCount = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        Popularity = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        Weight = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
    }

    /// <summary>
    /// Formatting is left to StringMessageWriter's log form, so this method has nothing of its own
    /// to keep in step with the fields.
    /// </summary>
    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    /// <summary>
    /// The first character picks a case, and then the whole name is compared exactly. An empty name
    /// throws IndexOutOfRangeException at name[0]. The value casts unbox, so they need the exact
    /// boxed type: a boxed long passed for Rating throws InvalidCastException.
    /// </summary>
    public void SetField(string name, object value)
    {
        switch (name[0]) {
          // Each case tests only the names that begin with its letter. A name that begins with the
          // letter but matches none of them falls through with goto default.
          case 'A': {
            if (name == "AlbumId") {
                // Going through the property, not the backing field, so bit 1u is set and Validate
                // accepts the field.
                AlbumId = (System.Sooid)value;
                break;
            }
            if (name == "AllMainPerformerIds") {
                // Appends one element per call instead of replacing the list.
                _AllMainPerformerIds.Add((System.Sooid)value);
                break;
            }
            if (name == "AlbumFormat") {
                AlbumFormat = (AlbumFormat)value;
                break;
            }
            goto default;
          }
          case 'S': {
            if (name == "SourceAlbumIds") {
                // Appends one element per call instead of replacing the list.
                _SourceAlbumIds.Add((System.Sooid)value);
                break;
            }
            goto default;
          }
          case 'T': {
            if (name == "Title") {
                Title = (string)value;
                break;
            }
            if (name == "Type") {
                // The helper gets _dynamicmessage by reference, so it can create or change the
                // unknown-field store while it parses the value for Type.
                Type = (AlbumType)EnumHelper.SetFieldParse(name, typeof(AlbumType), value, ref _dynamicmessage);
                break;
            }
            if (name == "TrackCount") {
                // Assigning a plain int to the int? property stores it as present, so the binary
                // and named writers both emit it.
                TrackCount = (int)value;
                break;
            }
            goto default;
          }
          case 'P': {
            if (name == "PerformedBy") {
                PerformedBy = (string)value;
                break;
            }
            if (name == "Popularity") {
                Popularity = (double)value;
                break;
            }
            goto default;
          }
          case 'L': {
            if (name == "LastFirstPerformedBySortKey") {
                LastFirstPerformedBySortKey = (string)value;
                break;
            }
            if (name == "Labels") {
                // Appends one element per call instead of replacing the list.
                _Labels.Add((string)value);
                break;
            }
            goto default;
          }
          case 'M': {
            if (name == "MainPerformerId") {
                // Like AlbumId, this goes through the property so that bit 2u is set.
                MainPerformerId = (System.Sooid)value;
                break;
            }
            if (name == "MainPerformerIds") {
                // Appends one element per call instead of replacing the list.
                _MainPerformerIds.Add((System.Sooid)value);
                break;
            }
            goto default;
          }
          case 'O': {
            if (name == "OriginalReleaseDate") {
                OriginalReleaseDate = (Eldelin.Msg.Common.DateTime)value;
                break;
            }
            goto default;
          }
          case 'R': {
            if (name == "ReleaseDate") {
                ReleaseDate = (Eldelin.Msg.Common.DateTime)value;
                break;
            }
            if (name == "RecordingStartDate") {
                RecordingStartDate = (Eldelin.Msg.Common.DateTime)value;
                break;
            }
            if (name == "RecordingEndDate") {
                RecordingEndDate = (Eldelin.Msg.Common.DateTime)value;
                break;
            }
            if (name == "Rating") {
                Rating = (int)value;
                break;
            }
            goto default;
          }
          case 'I': {
            // Appends one element per call instead of replacing the list.
            if (name == "Images") {
                // Appends one element per call instead of replacing the list.
                _Images.Add((Image)value);
                break;
            }
            if (name == "IsPick") {
                IsPick = (bool)value;
                break;
            }
            if (name == "IsLive") {
                IsLive = (bool)value;
                break;
            }
            if (name == "IsCompilation") {
                IsCompilation = (bool)value;
                break;
            }
            if (name == "IsBootleg") {
                IsBootleg = (bool)value;
                break;
            }
            goto default;
          }
          case 'C': {
            if (name == "ContainsExplicitContent") {
                ContainsExplicitContent = (bool)value;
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
            // Created on the first unknown name only, so a message that never receives one keeps
            // HasUnknownFields false.
            if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
            _dynamicmessage.SetField(name, value);
            break;
          }
        }
    }

    /// <summary>
    /// Returns a deep copy. Lists are rebuilt element by element, nested messages and the
    /// unknown-field store are cloned, and strings and nullable values are copied as they are. Most
    /// fields are written through their backing fields, so no flag bits are set along the way.
    /// </summary>
    public object Clone()
    {
        var o = new AlbumLite();
        // Copied only when bit 1u is set, so the clone's flag matches the original's. For example,
        // if AlbumId was never set, the clone's Validate still throws for AlbumId.
        if ((_setFlag0 & 1u) != 0u) o.AlbumId = AlbumId;
        for (var e = _SourceAlbumIds.GetEnumerator(); e.MoveNext(); )
            o.SourceAlbumIds.Add(e.Current);
        o._Title = _Title;
        o._PerformedBy = _PerformedBy;
        o._LastFirstPerformedBySortKey = _LastFirstPerformedBySortKey;
        // Same rule for MainPerformerId and bit 2u.
        if ((_setFlag0 & 2u) != 0u) o.MainPerformerId = MainPerformerId;
        for (var e = _MainPerformerIds.GetEnumerator(); e.MoveNext(); )
            o.MainPerformerIds.Add(e.Current);
        for (var e = _AllMainPerformerIds.GetEnumerator(); e.MoveNext(); )
            o.AllMainPerformerIds.Add(e.Current);
        o._Type = _Type;
        if (_OriginalReleaseDate != null) o._OriginalReleaseDate = (Eldelin.Msg.Common.DateTime)_OriginalReleaseDate.Clone();
        if (_ReleaseDate != null) o._ReleaseDate = (Eldelin.Msg.Common.DateTime)_ReleaseDate.Clone();
        if (_RecordingStartDate != null) o._RecordingStartDate = (Eldelin.Msg.Common.DateTime)_RecordingStartDate.Clone();
        if (_RecordingEndDate != null) o._RecordingEndDate = (Eldelin.Msg.Common.DateTime)_RecordingEndDate.Clone();
        for (var e = _Labels.GetEnumerator(); e.MoveNext(); )
            o.Labels.Add(e.Current);
        // Each image is cloned, so changing an image in the copy does not change the original; a
        // null entry throws here.
        for (var e = _Images.GetEnumerator(); e.MoveNext(); )
            o.Images.Add((Image)e.Current.Clone());
        o._Rating = _Rating;
        o._IsPick = _IsPick;
        o._IsLive = _IsLive;
        o._IsCompilation = _IsCompilation;
        o._IsBootleg = _IsBootleg;
        o._ContainsExplicitContent = _ContainsExplicitContent;
        // Cloned only when present; otherwise the clone's field keeps its default of null.
        if (_AlbumFormat != null) o._AlbumFormat = (AlbumFormat)_AlbumFormat.Clone();
        o._TrackCount = _TrackCount;
        o._Popularity = _Popularity;
        o._Weight = _Weight;
        // Cloned so that unknown fields added to the copy later stay out of the original.
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        // Required fields are written unconditionally, even if they were never set.
        writer.WriteField("AlbumId", _AlbumId);
        // Each list is bracketed by BeginArray and EndArray with the same name, and every element
        // is written under that name as well.
        writer.BeginArray("SourceAlbumIds");
        for (var e = _SourceAlbumIds.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("SourceAlbumIds", e.Current);
        writer.EndArray("SourceAlbumIds");
        writer.WriteField("Title", _Title);
        if (_PerformedBy != null) writer.WriteField("PerformedBy", _PerformedBy);
        if (_LastFirstPerformedBySortKey != null) writer.WriteField("LastFirstPerformedBySortKey", _LastFirstPerformedBySortKey);
        writer.WriteField("MainPerformerId", _MainPerformerId);
        writer.BeginArray("MainPerformerIds");
        for (var e = _MainPerformerIds.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("MainPerformerIds", e.Current);
        writer.EndArray("MainPerformerIds");
        writer.BeginArray("AllMainPerformerIds");
        for (var e = _AllMainPerformerIds.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("AllMainPerformerIds", e.Current);
        writer.EndArray("AllMainPerformerIds");
        // Skipped when the enum's name is "Messaging_Unknown". A value with no named member turns
        // into its number through ToString, so it is written as that number string.
        if (_Type != null && _Type.ToString() != "Messaging_Unknown") writer.WriteField("Type", _Type.ToString());
        if (_OriginalReleaseDate != null) writer.WriteObject("OriginalReleaseDate", _OriginalReleaseDate);
        if (_ReleaseDate != null) writer.WriteObject("ReleaseDate", _ReleaseDate);
        if (_RecordingStartDate != null) writer.WriteObject("RecordingStartDate", _RecordingStartDate);
        if (_RecordingEndDate != null) writer.WriteObject("RecordingEndDate", _RecordingEndDate);
        writer.BeginArray("Labels");
        for (var e = _Labels.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("Labels", e.Current);
        writer.EndArray("Labels");
        writer.BeginArray("Images");
        for (var e = _Images.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Images", e.Current);
        writer.EndArray("Images");
        // The nullable is unwrapped only after the null test, so the cast cannot throw.
        if (_Rating != null) writer.WriteField("Rating", (int)_Rating);
        if (_IsPick != null) writer.WriteField("IsPick", (bool)_IsPick);
        if (_IsLive != null) writer.WriteField("IsLive", (bool)_IsLive);
        if (_IsCompilation != null) writer.WriteField("IsCompilation", (bool)_IsCompilation);
        if (_IsBootleg != null) writer.WriteField("IsBootleg", (bool)_IsBootleg);
        if (_ContainsExplicitContent != null) writer.WriteField("ContainsExplicitContent", (bool)_ContainsExplicitContent);
        if (_AlbumFormat != null) writer.WriteObject("AlbumFormat", _AlbumFormat);
        if (_TrackCount != null) writer.WriteField("TrackCount", (int)_TrackCount);
        if (_Popularity != null) writer.WriteField("Popularity", (double)_Popularity);
        if (_Weight != null) writer.WriteField("Weight", (double)_Weight);
        // Unknown fields are written last, after every known field.
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// Creates an empty nested message, stores it and returns it so that the caller can fill it in.
    /// A single-valued field is replaced, dropping any object it held before, while Images gains
    /// one more entry.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          case "OriginalReleaseDate": {
            _OriginalReleaseDate = new Eldelin.Msg.Common.DateTime();
            return _OriginalReleaseDate;
          }
          case "ReleaseDate": {
            _ReleaseDate = new Eldelin.Msg.Common.DateTime();
            return _ReleaseDate;
          }
          case "RecordingStartDate": {
            _RecordingStartDate = new Eldelin.Msg.Common.DateTime();
            return _RecordingStartDate;
          }
          case "RecordingEndDate": {
            _RecordingEndDate = new Eldelin.Msg.Common.DateTime();
            return _RecordingEndDate;
          }
          case "Images": {
            var tmp = new Image();
            // The new image is added before it is filled in, so its position in the list is the
            // order of the MakeObjectField calls.
            _Images.Add(tmp);
            return tmp;
          }
          case "AlbumFormat": {
            _AlbumFormat = new AlbumFormat();
            return _AlbumFormat;
          }
          default: {
            if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
            // For a name this class does not know, the DynamicMessage creates the object and keeps
            // it.
            return _dynamicmessage.MakeObjectField(name);
          }
        }
    }

    /// <summary>
    /// Checks required fields in declaration order and throws at the first one missing.
    /// </summary>
    public void Validate(string prefix)
    {
        // A clear bit means the setter was never called, even though _AlbumId holds a default
        // Sooid.
        if ((_setFlag0 & 1u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/AlbumId is missing", prefix));
        // Only null counts as missing here; an empty Title passes.
        if (_Title == null)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/Title is missing", prefix));
        if ((_setFlag0 & 2u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/MainPerformerId is missing", prefix));
        // Nested messages are checked only when present, and each receives a path extended by its
        // field name.
        if (_OriginalReleaseDate != null) _OriginalReleaseDate.Validate(prefix + "/OriginalReleaseDate");
        if (_ReleaseDate != null) _ReleaseDate.Validate(prefix + "/ReleaseDate");
        if (_RecordingStartDate != null) _RecordingStartDate.Validate(prefix + "/RecordingStartDate");
        if (_RecordingEndDate != null) _RecordingEndDate.Validate(prefix + "/RecordingEndDate");
        {
            var index = 0;
            for (var e = _Images.GetEnumerator(); e.MoveNext(); ) {
                // The index goes before the field name. For example, with prefix "root", the
                // second image is checked as "root[1]/Images".
                e.Current.Validate(prefix + "[" + index + "]" + "/Images");
                ++index;
            }
        }
        // AlbumFormat is checked last, after every image, so when more than one field is missing,
        // the first exception names the earliest one in this order.
        if (_AlbumFormat != null) _AlbumFormat.Validate(prefix + "/AlbumFormat");
    }

    public void Clear()
    {
        // Written directly rather than through the property, so the flag bits are not touched
        // here.
        _AlbumId = new System.Sooid();
        // Lists are emptied in place, so any list a caller got earlier from a getter is the same
        // object and is now empty too.
        _SourceAlbumIds.Clear();
        _Title = null;
        _PerformedBy = null;
        _LastFirstPerformedBySortKey = null;
        _MainPerformerId = new System.Sooid();
        _MainPerformerIds.Clear();
        _AllMainPerformerIds.Clear();
        _Type = null;
        // Nested messages are dropped rather than cleared, so the objects themselves are left as
        // they were for anyone still holding them.
        _OriginalReleaseDate = null;
        _ReleaseDate = null;
        _RecordingStartDate = null;
        _RecordingEndDate = null;
        _Labels.Clear();
        _Images.Clear();
        _Rating = null;
        _IsPick = null;
        _IsLive = null;
        _IsCompilation = null;
        _IsBootleg = null;
        _ContainsExplicitContent = null;
        _AlbumFormat = null;
        _TrackCount = null;
        _Popularity = null;
        _Weight = null;
    }

}
}
