using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// Who holds the copyright of a text and in which regions.
/// </summary>
public class Copyright : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    string _Author;
    public string Author {
        get { return _Author; }
        set { _Author = value; }
    }

    string _Publisher;
    public string Publisher {
        get { return _Publisher; }
        set { _Publisher = value; }
    }

    List<string> _Regions = new List<string>();
    public IList<string> Regions {
        get { return _Regions; }
        set { _Regions = new List<string>(value); }
    }

    public Copyright() 
    {
    }

    public virtual int TypeId { get { return 24; } }
    public virtual int SchemaId { get { return 2; } }
    public static Copyright Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static Copyright Instance = new Copyright();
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
        BinaryMessageUtils.WriteOptionalString(Author, s);
        BinaryMessageUtils.WriteOptionalString(Publisher, s);
        BinaryMessageUtils.WriteStringArray(Regions, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        Author = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        Publisher = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        Regions = BinaryMessageUtils.ReadStringArray(r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch (name[0]) {
          case 'A': {
            if (name == "Author") {
                Author = (string)value;
                break;
            }
            goto default;
          }
          case 'P': {
            if (name == "Publisher") {
                Publisher = (string)value;
                break;
            }
            goto default;
          }
          case 'R': {
            if (name == "Regions") {
                // Appends one element per call instead of replacing the list.
                _Regions.Add((string)value);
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
        var o = new Copyright();
        o._Author = _Author;
        o._Publisher = _Publisher;
        for (var e = _Regions.GetEnumerator(); e.MoveNext(); )
            o.Regions.Add(e.Current);
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        if (_Author != null) writer.WriteField("Author", _Author);
        if (_Publisher != null) writer.WriteField("Publisher", _Publisher);
        writer.BeginArray("Regions");
        for (var e = _Regions.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("Regions", e.Current);
        writer.EndArray("Regions");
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
        _Author = null;
        _Publisher = null;
        _Regions.Clear();
    }

}
}
