/*
 * Wraps a single required performer name in the same message contract as the other metadata types.
 * The binary form is just the name. The named form writes Name and then any unknown fields.
 * Validate rejects a missing name.
 */
using System;
using System.IO;
using Messaging;


namespace Eldelin.Msg.Metadata
{
public class BasicPerformerMetadata : IBinaryMessage, IReportsUnknownFields
{
    /// <summary>
    /// Created only when an unrecognised field name arrives; its presence alone makes
    /// HasUnknownFields true.
    /// </summary>
    DynamicMessage _dynamicmessage;

    string _Name;
    public string Name {
        get { return _Name; }
        set { _Name = value; }
    }

    public BasicPerformerMetadata() 
    {
    }

    public virtual int TypeId { get { return 31; } }
    public virtual int SchemaId { get { return 2; } }
    public static BasicPerformerMetadata Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static BasicPerformerMetadata Instance = new BasicPerformerMetadata();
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

    public virtual void Serialize(Stream s)
    {
        BinaryMessageUtils.WriteString(Name, s);
    }

    public virtual void Deserialize(byte[] r, ref int pos)
    {
        Name = BinaryMessageUtils.ReadString(r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        // Only "Name" is recognised. Every other name, including other names starting with 'N', is
        // stored in _dynamicmessage.
        switch (name[0]) {
          case 'N': {
            {
                if (name == "Name") {
                    var tmp = (string)value;
                    Name = tmp;
                    break;
                }
            }
            goto default;
          }
          default: {
            if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
            _dynamicmessage.SetField(name, value);
            break;
          }
        }
    }

    public object Clone()
    {
        var o = new BasicPerformerMetadata();
        o.Name = Name;
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    public void Serialize(IMessageWriter writer)
    {
        writer.WriteField("Name", _Name);
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// The type has no declared object fields, so every requested nested object is created inside
    /// _dynamicmessage, which is allocated on first use.
    /// </summary>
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
    /// A name that was never assigned, or was cleared, makes this throw.
    /// </summary>
    public void Validate(string prefix)
    {
        if (_Name == null)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/Name is missing", prefix));
    }

    /// <summary>
    /// Only the name is reset; unknown fields in _dynamicmessage remain.
    /// </summary>
    public void Clear()
    {
        _Name = null;
    }

}
}
