using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// An image by its address or its bytes, and the id the broker's image store gave it.
/// </summary>
public class Image : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    string _Url;
    public string Url {
        get { return _Url; }
        set { _Url = value; }
    }

    byte[] _Bytes;
    public byte[] Bytes {
        get { return _Bytes; }
        set { _Bytes = value; }
    }

    System.Sooid? _BrokerImageId = null;
    public System.Sooid? BrokerImageId {
        get { return _BrokerImageId; }
        set { _BrokerImageId = value; }
    }

    public Image() 
    {
    }

    public virtual int TypeId { get { return 26; } }
    public virtual int SchemaId { get { return 2; } }
    public static Image Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static Image Instance = new Image();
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

    /// <summary>
    /// This field order is the wire format. Deserialize reads in the same order, and any change to
    /// one must be made in the other.
    /// </summary>
    public virtual void Serialize(Stream s)
    {
        BinaryMessageUtils.WriteOptionalString(Url, s);
        BinaryMessageUtils.WriteOptionalByteArray(Bytes, s);
        BinaryMessageUtils.WriteOptionalSooid(BrokerImageId, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        Url = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        Bytes = BinaryMessageUtils.ReadOptionalByteArray(r, ref pos);
        BrokerImageId = BinaryMessageUtils.ReadOptionalSooid(r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch (name[0]) {
          case 'U': {
            if (name == "Url") {
                Url = (string)value;
                break;
            }
            goto default;
          }
          case 'B': {
            if (name == "Bytes") {
                Bytes = (byte[])value;
                break;
            }
            if (name == "BrokerImageId") {
                BrokerImageId = (System.Sooid)value;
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
        var o = new Image();
        o._Url = _Url;
        if (_Bytes != null) o._Bytes = (byte[])_Bytes.Clone();
        o._BrokerImageId = _BrokerImageId;
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        if (_Url != null) writer.WriteField("Url", _Url);
        if (_Bytes != null) writer.WriteField("Bytes", _Bytes);
        if (_BrokerImageId != null) writer.WriteField("BrokerImageId", (System.Sooid)_BrokerImageId);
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
        _Url = null;
        _Bytes = null;
        _BrokerImageId = null;
    }

}
}
