using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// The content hash the metadata service holds for one object, so the library can tell which
/// of its objects changed.
/// </summary>
public class MetadataContentHash : IMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    System.Sooid _MetadataId;
    public System.Sooid MetadataId {
        get { return _MetadataId; }
        set { _MetadataId = value; _setFlag0 |= 1u; }
    }

    long? _ContentHash = null;
    public long? ContentHash {
        get { return _ContentHash; }
        set { _ContentHash = value; }
    }

    MetadataObjectType? _ObjectType = null;
    public MetadataObjectType? ObjectType {
        get { return _ObjectType; }
        set { _ObjectType = value; }
    }

    public MetadataContentHash() 
    {
    }

    public static MetadataContentHash Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static MetadataContentHash Instance = new MetadataContentHash();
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
          case 'M': {
            if (name == "MetadataId") {
                MetadataId = (System.Sooid)value;
                break;
            }
            goto default;
          }
          case 'C': {
            if (name == "ContentHash") {
                ContentHash = (long)value;
                break;
            }
            goto default;
          }
          case 'O': {
            if (name == "ObjectType") {
                ObjectType = (MetadataObjectType)EnumHelper.SetFieldParse(name, typeof(MetadataObjectType), value, ref _dynamicmessage);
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
        var o = new MetadataContentHash();
        if ((_setFlag0 & 1u) != 0u) o.MetadataId = MetadataId;
        o._ContentHash = _ContentHash;
        o._ObjectType = _ObjectType;
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        writer.WriteField("MetadataId", _MetadataId);
        if (_ContentHash != null) writer.WriteField("ContentHash", (long)_ContentHash);
        if (_ObjectType != null && _ObjectType.ToString() != "Messaging_Unknown") writer.WriteField("ObjectType", _ObjectType.ToString());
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
        if ((_setFlag0 & 1u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/MetadataId is missing", prefix));
    }

    public void Clear()
    {
        _MetadataId = new System.Sooid();
        _ContentHash = null;
        _ObjectType = null;
    }

}
}
