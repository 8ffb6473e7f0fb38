using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// One performer credit: who, the role text and, where known, its type.
/// </summary>
public class Credit : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    System.Sooid _PerformerId;
    public System.Sooid PerformerId {
        get { return _PerformerId; }
        set { _PerformerId = value; _setFlag0 |= 1u; }
    }

    string _Role;
    public string Role {
        get { return _Role; }
        set { _Role = value; }
    }

    CreditType? _Type = null;
    public CreditType? Type {
        get { return _Type; }
        set { _Type = value; }
    }

    public Credit() 
    {
    }

    public virtual int TypeId { get { return 4; } }
    public virtual int SchemaId { get { return 2; } }
    public static Credit Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static Credit Instance = new Credit();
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
        BinaryMessageUtils.WriteSooid(PerformerId, s);
        BinaryMessageUtils.WriteString(Role, s);
        BinaryMessageUtils.WriteOptionalInteger(Type == null ? (int?)null : (int?)Type, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        PerformerId = BinaryMessageUtils.ReadSooid(r, ref pos);
        Role = BinaryMessageUtils.ReadString(r, ref pos);
        int? type = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        Type = type == null ? (CreditType?)null : (CreditType)type.Value;
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch (name[0]) {
          case 'P': {
            if (name == "PerformerId") {
                PerformerId = (System.Sooid)value;
                break;
            }
            goto default;
          }
          case 'R': {
            if (name == "Role") {
                Role = (string)value;
                break;
            }
            goto default;
          }
          case 'T': {
            if (name == "Type") {
                Type = (CreditType)EnumHelper.SetFieldParse(name, typeof(CreditType), value, ref _dynamicmessage);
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
        var o = new Credit();
        if ((_setFlag0 & 1u) != 0u) o.PerformerId = PerformerId;
        o._Role = _Role;
        o._Type = _Type;
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        writer.WriteField("PerformerId", _PerformerId);
        writer.WriteField("Role", _Role);
        if (_Type != null && _Type.ToString() != "Messaging_Unknown") writer.WriteField("Type", _Type.ToString());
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
                  "Non-nullable field {0}/PerformerId is missing", prefix));
        if (_Role == null)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/Role is missing", prefix));
    }

    public void Clear()
    {
        _PerformerId = new System.Sooid();
        _Role = null;
        _Type = null;
    }

}
}
