/*
 * Describes one matching album edition: the album id, the matching track ids, an optional
 * confidence and optional release details. AlbumId is a value type with no null state, so a bit in
 * _setFlag0 records whether it was ever assigned; the setter, Clone and Validate all rely on that
 * bit. Reading goes through SetField for values and MakeObjectField for the nested ReleaseDate.
 * Serialize writes the fields in declaration order and leaves out optional ones that are not set.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// One edition of an album that matches the files, with the tracks the files match.
/// </summary>
public class MatchingEdition : IMessage, ICloneable, IReportsUnknownFields
{
    /// <summary>
    /// Created on the first field name that matches nothing. SetField also passes it by ref to
    /// EnumHelper.SetFieldParse, which can therefore assign it.
    /// </summary>
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    /// <summary>
    /// Has no null state, so an unset AlbumId holds the default value; only bit 1 of _setFlag0
    /// tells set from unset.
    /// </summary>
    System.Sooid _AlbumId;
    public System.Sooid AlbumId {
        get { return _AlbumId; }
        set { _AlbumId = value; _setFlag0 |= 1u; }
    }

    /// <summary>
    /// Like the other list properties, the setter copies into a new list and the getter returns the
    /// live one.
    /// </summary>
    List<System.Sooid> _TrackIds = new List<System.Sooid>();
    public IList<System.Sooid> TrackIds {
        get { return _TrackIds; }
        set { _TrackIds = new List<System.Sooid>(value); }
    }

    /// <summary>
    /// Null means absent, and Serialize leaves it out in that case.
    /// </summary>
    double? _Confidence = null;
    public double? Confidence {
        get { return _Confidence; }
        set { _Confidence = value; }
    }

    Eldelin.Msg.Common.DateTime _ReleaseDate;
    public Eldelin.Msg.Common.DateTime ReleaseDate {
        get { return _ReleaseDate; }
        set { _ReleaseDate = value; }
    }

    string _ReleaseTitle;
    public string ReleaseTitle {
        get { return _ReleaseTitle; }
        set { _ReleaseTitle = value; }
    }

    List<string> _ReleaseLabels = new List<string>();
    public IList<string> ReleaseLabels {
        get { return _ReleaseLabels; }
        set { _ReleaseLabels = new List<string>(value); }
    }

    /// <summary>
    /// A nullable enum. Null and the value named Messaging_Unknown are both left out by Serialize.
    /// </summary>
    ReleaseMediaFormat? _ReleaseMediaFormat = null;
    public ReleaseMediaFormat? ReleaseMediaFormat {
        get { return _ReleaseMediaFormat; }
        set { _ReleaseMediaFormat = value; }
    }

    public MatchingEdition() 
    {
    }

    public static MatchingEdition Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static MatchingEdition Instance = new MatchingEdition();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    /// <summary>
    /// Only ReleaseDate is a nested message here; the other fields hold plain values and cannot
    /// carry unknown fields.
    /// </summary>
    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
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
        switch (name[0]) {
          case 'A': {
            if (name == "AlbumId") {
                AlbumId = (System.Sooid)value;
                break;
            }
            goto default;
          }
          case 'T': {
            if (name == "TrackIds") {
                // Appends one element per call instead of replacing the list.
                _TrackIds.Add((System.Sooid)value);
                break;
            }
            goto default;
          }
          case 'C': {
            if (name == "Confidence") {
                // The unboxing cast needs a boxed double exactly; a boxed int, for example, throws
                // InvalidCastException.
                Confidence = (double)value;
                break;
            }
            goto default;
          }
          case 'R': {
            if (name == "ReleaseDate") {
                ReleaseDate = (Eldelin.Msg.Common.DateTime)value;
                break;
            }
            if (name == "ReleaseTitle") {
                ReleaseTitle = (string)value;
                break;
            }
            if (name == "ReleaseLabels") {
                // Appends one element per call instead of replacing the list.
                _ReleaseLabels.Add((string)value);
                break;
            }
            if (name == "ReleaseMediaFormat") {
                // The helper gets the field name, the enum type and the raw value, and gets
                // _dynamicmessage by ref so it can assign it. Its result is cast to the enum.
                ReleaseMediaFormat = (ReleaseMediaFormat)EnumHelper.SetFieldParse(name, typeof(ReleaseMediaFormat), value, ref _dynamicmessage);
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
        var o = new MatchingEdition();
        // Copies AlbumId through the setter only when it was set, so the clone's flag bit matches
        // this one and Validate gives the same result on both.
        if ((_setFlag0 & 1u) != 0u) o.AlbumId = AlbumId;
        for (var e = _TrackIds.GetEnumerator(); e.MoveNext(); )
            o.TrackIds.Add(e.Current);
        o._Confidence = _Confidence;
        // ReleaseDate is the only nested message, so it is the only field cloned. Strings are
        // immutable and the nullable values are copied by assignment, so the copy and the original
        // cannot affect each other.
        if (_ReleaseDate != null) o._ReleaseDate = (Eldelin.Msg.Common.DateTime)_ReleaseDate.Clone();
        o._ReleaseTitle = _ReleaseTitle;
        for (var e = _ReleaseLabels.GetEnumerator(); e.MoveNext(); )
            o.ReleaseLabels.Add(e.Current);
        o._ReleaseMediaFormat = _ReleaseMediaFormat;
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        // Written without a check, so an unset id goes out as its default value; Validate is what
        // catches that case.
        writer.WriteField("AlbumId", _AlbumId);
        writer.BeginArray("TrackIds");
        for (var e = _TrackIds.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("TrackIds", e.Current);
        writer.EndArray("TrackIds");
        if (_Confidence != null) writer.WriteField("Confidence", (double)_Confidence);
        if (_ReleaseDate != null) writer.WriteObject("ReleaseDate", _ReleaseDate);
        if (_ReleaseTitle != null) writer.WriteField("ReleaseTitle", _ReleaseTitle);
        writer.BeginArray("ReleaseLabels");
        for (var e = _ReleaseLabels.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("ReleaseLabels", e.Current);
        writer.EndArray("ReleaseLabels");
        // The enum goes out as its name string rather than its number. Both null and the value
        // whose name is Messaging_Unknown are skipped.
        if (_ReleaseMediaFormat != null && _ReleaseMediaFormat.ToString() != "Messaging_Unknown") writer.WriteField("ReleaseMediaFormat", _ReleaseMediaFormat.ToString());
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          // Replaces any existing ReleaseDate with a new empty one and returns it for the reader
          // to fill in place.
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
        // Tests the flag bit, not the value, so an id explicitly set to the default value still
        // passes.
        if ((_setFlag0 & 1u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/AlbumId is missing", prefix));
        if (_ReleaseDate != null) _ReleaseDate.Validate(prefix + "/ReleaseDate");
    }

    public void Clear()
    {
        _AlbumId = new System.Sooid();
        _TrackIds.Clear();
        _Confidence = null;
        _ReleaseDate = null;
        _ReleaseTitle = null;
        _ReleaseLabels.Clear();
        _ReleaseMediaFormat = null;
    }

}
}
