/*
 * Holds the tags of one file as a message that a generic reader and writer drive by field name. A
 * reader calls SetField for each named value and MakeObjectField for the nested ReleaseDate; any
 * name this class does not know goes into a DynamicMessage, so it still comes out of Serialize and
 * Clone. Validate then checks that IsMusic was assigned and hands the nested ReleaseDate its own
 * check. Serialize writes the known fields in declaration order and the unknown ones after them.
 * Clone copies every field, with deep copies of ReleaseDate, the Toc list and the unknown-field
 * store.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Identifier
{
/// <summary>
/// The tags of one file as the identifier receives them.
/// </summary>
public class Tags : IMessage, ICloneable, IReportsUnknownFields
{
    /// <summary>
    /// Stays null until SetField or MakeObjectField meets a name with no matching field. Once it
    /// exists, HasUnknownFields reports true and Serialize appends its contents after the known
    /// fields.
    /// </summary>
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    string _AlbumArtist;
    public string AlbumArtist {
        get { return _AlbumArtist; }
        set { _AlbumArtist = value; }
    }

    /// <summary>
    /// The nullable type lets "never given" differ from zero. Serialize skips a null TrackNumber
    /// but writes an explicit 0, and the other int? fields below follow the same rule.
    /// </summary>
    int? _TrackNumber = null;
    public int? TrackNumber {
        get { return _TrackNumber; }
        set { _TrackNumber = value; }
    }

    string _OriginalPath;
    public string OriginalPath {
        get { return _OriginalPath; }
        set { _OriginalPath = value; }
    }

    int? _LengthMs = null;
    public int? LengthMs {
        get { return _LengthMs; }
        set { _LengthMs = value; }
    }

    int? _Length = null;
    public int? Length {
        get { return _Length; }
        set { _Length = value; }
    }

    int? _CdSectorLength = null;
    public int? CdSectorLength {
        get { return _CdSectorLength; }
        set { _CdSectorLength = value; }
    }

    string _Album;
    public string Album {
        get { return _Album; }
        set { _Album = value; }
    }

    string _Artist;
    public string Artist {
        get { return _Artist; }
        set { _Artist = value; }
    }

    string _Title;
    public string Title {
        get { return _Title; }
        set { _Title = value; }
    }

    int? _MediaNumber = null;
    public int? MediaNumber {
        get { return _MediaNumber; }
        set { _MediaNumber = value; }
    }

    string _AlbumUid;
    public string AlbumUid {
        get { return _AlbumUid; }
        set { _AlbumUid = value; }
    }

    /// <summary>
    /// This is a plain bool with a flag bit instead of a null state. The setter sets bit 1u of
    /// _setFlag0, so an explicit IsMusic = false counts as set for Validate, while the false left
    /// by construction does not.
    /// </summary>
    bool _IsMusic;
    public bool IsMusic {
        get { return _IsMusic; }
        set { _IsMusic = value; _setFlag0 |= 1u; }
    }

    List<int> _Toc = new List<int>();
    public IList<int> Toc {
        get { return _Toc; }
        // The setter copies the given sequence into a new list, so later changes to the caller's
        // list do not reach this one. Passing null throws ArgumentNullException from the List
        // constructor. The getter returns the live list, so callers can add to it directly.
        set { _Toc = new List<int>(value); }
    }

    int? _TocIndex = null;
    public int? TocIndex {
        get { return _TocIndex; }
        set { _TocIndex = value; }
    }

    System.Sooid? _TrackId = null;
    public System.Sooid? TrackId {
        get { return _TrackId; }
        set { _TrackId = value; }
    }

    Eldelin.Msg.Common.DateTime _ReleaseDate;
    public Eldelin.Msg.Common.DateTime ReleaseDate {
        get { return _ReleaseDate; }
        set { _ReleaseDate = value; }
    }

    string _ProductCode;
    public string ProductCode {
        get { return _ProductCode; }
        set { _ProductCode = value; }
    }

    string _Label;
    public string Label {
        get { return _Label; }
        set { _Label = value; }
    }

    string _CatalogNumber;
    public string CatalogNumber {
        get { return _CatalogNumber; }
        set { _CatalogNumber = value; }
    }

    public Tags() 
    {
    }

    /// <summary>
    /// Returns the same instance on every call, created once by the nested Singleton class. That
    /// instance is an ordinary mutable Tags, so a field set on it is seen by every later read of
    /// Empty.
    /// </summary>
    public static Tags Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static Tags Instance = new Tags();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            // ReleaseDate is the one nested message here, so its own unknown fields count as well.
            // A null ReleaseDate contributes none.
            if (_ReleaseDate != null && _ReleaseDate.HasUnknownFields) return true;
            return false;
        }
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        // Dispatch uses the first character, then exact, case-sensitive comparisons within that
        // group. For example, "Label" reaches case 'L', fails "LengthMs" and "Length", and then
        // matches. An empty name has no first character, so name[0] throws
        // IndexOutOfRangeException.
        switch (name[0]) {
          case 'A': {
            if (name == "AlbumArtist") {
                AlbumArtist = (string)value;
                break;
            }
            if (name == "Album") {
                Album = (string)value;
                break;
            }
            if (name == "Artist") {
                Artist = (string)value;
                break;
            }
            if (name == "AlbumUid") {
                AlbumUid = (string)value;
                break;
            }
            goto default;
          }
          case 'T': {
            if (name == "TrackNumber") {
                // The unboxing cast needs a boxed int exactly. A boxed long or a string throws
                // InvalidCastException here and is not stored as an unknown field; the other int
                // fields behave the same.
                TrackNumber = (int)value;
                break;
            }
            if (name == "Title") {
                Title = (string)value;
                break;
            }
            if (name == "Toc") {
                // Appends one element per call instead of replacing the list.
                _Toc.Add((int)value);
                break;
            }
            if (name == "TocIndex") {
                TocIndex = (int)value;
                break;
            }
            if (name == "TrackId") {
                TrackId = (System.Sooid)value;
                break;
            }
            goto default;
          }
          case 'O': {
            if (name == "OriginalPath") {
                OriginalPath = (string)value;
                break;
            }
            goto default;
          }
          case 'L': {
            if (name == "LengthMs") {
                LengthMs = (int)value;
                break;
            }
            if (name == "Length") {
                Length = (int)value;
                break;
            }
            if (name == "Label") {
                Label = (string)value;
                break;
            }
            goto default;
          }
          case 'C': {
            if (name == "CdSectorLength") {
                CdSectorLength = (int)value;
                break;
            }
            if (name == "CatalogNumber") {
                CatalogNumber = (string)value;
                break;
            }
            goto default;
          }
          case 'M': {
            if (name == "MediaNumber") {
                MediaNumber = (int)value;
                break;
            }
            goto default;
          }
          case 'I': {
            if (name == "IsMusic") {
                // Goes through the property, so bit 1u is set and Validate accepts the field.
                IsMusic = (bool)value;
                break;
            }
            goto default;
          }
          case 'R': {
            if (name == "ReleaseDate") {
                ReleaseDate = (Eldelin.Msg.Common.DateTime)value;
                break;
            }
            goto default;
          }
          case 'P': {
            if (name == "ProductCode") {
                ProductCode = (string)value;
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
        var o = new Tags();
        o._AlbumArtist = _AlbumArtist;
        o._TrackNumber = _TrackNumber;
        o._OriginalPath = _OriginalPath;
        o._LengthMs = _LengthMs;
        o._Length = _Length;
        o._CdSectorLength = _CdSectorLength;
        o._Album = _Album;
        o._Artist = _Artist;
        o._Title = _Title;
        o._MediaNumber = _MediaNumber;
        o._AlbumUid = _AlbumUid;
        // IsMusic is copied through the property only when its flag is set, so the clone's bit
        // matches this object's. The other scalars have no flag and go straight into backing
        // fields.
        if ((_setFlag0 & 1u) != 0u) o.IsMusic = IsMusic;
        // The elements are added to the clone's own list, so the two objects never share a Toc
        // list.
        for (var e = _Toc.GetEnumerator(); e.MoveNext(); )
            o.Toc.Add(e.Current);
        o._TocIndex = _TocIndex;
        o._TrackId = _TrackId;
        // ReleaseDate is cloned rather than shared, so changing the copy's date leaves this one
        // unchanged.
        if (_ReleaseDate != null) o._ReleaseDate = (Eldelin.Msg.Common.DateTime)_ReleaseDate.Clone();
        o._ProductCode = _ProductCode;
        o._Label = _Label;
        o._CatalogNumber = _CatalogNumber;
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        if (_AlbumArtist != null) writer.WriteField("AlbumArtist", _AlbumArtist);
        if (_TrackNumber != null) writer.WriteField("TrackNumber", (int)_TrackNumber);
        if (_OriginalPath != null) writer.WriteField("OriginalPath", _OriginalPath);
        if (_LengthMs != null) writer.WriteField("LengthMs", (int)_LengthMs);
        if (_Length != null) writer.WriteField("Length", (int)_Length);
        if (_CdSectorLength != null) writer.WriteField("CdSectorLength", (int)_CdSectorLength);
        if (_Album != null) writer.WriteField("Album", _Album);
        if (_Artist != null) writer.WriteField("Artist", _Artist);
        if (_Title != null) writer.WriteField("Title", _Title);
        if (_MediaNumber != null) writer.WriteField("MediaNumber", (int)_MediaNumber);
        if (_AlbumUid != null) writer.WriteField("AlbumUid", _AlbumUid);
        // IsMusic has no null state, so it is written every time, as false when it was never
        // assigned.
        writer.WriteField("IsMusic", _IsMusic);
        writer.BeginArray("Toc");
        for (var e = _Toc.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("Toc", e.Current);
        writer.EndArray("Toc");
        if (_TocIndex != null) writer.WriteField("TocIndex", (int)_TocIndex);
        if (_TrackId != null) writer.WriteField("TrackId", (System.Sooid)_TrackId);
        if (_ReleaseDate != null) writer.WriteObject("ReleaseDate", _ReleaseDate);
        if (_ProductCode != null) writer.WriteField("ProductCode", _ProductCode);
        if (_Label != null) writer.WriteField("Label", _Label);
        if (_CatalogNumber != null) writer.WriteField("CatalogNumber", _CatalogNumber);
        // Unknown fields come after every known field.
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          // A new DateTime replaces any ReleaseDate already held and is returned already attached,
          // so the caller fills it in place.
          case "ReleaseDate": {
            _ReleaseDate = new Eldelin.Msg.Common.DateTime();
            return _ReleaseDate;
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
        // For example, Validate("Tags") on an object whose IsMusic was never assigned throws
        // FormatException with "Non-nullable field Tags/IsMusic is missing".
        if ((_setFlag0 & 1u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/IsMusic is missing", prefix));
        // ReleaseDate is checked only when present, with the path extended, for example
        // "Tags/ReleaseDate".
        if (_ReleaseDate != null) _ReleaseDate.Validate(prefix + "/ReleaseDate");
    }

    public void Clear()
    {
        // Clear resets the values but leaves _setFlag0 and _dynamicmessage as they are. An IsMusic
        // assigned before Clear therefore still passes Validate, and earlier unknown fields are
        // still serialized.
        _AlbumArtist = null;
        _TrackNumber = null;
        _OriginalPath = null;
        _LengthMs = null;
        _Length = null;
        _CdSectorLength = null;
        _Album = null;
        _Artist = null;
        _Title = null;
        _MediaNumber = null;
        _AlbumUid = null;
        _IsMusic = false;
        // The list is emptied in place, so a reference obtained earlier from Toc also sees it
        // empty.
        _Toc.Clear();
        _TocIndex = null;
        _TrackId = null;
        _ReleaseDate = null;
        _ProductCode = null;
        _Label = null;
        _CatalogNumber = null;
    }

}
}
