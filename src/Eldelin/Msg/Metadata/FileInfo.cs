using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// One local file sent to the metadata service.
/// </summary>
public class FileInfo : IMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    Tags _Tags;
    public Tags Tags {
        get { return _Tags; }
        set { _Tags = value; }
    }

    public FileInfo() 
    {
    }

    public static FileInfo Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static FileInfo Instance = new FileInfo();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            if (_Tags != null && _Tags.HasUnknownFields) return true;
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
            if (name == "Tags") {
                Tags = (Tags)value;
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
        var o = new FileInfo();
        if (_Tags != null) o._Tags = (Tags)_Tags.Clone();
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        if (_Tags != null) writer.WriteObject("Tags", _Tags);
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          case "Tags": {
            _Tags = new Tags();
            return _Tags;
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
        if (_Tags != null) _Tags.Validate(prefix + "/Tags");
    }

    public void Clear()
    {
        _Tags = null;
    }

}
}
