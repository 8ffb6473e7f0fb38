using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// A span of years, both ends included.
/// </summary>
public class YearRange : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    int _StartYear;
    public int StartYear {
        get { return _StartYear; }
        set { _StartYear = value; _setFlag0 |= 1u; }
    }

    int _EndYear;
    public int EndYear {
        get { return _EndYear; }
        set { _EndYear = value; _setFlag0 |= 2u; }
    }

    public YearRange() 
    {
    }

    public virtual int TypeId { get { return 21; } }
    public virtual int SchemaId { get { return 2; } }
    public static YearRange Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static YearRange Instance = new YearRange();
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
        BinaryMessageUtils.WriteInteger(StartYear, s);
        BinaryMessageUtils.WriteInteger(EndYear, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        StartYear = BinaryMessageUtils.ReadInteger(r, ref pos);
        EndYear = BinaryMessageUtils.ReadInteger(r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch (name[0]) {
          case 'S': {
            if (name == "StartYear") {
                StartYear = (int)value;
                break;
            }
            goto default;
          }
          case 'E': {
            if (name == "EndYear") {
                EndYear = (int)value;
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
        var o = new YearRange();
        if ((_setFlag0 & 1u) != 0u) o.StartYear = StartYear;
        if ((_setFlag0 & 2u) != 0u) o.EndYear = EndYear;
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        writer.WriteField("StartYear", _StartYear);
        writer.WriteField("EndYear", _EndYear);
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
                  "Non-nullable field {0}/StartYear is missing", prefix));
        if ((_setFlag0 & 2u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/EndYear is missing", prefix));
    }

    public void Clear()
    {
        _StartYear = 0;
        _EndYear = 0;
    }

}
}
