using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// The metadata service's genre tree, as /updategenres returns it, with the hash of its content.
/// </summary>
public class GenresUpdate : IMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    string _ContentHash;
    public string ContentHash {
        get { return _ContentHash; }
        set { _ContentHash = value; }
    }

    List<GenreNode> _Genres = new List<GenreNode>();
    public IList<GenreNode> Genres {
        get { return _Genres; }
        set { _Genres = new List<GenreNode>(value); }
    }

    public GenresUpdate() 
    {
    }

    public static GenresUpdate Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static GenresUpdate Instance = new GenresUpdate();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            for (var e = _Genres.GetEnumerator(); e.MoveNext(); ) 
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
          case 'C': {
            if (name == "ContentHash") {
                ContentHash = (string)value;
                break;
            }
            goto default;
          }
          case 'G': {
            if (name == "Genres") {
                // Appends one element per call instead of replacing the list.
                _Genres.Add((GenreNode)value);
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
        var o = new GenresUpdate();
        o._ContentHash = _ContentHash;
        for (var e = _Genres.GetEnumerator(); e.MoveNext(); )
            o.Genres.Add((GenreNode)e.Current.Clone());
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        if (_ContentHash != null) writer.WriteField("ContentHash", _ContentHash);
        writer.BeginArray("Genres");
        for (var e = _Genres.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Genres", e.Current);
        writer.EndArray("Genres");
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          case "Genres": {
            var tmp = new GenreNode();
            _Genres.Add(tmp);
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
        {
            var index = 0;
            for (var e = _Genres.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/Genres");
                ++index;
            }
        }
    }

    public void Clear()
    {
        _ContentHash = null;
        _Genres.Clear();
    }

}
}
