using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// The metadata service's answer to /updatemetadata: the current content hash of each object asked for.
/// </summary>
public class UpdateMetadataResponse : IMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    List<MetadataContentHash> _MetadataContentHash = new List<MetadataContentHash>();
    public IList<MetadataContentHash> MetadataContentHash {
        get { return _MetadataContentHash; }
        set { _MetadataContentHash = new List<MetadataContentHash>(value); }
    }

    public UpdateMetadataResponse() 
    {
    }

    public static UpdateMetadataResponse Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static UpdateMetadataResponse Instance = new UpdateMetadataResponse();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            for (var e = _MetadataContentHash.GetEnumerator(); e.MoveNext(); ) 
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
          case 'M': {
            if (name == "MetadataContentHash") {
                // Appends one element per call instead of replacing the list.
                _MetadataContentHash.Add((MetadataContentHash)value);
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
        var o = new UpdateMetadataResponse();
        for (var e = _MetadataContentHash.GetEnumerator(); e.MoveNext(); )
            o.MetadataContentHash.Add((MetadataContentHash)e.Current.Clone());
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        writer.BeginArray("MetadataContentHash");
        for (var e = _MetadataContentHash.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("MetadataContentHash", e.Current);
        writer.EndArray("MetadataContentHash");
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          case "MetadataContentHash": {
            var tmp = new MetadataContentHash();
            _MetadataContentHash.Add(tmp);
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
            for (var e = _MetadataContentHash.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/MetadataContentHash");
                ++index;
            }
        }
    }

    public void Clear()
    {
        _MetadataContentHash.Clear();
    }

}
}
