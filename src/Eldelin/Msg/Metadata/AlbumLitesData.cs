using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// A list of album lites, as the metadata service returns them.
/// </summary>
public class AlbumLitesData : IMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    List<AlbumLite> _Albums = new List<AlbumLite>();
    public IList<AlbumLite> Albums {
        get { return _Albums; }
        set { _Albums = new List<AlbumLite>(value); }
    }

    public AlbumLitesData() 
    {
    }

    public static AlbumLitesData Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static AlbumLitesData Instance = new AlbumLitesData();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            for (var e = _Albums.GetEnumerator(); e.MoveNext(); ) 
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
            if (name == "Albums") {
                // Appends one element per call instead of replacing the list.
                _Albums.Add((AlbumLite)value);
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
        var o = new AlbumLitesData();
        for (var e = _Albums.GetEnumerator(); e.MoveNext(); )
            o.Albums.Add((AlbumLite)e.Current.Clone());
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        writer.BeginArray("Albums");
        for (var e = _Albums.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Albums", e.Current);
        writer.EndArray("Albums");
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          case "Albums": {
            var tmp = new AlbumLite();
            _Albums.Add(tmp);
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
            for (var e = _Albums.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/Albums");
                ++index;
            }
        }
    }

    public void Clear()
    {
        _Albums.Clear();
    }

}
}
