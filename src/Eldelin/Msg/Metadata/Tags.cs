/*
 * Holds the tags read from one local file: its path, album, album artist, artist, title, media and
 * track numbers, length in milliseconds and two more track id strings, none of them required.
 * Values come in by name through SetField or directly through the properties. They go out through
 * Serialize(IMessageWriter), which writes only the fields that hold a value and then anything kept
 * in the dynamic message. Names this type does not know are stored in a DynamicMessage created on
 * first use, not dropped. Tags has no TypeId or stream Serialize, so the named-field writer is its
 * only output.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// What a local file's tags say, sent to the metadata service to identify the file.
/// </summary>
public class Tags : IMessage, ICloneable, IReportsUnknownFields
{
    /// <summary>
    /// Stays null until SetField or MakeObjectField meets a name outside the switch. Its existence
    /// alone is what HasUnknownFields reports. Clone copies it, while Clear leaves it in place.
    /// </summary>
    DynamicMessage _dynamicmessage;

    string _OriginalPath;
    public string OriginalPath {
        get { return _OriginalPath; }
        set { _OriginalPath = value; }
    }

    string _Album;
    public string Album {
        get { return _Album; }
        set { _Album = value; }
    }

    string _AlbumArtist;
    public string AlbumArtist {
        get { return _AlbumArtist; }
        set { _AlbumArtist = value; }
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

    /// <summary>
    /// Nullable, so an absent number differs from zero. Serialize skips it while it is null.
    /// SetField can set it but never clear it, because unboxing a null value to int throws
    /// NullReferenceException.
    /// </summary>
    int? _MediaNumber = null;
    public int? MediaNumber {
        get { return _MediaNumber; }
        set { _MediaNumber = value; }
    }

    int? _TrackNumber = null;
    public int? TrackNumber {
        get { return _TrackNumber; }
        set { _TrackNumber = value; }
    }

    /// <summary>
    /// SetField unboxes the value with (long), so a boxed int such as 5000 throws
    /// InvalidCastException instead of widening. Callers must pass a boxed long.
    /// </summary>
    long? _LengthMs = null;
    public long? LengthMs {
        get { return _LengthMs; }
        set { _LengthMs = value; }
    }

    string _TidalTrackId;
    public string TidalTrackId {
        get { return _TidalTrackId; }
        set { _TidalTrackId = value; }
    }

    string _QobuzTrackId;
    public string QobuzTrackId {
        get { return _QobuzTrackId; }
        set { _QobuzTrackId = value; }
    }

    public Tags() 
    {
    }

    /// <summary>
    /// Shared instance: anything set on it is seen by every caller of Empty.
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
            return false;
        }
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        // Dispatches on the first character, then compares exact names. An empty name throws
        // IndexOutOfRangeException and a null name NullReferenceException before any field
        // changes. Example: "Artist" enters case 'A', fails "Album" and "AlbumArtist", then
        // matches the third compare.
        switch (name[0]) {
          case 'O': {
            if (name == "OriginalPath") {
                OriginalPath = (string)value;
                break;
            }
            goto default;
          }
          case 'A': {
            if (name == "Album") {
                Album = (string)value;
                break;
            }
            if (name == "AlbumArtist") {
                AlbumArtist = (string)value;
                break;
            }
            if (name == "Artist") {
                Artist = (string)value;
                break;
            }
            goto default;
          }
          case 'T': {
            if (name == "Title") {
                Title = (string)value;
                break;
            }
            if (name == "TrackNumber") {
                // The value must be a boxed int. The unboxed int then converts to the nullable
                // property.
                TrackNumber = (int)value;
                break;
            }
            if (name == "TidalTrackId") {
                TidalTrackId = (string)value;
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
          case 'L': {
            if (name == "LengthMs") {
                LengthMs = (long)value;
                break;
            }
            goto default;
          }
          case 'Q': {
            if (name == "QobuzTrackId") {
                QobuzTrackId = (string)value;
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
        // Every field is a string or a nullable value type, so copying the fields gives an
        // independent copy. Only the dynamic message needs its own Clone.
        var o = new Tags();
        o._OriginalPath = _OriginalPath;
        o._Album = _Album;
        o._AlbumArtist = _AlbumArtist;
        o._Artist = _Artist;
        o._Title = _Title;
        o._MediaNumber = _MediaNumber;
        o._TrackNumber = _TrackNumber;
        o._LengthMs = _LengthMs;
        o._TidalTrackId = _TidalTrackId;
        o._QobuzTrackId = _QobuzTrackId;
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        // Fields are written in declaration order and skipped only when null. An empty string or a
        // zero track number is still written.
        if (_OriginalPath != null) writer.WriteField("OriginalPath", _OriginalPath);
        if (_Album != null) writer.WriteField("Album", _Album);
        if (_AlbumArtist != null) writer.WriteField("AlbumArtist", _AlbumArtist);
        if (_Artist != null) writer.WriteField("Artist", _Artist);
        if (_Title != null) writer.WriteField("Title", _Title);
        // The cast unwraps the nullable, which is only reached after the null check.
        if (_MediaNumber != null) writer.WriteField("MediaNumber", (int)_MediaNumber);
        if (_TrackNumber != null) writer.WriteField("TrackNumber", (int)_TrackNumber);
        if (_LengthMs != null) writer.WriteField("LengthMs", (long)_LengthMs);
        if (_TidalTrackId != null) writer.WriteField("TidalTrackId", _TidalTrackId);
        if (_QobuzTrackId != null) writer.WriteField("QobuzTrackId", _QobuzTrackId);
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// Tags has no message-typed fields, so every name goes to the dynamic message. Even a known
    /// name such as "Album" creates an unknown field here and makes HasUnknownFields true.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
        switch (name) {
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
    }

    /// <summary>
    /// Resets every declared field but not _dynamicmessage, so after Clear, HasUnknownFields
    /// returns what it did before.
    /// </summary>
    public void Clear()
    {
        _OriginalPath = null;
        _Album = null;
        _AlbumArtist = null;
        _Artist = null;
        _Title = null;
        _MediaNumber = null;
        _TrackNumber = null;
        _LengthMs = null;
        _TidalTrackId = null;
        _QobuzTrackId = null;
    }

}
}
