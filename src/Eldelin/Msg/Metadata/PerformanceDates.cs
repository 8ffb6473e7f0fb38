using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// When a performance took place: a date range (StartDate, EndDate) or a list of dates, as
/// Type says.
/// </summary>
public class PerformanceDates : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    DateType _Type;
    public DateType Type {
        get { return _Type; }
        set { _Type = value; _setFlag0 |= 1u; }
    }

    List<Eldelin.Msg.Common.DateTime> _Dates = new List<Eldelin.Msg.Common.DateTime>();
    public IList<Eldelin.Msg.Common.DateTime> Dates {
        get { return _Dates; }
        set { _Dates = new List<Eldelin.Msg.Common.DateTime>(value); }
    }

    Eldelin.Msg.Common.DateTime _StartDate;
    public Eldelin.Msg.Common.DateTime StartDate {
        get { return _StartDate; }
        set { _StartDate = value; }
    }

    Eldelin.Msg.Common.DateTime _EndDate;
    public Eldelin.Msg.Common.DateTime EndDate {
        get { return _EndDate; }
        set { _EndDate = value; }
    }

    public PerformanceDates() 
    {
    }

    public virtual int TypeId { get { return 19; } }
    public virtual int SchemaId { get { return 2; } }
    public static PerformanceDates Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static PerformanceDates Instance = new PerformanceDates();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            for (var e = _Dates.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            if (_StartDate != null && _StartDate.HasUnknownFields) return true;
            if (_EndDate != null && _EndDate.HasUnknownFields) return true;
            return false;
        }
    }

    /// <summary>
    /// This field order is the wire format. Deserialize reads in the same order, and any change to
    /// one must be made in the other.
    /// </summary>
    public virtual void Serialize(Stream s)
    {
        BinaryMessageUtils.WriteInteger((int)Type, s);
        BinaryMessageUtils.WriteObjectArray(Dates, s);
        BinaryMessageUtils.WriteOptionalObject(StartDate, s);
        BinaryMessageUtils.WriteOptionalObject(EndDate, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        Type = (DateType)BinaryMessageUtils.ReadInteger(r, ref pos);
        Dates =
          BinaryMessageUtils.ReadObjectArray<Eldelin.Msg.Common.DateTime>(
            1, 2, "Eldelin.Msg.Common.DateTime",
            r, ref pos);
        StartDate = (Eldelin.Msg.Common.DateTime)
          BinaryMessageUtils.ReadOptionalObject(
            1, 2, "Eldelin.Msg.Common.DateTime",
            r, ref pos);
        EndDate = (Eldelin.Msg.Common.DateTime)
          BinaryMessageUtils.ReadOptionalObject(
            1, 2, "Eldelin.Msg.Common.DateTime",
            r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch (name[0]) {
          case 'T': {
            if (name == "Type") {
                Type = (DateType)EnumHelper.SetFieldParse(name, typeof(DateType), value, ref _dynamicmessage);
                break;
            }
            goto default;
          }
          case 'D': {
            if (name == "Dates") {
                // Appends one element per call instead of replacing the list.
                _Dates.Add((Eldelin.Msg.Common.DateTime)value);
                break;
            }
            goto default;
          }
          case 'S': {
            if (name == "StartDate") {
                StartDate = (Eldelin.Msg.Common.DateTime)value;
                break;
            }
            goto default;
          }
          case 'E': {
            if (name == "EndDate") {
                EndDate = (Eldelin.Msg.Common.DateTime)value;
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
        var o = new PerformanceDates();
        if ((_setFlag0 & 1u) != 0u) o.Type = Type;
        for (var e = _Dates.GetEnumerator(); e.MoveNext(); )
            o.Dates.Add((Eldelin.Msg.Common.DateTime)e.Current.Clone());
        if (_StartDate != null) o._StartDate = (Eldelin.Msg.Common.DateTime)_StartDate.Clone();
        if (_EndDate != null) o._EndDate = (Eldelin.Msg.Common.DateTime)_EndDate.Clone();
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        if (_Type.ToString() != "Messaging_Unknown") writer.WriteField("Type", _Type.ToString());
        writer.BeginArray("Dates");
        for (var e = _Dates.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Dates", e.Current);
        writer.EndArray("Dates");
        if (_StartDate != null) writer.WriteObject("StartDate", _StartDate);
        if (_EndDate != null) writer.WriteObject("EndDate", _EndDate);
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          case "Dates": {
            var tmp = new Eldelin.Msg.Common.DateTime();
            _Dates.Add(tmp);
            return tmp;
          }
          case "StartDate": {
            _StartDate = new Eldelin.Msg.Common.DateTime();
            return _StartDate;
          }
          case "EndDate": {
            _EndDate = new Eldelin.Msg.Common.DateTime();
            return _EndDate;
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
        if ((_setFlag0 & 1u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/Type is missing", prefix));
        {
            var index = 0;
            for (var e = _Dates.GetEnumerator(); e.MoveNext(); ) {
                e.Current.Validate(prefix + "[" + index + "]" + "/Dates");
                ++index;
            }
        }
        if (_StartDate != null) _StartDate.Validate(prefix + "/StartDate");
        if (_EndDate != null) _EndDate.Validate(prefix + "/EndDate");
    }

    public void Clear()
    {
        _Type = default(DateType);
        _Dates.Clear();
        _StartDate = null;
        _EndDate = null;
    }

}
}
