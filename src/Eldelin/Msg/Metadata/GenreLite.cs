using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// The short form of a genre. No caller reads a field of it yet, so every field it is given is
/// kept as an unknown field and written back out.
/// </summary>
public class GenreLite : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    public GenreLite() 
    {
    }

    public virtual int TypeId { get { return 38; } }
    public virtual int SchemaId { get { return 2; } }
    public static GenreLite Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static GenreLite Instance = new GenreLite();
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
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch (name[0]) {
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
        var o = new GenreLite();
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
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
    }

}
}
