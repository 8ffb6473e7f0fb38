/*
 * Holds the full metadata of one album and carries it in two encodings. The first is a positional
 * binary form through Serialize(Stream) and Deserialize. The second is a named form that a generic
 * reader and writer drive through SetField, MakeObjectField and Serialize(IMessageWriter), with
 * unrecognised names kept in a DynamicMessage. AlbumId and MainPerformerId are required value
 * fields tracked by bits in _setFlag0; Validate checks them together with Title and then walks
 * every nested message. Clone deep-copies nested messages and lists, while Clear empties the lists
 * in place and nulls the rest.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// One album with its full metadata: ids, titles, performers, dates, labels, credits,
/// relationships, images and review. UserData holds the library's own message for the album.
/// </summary>
public class Album : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    /// <summary>
    /// Stays null until the named form meets a name with no matching field. After that,
    /// HasUnknownFields reports true and Serialize(IMessageWriter) writes its contents last.
    /// Serialize(Stream) does not write it at all.
    /// </summary>
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    /// <summary>
    /// AlbumId is required. Bit 1u of _setFlag0 is set only by this setter, so a default Sooid left
    /// from construction fails Validate, while an explicit assignment of that same value passes.
    /// </summary>
    System.Sooid _AlbumId;
    public System.Sooid AlbumId {
        get { return _AlbumId; }
        set { _AlbumId = value; _setFlag0 |= 1u; }
    }

    /// <summary>
    /// This Sooid? may be null, unlike AlbumId. Both encodings treat it as optional, and the named
    /// writer skips it when null.
    /// </summary>
    System.Sooid? _ZalsabexAlbumId = null;
    public System.Sooid? ZalsabexAlbumId {
        get { return _ZalsabexAlbumId; }
        set { _ZalsabexAlbumId = value; }
    }

    List<System.Sooid> _SourceAlbumIds = new List<System.Sooid>();
    public IList<System.Sooid> SourceAlbumIds {
        get { return _SourceAlbumIds; }
        // Like every list setter here, this one copies the given sequence into a new list. The
        // getter returns the live list, which SetField and Clone append to.
        set { _SourceAlbumIds = new List<System.Sooid>(value); }
    }

    string _Title;
    public string Title {
        get { return _Title; }
        set { _Title = value; }
    }

    List<LocalizedText> _LocalizedTitle = new List<LocalizedText>();
    public IList<LocalizedText> LocalizedTitle {
        get { return _LocalizedTitle; }
        set { _LocalizedTitle = new List<LocalizedText>(value); }
    }

    string _PerformedBy;
    public string PerformedBy {
        get { return _PerformedBy; }
        set { _PerformedBy = value; }
    }

    List<LocalizedText> _LocalizedAlbumArtist = new List<LocalizedText>();
    public IList<LocalizedText> LocalizedAlbumArtist {
        get { return _LocalizedAlbumArtist; }
        set { _LocalizedAlbumArtist = new List<LocalizedText>(value); }
    }

    string _LastFirstPerformedBySortKey;
    public string LastFirstPerformedBySortKey {
        get { return _LastFirstPerformedBySortKey; }
        set { _LastFirstPerformedBySortKey = value; }
    }

    System.Sooid _MainPerformerId;
    public System.Sooid MainPerformerId {
        get { return _MainPerformerId; }
        // MainPerformerId is the second required id and uses bit 2u of _setFlag0. The bit is set
        // only through this setter, which Deserialize, SetField and Clone all go through.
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
    /// The binary form stores Type as an optional integer. The named form stores it as its name and
    /// reads it back through EnumHelper.SetFieldParse.
    /// </summary>
    AlbumType? _Type = null;
    public AlbumType? Type {
        get { return _Type; }
        set { _Type = value; }
    }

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

    string _ReleaseCountry;
    public string ReleaseCountry {
        get { return _ReleaseCountry; }
        set { _ReleaseCountry = value; }
    }

    string _ReleaseCatalogNumber;
    public string ReleaseCatalogNumber {
        get { return _ReleaseCatalogNumber; }
        set { _ReleaseCatalogNumber = value; }
    }

    string _ReleaseProductCode;
    public string ReleaseProductCode {
        get { return _ReleaseProductCode; }
        set { _ReleaseProductCode = value; }
    }

    List<string> _Labels = new List<string>();
    public IList<string> Labels {
        get { return _Labels; }
        set { _Labels = new List<string>(value); }
    }

    List<string> _Genres = new List<string>();
    public IList<string> Genres {
        get { return _Genres; }
        set { _Genres = new List<string>(value); }
    }

    List<Credit> _Credits = new List<Credit>();
    public IList<Credit> Credits {
        get { return _Credits; }
        set { _Credits = new List<Credit>(value); }
    }

    List<AlbumRelationship> _Relationships = new List<AlbumRelationship>();
    public IList<AlbumRelationship> Relationships {
        get { return _Relationships; }
        set { _Relationships = new List<AlbumRelationship>(value); }
    }

    List<Image> _Images = new List<Image>();
    public IList<Image> Images {
        get { return _Images; }
        set { _Images = new List<Image>(value); }
    }

    Review _Review;
    public Review Review {
        get { return _Review; }
        set { _Review = value; }
    }

    int? _Rating = null;
    public int? Rating {
        get { return _Rating; }
        set { _Rating = value; }
    }

    /// <summary>
    /// These bool? fields have three states. Null means "not given" and is skipped by the named
    /// writer and written as absent in binary, so false is kept distinct from missing.
    /// </summary>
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

    double? _Popularity = null;
    public double? Popularity {
        get { return _Popularity; }
        set { _Popularity = value; }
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
    /// UserData is typed only as IMessage. The binary form writes it with WriteOptionalMessage,
    /// MakeObjectField cannot create one, and Clone needs it to implement ICloneable.
    /// </summary>
    IMessage _UserData;
    public IMessage UserData {
        get { return _UserData; }
        set { _UserData = value; }
    }

    public Album() 
    {
    }

    /// <summary>
    /// These values are fixed at 1 and 2 here. Both are virtual, so a derived message can report
    /// other values.
    /// </summary>
    public virtual int TypeId { get { return 1; } }
    public virtual int SchemaId { get { return 2; } }
    /// <summary>
    /// Returns the same mutable instance on every call, so a field set on it is seen by every later
    /// read of Empty.
    /// </summary>
    public static Album Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static Album Instance = new Album();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            // Every nested message, whether in a list or a single field, is asked in turn. Value
            // lists such as SourceAlbumIds, Labels and Genres hold no messages and are skipped.
            for (var e = _LocalizedTitle.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            for (var e = _LocalizedAlbumArtist.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            if (_OriginalReleaseDate != null && _OriginalReleaseDate.HasUnknownFields) return true;
            if (_ReleaseDate != null && _ReleaseDate.HasUnknownFields) return true;
            if (_RecordingStartDate != null && _RecordingStartDate.HasUnknownFields) return true;
            if (_RecordingEndDate != null && _RecordingEndDate.HasUnknownFields) return true;
            for (var e = _Credits.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            for (var e = _Relationships.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            for (var e = _Images.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            if (_Review != null && _Review.HasUnknownFields) return true;
            // UserData, typed only as IMessage, is checked through UnknownFields.In rather than
            // through a HasUnknownFields property.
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
        // AlbumId and MainPerformerId are written whether or not their flag bits are set. An album
        // never given an AlbumId is therefore written with a default Sooid.
        BinaryMessageUtils.WriteSooid(AlbumId, s);
        BinaryMessageUtils.WriteOptionalSooid(ZalsabexAlbumId, s);
        BinaryMessageUtils.WriteSooidArray(SourceAlbumIds, s);
        // Title uses WriteString, not WriteOptionalString, so unlike PerformedBy and the other
        // strings it has no absent marker in this form.
        BinaryMessageUtils.WriteString(Title, s);
        BinaryMessageUtils.WriteObjectArray(LocalizedTitle, s);
        BinaryMessageUtils.WriteOptionalString(PerformedBy, s);
        BinaryMessageUtils.WriteObjectArray(LocalizedAlbumArtist, s);
        BinaryMessageUtils.WriteOptionalString(LastFirstPerformedBySortKey, s);
        BinaryMessageUtils.WriteSooid(MainPerformerId, s);
        BinaryMessageUtils.WriteSooidArray(MainPerformerIds, s);
        BinaryMessageUtils.WriteSooidArray(AllMainPerformerIds, s);
        // The enum is written as its integer value, or as an absent optional integer when Type is
        // null.
        BinaryMessageUtils.WriteOptionalInteger(Type == null ? (int?)null : (int?)Type, s);
        BinaryMessageUtils.WriteOptionalObject(OriginalReleaseDate, s);
        BinaryMessageUtils.WriteOptionalObject(ReleaseDate, s);
        BinaryMessageUtils.WriteOptionalObject(RecordingStartDate, s);
        BinaryMessageUtils.WriteOptionalObject(RecordingEndDate, s);
        BinaryMessageUtils.WriteOptionalString(ReleaseCountry, s);
        BinaryMessageUtils.WriteOptionalString(ReleaseCatalogNumber, s);
        BinaryMessageUtils.WriteOptionalString(ReleaseProductCode, s);
        BinaryMessageUtils.WriteStringArray(Labels, s);
        BinaryMessageUtils.WriteStringArray(Genres, s);
        BinaryMessageUtils.WriteObjectArray(Credits, s);
        BinaryMessageUtils.WriteObjectArray(Relationships, s);
        BinaryMessageUtils.WriteObjectArray(Images, s);
        BinaryMessageUtils.WriteOptionalObject(Review, s);
        BinaryMessageUtils.WriteOptionalInteger(Rating, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsPick, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsLive, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsCompilation, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsBootleg, s);
        BinaryMessageUtils.WriteOptionalBoolean(ContainsExplicitContent, s);
        BinaryMessageUtils.WriteOptionalDouble(Popularity, s);
        BinaryMessageUtils.WriteOptionalLong(ContentHash, s);
        BinaryMessageUtils.WriteOptionalLong(Timestamp, s);
        // UserData is written last. Unknown fields collected by SetField are not part of this
        // binary form.
        BinaryMessageUtils.WriteOptionalMessage(UserData, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        // Each read advances pos by what it consumed, so on return pos points just past this
        // album, where the next read can start.
        AlbumId = BinaryMessageUtils.ReadSooid(r, ref pos);
        ZalsabexAlbumId = BinaryMessageUtils.ReadOptionalSooid(r, ref pos);
        // The list returned by each array read goes through the setter, which copies it into a
        // fresh List.
        SourceAlbumIds = BinaryMessageUtils.ReadSooidArray(r, ref pos);
        // Title is read as a required string, matching the WriteString call in Serialize(Stream).
        Title = BinaryMessageUtils.ReadString(r, ref pos);
        LocalizedTitle =
          BinaryMessageUtils.ReadObjectArray<LocalizedText>(
            2, 40, "Eldelin.Msg.Metadata.LocalizedText",
            r, ref pos);
        PerformedBy = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        LocalizedAlbumArtist =
          BinaryMessageUtils.ReadObjectArray<LocalizedText>(
            2, 40, "Eldelin.Msg.Metadata.LocalizedText",
            r, ref pos);
        LastFirstPerformedBySortKey = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        MainPerformerId = BinaryMessageUtils.ReadSooid(r, ref pos);
        MainPerformerIds = BinaryMessageUtils.ReadSooidArray(r, ref pos);
        AllMainPerformerIds = BinaryMessageUtils.ReadSooidArray(r, ref pos);
        // Casting an int to AlbumType does not check that the value is a defined member. An
        // unknown number is therefore kept as that number, not rejected.
        int? type = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        Type = type == null ? (AlbumType?)null : (AlbumType)type.Value;
        // The result of ReadOptionalObject is cast to DateTime, and an absent optional object
        // leaves the field null.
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
        ReleaseCountry = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        ReleaseCatalogNumber = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        ReleaseProductCode = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        Labels = BinaryMessageUtils.ReadStringArray(r, ref pos);
        Genres = BinaryMessageUtils.ReadStringArray(r, ref pos);
        Credits =
          BinaryMessageUtils.ReadObjectArray<Credit>(
            2, 4, "Eldelin.Msg.Metadata.Credit",
            r, ref pos);
        Relationships =
          BinaryMessageUtils.ReadObjectArray<AlbumRelationship>(
            2, 7, "Eldelin.Msg.Metadata.AlbumRelationship",
            r, ref pos);
        Images =
          BinaryMessageUtils.ReadObjectArray<Image>(
            2, 26, "Eldelin.Msg.Metadata.Image",
            r, ref pos);
        // Review is read as an optional object, so an album without one keeps Review null.
        Review = (Review)
          BinaryMessageUtils.ReadOptionalObject(
            2, 25, "Eldelin.Msg.Metadata.Review",
            r, ref pos);
        Rating = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        IsPick = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        IsLive = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        IsCompilation = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        IsBootleg = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        ContainsExplicitContent = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        Popularity = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        ContentHash = BinaryMessageUtils.ReadOptionalLong(r, ref pos);
        Timestamp = BinaryMessageUtils.ReadOptionalLong(r, ref pos);
        // Deserialize runs no Validate and does not reset _dynamicmessage, so unknown fields
        // already held before the call remain.
        UserData = BinaryMessageUtils.ReadOptionalMessage(r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        // Dispatch uses the first character, then exact, case-sensitive comparisons in the order
        // listed. For example, "Rating" reaches case 'R' and is compared against eight other names
        // before it matches. An empty name makes name[0] throw IndexOutOfRangeException.
        switch (name[0]) {
          case 'A': {
            if (name == "AlbumId") {
                // Goes through the property, so bit 1u is set and Validate accepts AlbumId.
                AlbumId = (System.Sooid)value;
                break;
            }
            if (name == "AllMainPerformerIds") {
                // Appends one element per call instead of replacing the list.
                _AllMainPerformerIds.Add((System.Sooid)value);
                break;
            }
            goto default;
          }
          case 'Z': {
            if (name == "ZalsabexAlbumId") {
                ZalsabexAlbumId = (System.Sooid)value;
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
                // Type is not unboxed directly. The name, typeof(AlbumType), the raw value and the
                // unknown-field store (passed by reference) go to EnumHelper.SetFieldParse, and
                // its result is cast to AlbumType.
                Type = (AlbumType)EnumHelper.SetFieldParse(name, typeof(AlbumType), value, ref _dynamicmessage);
                break;
            }
            if (name == "Timestamp") {
                // Timestamp needs a boxed long. A boxed int throws InvalidCastException at this
                // unboxing cast, and ContentHash below behaves the same.
                Timestamp = (long)value;
                break;
            }
            goto default;
          }
          case 'L': {
            if (name == "LocalizedTitle") {
                // Appends one element per call instead of replacing the list.
                _LocalizedTitle.Add((LocalizedText)value);
                break;
            }
            if (name == "LocalizedAlbumArtist") {
                // Appends one element per call instead of replacing the list.
                _LocalizedAlbumArtist.Add((LocalizedText)value);
                break;
            }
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
          case 'P': {
            if (name == "PerformedBy") {
                PerformedBy = (string)value;
                break;
            }
            if (name == "Popularity") {
                // Popularity needs a boxed double exactly; a boxed int or float throws
                // InvalidCastException.
                Popularity = (double)value;
                break;
            }
            goto default;
          }
          case 'M': {
            if (name == "MainPerformerId") {
                // Goes through the property, so bit 2u is set for Validate.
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
            if (name == "ReleaseCountry") {
                ReleaseCountry = (string)value;
                break;
            }
            if (name == "ReleaseCatalogNumber") {
                ReleaseCatalogNumber = (string)value;
                break;
            }
            if (name == "ReleaseProductCode") {
                ReleaseProductCode = (string)value;
                break;
            }
            if (name == "Relationships") {
                // Appends one element per call instead of replacing the list.
                _Relationships.Add((AlbumRelationship)value);
                break;
            }
            if (name == "Review") {
                // Review is replaced rather than appended. Single object fields are overwritten on
                // each call, while the list fields in this switch grow by one element.
                Review = (Review)value;
                break;
            }
            if (name == "Rating") {
                Rating = (int)value;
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
          case 'C': {
            if (name == "Credits") {
                // Appends one element per call instead of replacing the list.
                _Credits.Add((Credit)value);
                break;
            }
            if (name == "ContainsExplicitContent") {
                ContainsExplicitContent = (bool)value;
                break;
            }
            if (name == "ContentHash") {
                ContentHash = (long)value;
                break;
            }
            goto default;
          }
          case 'I': {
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
          case 'U': {
            if (name == "UserData") {
                // The given message is stored as the same reference, not copied.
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

    public object Clone()
    {
        var o = new Album();
        // The two required ids pass through their properties only when their bits are set, so the
        // clone's flag bits match this album's. With a bit clear, the clone keeps a default Sooid
        // and fails Validate just as this album does.
        if ((_setFlag0 & 1u) != 0u) o.AlbumId = AlbumId;
        o._ZalsabexAlbumId = _ZalsabexAlbumId;
        // Id lists hold Sooid values and are copied element by element into the clone's own lists.
        for (var e = _SourceAlbumIds.GetEnumerator(); e.MoveNext(); )
            o.SourceAlbumIds.Add(e.Current);
        o._Title = _Title;
        // Each LocalizedText is cloned. Together with the Credits, Relationships, Images, dates
        // and Review below, the copy shares no nested message with this album.
        for (var e = _LocalizedTitle.GetEnumerator(); e.MoveNext(); )
            o.LocalizedTitle.Add((LocalizedText)e.Current.Clone());
        o._PerformedBy = _PerformedBy;
        for (var e = _LocalizedAlbumArtist.GetEnumerator(); e.MoveNext(); )
            o.LocalizedAlbumArtist.Add((LocalizedText)e.Current.Clone());
        o._LastFirstPerformedBySortKey = _LastFirstPerformedBySortKey;
        if ((_setFlag0 & 2u) != 0u) o.MainPerformerId = MainPerformerId;
        for (var e = _MainPerformerIds.GetEnumerator(); e.MoveNext(); )
            o.MainPerformerIds.Add(e.Current);
        for (var e = _AllMainPerformerIds.GetEnumerator(); e.MoveNext(); )
            o.AllMainPerformerIds.Add(e.Current);
        // Type and the other nullable scalars are value types, so plain assignment gives the clone
        // an independent copy.
        o._Type = _Type;
        if (_OriginalReleaseDate != null) o._OriginalReleaseDate = (Eldelin.Msg.Common.DateTime)_OriginalReleaseDate.Clone();
        if (_ReleaseDate != null) o._ReleaseDate = (Eldelin.Msg.Common.DateTime)_ReleaseDate.Clone();
        if (_RecordingStartDate != null) o._RecordingStartDate = (Eldelin.Msg.Common.DateTime)_RecordingStartDate.Clone();
        if (_RecordingEndDate != null) o._RecordingEndDate = (Eldelin.Msg.Common.DateTime)_RecordingEndDate.Clone();
        o._ReleaseCountry = _ReleaseCountry;
        o._ReleaseCatalogNumber = _ReleaseCatalogNumber;
        o._ReleaseProductCode = _ReleaseProductCode;
        for (var e = _Labels.GetEnumerator(); e.MoveNext(); )
            o.Labels.Add(e.Current);
        for (var e = _Genres.GetEnumerator(); e.MoveNext(); )
            o.Genres.Add(e.Current);
        for (var e = _Credits.GetEnumerator(); e.MoveNext(); )
            o.Credits.Add((Credit)e.Current.Clone());
        for (var e = _Relationships.GetEnumerator(); e.MoveNext(); )
            o.Relationships.Add((AlbumRelationship)e.Current.Clone());
        for (var e = _Images.GetEnumerator(); e.MoveNext(); )
            o.Images.Add((Image)e.Current.Clone());
        if (_Review != null) o._Review = (Review)_Review.Clone();
        o._Rating = _Rating;
        o._IsPick = _IsPick;
        o._IsLive = _IsLive;
        o._IsCompilation = _IsCompilation;
        o._IsBootleg = _IsBootleg;
        o._ContainsExplicitContent = _ContainsExplicitContent;
        o._Popularity = _Popularity;
        o._ContentHash = _ContentHash;
        o._Timestamp = _Timestamp;
        // UserData is cloned through ICloneable, so a message stored there must implement it, or
        // this cast throws InvalidCastException.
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
        // AlbumId is written whether or not it was ever set. MainPerformerId below is written the
        // same way.
        writer.WriteField("AlbumId", _AlbumId);
        if (_ZalsabexAlbumId != null) writer.WriteField("ZalsabexAlbumId", (System.Sooid)_ZalsabexAlbumId);
        writer.BeginArray("SourceAlbumIds");
        for (var e = _SourceAlbumIds.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("SourceAlbumIds", e.Current);
        writer.EndArray("SourceAlbumIds");
        // Title is written even when null, unlike the optional strings, which are skipped when
        // null.
        writer.WriteField("Title", _Title);
        writer.BeginArray("LocalizedTitle");
        for (var e = _LocalizedTitle.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("LocalizedTitle", e.Current);
        writer.EndArray("LocalizedTitle");
        if (_PerformedBy != null) writer.WriteField("PerformedBy", _PerformedBy);
        writer.BeginArray("LocalizedAlbumArtist");
        for (var e = _LocalizedAlbumArtist.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("LocalizedAlbumArtist", e.Current);
        writer.EndArray("LocalizedAlbumArtist");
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
        // Type is written as its name. An undefined value such as (AlbumType)99 has the ToString
        // "99" and is written as "99". A null Type, or one whose name is Messaging_Unknown, is
        // left out.
        if (_Type != null && _Type.ToString() != "Messaging_Unknown") writer.WriteField("Type", _Type.ToString());
        if (_OriginalReleaseDate != null) writer.WriteObject("OriginalReleaseDate", _OriginalReleaseDate);
        if (_ReleaseDate != null) writer.WriteObject("ReleaseDate", _ReleaseDate);
        if (_RecordingStartDate != null) writer.WriteObject("RecordingStartDate", _RecordingStartDate);
        if (_RecordingEndDate != null) writer.WriteObject("RecordingEndDate", _RecordingEndDate);
        if (_ReleaseCountry != null) writer.WriteField("ReleaseCountry", _ReleaseCountry);
        if (_ReleaseCatalogNumber != null) writer.WriteField("ReleaseCatalogNumber", _ReleaseCatalogNumber);
        if (_ReleaseProductCode != null) writer.WriteField("ReleaseProductCode", _ReleaseProductCode);
        writer.BeginArray("Labels");
        for (var e = _Labels.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("Labels", e.Current);
        writer.EndArray("Labels");
        writer.BeginArray("Genres");
        for (var e = _Genres.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("Genres", e.Current);
        writer.EndArray("Genres");
        writer.BeginArray("Credits");
        for (var e = _Credits.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Credits", e.Current);
        writer.EndArray("Credits");
        writer.BeginArray("Relationships");
        for (var e = _Relationships.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Relationships", e.Current);
        writer.EndArray("Relationships");
        writer.BeginArray("Images");
        for (var e = _Images.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Images", e.Current);
        writer.EndArray("Images");
        if (_Review != null) writer.WriteObject("Review", _Review);
        if (_Rating != null) writer.WriteField("Rating", (int)_Rating);
        if (_IsPick != null) writer.WriteField("IsPick", (bool)_IsPick);
        if (_IsLive != null) writer.WriteField("IsLive", (bool)_IsLive);
        if (_IsCompilation != null) writer.WriteField("IsCompilation", (bool)_IsCompilation);
        if (_IsBootleg != null) writer.WriteField("IsBootleg", (bool)_IsBootleg);
        if (_ContainsExplicitContent != null) writer.WriteField("ContainsExplicitContent", (bool)_ContainsExplicitContent);
        if (_Popularity != null) writer.WriteField("Popularity", (double)_Popularity);
        if (_ContentHash != null) writer.WriteField("ContentHash", (long)_ContentHash);
        if (_Timestamp != null) writer.WriteField("Timestamp", (long)_Timestamp);
        // UserData goes through WriteMessage rather than WriteObject.
        if (_UserData != null) writer.WriteMessage("UserData", _UserData);
        // Unknown fields are written after every known field.
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          // For list fields, each call appends a new empty element and returns it. A reader that
          // fills elements one at a time therefore builds the list in arrival order.
          case "LocalizedTitle": {
            var tmp = new LocalizedText();
            _LocalizedTitle.Add(tmp);
            return tmp;
          }
          case "LocalizedAlbumArtist": {
            var tmp = new LocalizedText();
            _LocalizedAlbumArtist.Add(tmp);
            return tmp;
          }
          case "OriginalReleaseDate": {
            // For single object fields such as the dates, a new instance replaces whatever was
            // held and is returned already attached.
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
          case "Credits": {
            var tmp = new Credit();
            _Credits.Add(tmp);
            return tmp;
          }
          case "Relationships": {
            var tmp = new AlbumRelationship();
            _Relationships.Add(tmp);
            return tmp;
          }
          case "Images": {
            var tmp = new Image();
            _Images.Add(tmp);
            return tmp;
          }
          // Review is replaced the same way, so a second Review in the input discards the first.
          case "Review": {
            _Review = new Review();
            return _Review;
          }
          // UserData is typed only as IMessage, so no concrete instance can be made here.
          case "UserData": return null;
          // Names with no case here, including misspelled ones, are created inside the
          // unknown-field store.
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
        // Checks run in this order: AlbumId, Title, the LocalizedTitle and LocalizedAlbumArtist
        // elements, MainPerformerId, then the dates, Credits, Relationships, Images and Review. A
        // bad LocalizedTitle element is therefore reported before a missing MainPerformerId.
        if ((_setFlag0 & 1u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/AlbumId is missing", prefix));
        // Title is required even though it is a reference type. Here null is the missing marker,
        // not a flag bit.
        if (_Title == null)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/Title is missing", prefix));
        {
            var index = 0;
            for (var e = _LocalizedTitle.GetEnumerator(); e.MoveNext(); ) {
                // The path is built from the prefix, then the index, then the field name. With
                // prefix "Album", the second element is reported as "Album[1]/LocalizedTitle".
                e.Current.Validate(prefix + "[" + index + "]" + "/LocalizedTitle");
                ++index;
            }
        }
        {
            var index = 0;
            for (var e = _LocalizedAlbumArtist.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/LocalizedAlbumArtist");
                ++index;
            }
        }
        if ((_setFlag0 & 2u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/MainPerformerId is missing", prefix));
        // Optional nested dates are validated only when present, each with its own name appended
        // to the path.
        if (_OriginalReleaseDate != null) _OriginalReleaseDate.Validate(prefix + "/OriginalReleaseDate");
        if (_ReleaseDate != null) _ReleaseDate.Validate(prefix + "/ReleaseDate");
        if (_RecordingStartDate != null) _RecordingStartDate.Validate(prefix + "/RecordingStartDate");
        if (_RecordingEndDate != null) _RecordingEndDate.Validate(prefix + "/RecordingEndDate");
        {
            var index = 0;
            for (var e = _Credits.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/Credits");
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
        {
            var index = 0;
            for (var e = _Images.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/Images");
                ++index;
            }
        }
        // Review is validated only when present. UserData and the value lists are not validated
        // here.
        if (_Review != null) _Review.Validate(prefix + "/Review");
    }

    public void Clear()
    {
        // Clear resets the two required ids to a default Sooid but leaves _setFlag0 as it is. Ids
        // assigned before Clear therefore still pass Validate, and _dynamicmessage is not cleared
        // either.
        _AlbumId = new System.Sooid();
        _ZalsabexAlbumId = null;
        // Lists are emptied in place, so references obtained earlier from the getters also see
        // them empty.
        _SourceAlbumIds.Clear();
        _Title = null;
        _LocalizedTitle.Clear();
        _PerformedBy = null;
        _LocalizedAlbumArtist.Clear();
        _LastFirstPerformedBySortKey = null;
        _MainPerformerId = new System.Sooid();
        _MainPerformerIds.Clear();
        _AllMainPerformerIds.Clear();
        _Type = null;
        _OriginalReleaseDate = null;
        _ReleaseDate = null;
        _RecordingStartDate = null;
        _RecordingEndDate = null;
        _ReleaseCountry = null;
        _ReleaseCatalogNumber = null;
        _ReleaseProductCode = null;
        _Labels.Clear();
        _Genres.Clear();
        _Credits.Clear();
        _Relationships.Clear();
        _Images.Clear();
        _Review = null;
        _Rating = null;
        _IsPick = null;
        _IsLive = null;
        _IsCompilation = null;
        _IsBootleg = null;
        _ContainsExplicitContent = null;
        _Popularity = null;
        _ContentHash = null;
        _Timestamp = null;
        // UserData is dropped by reference here; the message it pointed to is not changed.
        _UserData = null;
    }

}
}
