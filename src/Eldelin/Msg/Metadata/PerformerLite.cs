/*
 * Holds a short performer record and moves it between three forms: a fixed-order binary stream
 * through Serialize(Stream) and Deserialize, a named-field writer through
 * Serialize(IMessageWriter), and name-driven building through SetField and MakeObjectField. Names
 * the class does not recognise go into a lazily created DynamicMessage, which HasUnknownFields,
 * Clone and the writer-based Serialize all carry along. Required fields are PerformerId, tracked
 * by a set bit, and Name, tracked by being non-null. Validate checks both and then each nested
 * Image.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// The short form of a performer that lists and search results carry.
/// </summary>
public class PerformerLite : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    /// <summary>
    /// Null until SetField or MakeObjectField receives a name that matches no field. Once created,
    /// its presence alone makes HasUnknownFields true.
    /// </summary>
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    System.Sooid _PerformerId;
    public System.Sooid PerformerId {
        get { return _PerformerId; }
        // Only this setter sets bit 1. Clone copies through it so that the copy also counts as
        // set.
        set { _PerformerId = value; _setFlag0 |= 1u; }
    }

    List<System.Sooid> _SourcePerformerIds = new List<System.Sooid>();
    public IList<System.Sooid> SourcePerformerIds {
        get { return _SourcePerformerIds; }
        // The setter copies the incoming sequence into a new list, so later changes to the
        // caller's collection do not reach this message. The getter hands out the live list, and a
        // null value throws from the List constructor.
        set { _SourcePerformerIds = new List<System.Sooid>(value); }
    }

    /// <summary>
    /// Required but without a flag bit: Validate treats null as missing, so an empty string passes.
    /// </summary>
    string _Name;
    public string Name {
        get { return _Name; }
        set { _Name = value; }
    }

    string _LastFirstName;
    public string LastFirstName {
        get { return _LastFirstName; }
        set { _LastFirstName = value; }
    }

    List<Image> _Images = new List<Image>();
    public IList<Image> Images {
        get { return _Images; }
        set { _Images = new List<Image>(value); }
    }

    /// <summary>
    /// Each nullable field below uses null to mean absent. The optional binary encodings and the
    /// writer-based Serialize both rely on that.
    /// </summary>
    bool? _IsClassicalComposer = null;
    public bool? IsClassicalComposer {
        get { return _IsClassicalComposer; }
        set { _IsClassicalComposer = value; }
    }

    bool? _IsNameOnly = null;
    public bool? IsNameOnly {
        get { return _IsNameOnly; }
        set { _IsNameOnly = value; }
    }

    double? _PerformerPopularity = null;
    public double? PerformerPopularity {
        get { return _PerformerPopularity; }
        set { _PerformerPopularity = value; }
    }

    double? _PerformerWeight = null;
    public double? PerformerWeight {
        get { return _PerformerWeight; }
        set { _PerformerWeight = value; }
    }

    double? _ComposerPopularity = null;
    public double? ComposerPopularity {
        get { return _ComposerPopularity; }
        set { _ComposerPopularity = value; }
    }

    double? _ComposerWeight = null;
    public double? ComposerWeight {
        get { return _ComposerWeight; }
        set { _ComposerWeight = value; }
    }

    public PerformerLite() 
    {
    }

    public virtual int TypeId { get { return 10; } }
    public virtual int SchemaId { get { return 2; } }
    /// <summary>
    /// Returns one shared instance created once through the nested Singleton. Its properties are
    /// settable, so a write to it changes what every caller of Empty sees.
    /// </summary>
    public static PerformerLite Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        Singleton() { }
        public static PerformerLite Instance = new PerformerLite();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    /// <summary>
    /// Looks at this message's own unknown fields first, then asks each Image. Deeper levels are
    /// found only as far as Image.HasUnknownFields reports them.
    /// </summary>
    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            for (var e = _Images.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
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
        BinaryMessageUtils.WriteSooidArray(SourcePerformerIds, s);
        // Name uses the plain string form and LastFirstName the optional form, so the two
        // encodings are not interchangeable on the wire.
        BinaryMessageUtils.WriteString(Name, s);
        BinaryMessageUtils.WriteOptionalString(LastFirstName, s);
        BinaryMessageUtils.WriteObjectArray(Images, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsClassicalComposer, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsNameOnly, s);
        BinaryMessageUtils.WriteOptionalDouble(PerformerPopularity, s);
        BinaryMessageUtils.WriteOptionalDouble(PerformerWeight, s);
        BinaryMessageUtils.WriteOptionalDouble(ComposerPopularity, s);
        BinaryMessageUtils.WriteOptionalDouble(ComposerWeight, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        PerformerId = BinaryMessageUtils.ReadSooid(r, ref pos);
        // Goes through the setter, which copies the array that ReadSooidArray returns into a new
        // list.
        SourcePerformerIds = BinaryMessageUtils.ReadSooidArray(r, ref pos);
        Name = BinaryMessageUtils.ReadString(r, ref pos);
        LastFirstName = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        Images =
          BinaryMessageUtils.ReadObjectArray<Image>(
            2, 26, "Eldelin.Msg.Metadata.Image",
            r, ref pos);
        IsClassicalComposer = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        IsNameOnly = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        PerformerPopularity = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        PerformerWeight = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        ComposerPopularity = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        ComposerWeight = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        // Switches on the first letter and then compares the full name. An empty name throws
        // IndexOutOfRangeException here, and a null name throws NullReferenceException.
        switch (name[0]) {
          case 'P': {
            if (name == "PerformerId") {
                PerformerId = (System.Sooid)value;
                break;
            }
            if (name == "PerformerPopularity") {
                // The cast unboxes, so value must be a boxed double. A boxed int or float throws
                // InvalidCastException instead of converting.
                PerformerPopularity = (double)value;
                break;
            }
            if (name == "PerformerWeight") {
                PerformerWeight = (double)value;
                break;
            }
            goto default;
          }
          case 'S': {
            if (name == "SourcePerformerIds") {
                // Appends one element per call instead of replacing the list.
                _SourcePerformerIds.Add((System.Sooid)value);
                break;
            }
            goto default;
          }
          case 'N': {
            if (name == "Name") {
                Name = (string)value;
                break;
            }
            goto default;
          }
          case 'L': {
            if (name == "LastFirstName") {
                LastFirstName = (string)value;
                break;
            }
            goto default;
          }
          case 'I': {
            if (name == "Images") {
                // Appends one element per call instead of replacing the list.
                _Images.Add((Image)value);
                break;
            }
            if (name == "IsClassicalComposer") {
                // Same unboxing rule as above: only a boxed bool is accepted.
                IsClassicalComposer = (bool)value;
                break;
            }
            if (name == "IsNameOnly") {
                IsNameOnly = (bool)value;
                break;
            }
            goto default;
          }
          case 'C': {
            if (name == "ComposerPopularity") {
                ComposerPopularity = (double)value;
                break;
            }
            if (name == "ComposerWeight") {
                ComposerWeight = (double)value;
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
        var o = new PerformerLite();
        // Copies PerformerId only when bit 1 is set. An unset source therefore gives an unset
        // copy, and Validate fails the same way on both.
        if ((_setFlag0 & 1u) != 0u) o.PerformerId = PerformerId;
        // Sooid elements are added as they are, without a Clone call.
        for (var e = _SourcePerformerIds.GetEnumerator(); e.MoveNext(); )
            o.SourcePerformerIds.Add(e.Current);
        o._Name = _Name;
        o._LastFirstName = _LastFirstName;
        // Each Image is copied through its own Clone. The copy's list is the one its field
        // initializer created.
        for (var e = _Images.GetEnumerator(); e.MoveNext(); )
            o.Images.Add((Image)e.Current.Clone());
        o._IsClassicalComposer = _IsClassicalComposer;
        o._IsNameOnly = _IsNameOnly;
        o._PerformerPopularity = _PerformerPopularity;
        o._PerformerWeight = _PerformerWeight;
        o._ComposerPopularity = _ComposerPopularity;
        o._ComposerWeight = _ComposerWeight;
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        // PerformerId and Name are written unconditionally, unlike the optional fields below. A
        // null Name is passed straight to writer.WriteField.
        writer.WriteField("PerformerId", _PerformerId);
        writer.BeginArray("SourcePerformerIds");
        for (var e = _SourcePerformerIds.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("SourcePerformerIds", e.Current);
        writer.EndArray("SourcePerformerIds");
        writer.WriteField("Name", _Name);
        if (_LastFirstName != null) writer.WriteField("LastFirstName", _LastFirstName);
        writer.BeginArray("Images");
        for (var e = _Images.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Images", e.Current);
        writer.EndArray("Images");
        if (_IsClassicalComposer != null) writer.WriteField("IsClassicalComposer", (bool)_IsClassicalComposer);
        if (_IsNameOnly != null) writer.WriteField("IsNameOnly", (bool)_IsNameOnly);
        if (_PerformerPopularity != null) writer.WriteField("PerformerPopularity", (double)_PerformerPopularity);
        if (_PerformerWeight != null) writer.WriteField("PerformerWeight", (double)_PerformerWeight);
        if (_ComposerPopularity != null) writer.WriteField("ComposerPopularity", (double)_ComposerPopularity);
        if (_ComposerWeight != null) writer.WriteField("ComposerWeight", (double)_ComposerWeight);
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          // Appends a new empty Image and returns it for the caller to fill. Each call with
          // "Images" adds one more element.
          case "Images": {
            var tmp = new Image();
            _Images.Add(tmp);
            return tmp;
          }
          // Every other name goes to the dynamic message, including names of this class's
          // non-object fields such as Name.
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
        // A string has null as its unset value, so no flag bit is needed for Name.
        if (_Name == null)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/Name is missing", prefix));
        {
            var index = 0;
            for (var e = _Images.GetEnumerator(); e.MoveNext(); ) {
                // The index goes before the field name. For example, prefix "root" gives
                // "root[0]/Images" for the first image and "root[1]/Images" for the second.
                e.Current.Validate(prefix + "[" + index + "]" + "/Images");
                ++index;
            }
        }
    }

    public void Clear()
    {
        // Clear resets every field but leaves _setFlag0 and _dynamicmessage as they were. After
        // Clear, a PerformerId bit set earlier still counts as set, and unknown fields are kept.
        _PerformerId = new System.Sooid();
        _SourcePerformerIds.Clear();
        _Name = null;
        _LastFirstName = null;
        _Images.Clear();
        _IsClassicalComposer = null;
        _IsNameOnly = null;
        _PerformerPopularity = null;
        _PerformerWeight = null;
        _ComposerPopularity = null;
        _ComposerWeight = null;
    }

}
}
