using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// Asks which editions of an album match the given local files.
/// </summary>
public class GetMatchingEditionsRequest : IMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    System.Sooid _AlbumId;
    public System.Sooid AlbumId {
        get { return _AlbumId; }
        set { _AlbumId = value; _setFlag0 |= 1u; }
    }

    List<FileInfo> _Files = new List<FileInfo>();
    public IList<FileInfo> Files {
        get { return _Files; }
        set { _Files = new List<FileInfo>(value); }
    }

    public GetMatchingEditionsRequest() 
    {
    }

    public static GetMatchingEditionsRequest Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static GetMatchingEditionsRequest Instance = new GetMatchingEditionsRequest();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            for (var e = _Files.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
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
          case 'F': {
            if (name == "Files") {
                // Appends one element per call instead of replacing the list.
                _Files.Add((FileInfo)value);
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
        var o = new GetMatchingEditionsRequest();
        if ((_setFlag0 & 1u) != 0u) o.AlbumId = AlbumId;
        for (var e = _Files.GetEnumerator(); e.MoveNext(); )
            o.Files.Add((FileInfo)e.Current.Clone());
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        writer.WriteField("AlbumId", _AlbumId);
        writer.BeginArray("Files");
        for (var e = _Files.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Files", e.Current);
        writer.EndArray("Files");
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          case "Files": {
            var tmp = new FileInfo();
            _Files.Add(tmp);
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
                  "Non-nullable field {0}/AlbumId is missing", prefix));
        {
            var index = 0;
            for (var e = _Files.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/Files");
                ++index;
            }
        }
    }

    public void Clear()
    {
        _AlbumId = new System.Sooid();
        _Files.Clear();
    }

}
}
