/*
 * Holds one part of a work and moves it in three ways: a binary form written and read in a fixed
 * field order, a named-field form sent to an IMessageWriter, and setting fields by name through
 * SetField. Any name it does not know goes into a DynamicMessage that is created on first use.
 * That object is kept by Clone, written after the known fields, and reported by HasUnknownFields.
 * PartId and SequenceNumber count as present only once their setter has run, which _setFlag0
 * records. Title counts as present when it is non-null. Validate checks both after the object has
 * been filled.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// One part of a work, in the section SectionId names when it has one.
/// </summary>
public class Part : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    /// <summary>
    /// Stays null until SetField or MakeObjectField meets a name this class does not handle, and
    /// HasUnknownFields only checks whether it is null.
    /// </summary>
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    /// <summary>
    /// Bit 1u of _setFlag0 records that this was assigned; Clone and Validate both read that bit.
    /// </summary>
    System.Sooid _PartId;
    public System.Sooid PartId {
        get { return _PartId; }
        set { _PartId = value; _setFlag0 |= 1u; }
    }

    System.Sooid? _SectionId = null;
    public System.Sooid? SectionId {
        get { return _SectionId; }
        set { _SectionId = value; }
    }

    string _Title;
    public string Title {
        get { return _Title; }
        set { _Title = value; }
    }

    string _FirstLine;
    public string FirstLine {
        get { return _FirstLine; }
        set { _FirstLine = value; }
    }

    string _Role;
    public string Role {
        get { return _Role; }
        set { _Role = value; }
    }

    /// <summary>
    /// Bit 2u of _setFlag0 records that this was assigned, because 0 is also a legal value. A Part
    /// whose SequenceNumber was never assigned reads 0, yet Validate throws for it.
    /// </summary>
    int _SequenceNumber;
    public int SequenceNumber {
        get { return _SequenceNumber; }
        set { _SequenceNumber = value; _setFlag0 |= 2u; }
    }

    int? _PartImportance = null;
    public int? PartImportance {
        get { return _PartImportance; }
        set { _PartImportance = value; }
    }

    bool? _IsAlternate = null;
    public bool? IsAlternate {
        get { return _IsAlternate; }
        set { _IsAlternate = value; }
    }

    public Part() 
    {
    }

    /// <summary>
    /// Fixed numbers returned for this message type; Section returns 15 with the same schema
    /// number, 2.
    /// </summary>
    public virtual int TypeId { get { return 16; } }
    public virtual int SchemaId { get { return 2; } }
    /// <summary>
    /// Returns one shared instance, so a field set on Empty is seen by every caller that reads
    /// Empty.
    /// </summary>
    public static Part Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static Part Instance = new Part();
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
        // Written whether or not it was set; an unset PartId goes out as a default Sooid.
        BinaryMessageUtils.WriteSooid(PartId, s);
        BinaryMessageUtils.WriteOptionalSooid(SectionId, s);
        BinaryMessageUtils.WriteString(Title, s);
        BinaryMessageUtils.WriteOptionalString(FirstLine, s);
        BinaryMessageUtils.WriteOptionalString(Role, s);
        BinaryMessageUtils.WriteInteger(SequenceNumber, s);
        BinaryMessageUtils.WriteOptionalInteger(PartImportance, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsAlternate, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        PartId = BinaryMessageUtils.ReadSooid(r, ref pos);
        SectionId = BinaryMessageUtils.ReadOptionalSooid(r, ref pos);
        Title = BinaryMessageUtils.ReadString(r, ref pos);
        FirstLine = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        Role = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        SequenceNumber = BinaryMessageUtils.ReadInteger(r, ref pos);
        PartImportance = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        IsAlternate = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        // Chooses a branch by the first letter and then compares the whole name. An empty name
        // throws IndexOutOfRangeException, and a null name throws NullReferenceException.
        switch (name[0]) {
          case 'P': {
            if (name == "PartId") {
                PartId = (System.Sooid)value;
                break;
            }
            if (name == "PartImportance") {
                // The cast unboxes, so a null value throws rather than clearing the optional
                // field, and a boxed value of another type, such as a long, throws
                // InvalidCastException.
                PartImportance = (int)value;
                break;
            }
            goto default;
          }
          case 'S': {
            if (name == "SectionId") {
                SectionId = (System.Sooid)value;
                break;
            }
            if (name == "SequenceNumber") {
                SequenceNumber = (int)value;
                break;
            }
            goto default;
          }
          case 'T': {
            if (name == "Title") {
                // A null value passes this cast, so Title can be cleared here, and Validate will
                // then reject the object.
                Title = (string)value;
                break;
            }
            goto default;
          }
          case 'F': {
            if (name == "FirstLine") {
                FirstLine = (string)value;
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
          case 'I': {
            if (name == "IsAlternate") {
                IsAlternate = (bool)value;
                break;
            }
            goto default;
          }
          // Names that match no field, or a name that only shares a first letter with one, are
          // stored as unknown fields.
          default: {
            // An unknown name makes HasUnknownFields true from then on.
            if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
            _dynamicmessage.SetField(name, value);
            break;
          }
        }
    }

    public object Clone()
    {
        // Required value fields are copied through their setters only when their bit is set, so
        // the copy gets the same flags. All other fields are copied straight into their backing
        // fields.
        var o = new Part();
        if ((_setFlag0 & 1u) != 0u) o.PartId = PartId;
        o._SectionId = _SectionId;
        o._Title = _Title;
        o._FirstLine = _FirstLine;
        o._Role = _Role;
        if ((_setFlag0 & 2u) != 0u) o.SequenceNumber = SequenceNumber;
        o._PartImportance = _PartImportance;
        o._IsAlternate = _IsAlternate;
        // Cloned so that the copy and the original do not share one DynamicMessage object.
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        // PartId, Title and SequenceNumber are written even when they were never set, as default
        // values or null.
        writer.WriteField("PartId", _PartId);
        if (_SectionId != null) writer.WriteField("SectionId", (System.Sooid)_SectionId);
        writer.WriteField("Title", _Title);
        if (_FirstLine != null) writer.WriteField("FirstLine", _FirstLine);
        if (_Role != null) writer.WriteField("Role", _Role);
        writer.WriteField("SequenceNumber", _SequenceNumber);
        if (_PartImportance != null) writer.WriteField("PartImportance", (int)_PartImportance);
        if (_IsAlternate != null) writer.WriteField("IsAlternate", (bool)_IsAlternate);
        // Unknown fields follow the known ones.
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        // Part has no object-valued fields, so every name goes to the dynamic message.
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
        // Value fields are checked by their bits, because a default value looks the same as a set
        // one. Title is a reference, so a null check is enough for it.
        if ((_setFlag0 & 1u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/PartId is missing", prefix));
        if (_Title == null)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/Title is missing", prefix));
        if ((_setFlag0 & 2u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/SequenceNumber is missing", prefix));
    }

    public void Clear()
    {
        // Sets each field back to its default value.
        _PartId = new System.Sooid();
        _SectionId = null;
        _Title = null;
        _FirstLine = null;
        _Role = null;
        _SequenceNumber = 0;
        _PartImportance = null;
        _IsAlternate = null;
    }

}
}
