/*
 * Holds one section record with a required identifier and title plus optional text and integer
 * fields, and converts it between forms: a fixed-order binary stream (Serialize(Stream) with
 * Deserialize), a name-driven writer (Serialize(IMessageWriter)), and name-based assignment
 * through SetField. Field names the class does not know are parked in a lazily created
 * DynamicMessage. Clone copies that holder, and the writer-based Serialize emits it after the
 * known fields. Validate should run after the object is filled, because it relies on the bit set
 * by the SectionId setter and on Title being non-null.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// One section of a work.
/// </summary>
public class Section : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    /// <summary>
    /// Null until SetField or MakeObjectField meets an unknown name; HasUnknownFields only tests
    /// whether it exists.
    /// </summary>
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    System.Sooid _SectionId;
    public System.Sooid SectionId {
        get { return _SectionId; }
        // Only SectionId is tracked by a bit; Validate checks Title by testing it for null
        // instead.
        set { _SectionId = value; _setFlag0 |= 1u; }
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

    int? _SequenceNumber = null;
    public int? SequenceNumber {
        get { return _SequenceNumber; }
        set { _SequenceNumber = value; }
    }

    int? _SectionImportance = null;
    public int? SectionImportance {
        get { return _SectionImportance; }
        set { _SectionImportance = value; }
    }

    public Section() 
    {
    }

    public virtual int TypeId { get { return 15; } }
    public virtual int SchemaId { get { return 2; } }
    /// <summary>
    /// Returns the same instance on every call, built once by the nested class's static field
    /// initializer.
    /// </summary>
    public static Section Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static Section Instance = new Section();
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
    /// Writes the six known fields in a fixed order, and Deserialize reads them back in the same
    /// order; reordering either side misaligns every later field. Unknown fields held in
    /// _dynamicmessage are not written on this path.
    /// </summary>
    public virtual void Serialize(Stream s)
    {
        BinaryMessageUtils.WriteSooid(SectionId, s);
        BinaryMessageUtils.WriteString(Title, s);
        BinaryMessageUtils.WriteOptionalString(FirstLine, s);
        BinaryMessageUtils.WriteOptionalString(Role, s);
        BinaryMessageUtils.WriteOptionalInteger(SequenceNumber, s);
        BinaryMessageUtils.WriteOptionalInteger(SectionImportance, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        // Each read advances pos, so on return it points just past SectionImportance, ready for
        // whatever follows in the buffer.
        SectionId = BinaryMessageUtils.ReadSooid(r, ref pos);
        Title = BinaryMessageUtils.ReadString(r, ref pos);
        FirstLine = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        Role = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        SequenceNumber = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        SectionImportance = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        // Switches on the first character and then compares the whole name. For example, "Summary"
        // enters case 'S', matches none of its three names and falls through to default. An empty
        // name throws IndexOutOfRangeException here.
        switch (name[0]) {
          case 'S': {
            if (name == "SectionId") {
                SectionId = (System.Sooid)value;
                break;
            }
            if (name == "SequenceNumber") {
                // Unboxes to int, so a null value throws instead of clearing the optional field;
                // set null through the property instead.
                SequenceNumber = (int)value;
                break;
            }
            if (name == "SectionImportance") {
                SectionImportance = (int)value;
                break;
            }
            goto default;
          }
          case 'T': {
            if (name == "Title") {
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
          default: {
            // Unknown names are kept instead of rejected, and the holder is created on first use.
            if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
            _dynamicmessage.SetField(name, value);
            break;
          }
        }
    }

    public object Clone()
    {
        // SectionId goes through its setter only when it was set here, so the copy's set bit
        // matches this one. The other fields are copied straight to the backing fields.
        var o = new Section();
        if ((_setFlag0 & 1u) != 0u) o.SectionId = SectionId;
        o._Title = _Title;
        o._FirstLine = _FirstLine;
        o._Role = _Role;
        o._SequenceNumber = _SequenceNumber;
        o._SectionImportance = _SectionImportance;
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        // SectionId and Title are written even when unset, so an unset Title reaches the writer as
        // null. Unknown fields follow the known ones.
        writer.WriteField("SectionId", _SectionId);
        writer.WriteField("Title", _Title);
        if (_FirstLine != null) writer.WriteField("FirstLine", _FirstLine);
        if (_Role != null) writer.WriteField("Role", _Role);
        if (_SequenceNumber != null) writer.WriteField("SequenceNumber", (int)_SequenceNumber);
        if (_SectionImportance != null) writer.WriteField("SectionImportance", (int)_SectionImportance);
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        // Section has no object-valued fields of its own, so every name is handed to the
        // unknown-field holder, which is created if needed.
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
        // With prefix "Work/Sections" and nothing set, this throws "Non-nullable field
        // Work/Sections/SectionId is missing". Title is checked only after SectionId passes.
        if ((_setFlag0 & 1u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/SectionId is missing", prefix));
        if (_Title == null)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/Title is missing", prefix));
    }

    public void Clear()
    {
        // Neither _setFlag0 nor _dynamicmessage is reset. After Clear, a SectionId that was set
        // earlier still passes Validate, and any unknown fields remain.
        _SectionId = new System.Sooid();
        _Title = null;
        _FirstLine = null;
        _Role = null;
        _SequenceNumber = null;
        _SectionImportance = null;
    }

}
}
