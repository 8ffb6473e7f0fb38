using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// The lyrics of a track: plain text, timed (LRC) text and their copyrights.
/// </summary>
public class Lyrics : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    System.Sooid _LyricsId;
    public System.Sooid LyricsId {
        get { return _LyricsId; }
        set { _LyricsId = value; _setFlag0 |= 1u; }
    }

    string _Text;
    public string Text {
        get { return _Text; }
        set { _Text = value; }
    }

    string _LRC;
    public string LRC {
        get { return _LRC; }
        set { _LRC = value; }
    }

    List<Copyright> _Copyrights = new List<Copyright>();
    public IList<Copyright> Copyrights {
        get { return _Copyrights; }
        set { _Copyrights = new List<Copyright>(value); }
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

    public Lyrics() 
    {
    }

    public virtual int TypeId { get { return 23; } }
    public virtual int SchemaId { get { return 2; } }
    public static Lyrics Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static Lyrics Instance = new Lyrics();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            for (var e = _Copyrights.GetEnumerator(); e.MoveNext(); ) 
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
        BinaryMessageUtils.WriteSooid(LyricsId, s);
        BinaryMessageUtils.WriteOptionalString(Text, s);
        BinaryMessageUtils.WriteOptionalString(LRC, s);
        BinaryMessageUtils.WriteObjectArray(Copyrights, s);
        BinaryMessageUtils.WriteOptionalLong(ContentHash, s);
        BinaryMessageUtils.WriteOptionalLong(Timestamp, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        LyricsId = BinaryMessageUtils.ReadSooid(r, ref pos);
        Text = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        LRC = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        Copyrights =
          BinaryMessageUtils.ReadObjectArray<Copyright>(
            2, 24, "Eldelin.Msg.Metadata.Copyright",
            r, ref pos);
        ContentHash = BinaryMessageUtils.ReadOptionalLong(r, ref pos);
        Timestamp = BinaryMessageUtils.ReadOptionalLong(r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch (name[0]) {
          case 'L': {
            if (name == "LyricsId") {
                LyricsId = (System.Sooid)value;
                break;
            }
            if (name == "LRC") {
                LRC = (string)value;
                break;
            }
            goto default;
          }
          case 'T': {
            if (name == "Text") {
                Text = (string)value;
                break;
            }
            if (name == "Timestamp") {
                Timestamp = (long)value;
                break;
            }
            goto default;
          }
          case 'C': {
            if (name == "Copyrights") {
                // Appends one element per call instead of replacing the list.
                _Copyrights.Add((Copyright)value);
                break;
            }
            if (name == "ContentHash") {
                ContentHash = (long)value;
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
        var o = new Lyrics();
        if ((_setFlag0 & 1u) != 0u) o.LyricsId = LyricsId;
        o._Text = _Text;
        o._LRC = _LRC;
        for (var e = _Copyrights.GetEnumerator(); e.MoveNext(); )
            o.Copyrights.Add((Copyright)e.Current.Clone());
        o._ContentHash = _ContentHash;
        o._Timestamp = _Timestamp;
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        writer.WriteField("LyricsId", _LyricsId);
        if (_Text != null) writer.WriteField("Text", _Text);
        if (_LRC != null) writer.WriteField("LRC", _LRC);
        writer.BeginArray("Copyrights");
        for (var e = _Copyrights.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Copyrights", e.Current);
        writer.EndArray("Copyrights");
        if (_ContentHash != null) writer.WriteField("ContentHash", (long)_ContentHash);
        if (_Timestamp != null) writer.WriteField("Timestamp", (long)_Timestamp);
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          case "Copyrights": {
            var tmp = new Copyright();
            _Copyrights.Add(tmp);
            return tmp;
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
        if ((_setFlag0 & 1u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/LyricsId is missing", prefix));
        {
            var index = 0;
            for (var e = _Copyrights.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/Copyrights");
                ++index;
            }
        }
    }

    public void Clear()
    {
        _LyricsId = new System.Sooid();
        _Text = null;
        _LRC = null;
        _Copyrights.Clear();
        _ContentHash = null;
        _Timestamp = null;
    }

}
}
