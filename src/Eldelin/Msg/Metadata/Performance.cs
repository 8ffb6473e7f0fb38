/*
 * Holds one performance of a work as a message with two required ids, a list of source performance
 * ids and four optional values. It moves between three forms: a binary stream, a named-field
 * writer, and name/value assignment. The binary Serialize and Deserialize walk the seven fields in
 * one fixed order. SetField and MakeObjectField take fields by name, and any name they don't match
 * goes into a DynamicMessage, which HasUnknownFields reports and both Clone and the writer path
 * carry along. The required-id setters record bits in _setFlag0; Clone and Validate read those
 * bits, and Clear leaves them as they are.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// One performance of a work.
/// </summary>
public class Performance : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    /// <summary>
    /// Bit 1u marks this id as set; until then it holds the default Sooid.
    /// </summary>
    System.Sooid _PerformanceId;
    public System.Sooid PerformanceId {
        get { return _PerformanceId; }
        set { _PerformanceId = value; _setFlag0 |= 1u; }
    }

    /// <summary>
    /// Never null after construction; the setter copies the given sequence into a new list, so
    /// later changes to the caller's list don't reach this one.
    /// </summary>
    List<System.Sooid> _SourcePerformanceIds = new List<System.Sooid>();
    public IList<System.Sooid> SourcePerformanceIds {
        get { return _SourcePerformanceIds; }
        set { _SourcePerformanceIds = new List<System.Sooid>(value); }
    }

    /// <summary>
    /// Bit 2u marks this id as set. If only WorkId is assigned, _setFlag0 is 2 and Validate throws
    /// for PerformanceId.
    /// </summary>
    System.Sooid _WorkId;
    public System.Sooid WorkId {
        get { return _WorkId; }
        set { _WorkId = value; _setFlag0 |= 2u; }
    }

    /// <summary>
    /// The four nullable fields use null for absent, and both serializers pass null through or skip
    /// it rather than failing.
    /// </summary>
    int? _LengthSeconds = null;
    public int? LengthSeconds {
        get { return _LengthSeconds; }
        set { _LengthSeconds = value; }
    }

    bool? _IsComplete = null;
    public bool? IsComplete {
        get { return _IsComplete; }
        set { _IsComplete = value; }
    }

    long? _ContentHash = null;
    public long? ContentHash {
        get { return _ContentHash; }
        set { _ContentHash = value; }
    }

    long? _Timestamp = null;
    public long? Timestamp {
        get { return _Timestamp; }
        set { _Timestamp = value; }
    }

    public Performance() 
    {
    }

    public virtual int TypeId { get { return 17; } }
    public virtual int SchemaId { get { return 2; } }
    /// <summary>
    /// Every caller gets the same instance, built once by the nested class's static field, so
    /// changing it changes it for all of them.
    /// </summary>
    public static Performance Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static Performance Instance = new Performance();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            // Only the unknown-field store is checked, because the one list holds Sooid values,
            // not messages with unknown fields of their own.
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
        // Required ids are written whether or not they were set, so an unset id goes out as the
        // default Sooid.
        BinaryMessageUtils.WriteSooid(PerformanceId, s);
        BinaryMessageUtils.WriteSooidArray(SourcePerformanceIds, s);
        BinaryMessageUtils.WriteSooid(WorkId, s);
        BinaryMessageUtils.WriteOptionalInteger(LengthSeconds, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsComplete, s);
        BinaryMessageUtils.WriteOptionalLong(ContentHash, s);
        BinaryMessageUtils.WriteOptionalLong(Timestamp, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        // Each read advances pos past what it consumed, so the next read starts at the next field.
        // Assigning the ids through their setters sets both flag bits.
        PerformanceId = BinaryMessageUtils.ReadSooid(r, ref pos);
        // Going through the property stores a copy of the array that was read.
        SourcePerformanceIds = BinaryMessageUtils.ReadSooidArray(r, ref pos);
        WorkId = BinaryMessageUtils.ReadSooid(r, ref pos);
        LengthSeconds = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        IsComplete = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        ContentHash = BinaryMessageUtils.ReadOptionalLong(r, ref pos);
        Timestamp = BinaryMessageUtils.ReadOptionalLong(r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        // Dispatches on the first letter; an empty name throws IndexOutOfRangeException and a null
        // name throws NullReferenceException.
        switch (name[0]) {
          case 'P': {
            if (name == "PerformanceId") {
                PerformanceId = (System.Sooid)value;
                break;
            }
            goto default;
          }
          case 'S': {
            if (name == "SourcePerformanceIds") {
                // Appends one element per call instead of replacing the list.
                _SourcePerformanceIds.Add((System.Sooid)value);
                break;
            }
            goto default;
          }
          case 'W': {
            if (name == "WorkId") {
                WorkId = (System.Sooid)value;
                break;
            }
            goto default;
          }
          case 'L': {
            if (name == "LengthSeconds") {
                // The cast unboxes, so the boxed type must match exactly: a boxed 5L throws
                // InvalidCastException here.
                LengthSeconds = (int)value;
                break;
            }
            goto default;
          }
          case 'I': {
            if (name == "IsComplete") {
                IsComplete = (bool)value;
                break;
            }
            goto default;
          }
          case 'C': {
            if (name == "ContentHash") {
                ContentHash = (long)value;
                break;
            }
            goto default;
          }
          case 'T': {
            if (name == "Timestamp") {
                Timestamp = (long)value;
                break;
            }
            goto default;
          }
          // Names that match no field, or a name that only shares a first letter with one, are
          // stored as unknown fields.
          default: {
            // Created on the first unknown name, so HasUnknownFields stays false until one
            // arrives.
            if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
            _dynamicmessage.SetField(name, value);
            break;
          }
        }
    }

    public object Clone()
    {
        var o = new Performance();
        // Ids are copied through the setters only when their bit is set, so the copy's flags match
        // the source. With flags 1, the copy gets flags 1 and a default WorkId.
        if ((_setFlag0 & 1u) != 0u) o.PerformanceId = PerformanceId;
        // Sooid is a value type, so the copy's list holds its own values.
        for (var e = _SourcePerformanceIds.GetEnumerator(); e.MoveNext(); )
            o.SourcePerformanceIds.Add(e.Current);
        if ((_setFlag0 & 2u) != 0u) o.WorkId = WorkId;
        // Optional values go straight to the backing fields; no flags are involved.
        o._LengthSeconds = _LengthSeconds;
        o._IsComplete = _IsComplete;
        o._ContentHash = _ContentHash;
        o._Timestamp = _Timestamp;
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        // The array is bracketed by BeginArray and EndArray even with no elements, and each
        // element is written under the array's name.
        writer.WriteField("PerformanceId", _PerformanceId);
        writer.BeginArray("SourcePerformanceIds");
        for (var e = _SourcePerformanceIds.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("SourcePerformanceIds", e.Current);
        writer.EndArray("SourcePerformanceIds");
        writer.WriteField("WorkId", _WorkId);
        if (_LengthSeconds != null) writer.WriteField("LengthSeconds", (int)_LengthSeconds);
        if (_IsComplete != null) writer.WriteField("IsComplete", (bool)_IsComplete);
        if (_ContentHash != null) writer.WriteField("ContentHash", (long)_ContentHash);
        if (_Timestamp != null) writer.WriteField("Timestamp", (long)_Timestamp);
        // Unknown fields are written after all the known ones.
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        // Performance has no object-valued fields, so every name is handed to the unknown-field
        // store.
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
        // With prefix "", the message reads "Non-nullable field /PerformanceId is missing".
        if ((_setFlag0 & 1u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/PerformanceId is missing", prefix));
        if ((_setFlag0 & 2u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/WorkId is missing", prefix));
    }

    public void Clear()
    {
        // Resets the ids to the default Sooid but leaves _setFlag0 and any unknown fields
        // untouched, so ids that were set before still pass Validate.
        _PerformanceId = new System.Sooid();
        _SourcePerformanceIds.Clear();
        _WorkId = new System.Sooid();
        _LengthSeconds = null;
        _IsComplete = null;
        _ContentHash = null;
        _Timestamp = null;
    }

}
}
