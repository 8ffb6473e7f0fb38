using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// A text about an album, track or work, and its author.
/// </summary>
public class Description : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    string _Text;
    public string Text {
        get { return _Text; }
        set { _Text = value; }
    }

    string _Author;
    public string Author {
        get { return _Author; }
        set { _Author = value; }
    }

    public Description() 
    {
    }

    public virtual int TypeId { get { return 20; } }
    public virtual int SchemaId { get { return 2; } }
    public static Description Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static Description Instance = new Description();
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
        BinaryMessageUtils.WriteString(Text, s);
        BinaryMessageUtils.WriteOptionalString(Author, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        Text = BinaryMessageUtils.ReadString(r, ref pos);
        Author = BinaryMessageUtils.ReadOptionalString(r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch (name[0]) {
          case 'T': {
            if (name == "Text") {
                Text = (string)value;
                break;
            }
            goto default;
          }
          case 'A': {
            if (name == "Author") {
                Author = (string)value;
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
        var o = new Description();
        o._Text = _Text;
        o._Author = _Author;
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        writer.WriteField("Text", _Text);
        if (_Author != null) writer.WriteField("Author", _Author);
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
        if (_Text == null)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/Text is missing", prefix));
    }

    public void Clear()
    {
        _Text = null;
        _Author = null;
    }

}
}
