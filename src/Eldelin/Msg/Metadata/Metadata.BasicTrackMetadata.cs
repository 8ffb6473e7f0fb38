/*
 * Holds one track record: a required album, a required title, a performer list and three required
 * integers (track number, media number and length). An int cannot be null, so _setFlag0 records
 * which integers have been assigned, letting Validate tell a never-set field from a real zero.
 * Serialize(Stream) and Deserialize handle the six fields positionally in the same order. SetField
 * and MakeObjectField fill the object by name, with unknown names kept in _dynamicmessage.
 * HasUnknownFields, Clone and Validate each descend into the album and into every performer.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
public class BasicTrackMetadata : IBinaryMessage, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    BasicAlbumMetadata _Album;
    public BasicAlbumMetadata Album {
        get { return _Album; }
        set { _Album = value; }
    }

    string _Title;
    public string Title {
        get { return _Title; }
        set { _Title = value; }
    }

    List<BasicPerformerMetadata> _TrackPerformers = new List<BasicPerformerMetadata>();
    public IList<BasicPerformerMetadata> TrackPerformers {
        get { return _TrackPerformers; }
        set { _TrackPerformers = new List<BasicPerformerMetadata>(value); }
    }

    /// <summary>
    /// Bit 1 marks TrackNumber, bit 2 MediaNumber and bit 4 Length as assigned. Only the setters
    /// set these bits and only Clear resets them. Example: after TrackNumber and Length are set the
    /// value is 5, and Validate then fails on MediaNumber.
    /// </summary>
    uint _setFlag0;
    int _TrackNumber;
    public int TrackNumber {
        get { return _TrackNumber; }
        set { _TrackNumber = value; _setFlag0 |= 1u; }
    }

    int _MediaNumber;
    public int MediaNumber {
        get { return _MediaNumber; }
        set { _MediaNumber = value; _setFlag0 |= 2u; }
    }

    int _Length;
    public int Length {
        get { return _Length; }
        set { _Length = value; _setFlag0 |= 4u; }
    }

    public BasicTrackMetadata() 
    {
    }

    public virtual int TypeId { get { return 29; } }
    public virtual int SchemaId { get { return 2; } }
    public static BasicTrackMetadata Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static BasicTrackMetadata Instance = new BasicTrackMetadata();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            if (_Album != null && _Album.HasUnknownFields) return true;
            for (var e = _TrackPerformers.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            return false;
        }
    }

    public virtual void Serialize(Stream s)
    {
        // Order is album, title, performers, track number, media number, length, and Deserialize
        // must read them in exactly this order. Album goes through WriteObject, not the optional
        // form used for nullable fields.
        BinaryMessageUtils.WriteObject(Album, s);
        BinaryMessageUtils.WriteString(Title, s);
        BinaryMessageUtils.WriteObjectArray(TrackPerformers, s);
        BinaryMessageUtils.WriteInteger(TrackNumber, s);
        BinaryMessageUtils.WriteInteger(MediaNumber, s);
        BinaryMessageUtils.WriteInteger(Length, s);
    }

    public virtual void Deserialize(byte[] r, ref int pos)
    {
        // The 2 and 30 are BasicAlbumMetadata's SchemaId and TypeId, and the 2 and 31 below are
        // BasicPerformerMetadata's.
        Album = (BasicAlbumMetadata)
          BinaryMessageUtils.ReadObject(
            2, 30, "Eldelin.Msg.Metadata.BasicAlbumMetadata",
            r, ref pos);
        Title = BinaryMessageUtils.ReadString(r, ref pos);
        TrackPerformers =
          BinaryMessageUtils.ReadObjectArray<BasicPerformerMetadata>(
            2, 31, "Eldelin.Msg.Metadata.BasicPerformerMetadata",
            r, ref pos);
        // Assigning through the setters sets each flag bit, so a deserialized track passes the
        // flag checks in Validate even when a value is zero.
        TrackNumber = BinaryMessageUtils.ReadInteger(r, ref pos);
        MediaNumber = BinaryMessageUtils.ReadInteger(r, ref pos);
        Length = BinaryMessageUtils.ReadInteger(r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        // Under 'T', three names are tried in turn: Title, TrackPerformers and TrackNumber. A 'T'
        // name matching none of them reaches default. The casts throw InvalidCastException when
        // value has the wrong type, and unboxing a null value for the integer fields throws as
        // well.
        switch (name[0]) {
          case 'A': {
            {
                if (name == "Album") {
                    var tmp = (BasicAlbumMetadata)value;
                    Album = tmp;
                    break;
                }
            }
            goto default;
          }
          case 'T': {
            {
                if (name == "Title") {
                    var tmp = (string)value;
                    Title = tmp;
                    break;
                }
            }
            {
                if (name == "TrackPerformers") {
                    var tmp = (BasicPerformerMetadata)value;
                    // Appends one performer per call instead of replacing the list.
                    _TrackPerformers.Add(tmp);
                    break;
                }
            }
            {
                if (name == "TrackNumber") {
                    var tmp = (int)value;
                    TrackNumber = tmp;
                    break;
                }
            }
            goto default;
          }
          case 'M': {
            {
                if (name == "MediaNumber") {
                    var tmp = (int)value;
                    MediaNumber = tmp;
                    break;
                }
            }
            goto default;
          }
          case 'L': {
            {
                if (name == "Length") {
                    var tmp = (int)value;
                    Length = tmp;
                    break;
                }
            }
            goto default;
          }
          default: {
            if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
            _dynamicmessage.SetField(name, value);
            break;
          }
        }
    }

    public object Clone()
    {
        var o = new BasicTrackMetadata();
        // Copying the integers through the setters sets all three flags in the clone, even when
        // they were never set here. The clone can therefore pass Validate where this object fails.
        o.Album = Album == null ? null : (BasicAlbumMetadata)Album.Clone();
        o.Title = Title;
        for (var e = _TrackPerformers.GetEnumerator(); e.MoveNext(); )
            o.TrackPerformers.Add((BasicPerformerMetadata)e.Current.Clone());
        o.TrackNumber = TrackNumber;
        o.MediaNumber = MediaNumber;
        o.Length = Length;
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    public void Serialize(IMessageWriter writer)
    {
        // Album, Title and all three integers are always passed to the writer, even when null or
        // never assigned. The performer array is opened and closed even when empty.
        writer.WriteObject("Album", _Album);
        writer.WriteField("Title", _Title);
        writer.BeginArray("TrackPerformers");
        for (var e = _TrackPerformers.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("TrackPerformers", e.Current);
        writer.EndArray("TrackPerformers");
        writer.WriteField("TrackNumber", _TrackNumber);
        writer.WriteField("MediaNumber", _MediaNumber);
        writer.WriteField("Length", _Length);
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          case "Album": {
            // Replaces any existing album with a fresh empty one that the caller then fills.
            _Album = new BasicAlbumMetadata();
            return _Album;
          }
          case "TrackPerformers": {
            {
                var tmp = new BasicPerformerMetadata();
                _TrackPerformers.Add(tmp);
                return tmp;
            }
          }
          default: {
            if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
            return _dynamicmessage.MakeObjectField(name);
          }
        }
    }

    public void Validate(string prefix)
    {
        // Checks run in field order and stop at the first failure. The album is validated
        // recursively under prefix + "/Album".
        if (_Album == null)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/Album is missing", prefix));
        _Album.Validate(prefix + "/Album");
        if (_Title == null)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/Title is missing", prefix));
        {
            var index = 0;
            for (var e = _TrackPerformers.GetEnumerator(); e.MoveNext(); ) {
                // With an empty prefix, the second performer is checked under
                // "[1]/TrackPerformers".
                e.Current.Validate(prefix + "[" + index + "]" + "/TrackPerformers");
                ++index;
            }
        }
        if ((_setFlag0 & 1u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/TrackNumber is missing", prefix));
        if ((_setFlag0 & 2u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/MediaNumber is missing", prefix));
        if ((_setFlag0 & 4u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/Length is missing", prefix));
    }

    public void Clear()
    {
        _Album = null;
        _Title = null;
        _TrackPerformers.Clear();
        _TrackNumber = 0;
        _MediaNumber = 0;
        _Length = 0;
        // Zeroing the flags makes a cleared track fail Validate until all three integers are
        // assigned again. Unknown fields in _dynamicmessage remain.
        _setFlag0 = 0u;
    }

}
}
