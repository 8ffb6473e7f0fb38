/*
 * Carries an album's tag-derived metadata as a Messaging message. Scalar fields are null until
 * set, four fields are lists, and the two dates are nested messages. A reader calls SetField once
 * per value, and once per list element, and calls MakeObjectField to create a date that it then
 * fills. Names this type does not recognise go to a DynamicMessage that Serialize replays last, so
 * they survive a round trip. Validate only descends into the dates, Clone copies every list and
 * date so the copy shares no mutable state, and Clear empties the lists in place.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace MusicDb
{
/// <summary>
/// What the tags of an album's local files say about the album, as clumping chose it. The
/// IsTitleReal and IsPerformedByReal flags tell a value read from the tags from one made up.
/// </summary>
public class LocalAlbumMetadata : IMessage, ICloneable, IReportsUnknownFields
{
    /// <summary>
    /// Holds fields whose names this type does not know; stays null until the first such name
    /// arrives through SetField or MakeObjectField.
    /// </summary>
    DynamicMessage _dynamicmessage;

    string _Title;
    public string Title {
        get { return _Title; }
        set { _Title = value; }
    }

    bool? _IsTitleReal = null;
    public bool? IsTitleReal {
        get { return _IsTitleReal; }
        set { _IsTitleReal = value; }
    }

    /// <summary>
    /// List fields start empty, never null. Their getters hand out the live list, while their
    /// setters copy the given sequence, so later changes to the caller's collection do not show
    /// here. Passing null to a list setter throws.
    /// </summary>
    List<System.Sooid> _MainPerformerIds = new List<System.Sooid>();
    public IList<System.Sooid> MainPerformerIds {
        get { return _MainPerformerIds; }
        set { _MainPerformerIds = new List<System.Sooid>(value); }
    }

    string _PerformedBy;
    public string PerformedBy {
        get { return _PerformedBy; }
        set { _PerformedBy = value; }
    }

    bool? _IsPerformedByReal = null;
    public bool? IsPerformedByReal {
        get { return _IsPerformedByReal; }
        set { _IsPerformedByReal = value; }
    }

    Eldelin.Msg.Common.DateTime _Date;
    public Eldelin.Msg.Common.DateTime Date {
        get { return _Date; }
        set { _Date = value; }
    }

    Eldelin.Msg.Common.DateTime _OriginalReleaseDate;
    public Eldelin.Msg.Common.DateTime OriginalReleaseDate {
        get { return _OriginalReleaseDate; }
        set { _OriginalReleaseDate = value; }
    }

    string _ProductCode;
    public string ProductCode {
        get { return _ProductCode; }
        set { _ProductCode = value; }
    }

    List<string> _Labels = new List<string>();
    public IList<string> Labels {
        get { return _Labels; }
        set { _Labels = new List<string>(value); }
    }

    string _Country;
    public string Country {
        get { return _Country; }
        set { _Country = value; }
    }

    string _CatalogNumber;
    public string CatalogNumber {
        get { return _CatalogNumber; }
        set { _CatalogNumber = value; }
    }

    List<string> _Genres = new List<string>();
    public IList<string> Genres {
        get { return _Genres; }
        set { _Genres = new List<string>(value); }
    }

    bool? _IsPrimaryVersion = null;
    public bool? IsPrimaryVersion {
        get { return _IsPrimaryVersion; }
        set { _IsPrimaryVersion = value; }
    }

    System.Sooid? _ServiceId = null;
    public System.Sooid? ServiceId {
        get { return _ServiceId; }
        set { _ServiceId = value; }
    }

    bool? _IsBootleg = null;
    public bool? IsBootleg {
        get { return _IsBootleg; }
        set { _IsBootleg = value; }
    }

    List<string> _UserTags = new List<string>();
    public IList<string> UserTags {
        get { return _UserTags; }
        set { _UserTags = new List<string>(value); }
    }

    public LocalAlbumMetadata() 
    {
    }

    /// <summary>
    /// Every call returns the same instance, so a change made through Empty is seen by every other
    /// caller of Empty.
    /// </summary>
    public static LocalAlbumMetadata Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static LocalAlbumMetadata Instance = new LocalAlbumMetadata();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    /// <summary>
    /// Also reports unknown fields found inside either nested date, not just this object's own
    /// store.
    /// </summary>
    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            if (_Date != null && _Date.HasUnknownFields) return true;
            if (_OriginalReleaseDate != null && _OriginalReleaseDate.HasUnknownFields) return true;
            return false;
        }
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        // Matches on the first letter, then the whole name, and any unmatched full name jumps to
        // default. An empty name throws before any field is touched, and a null value for a bool?
        // or ServiceId field throws when unboxed.
        switch (name[0]) {
          case 'T': {
            if (name == "Title") {
                Title = (string)value;
                break;
            }
            goto default;
          }
          case 'I': {
            if (name == "IsTitleReal") {
                IsTitleReal = (bool)value;
                break;
            }
            if (name == "IsPerformedByReal") {
                IsPerformedByReal = (bool)value;
                break;
            }
            if (name == "IsPrimaryVersion") {
                IsPrimaryVersion = (bool)value;
                break;
            }
            if (name == "IsBootleg") {
                IsBootleg = (bool)value;
                break;
            }
            goto default;
          }
          case 'M': {
            if (name == "MainPerformerIds") {
                // Appends one element per call instead of replacing the list.
                _MainPerformerIds.Add((System.Sooid)value);
                break;
            }
            goto default;
          }
          case 'P': {
            if (name == "PerformedBy") {
                PerformedBy = (string)value;
                break;
            }
            if (name == "ProductCode") {
                ProductCode = (string)value;
                break;
            }
            goto default;
          }
          case 'D': {
            // The date object is stored as given, not cloned, so the caller and this message hold
            // the same object.
            if (name == "Date") {
                Date = (Eldelin.Msg.Common.DateTime)value;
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
          case 'L': {
            if (name == "Labels") {
                // Appends one element per call instead of replacing the list.
                _Labels.Add((string)value);
                break;
            }
            goto default;
          }
          case 'C': {
            if (name == "Country") {
                Country = (string)value;
                break;
            }
            if (name == "CatalogNumber") {
                CatalogNumber = (string)value;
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
          case 'S': {
            if (name == "ServiceId") {
                ServiceId = (System.Sooid)value;
                break;
            }
            goto default;
          }
          case 'U': {
            if (name == "UserTags") {
                // Appends one element per call instead of replacing the list.
                _UserTags.Add((string)value);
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
        var o = new LocalAlbumMetadata();
        o._Title = _Title;
        o._IsTitleReal = _IsTitleReal;
        // Adds through the new object's public getters, which return its own fresh lists, so the
        // copy never aliases this object's lists. Ids are copied by value and strings are shared
        // as immutable.
        for (var e = _MainPerformerIds.GetEnumerator(); e.MoveNext(); )
            o.MainPerformerIds.Add(e.Current);
        o._PerformedBy = _PerformedBy;
        o._IsPerformedByReal = _IsPerformedByReal;
        // Dates are cloned, so editing one object's date leaves the other's alone; a null date
        // stays null in the copy.
        if (_Date != null) o._Date = (Eldelin.Msg.Common.DateTime)_Date.Clone();
        if (_OriginalReleaseDate != null) o._OriginalReleaseDate = (Eldelin.Msg.Common.DateTime)_OriginalReleaseDate.Clone();
        o._ProductCode = _ProductCode;
        for (var e = _Labels.GetEnumerator(); e.MoveNext(); )
            o.Labels.Add(e.Current);
        o._Country = _Country;
        o._CatalogNumber = _CatalogNumber;
        for (var e = _Genres.GetEnumerator(); e.MoveNext(); )
            o.Genres.Add(e.Current);
        o._IsPrimaryVersion = _IsPrimaryVersion;
        o._ServiceId = _ServiceId;
        o._IsBootleg = _IsBootleg;
        for (var e = _UserTags.GetEnumerator(); e.MoveNext(); )
            o.UserTags.Add(e.Current);
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        // Fields go out in declaration order. For example, Labels holding "A" and "B" writes
        // BeginArray, then two Labels fields, then EndArray; an empty list writes only the begin
        // and end.
        if (_Title != null) writer.WriteField("Title", _Title);
        if (_IsTitleReal != null) writer.WriteField("IsTitleReal", (bool)_IsTitleReal);
        writer.BeginArray("MainPerformerIds");
        for (var e = _MainPerformerIds.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("MainPerformerIds", e.Current);
        writer.EndArray("MainPerformerIds");
        if (_PerformedBy != null) writer.WriteField("PerformedBy", _PerformedBy);
        if (_IsPerformedByReal != null) writer.WriteField("IsPerformedByReal", (bool)_IsPerformedByReal);
        if (_Date != null) writer.WriteObject("Date", _Date);
        if (_OriginalReleaseDate != null) writer.WriteObject("OriginalReleaseDate", _OriginalReleaseDate);
        if (_ProductCode != null) writer.WriteField("ProductCode", _ProductCode);
        writer.BeginArray("Labels");
        for (var e = _Labels.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("Labels", e.Current);
        writer.EndArray("Labels");
        if (_Country != null) writer.WriteField("Country", _Country);
        if (_CatalogNumber != null) writer.WriteField("CatalogNumber", _CatalogNumber);
        writer.BeginArray("Genres");
        for (var e = _Genres.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("Genres", e.Current);
        writer.EndArray("Genres");
        if (_IsPrimaryVersion != null) writer.WriteField("IsPrimaryVersion", (bool)_IsPrimaryVersion);
        if (_ServiceId != null) writer.WriteField("ServiceId", (System.Sooid)_ServiceId);
        if (_IsBootleg != null) writer.WriteField("IsBootleg", (bool)_IsBootleg);
        writer.BeginArray("UserTags");
        for (var e = _UserTags.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("UserTags", e.Current);
        writer.EndArray("UserTags");
        // Unknown fields come last, after every known field.
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        // Each call replaces any date already held with a fresh empty one and returns it for the
        // reader to fill. A second "Date" object therefore discards the first.
        switch (name) {
          case "Date": {
            _Date = new Eldelin.Msg.Common.DateTime();
            return _Date;
          }
          case "OriginalReleaseDate": {
            _OriginalReleaseDate = new Eldelin.Msg.Common.DateTime();
            return _OriginalReleaseDate;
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
        // Extends the path used in nested error messages; for example, prefix "/Album" gives
        // "/Album/Date". Dates left null are skipped.
        if (_Date != null) _Date.Validate(prefix + "/Date");
        if (_OriginalReleaseDate != null) _OriginalReleaseDate.Validate(prefix + "/OriginalReleaseDate");
    }

    public void Clear()
    {
        // Known fields return to the state of a new object; the unknown-field store is kept.
        _Title = null;
        _IsTitleReal = null;
        // Lists are emptied in place rather than replaced, so a list obtained earlier from a
        // getter also becomes empty.
        _MainPerformerIds.Clear();
        _PerformedBy = null;
        _IsPerformedByReal = null;
        _Date = null;
        _OriginalReleaseDate = null;
        _ProductCode = null;
        _Labels.Clear();
        _Country = null;
        _CatalogNumber = null;
        _Genres.Clear();
        _IsPrimaryVersion = null;
        _ServiceId = null;
        _IsBootleg = null;
        _UserTags.Clear();
    }

}
}
