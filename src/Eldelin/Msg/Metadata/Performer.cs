/*
 * Holds the full record for one performer and supports two encodings. One is a binary form written
 * and read through BinaryMessageUtils in a single fixed field order; the other is a field-name
 * form used by IMessageWriter, SetField and MakeObjectField. PerformerId and Name are required.
 * PerformerId has no null state, so a bit in _setFlag0 that only its setter sets tracks it. Nested
 * messages such as dates, biographies, images and relationships are deep-copied by Clone, checked
 * with their paths by Validate and searched by HasUnknownFields. UserData is typed only as
 * IMessage, so it is copied and written through its interfaces.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// One performer with its full metadata: names, dates and places, years active, genres,
/// biographies, images, links, relationships and the role scores. UserData holds the library's
/// own message for the performer.
/// </summary>
public class Performer : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    /// <summary>
    /// Null until a field name is stored that matches no field, and its presence alone makes
    /// HasUnknownFields true. Only the field-name Serialize writes it; the binary Serialize does
    /// not include it.
    /// </summary>
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    /// <summary>
    /// Required and a value type. An unset id still holds the default value, so bit 1 of _setFlag0
    /// is the only record that it was assigned.
    /// </summary>
    System.Sooid _PerformerId;
    public System.Sooid PerformerId {
        get { return _PerformerId; }
        set { _PerformerId = value; _setFlag0 |= 1u; }
    }

    /// <summary>
    /// Optional: null means absent, and both serializers treat it as an optional value.
    /// </summary>
    System.Sooid? _ZalsabexPerformerId = null;
    public System.Sooid? ZalsabexPerformerId {
        get { return _ZalsabexPerformerId; }
        set { _ZalsabexPerformerId = value; }
    }

    /// <summary>
    /// Like every list property here, the setter copies into a new list, so Deserialize, which
    /// assigns arrays through these setters, never keeps the list the reader returned. The getter
    /// exposes the live list that SetField appends to.
    /// </summary>
    List<System.Sooid> _SourcePerformerIds = new List<System.Sooid>();
    public IList<System.Sooid> SourcePerformerIds {
        get { return _SourcePerformerIds; }
        set { _SourcePerformerIds = new List<System.Sooid>(value); }
    }

    /// <summary>
    /// Required: Validate throws when it is null. The binary form writes it with WriteString rather
    /// than the optional variant used for LastFirstName and the other strings.
    /// </summary>
    string _Name;
    public string Name {
        get { return _Name; }
        set { _Name = value; }
    }

    string _LastFirstName;
    public string LastFirstName {
        get { return _LastFirstName; }
        set { _LastFirstName = value; }
    }

    List<LocalizedText> _LocalizedName = new List<LocalizedText>();
    public IList<LocalizedText> LocalizedName {
        get { return _LocalizedName; }
        set { _LocalizedName = new List<LocalizedText>(value); }
    }

    List<string> _AlsoKnownAs = new List<string>();
    public IList<string> AlsoKnownAs {
        get { return _AlsoKnownAs; }
        set { _AlsoKnownAs = new List<string>(value); }
    }

    /// <summary>
    /// A nullable enum. The binary form stores it as an optional integer, and the field-name form
    /// stores it as the value's name.
    /// </summary>
    PerformerType? _Type = null;
    public PerformerType? Type {
        get { return _Type; }
        set { _Type = value; }
    }

    bool? _IsNameOnly = null;
    public bool? IsNameOnly {
        get { return _IsNameOnly; }
        set { _IsNameOnly = value; }
    }

    /// <summary>
    /// BirthDate and DeathDate are nested messages. MakeObjectField replaces either one with a new
    /// empty object, while SetField assigns the given object as it is.
    /// </summary>
    Eldelin.Msg.Common.DateTime _BirthDate;
    public Eldelin.Msg.Common.DateTime BirthDate {
        get { return _BirthDate; }
        set { _BirthDate = value; }
    }

    string _BirthPlace;
    public string BirthPlace {
        get { return _BirthPlace; }
        set { _BirthPlace = value; }
    }

    Eldelin.Msg.Common.DateTime _DeathDate;
    public Eldelin.Msg.Common.DateTime DeathDate {
        get { return _DeathDate; }
        set { _DeathDate = value; }
    }

    string _DeathPlace;
    public string DeathPlace {
        get { return _DeathPlace; }
        set { _DeathPlace = value; }
    }

    string _Country;
    public string Country {
        get { return _Country; }
        set { _Country = value; }
    }

    List<YearRange> _YearsActive = new List<YearRange>();
    public IList<YearRange> YearsActive {
        get { return _YearsActive; }
        set { _YearsActive = new List<YearRange>(value); }
    }

    /// <summary>
    /// Holds plain integers, so the binary form writes a count followed by each value instead of
    /// using an array helper.
    /// </summary>
    List<int> _DecadesActive = new List<int>();
    public IList<int> DecadesActive {
        get { return _DecadesActive; }
        set { _DecadesActive = new List<int>(value); }
    }

    List<string> _Genres = new List<string>();
    public IList<string> Genres {
        get { return _Genres; }
        set { _Genres = new List<string>(value); }
    }

    /// <summary>
    /// Biography and ClassicalBiography share one type and are handled identically in every method;
    /// only their field names differ.
    /// </summary>
    Biography _Biography;
    public Biography Biography {
        get { return _Biography; }
        set { _Biography = value; }
    }

    Biography _ClassicalBiography;
    public Biography ClassicalBiography {
        get { return _ClassicalBiography; }
        set { _ClassicalBiography = value; }
    }

    List<Image> _Images = new List<Image>();
    public IList<Image> Images {
        get { return _Images; }
        set { _Images = new List<Image>(value); }
    }

    List<RelatedUrl> _RelatedUrls = new List<RelatedUrl>();
    public IList<RelatedUrl> RelatedUrls {
        get { return _RelatedUrls; }
        set { _RelatedUrls = new List<RelatedUrl>(value); }
    }

    List<PerformerRelationship> _Relationships = new List<PerformerRelationship>();
    public IList<PerformerRelationship> Relationships {
        get { return _Relationships; }
        set { _Relationships = new List<PerformerRelationship>(value); }
    }

    bool? _IsClassicalComposer = null;
    public bool? IsClassicalComposer {
        get { return _IsClassicalComposer; }
        set { _IsClassicalComposer = value; }
    }

    /// <summary>
    /// The nine score fields that follow are independent optional doubles. Each is null when
    /// absent, and each is written by both serializers only as an optional value.
    /// </summary>
    double? _PerformerPopularity = null;
    public double? PerformerPopularity {
        get { return _PerformerPopularity; }
        set { _PerformerPopularity = value; }
    }

    double? _ComposerPopularity = null;
    public double? ComposerPopularity {
        get { return _ComposerPopularity; }
        set { _ComposerPopularity = value; }
    }

    double? _Classicalness = null;
    public double? Classicalness {
        get { return _Classicalness; }
        set { _Classicalness = value; }
    }

    double? _Composerness = null;
    public double? Composerness {
        get { return _Composerness; }
        set { _Composerness = value; }
    }

    double? _Conductorness = null;
    public double? Conductorness {
        get { return _Conductorness; }
        set { _Conductorness = value; }
    }

    double? _Ensembleness = null;
    public double? Ensembleness {
        get { return _Ensembleness; }
        set { _Ensembleness = value; }
    }

    double? _Performerness = null;
    public double? Performerness {
        get { return _Performerness; }
        set { _Performerness = value; }
    }

    double? _Producerness = null;
    public double? Producerness {
        get { return _Producerness; }
        set { _Producerness = value; }
    }

    double? _AlbumArtistness = null;
    public double? AlbumArtistness {
        get { return _AlbumArtistness; }
        set { _AlbumArtistness = value; }
    }

    int? _AvatarCount = null;
    public int? AvatarCount {
        get { return _AvatarCount; }
        set { _AvatarCount = value; }
    }

    int? _PhotoCount = null;
    public int? PhotoCount {
        get { return _PhotoCount; }
        set { _PhotoCount = value; }
    }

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

    /// <summary>
    /// Holds any message type. MakeObjectField cannot build one by name, and Clone needs the stored
    /// object to implement ICloneable.
    /// </summary>
    IMessage _UserData;
    public IMessage UserData {
        get { return _UserData; }
        set { _UserData = value; }
    }

    public Performer() 
    {
    }

    /// <summary>
    /// Virtual, as are the binary Serialize and Deserialize, so a derived type can override them
    /// together.
    /// </summary>
    public virtual int TypeId { get { return 9; } }
    public virtual int SchemaId { get { return 2; } }
    /// <summary>
    /// Returns the same shared, mutable instance on every call, so a change made through Empty is
    /// seen by every other user of it.
    /// </summary>
    public static Performer Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static Performer Instance = new Performer();
    }

    /// <summary>
    /// Uses the runtime type, so a derived class reports its own full name rather than
    /// Eldelin.Msg.Metadata.Performer.
    /// </summary>
    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    /// <summary>
    /// Checks its own store first, then each nested message field in declaration order, and returns
    /// at the first hit.
    /// </summary>
    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            for (var e = _LocalizedName.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            if (_BirthDate != null && _BirthDate.HasUnknownFields) return true;
            if (_DeathDate != null && _DeathDate.HasUnknownFields) return true;
            for (var e = _YearsActive.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            if (_Biography != null && _Biography.HasUnknownFields) return true;
            if (_ClassicalBiography != null && _ClassicalBiography.HasUnknownFields) return true;
            for (var e = _Images.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            for (var e = _RelatedUrls.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            for (var e = _Relationships.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            // UserData goes through UnknownFields.In because its concrete type is not known here.
            if (UnknownFields.In(_UserData)) return true;
            return false;
        }
    }

    /// <summary>
    /// This field order is the wire format. Deserialize reads in the same order, and any change to
    /// one must be made in the other.
    /// </summary>
    public virtual void Serialize(Stream s)
    {
        // Reads every value through the public properties, which return the stored fields
        // unchanged, so this writes the same data as the field-name Serialize, minus the unknown
        // fields.
        BinaryMessageUtils.WriteSooid(PerformerId, s);
        BinaryMessageUtils.WriteOptionalSooid(ZalsabexPerformerId, s);
        BinaryMessageUtils.WriteSooidArray(SourcePerformerIds, s);
        BinaryMessageUtils.WriteString(Name, s);
        BinaryMessageUtils.WriteOptionalString(LastFirstName, s);
        BinaryMessageUtils.WriteObjectArray(LocalizedName, s);
        BinaryMessageUtils.WriteStringArray(AlsoKnownAs, s);
        // A set Type is converted to its underlying int; null stays null and goes out as an absent
        // optional.
        BinaryMessageUtils.WriteOptionalInteger(Type == null ? (int?)null : (int?)Type, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsNameOnly, s);
        BinaryMessageUtils.WriteOptionalObject(BirthDate, s);
        BinaryMessageUtils.WriteOptionalString(BirthPlace, s);
        BinaryMessageUtils.WriteOptionalObject(DeathDate, s);
        BinaryMessageUtils.WriteOptionalString(DeathPlace, s);
        BinaryMessageUtils.WriteOptionalString(Country, s);
        BinaryMessageUtils.WriteObjectArray(YearsActive, s);
        // Writes the count first, then the values. With DecadesActive holding 1960 and 1970 this
        // writes 2, 1960, 1970, and Deserialize reads the 2 to know how many integers follow.
        BinaryMessageUtils.WriteInteger(_DecadesActive.Count, s);
        for (var e = _DecadesActive.GetEnumerator(); e.MoveNext(); )
            BinaryMessageUtils.WriteInteger(e.Current, s);
        BinaryMessageUtils.WriteStringArray(Genres, s);
        BinaryMessageUtils.WriteOptionalObject(Biography, s);
        BinaryMessageUtils.WriteOptionalObject(ClassicalBiography, s);
        BinaryMessageUtils.WriteObjectArray(Images, s);
        BinaryMessageUtils.WriteObjectArray(RelatedUrls, s);
        BinaryMessageUtils.WriteObjectArray(Relationships, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsClassicalComposer, s);
        BinaryMessageUtils.WriteOptionalDouble(PerformerPopularity, s);
        BinaryMessageUtils.WriteOptionalDouble(ComposerPopularity, s);
        BinaryMessageUtils.WriteOptionalDouble(Classicalness, s);
        BinaryMessageUtils.WriteOptionalDouble(Composerness, s);
        BinaryMessageUtils.WriteOptionalDouble(Conductorness, s);
        BinaryMessageUtils.WriteOptionalDouble(Ensembleness, s);
        BinaryMessageUtils.WriteOptionalDouble(Performerness, s);
        BinaryMessageUtils.WriteOptionalDouble(Producerness, s);
        BinaryMessageUtils.WriteOptionalDouble(AlbumArtistness, s);
        BinaryMessageUtils.WriteOptionalInteger(AvatarCount, s);
        BinaryMessageUtils.WriteOptionalInteger(PhotoCount, s);
        BinaryMessageUtils.WriteOptionalLong(ContentHash, s);
        BinaryMessageUtils.WriteOptionalLong(Timestamp, s);
        BinaryMessageUtils.WriteOptionalMessage(UserData, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        // Each read advances pos past the bytes it consumed, so the calls must run in exactly the
        // Serialize order; one step out of order shifts every later field.
        PerformerId = BinaryMessageUtils.ReadSooid(r, ref pos);
        ZalsabexPerformerId = BinaryMessageUtils.ReadOptionalSooid(r, ref pos);
        SourcePerformerIds = BinaryMessageUtils.ReadSooidArray(r, ref pos);
        Name = BinaryMessageUtils.ReadString(r, ref pos);
        LastFirstName = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        // The list returned by the reader is copied by the LocalizedName setter into this object's
        // own list; the other array fields below work the same way.
        LocalizedName =
          BinaryMessageUtils.ReadObjectArray<LocalizedText>(
            2, 40, "Eldelin.Msg.Metadata.LocalizedText",
            r, ref pos);
        AlsoKnownAs = BinaryMessageUtils.ReadStringArray(r, ref pos);
        // The enum cast does not check the value, so an integer that matches no named member is
        // stored as it is.
        int? type = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        Type = type == null ? (PerformerType?)null : (PerformerType)type.Value;
        IsNameOnly = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        // The optional object comes back as a plain object and is cast to the field's type. The
        // same pattern is used for DeathDate and both biographies.
        BirthDate = (Eldelin.Msg.Common.DateTime)
          BinaryMessageUtils.ReadOptionalObject(
            1, 2, "Eldelin.Msg.Common.DateTime",
            r, ref pos);
        BirthPlace = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        DeathDate = (Eldelin.Msg.Common.DateTime)
          BinaryMessageUtils.ReadOptionalObject(
            1, 2, "Eldelin.Msg.Common.DateTime",
            r, ref pos);
        DeathPlace = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        Country = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        YearsActive =
          BinaryMessageUtils.ReadObjectArray<YearRange>(
            2, 21, "Eldelin.Msg.Metadata.YearRange",
            r, ref pos);
        {
            // A count of zero or less reads nothing and leaves the list empty. This list is
            // cleared and refilled in place, unlike the array fields, which are replaced through
            // their setters.
            var count = BinaryMessageUtils.ReadInteger(r, ref pos);
            _DecadesActive.Clear();
            for (var i = 0; i < count; ++i)
                _DecadesActive.Add(BinaryMessageUtils.ReadInteger(r, ref pos));
        }
        Genres = BinaryMessageUtils.ReadStringArray(r, ref pos);
        Biography = (Biography)
          BinaryMessageUtils.ReadOptionalObject(
            2, 22, "Eldelin.Msg.Metadata.Biography",
            r, ref pos);
        ClassicalBiography = (Biography)
          BinaryMessageUtils.ReadOptionalObject(
            2, 22, "Eldelin.Msg.Metadata.Biography",
            r, ref pos);
        Images =
          BinaryMessageUtils.ReadObjectArray<Image>(
            2, 26, "Eldelin.Msg.Metadata.Image",
            r, ref pos);
        RelatedUrls =
          BinaryMessageUtils.ReadObjectArray<RelatedUrl>(
            2, 32, "Eldelin.Msg.Metadata.RelatedUrl",
            r, ref pos);
        Relationships =
          BinaryMessageUtils.ReadObjectArray<PerformerRelationship>(
            2, 8, "Eldelin.Msg.Metadata.PerformerRelationship",
            r, ref pos);
        IsClassicalComposer = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        PerformerPopularity = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        ComposerPopularity = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        Classicalness = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        Composerness = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        Conductorness = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        Ensembleness = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        Performerness = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        Producerness = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        AlbumArtistness = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        AvatarCount = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        PhotoCount = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        ContentHash = BinaryMessageUtils.ReadOptionalLong(r, ref pos);
        Timestamp = BinaryMessageUtils.ReadOptionalLong(r, ref pos);
        UserData = BinaryMessageUtils.ReadOptionalMessage(r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        // Dispatches on the first character, then tests full names in order; under 'P',
        // "PhotoCount" is matched only after four failed comparisons. An empty name throws
        // IndexOutOfRangeException and a null name throws NullReferenceException.
        switch (name[0]) {
          case 'P': {
            if (name == "PerformerId") {
                PerformerId = (System.Sooid)value;
                break;
            }
            if (name == "PerformerPopularity") {
                // Each scalar cast unboxes, so the value must be boxed as exactly that type; for
                // example, a boxed float for PerformerPopularity throws InvalidCastException.
                PerformerPopularity = (double)value;
                break;
            }
            if (name == "Performerness") {
                Performerness = (double)value;
                break;
            }
            if (name == "Producerness") {
                Producerness = (double)value;
                break;
            }
            if (name == "PhotoCount") {
                PhotoCount = (int)value;
                break;
            }
            goto default;
          }
          case 'Z': {
            if (name == "ZalsabexPerformerId") {
                ZalsabexPerformerId = (System.Sooid)value;
                break;
            }
            goto default;
          }
          case 'S': {
            // Every list field in this switch appends one element per call, so a reader passes an
            // array as one SetField call per element.
            if (name == "SourcePerformerIds") {
                // Appends one element per call instead of replacing the list.
                _SourcePerformerIds.Add((System.Sooid)value);
                break;
            }
            goto default;
          }
          case 'N': {
            if (name == "Name") {
                Name = (string)value;
                break;
            }
            goto default;
          }
          case 'L': {
            if (name == "LastFirstName") {
                LastFirstName = (string)value;
                break;
            }
            if (name == "LocalizedName") {
                // Appends one element per call instead of replacing the list.
                _LocalizedName.Add((LocalizedText)value);
                break;
            }
            goto default;
          }
          case 'A': {
            if (name == "AlsoKnownAs") {
                // Appends one element per call instead of replacing the list.
                _AlsoKnownAs.Add((string)value);
                break;
            }
            if (name == "AlbumArtistness") {
                AlbumArtistness = (double)value;
                break;
            }
            if (name == "AvatarCount") {
                AvatarCount = (int)value;
                break;
            }
            goto default;
          }
          case 'T': {
            if (name == "Type") {
                // The parser receives _dynamicmessage by ref so it can assign it, and its result
                // is cast to PerformerType.
                Type = (PerformerType)EnumHelper.SetFieldParse(name, typeof(PerformerType), value, ref _dynamicmessage);
                break;
            }
            if (name == "Timestamp") {
                Timestamp = (long)value;
                break;
            }
            goto default;
          }
          case 'I': {
            if (name == "IsNameOnly") {
                IsNameOnly = (bool)value;
                break;
            }
            if (name == "Images") {
                // Appends one element per call instead of replacing the list.
                _Images.Add((Image)value);
                break;
            }
            if (name == "IsClassicalComposer") {
                IsClassicalComposer = (bool)value;
                break;
            }
            goto default;
          }
          case 'B': {
            if (name == "BirthDate") {
                // Single object fields such as BirthDate and Biography replace any earlier value
                // rather than merging into it.
                BirthDate = (Eldelin.Msg.Common.DateTime)value;
                break;
            }
            if (name == "BirthPlace") {
                BirthPlace = (string)value;
                break;
            }
            if (name == "Biography") {
                Biography = (Biography)value;
                break;
            }
            goto default;
          }
          case 'D': {
            if (name == "DeathDate") {
                DeathDate = (Eldelin.Msg.Common.DateTime)value;
                break;
            }
            if (name == "DeathPlace") {
                DeathPlace = (string)value;
                break;
            }
            if (name == "DecadesActive") {
                // Appends one element per call instead of replacing the list.
                _DecadesActive.Add((int)value);
                break;
            }
            goto default;
          }
          case 'C': {
            if (name == "Country") {
                Country = (string)value;
                break;
            }
            if (name == "ClassicalBiography") {
                ClassicalBiography = (Biography)value;
                break;
            }
            if (name == "ComposerPopularity") {
                ComposerPopularity = (double)value;
                break;
            }
            if (name == "Classicalness") {
                Classicalness = (double)value;
                break;
            }
            if (name == "Composerness") {
                Composerness = (double)value;
                break;
            }
            if (name == "Conductorness") {
                Conductorness = (double)value;
                break;
            }
            if (name == "ContentHash") {
                ContentHash = (long)value;
                break;
            }
            goto default;
          }
          case 'Y': {
            if (name == "YearsActive") {
                // Appends one element per call instead of replacing the list.
                _YearsActive.Add((YearRange)value);
                break;
            }
            goto default;
          }
          case 'G': {
            if (name == "Genres") {
                // Appends one element per call instead of replacing the list.
                _Genres.Add((string)value);
                break;
            }
            goto default;
          }
          case 'R': {
            if (name == "RelatedUrls") {
                // Appends one element per call instead of replacing the list.
                _RelatedUrls.Add((RelatedUrl)value);
                break;
            }
            if (name == "Relationships") {
                // Appends one element per call instead of replacing the list.
                _Relationships.Add((PerformerRelationship)value);
                break;
            }
            goto default;
          }
          case 'E': {
            if (name == "Ensembleness") {
                Ensembleness = (double)value;
                break;
            }
            goto default;
          }
          case 'U': {
            if (name == "UserData") {
                // Stored as given, with no copy.
                UserData = (IMessage)value;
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

    /// <summary>
    /// Builds a deep copy: nested messages are cloned one by one, while strings and nullable values
    /// are copied by assignment.
    /// </summary>
    public object Clone()
    {
        var o = new Performer();
        // Copies PerformerId through the setter only when it was set, so the clone's flag bit
        // matches this one and Validate treats both alike.
        if ((_setFlag0 & 1u) != 0u) o.PerformerId = PerformerId;
        // Sooid is used with ? and is therefore a value type, and strings are immutable, so these
        // assigned copies cannot affect the original.
        o._ZalsabexPerformerId = _ZalsabexPerformerId;
        for (var e = _SourcePerformerIds.GetEnumerator(); e.MoveNext(); )
            o.SourcePerformerIds.Add(e.Current);
        o._Name = _Name;
        o._LastFirstName = _LastFirstName;
        // Because each nested element is cloned, editing the copy's LocalizedName, YearsActive,
        // Images, RelatedUrls or Relationships leaves this object unchanged.
        for (var e = _LocalizedName.GetEnumerator(); e.MoveNext(); )
            o.LocalizedName.Add((LocalizedText)e.Current.Clone());
        for (var e = _AlsoKnownAs.GetEnumerator(); e.MoveNext(); )
            o.AlsoKnownAs.Add(e.Current);
        o._Type = _Type;
        o._IsNameOnly = _IsNameOnly;
        if (_BirthDate != null) o._BirthDate = (Eldelin.Msg.Common.DateTime)_BirthDate.Clone();
        o._BirthPlace = _BirthPlace;
        if (_DeathDate != null) o._DeathDate = (Eldelin.Msg.Common.DateTime)_DeathDate.Clone();
        o._DeathPlace = _DeathPlace;
        o._Country = _Country;
        for (var e = _YearsActive.GetEnumerator(); e.MoveNext(); )
            o.YearsActive.Add((YearRange)e.Current.Clone());
        for (var e = _DecadesActive.GetEnumerator(); e.MoveNext(); )
            o.DecadesActive.Add(e.Current);
        for (var e = _Genres.GetEnumerator(); e.MoveNext(); )
            o.Genres.Add(e.Current);
        if (_Biography != null) o._Biography = (Biography)_Biography.Clone();
        if (_ClassicalBiography != null) o._ClassicalBiography = (Biography)_ClassicalBiography.Clone();
        for (var e = _Images.GetEnumerator(); e.MoveNext(); )
            o.Images.Add((Image)e.Current.Clone());
        for (var e = _RelatedUrls.GetEnumerator(); e.MoveNext(); )
            o.RelatedUrls.Add((RelatedUrl)e.Current.Clone());
        for (var e = _Relationships.GetEnumerator(); e.MoveNext(); )
            o.Relationships.Add((PerformerRelationship)e.Current.Clone());
        o._IsClassicalComposer = _IsClassicalComposer;
        o._PerformerPopularity = _PerformerPopularity;
        o._ComposerPopularity = _ComposerPopularity;
        o._Classicalness = _Classicalness;
        o._Composerness = _Composerness;
        o._Conductorness = _Conductorness;
        o._Ensembleness = _Ensembleness;
        o._Performerness = _Performerness;
        o._Producerness = _Producerness;
        o._AlbumArtistness = _AlbumArtistness;
        o._AvatarCount = _AvatarCount;
        o._PhotoCount = _PhotoCount;
        o._ContentHash = _ContentHash;
        o._Timestamp = _Timestamp;
        // The cast to ICloneable throws InvalidCastException if the stored message does not
        // implement it.
        if (_UserData != null) o._UserData = (IMessage)((ICloneable)_UserData).Clone();
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        // PerformerId and Name are written without checks because they are required; Validate is
        // where a missing one is reported.
        writer.WriteField("PerformerId", _PerformerId);
        if (_ZalsabexPerformerId != null) writer.WriteField("ZalsabexPerformerId", (System.Sooid)_ZalsabexPerformerId);
        // Every array is written even when empty, so a reader always sees all seven array fields.
        writer.BeginArray("SourcePerformerIds");
        for (var e = _SourcePerformerIds.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("SourcePerformerIds", e.Current);
        writer.EndArray("SourcePerformerIds");
        writer.WriteField("Name", _Name);
        if (_LastFirstName != null) writer.WriteField("LastFirstName", _LastFirstName);
        writer.BeginArray("LocalizedName");
        for (var e = _LocalizedName.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("LocalizedName", e.Current);
        writer.EndArray("LocalizedName");
        writer.BeginArray("AlsoKnownAs");
        for (var e = _AlsoKnownAs.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("AlsoKnownAs", e.Current);
        writer.EndArray("AlsoKnownAs");
        // Null and the enum value named Messaging_Unknown are both left out; any other value is
        // written as its name.
        if (_Type != null && _Type.ToString() != "Messaging_Unknown") writer.WriteField("Type", _Type.ToString());
        if (_IsNameOnly != null) writer.WriteField("IsNameOnly", (bool)_IsNameOnly);
        if (_BirthDate != null) writer.WriteObject("BirthDate", _BirthDate);
        if (_BirthPlace != null) writer.WriteField("BirthPlace", _BirthPlace);
        if (_DeathDate != null) writer.WriteObject("DeathDate", _DeathDate);
        if (_DeathPlace != null) writer.WriteField("DeathPlace", _DeathPlace);
        if (_Country != null) writer.WriteField("Country", _Country);
        writer.BeginArray("YearsActive");
        for (var e = _YearsActive.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("YearsActive", e.Current);
        writer.EndArray("YearsActive");
        writer.BeginArray("DecadesActive");
        for (var e = _DecadesActive.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("DecadesActive", e.Current);
        writer.EndArray("DecadesActive");
        writer.BeginArray("Genres");
        for (var e = _Genres.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("Genres", e.Current);
        writer.EndArray("Genres");
        if (_Biography != null) writer.WriteObject("Biography", _Biography);
        if (_ClassicalBiography != null) writer.WriteObject("ClassicalBiography", _ClassicalBiography);
        writer.BeginArray("Images");
        for (var e = _Images.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Images", e.Current);
        writer.EndArray("Images");
        writer.BeginArray("RelatedUrls");
        for (var e = _RelatedUrls.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("RelatedUrls", e.Current);
        writer.EndArray("RelatedUrls");
        writer.BeginArray("Relationships");
        for (var e = _Relationships.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Relationships", e.Current);
        writer.EndArray("Relationships");
        if (_IsClassicalComposer != null) writer.WriteField("IsClassicalComposer", (bool)_IsClassicalComposer);
        if (_PerformerPopularity != null) writer.WriteField("PerformerPopularity", (double)_PerformerPopularity);
        if (_ComposerPopularity != null) writer.WriteField("ComposerPopularity", (double)_ComposerPopularity);
        if (_Classicalness != null) writer.WriteField("Classicalness", (double)_Classicalness);
        if (_Composerness != null) writer.WriteField("Composerness", (double)_Composerness);
        if (_Conductorness != null) writer.WriteField("Conductorness", (double)_Conductorness);
        if (_Ensembleness != null) writer.WriteField("Ensembleness", (double)_Ensembleness);
        if (_Performerness != null) writer.WriteField("Performerness", (double)_Performerness);
        if (_Producerness != null) writer.WriteField("Producerness", (double)_Producerness);
        if (_AlbumArtistness != null) writer.WriteField("AlbumArtistness", (double)_AlbumArtistness);
        if (_AvatarCount != null) writer.WriteField("AvatarCount", (int)_AvatarCount);
        if (_PhotoCount != null) writer.WriteField("PhotoCount", (int)_PhotoCount);
        if (_ContentHash != null) writer.WriteField("ContentHash", (long)_ContentHash);
        if (_Timestamp != null) writer.WriteField("Timestamp", (long)_Timestamp);
        // Uses WriteMessage rather than WriteObject, since UserData's type is known only as
        // IMessage.
        if (_UserData != null) writer.WriteMessage("UserData", _UserData);
        // Unknown fields come last, after every known one.
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          // A list-valued name creates a new element, appends it and returns it. A single object
          // name replaces the field with a new empty object. Either way the reader fills the
          // returned object in place.
          case "LocalizedName": {
            var tmp = new LocalizedText();
            _LocalizedName.Add(tmp);
            return tmp;
          }
          case "BirthDate": {
            _BirthDate = new Eldelin.Msg.Common.DateTime();
            return _BirthDate;
          }
          case "DeathDate": {
            _DeathDate = new Eldelin.Msg.Common.DateTime();
            return _DeathDate;
          }
          case "YearsActive": {
            var tmp = new YearRange();
            _YearsActive.Add(tmp);
            return tmp;
          }
          case "Biography": {
            _Biography = new Biography();
            return _Biography;
          }
          case "ClassicalBiography": {
            _ClassicalBiography = new Biography();
            return _ClassicalBiography;
          }
          case "Images": {
            var tmp = new Image();
            _Images.Add(tmp);
            return tmp;
          }
          case "RelatedUrls": {
            var tmp = new RelatedUrl();
            _RelatedUrls.Add(tmp);
            return tmp;
          }
          case "Relationships": {
            var tmp = new PerformerRelationship();
            _Relationships.Add(tmp);
            return tmp;
          }
          // UserData is typed only as IMessage, so no concrete instance can be made here.
          case "UserData": return null;
          // Any other name, including an unknown one, goes to the unknown-field store, which is
          // created here on first use.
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
        // Checks the required fields first, then the nested messages in declaration order; the
        // first failure throws and ends the walk.
        if ((_setFlag0 & 1u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/PerformerId is missing", prefix));
        if (_Name == null)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/Name is missing", prefix));
        {
            var index = 0;
            for (var e = _LocalizedName.GetEnumerator(); e.MoveNext(); ) {
                // Element paths put the index before the field name: with prefix "p", the first
                // LocalizedName entry is checked as "p[0]/LocalizedName".
                e.Current.Validate(prefix + "[" + index + "]" + "/LocalizedName");
                ++index;
            }
        }
        // Single nested objects are checked only when present, and their path gets the field name
        // with no index.
        if (_BirthDate != null) _BirthDate.Validate(prefix + "/BirthDate");
        if (_DeathDate != null) _DeathDate.Validate(prefix + "/DeathDate");
        {
            var index = 0;
            for (var e = _YearsActive.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/YearsActive");
                ++index;
            }
        }
        if (_Biography != null) _Biography.Validate(prefix + "/Biography");
        if (_ClassicalBiography != null) _ClassicalBiography.Validate(prefix + "/ClassicalBiography");
        {
            var index = 0;
            for (var e = _Images.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/Images");
                ++index;
            }
        }
        {
            var index = 0;
            for (var e = _RelatedUrls.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/RelatedUrls");
                ++index;
            }
        }
        {
            var index = 0;
            for (var e = _Relationships.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/Relationships");
                ++index;
            }
        }
    }

    public void Clear()
    {
        // Value fields go back to their defaults and nullable fields to null. Lists are emptied in
        // place rather than replaced, so references taken earlier from the getters still see this
        // performer's lists.
        _PerformerId = new System.Sooid();
        _ZalsabexPerformerId = null;
        _SourcePerformerIds.Clear();
        _Name = null;
        _LastFirstName = null;
        _LocalizedName.Clear();
        _AlsoKnownAs.Clear();
        _Type = null;
        _IsNameOnly = null;
        _BirthDate = null;
        _BirthPlace = null;
        _DeathDate = null;
        _DeathPlace = null;
        _Country = null;
        _YearsActive.Clear();
        _DecadesActive.Clear();
        _Genres.Clear();
        _Biography = null;
        _ClassicalBiography = null;
        _Images.Clear();
        _RelatedUrls.Clear();
        _Relationships.Clear();
        _IsClassicalComposer = null;
        _PerformerPopularity = null;
        _ComposerPopularity = null;
        _Classicalness = null;
        _Composerness = null;
        _Conductorness = null;
        _Ensembleness = null;
        _Performerness = null;
        _Producerness = null;
        _AlbumArtistness = null;
        _AvatarCount = null;
        _PhotoCount = null;
        _ContentHash = null;
        _Timestamp = null;
        _UserData = null;
    }

}
}
