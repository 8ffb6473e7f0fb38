using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// An album search by the album and artist names the user typed.
/// </summary>
public class UserSearchRequest : IMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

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

    public UserSearchRequest() 
    {
    }

    public static UserSearchRequest Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static UserSearchRequest Instance = new UserSearchRequest();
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
        switch (name[0]) {
          case 'A': {
            if (name == "Album") {
                Album = (string)value;
                break;
            }
            if (name == "Artist") {
                Artist = (string)value;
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
        var o = new UserSearchRequest();
        o._Album = _Album;
        o._Artist = _Artist;
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        if (_Album != null) writer.WriteField("Album", _Album);
        if (_Artist != null) writer.WriteField("Artist", _Artist);
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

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

    public void Clear()
    {
        _Album = null;
        _Artist = null;
    }

}
}
