using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// A list of track lites, as the metadata service returns them.
/// </summary>
public class TrackLitesData : IMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    List<TrackLite> _Tracks = new List<TrackLite>();
    public IList<TrackLite> Tracks {
        get { return _Tracks; }
        set { _Tracks = new List<TrackLite>(value); }
    }

    public TrackLitesData() 
    {
    }

    public static TrackLitesData Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static TrackLitesData Instance = new TrackLitesData();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            for (var e = _Tracks.GetEnumerator(); e.MoveNext(); ) 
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
          case 'T': {
            if (name == "Tracks") {
                // Appends one element per call instead of replacing the list.
                _Tracks.Add((TrackLite)value);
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
        var o = new TrackLitesData();
        for (var e = _Tracks.GetEnumerator(); e.MoveNext(); )
            o.Tracks.Add((TrackLite)e.Current.Clone());
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        writer.BeginArray("Tracks");
        for (var e = _Tracks.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Tracks", e.Current);
        writer.EndArray("Tracks");
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          case "Tracks": {
            var tmp = new TrackLite();
            _Tracks.Add(tmp);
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
            for (var e = _Tracks.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/Tracks");
                ++index;
            }
        }
    }

    public void Clear()
    {
        _Tracks.Clear();
    }

}
}
