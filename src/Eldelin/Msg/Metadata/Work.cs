/*
 * Holds one work record and moves it between three forms: a positional binary stream through
 * Serialize(Stream) and Deserialize, a named-field writer through Serialize(IMessageWriter), and a
 * name-driven builder through SetField and MakeObjectField that a reader can call one field at a
 * time. WorkId and ComposerId are required value fields, so each setter raises its own bit in
 * _setFlag0, and Validate checks those bits, a non-null Title and then every nested message. Names
 * the builder does not recognize go into a DynamicMessage that is created on first use.
 * HasUnknownFields reports that DynamicMessage, Clone copies it, and the named writer emits it
 * after all known fields. Clone gives the copy its own lists and clones each nested message.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// One work with its full metadata: composers, classification, composition dates, sections
/// and parts.
/// </summary>
public class Work : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    /// <summary>
    /// Stays null until SetField or MakeObjectField meets a name it does not know. While it is
    /// null, this object has no unknown fields of its own, although nested messages still may.
    /// </summary>
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    /// <summary>
    /// This is a required value field. The setter raises bit 1 of _setFlag0, so assigning the
    /// default value through the property still counts as set, while an untouched field does not.
    /// </summary>
    System.Sooid _WorkId;
    public System.Sooid WorkId {
        get { return _WorkId; }
        set { _WorkId = value; _setFlag0 |= 1u; }
    }

    /// <summary>
    /// Null means absent. The binary writer uses the optional form for it, and the named writer
    /// leaves it out.
    /// </summary>
    System.Sooid? _ZalsabexWorkId = null;
    public System.Sooid? ZalsabexWorkId {
        get { return _ZalsabexWorkId; }
        set { _ZalsabexWorkId = value; }
    }

    List<System.Sooid> _SourceWorkIds = new List<System.Sooid>();
    public IList<System.Sooid> SourceWorkIds {
        get { return _SourceWorkIds; }
        // The setter copies the incoming sequence into a new list, so later changes to the
        // caller's collection do not reach this object. A null value makes the List constructor
        // throw ArgumentNullException. The getter returns the live list, which SetField and Clone
        // append to.
        set { _SourceWorkIds = new List<System.Sooid>(value); }
    }

    /// <summary>
    /// This is a required value field, tracked by bit 2 of _setFlag0 in the same way as WorkId.
    /// </summary>
    System.Sooid _ComposerId;
    public System.Sooid ComposerId {
        get { return _ComposerId; }
        set { _ComposerId = value; _setFlag0 |= 2u; }
    }

    List<System.Sooid> _ComposerIds = new List<System.Sooid>();
    public IList<System.Sooid> ComposerIds {
        get { return _ComposerIds; }
        set { _ComposerIds = new List<System.Sooid>(value); }
    }

    /// <summary>
    /// Title is required but has no flag bit. Validate only rejects null, so any non-null string
    /// passes.
    /// </summary>
    string _Title;
    public string Title {
        get { return _Title; }
        set { _Title = value; }
    }

    string _Type;
    public string Type {
        get { return _Type; }
        set { _Type = value; }
    }

    string _Form;
    public string Form {
        get { return _Form; }
        set { _Form = value; }
    }

    string _Period;
    public string Period {
        get { return _Period; }
        set { _Period = value; }
    }

    string _MainClassificationNumber;
    public string MainClassificationNumber {
        get { return _MainClassificationNumber; }
        set { _MainClassificationNumber = value; }
    }

    string _SecondaryClassificationNumber;
    public string SecondaryClassificationNumber {
        get { return _SecondaryClassificationNumber; }
        set { _SecondaryClassificationNumber = value; }
    }

    /// <summary>
    /// This is a nested message, and null means absent. Validate and both serializers check for
    /// null before using it.
    /// </summary>
    Eldelin.Msg.Common.DateTime _CompositionStartDate;
    public Eldelin.Msg.Common.DateTime CompositionStartDate {
        get { return _CompositionStartDate; }
        set { _CompositionStartDate = value; }
    }

    Eldelin.Msg.Common.DateTime _CompositionEndDate;
    public Eldelin.Msg.Common.DateTime CompositionEndDate {
        get { return _CompositionEndDate; }
        set { _CompositionEndDate = value; }
    }

    int? _LengthSeconds = null;
    public int? LengthSeconds {
        get { return _LengthSeconds; }
        set { _LengthSeconds = value; }
    }

    bool? _IsGloballyInteresting = null;
    public bool? IsGloballyInteresting {
        get { return _IsGloballyInteresting; }
        set { _IsGloballyInteresting = value; }
    }

    double? _Popularity = null;
    public double? Popularity {
        get { return _Popularity; }
        set { _Popularity = value; }
    }

    /// <summary>
    /// Like the other list properties, the setter replaces the list with a copy, while the getter
    /// exposes the live list.
    /// </summary>
    List<Section> _Sections = new List<Section>();
    public IList<Section> Sections {
        get { return _Sections; }
        set { _Sections = new List<Section>(value); }
    }

    List<Part> _Parts = new List<Part>();
    public IList<Part> Parts {
        get { return _Parts; }
        set { _Parts = new List<Part>(value); }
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

    public Work() 
    {
    }

    /// <summary>
    /// These fixed identifiers describe this message type. They are virtual so that a subclass can
    /// report its own.
    /// </summary>
    public virtual int TypeId { get { return 12; } }
    public virtual int SchemaId { get { return 2; } }
    /// <summary>
    /// Every call returns the same shared instance held by Singleton. Because Work is mutable,
    /// changes made through Empty are visible to every other caller of Empty.
    /// </summary>
    public static Work Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        /// <summary>
        /// The private constructor means Singleton is never instantiated. Only its static Instance
        /// field is used.
        /// </summary>
        Singleton() { }
        public static Work Instance = new Work();
    }

    public string MessageTypeName {
        // This uses the runtime type, so a subclass reports its own full name rather than this
        // class's name.
        get { return GetType().FullName; }
    }

    /// <summary>
    /// Checks this object's own unknown fields first, then both dates, then each section and part
    /// in order. It returns true at the first hit, and false only when nothing anywhere holds
    /// unknown fields.
    /// </summary>
    public bool HasUnknownFields {
        get {
            if (_dynamicmessage != null) return true;
            if (_CompositionStartDate != null && _CompositionStartDate.HasUnknownFields) return true;
            if (_CompositionEndDate != null && _CompositionEndDate.HasUnknownFields) return true;
            for (var e = _Sections.GetEnumerator(); e.MoveNext(); ) 
                if (e.Current.HasUnknownFields) return true;
            for (var e = _Parts.GetEnumerator(); e.MoveNext(); ) 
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
        // WorkId and ComposerId are written whether or not they were ever set. An unset field goes
        // out as the default Sooid, and nothing here consults _setFlag0.
        BinaryMessageUtils.WriteSooid(WorkId, s);
        BinaryMessageUtils.WriteOptionalSooid(ZalsabexWorkId, s);
        BinaryMessageUtils.WriteSooidArray(SourceWorkIds, s);
        BinaryMessageUtils.WriteSooid(ComposerId, s);
        BinaryMessageUtils.WriteSooidArray(ComposerIds, s);
        // Unlike the five strings after it, Title uses the non-optional string form.
        BinaryMessageUtils.WriteString(Title, s);
        BinaryMessageUtils.WriteOptionalString(Type, s);
        BinaryMessageUtils.WriteOptionalString(Form, s);
        BinaryMessageUtils.WriteOptionalString(Period, s);
        BinaryMessageUtils.WriteOptionalString(MainClassificationNumber, s);
        BinaryMessageUtils.WriteOptionalString(SecondaryClassificationNumber, s);
        BinaryMessageUtils.WriteOptionalObject(CompositionStartDate, s);
        BinaryMessageUtils.WriteOptionalObject(CompositionEndDate, s);
        BinaryMessageUtils.WriteOptionalInteger(LengthSeconds, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsGloballyInteresting, s);
        BinaryMessageUtils.WriteOptionalDouble(Popularity, s);
        // Both arrays are always written, even when empty. Fields held in _dynamicmessage have no
        // place in this binary form.
        BinaryMessageUtils.WriteObjectArray(Sections, s);
        BinaryMessageUtils.WriteObjectArray(Parts, s);
        BinaryMessageUtils.WriteOptionalLong(ContentHash, s);
        BinaryMessageUtils.WriteOptionalLong(Timestamp, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        // pos is a shared cursor. Each read starts where the previous one ended, and on return pos
        // sits just past Timestamp, so the caller can keep reading from the same buffer.
        WorkId = BinaryMessageUtils.ReadSooid(r, ref pos);
        ZalsabexWorkId = BinaryMessageUtils.ReadOptionalSooid(r, ref pos);
        // Assigning through the setter copies the returned array into a fresh list, replacing any
        // entries already present.
        SourceWorkIds = BinaryMessageUtils.ReadSooidArray(r, ref pos);
        ComposerId = BinaryMessageUtils.ReadSooid(r, ref pos);
        ComposerIds = BinaryMessageUtils.ReadSooidArray(r, ref pos);
        Title = BinaryMessageUtils.ReadString(r, ref pos);
        Type = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        Form = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        Period = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        MainClassificationNumber = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        SecondaryClassificationNumber = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        // The three leading arguments are passed straight to the reader along with the type name.
        // The cast accepts a null result, leaving the date absent.
        CompositionStartDate = (Eldelin.Msg.Common.DateTime)
          BinaryMessageUtils.ReadOptionalObject(
            1, 2, "Eldelin.Msg.Common.DateTime",
            r, ref pos);
        CompositionEndDate = (Eldelin.Msg.Common.DateTime)
          BinaryMessageUtils.ReadOptionalObject(
            1, 2, "Eldelin.Msg.Common.DateTime",
            r, ref pos);
        LengthSeconds = BinaryMessageUtils.ReadOptionalInteger(r, ref pos);
        IsGloballyInteresting = BinaryMessageUtils.ReadOptionalBoolean(r, ref pos);
        Popularity = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        // The result replaces the whole Sections list through the setter, discarding any sections
        // added earlier.
        Sections =
          BinaryMessageUtils.ReadObjectArray<Section>(
            2, 15, "Eldelin.Msg.Metadata.Section",
            r, ref pos);
        Parts =
          BinaryMessageUtils.ReadObjectArray<Part>(
            2, 16, "Eldelin.Msg.Metadata.Part",
            r, ref pos);
        ContentHash = BinaryMessageUtils.ReadOptionalLong(r, ref pos);
        Timestamp = BinaryMessageUtils.ReadOptionalLong(r, ref pos);
    }

    public override string ToString()
    {
        // Formatting is entirely delegated to StringMessageWriter, which receives the whole
        // object.
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        // Switching on the first character limits how many full string comparisons run per call. A
        // null name throws NullReferenceException, and an empty name throws
        // IndexOutOfRangeException, before any field is matched.
        switch (name[0]) {
          case 'W': {
            if (name == "WorkId") {
                // Each cast unboxes, and unboxing needs the exact type. A boxed value of any other
                // type throws InvalidCastException.
                WorkId = (System.Sooid)value;
                break;
            }
            goto default;
          }
          case 'Z': {
            if (name == "ZalsabexWorkId") {
                // The cast goes to the non-nullable Sooid. A null value throws rather than
                // clearing the field, so this path can only set it.
                ZalsabexWorkId = (System.Sooid)value;
                break;
            }
            goto default;
          }
          case 'S': {
            if (name == "SourceWorkIds") {
                // Appends one element per call instead of replacing the list.
                _SourceWorkIds.Add((System.Sooid)value);
                break;
            }
            if (name == "SecondaryClassificationNumber") {
                SecondaryClassificationNumber = (string)value;
                break;
            }
            if (name == "Sections") {
                // Appends one element per call instead of replacing the list.
                _Sections.Add((Section)value);
                break;
            }
            goto default;
          }
          case 'C': {
            if (name == "ComposerId") {
                // Going through the property raises bit 2, so a value supplied by name counts as
                // set for Validate.
                ComposerId = (System.Sooid)value;
                break;
            }
            if (name == "ComposerIds") {
                // Appends one element per call instead of replacing the list.
                _ComposerIds.Add((System.Sooid)value);
                break;
            }
            if (name == "CompositionStartDate") {
                CompositionStartDate = (Eldelin.Msg.Common.DateTime)value;
                break;
            }
            if (name == "CompositionEndDate") {
                CompositionEndDate = (Eldelin.Msg.Common.DateTime)value;
                break;
            }
            if (name == "ContentHash") {
                // For example, a boxed int 5 throws InvalidCastException here, because unboxing to
                // long needs a boxed long such as 5L.
                ContentHash = (long)value;
                break;
            }
            goto default;
          }
          case 'T': {
            if (name == "Title") {
                Title = (string)value;
                break;
            }
            if (name == "Type") {
                Type = (string)value;
                break;
            }
            if (name == "Timestamp") {
                Timestamp = (long)value;
                break;
            }
            goto default;
          }
          case 'F': {
            if (name == "Form") {
                Form = (string)value;
                break;
            }
            goto default;
          }
          case 'P': {
            if (name == "Period") {
                Period = (string)value;
                break;
            }
            if (name == "Popularity") {
                Popularity = (double)value;
                break;
            }
            if (name == "Parts") {
                // Appends one element per call instead of replacing the list.
                _Parts.Add((Part)value);
                break;
            }
            goto default;
          }
          case 'M': {
            if (name == "MainClassificationNumber") {
                MainClassificationNumber = (string)value;
                break;
            }
            goto default;
          }
          case 'L': {
            if (name == "LengthSeconds") {
                LengthSeconds = (int)value;
                break;
            }
            goto default;
          }
          case 'I': {
            if (name == "IsGloballyInteresting") {
                IsGloballyInteresting = (bool)value;
                break;
            }
            goto default;
          }
          // Names that match no field, or a name that only shares a first letter with one, are
          // stored as unknown fields.
          default: {
            // The DynamicMessage is created on the first unknown name and then reused, so every
            // unknown field set by name collects in one place.
            if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
            _dynamicmessage.SetField(name, value);
            break;
          }
        }
    }

    public object Clone()
    {
        // A new Work starts with all flag bits clear. Required fields are copied through their
        // setters only when set in this object, so the clone's flags match the source exactly.
        var o = new Work();
        if ((_setFlag0 & 1u) != 0u) o.WorkId = WorkId;
        // Optional values, nullables and strings are copied directly into the backing fields.
        // Strings are immutable, so sharing the references keeps the two objects independent.
        o._ZalsabexWorkId = _ZalsabexWorkId;
        for (var e = _SourceWorkIds.GetEnumerator(); e.MoveNext(); )
            o.SourceWorkIds.Add(e.Current);
        if ((_setFlag0 & 2u) != 0u) o.ComposerId = ComposerId;
        for (var e = _ComposerIds.GetEnumerator(); e.MoveNext(); )
            o.ComposerIds.Add(e.Current);
        o._Title = _Title;
        o._Type = _Type;
        o._Form = _Form;
        o._Period = _Period;
        o._MainClassificationNumber = _MainClassificationNumber;
        o._SecondaryClassificationNumber = _SecondaryClassificationNumber;
        // The dates are cloned rather than shared, so editing the clone's dates leaves this
        // object's dates unchanged.
        if (_CompositionStartDate != null) o._CompositionStartDate = (Eldelin.Msg.Common.DateTime)_CompositionStartDate.Clone();
        if (_CompositionEndDate != null) o._CompositionEndDate = (Eldelin.Msg.Common.DateTime)_CompositionEndDate.Clone();
        o._LengthSeconds = _LengthSeconds;
        o._IsGloballyInteresting = _IsGloballyInteresting;
        o._Popularity = _Popularity;
        // Each section and part is cloned into the clone's own list. This relies on every element
        // being non-null.
        for (var e = _Sections.GetEnumerator(); e.MoveNext(); )
            o.Sections.Add((Section)e.Current.Clone());
        for (var e = _Parts.GetEnumerator(); e.MoveNext(); )
            o.Parts.Add((Part)e.Current.Clone());
        o._ContentHash = _ContentHash;
        o._Timestamp = _Timestamp;
        // Unknown fields are cloned as well, so the copy still reports HasUnknownFields and writes
        // those fields.
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        // WorkId, ComposerId and Title are always written, even when unset or null. Optional
        // fields are tested against null first.
        writer.WriteField("WorkId", _WorkId);
        if (_ZalsabexWorkId != null) writer.WriteField("ZalsabexWorkId", (System.Sooid)_ZalsabexWorkId);
        // Every element is written under the array's own name between a BeginArray and EndArray
        // pair that always appear, so an empty list gives just the pair.
        writer.BeginArray("SourceWorkIds");
        for (var e = _SourceWorkIds.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("SourceWorkIds", e.Current);
        writer.EndArray("SourceWorkIds");
        writer.WriteField("ComposerId", _ComposerId);
        writer.BeginArray("ComposerIds");
        for (var e = _ComposerIds.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("ComposerIds", e.Current);
        writer.EndArray("ComposerIds");
        writer.WriteField("Title", _Title);
        if (_Type != null) writer.WriteField("Type", _Type);
        if (_Form != null) writer.WriteField("Form", _Form);
        if (_Period != null) writer.WriteField("Period", _Period);
        if (_MainClassificationNumber != null) writer.WriteField("MainClassificationNumber", _MainClassificationNumber);
        if (_SecondaryClassificationNumber != null) writer.WriteField("SecondaryClassificationNumber", _SecondaryClassificationNumber);
        if (_CompositionStartDate != null) writer.WriteObject("CompositionStartDate", _CompositionStartDate);
        if (_CompositionEndDate != null) writer.WriteObject("CompositionEndDate", _CompositionEndDate);
        if (_LengthSeconds != null) writer.WriteField("LengthSeconds", (int)_LengthSeconds);
        if (_IsGloballyInteresting != null) writer.WriteField("IsGloballyInteresting", (bool)_IsGloballyInteresting);
        if (_Popularity != null) writer.WriteField("Popularity", (double)_Popularity);
        writer.BeginArray("Sections");
        for (var e = _Sections.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Sections", e.Current);
        writer.EndArray("Sections");
        writer.BeginArray("Parts");
        for (var e = _Parts.GetEnumerator(); e.MoveNext(); )
            writer.WriteObject("Parts", e.Current);
        writer.EndArray("Parts");
        if (_ContentHash != null) writer.WriteField("ContentHash", (long)_ContentHash);
        if (_Timestamp != null) writer.WriteField("Timestamp", (long)_Timestamp);
        // Unknown fields are written last, after all known fields, through the DynamicMessage's
        // own serializer.
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
        // Creates the nested message and attaches it before returning it, so the caller fills it
        // in place. A date replaces whatever date was already there, while Sections and Parts gain
        // one new element per call.
        switch (name) {
          case "CompositionStartDate": {
            _CompositionStartDate = new Eldelin.Msg.Common.DateTime();
            return _CompositionStartDate;
          }
          case "CompositionEndDate": {
            _CompositionEndDate = new Eldelin.Msg.Common.DateTime();
            return _CompositionEndDate;
          }
          case "Sections": {
            var tmp = new Section();
            _Sections.Add(tmp);
            return tmp;
          }
          case "Parts": {
            var tmp = new Part();
            _Parts.Add(tmp);
            return tmp;
          }
          // Unknown object names are handed to the DynamicMessage, which is created on first use
          // just as in SetField.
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
        // Sooid is a value type with no null, so the flag bits are the only way to tell missing
        // from set. For example, a Work given only a Title fails here first, with prefix "root"
        // giving "Non-nullable field root/WorkId is missing".
        if ((_setFlag0 & 1u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/WorkId is missing", prefix));
        if ((_setFlag0 & 2u) == 0u)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/ComposerId is missing", prefix));
        if (_Title == null)
            throw new FormatException(
                string.Format(
                  "Non-nullable field {0}/Title is missing", prefix));
        // Nested dates are validated only when present. The prefix is extended by the field name,
        // so "root" becomes "root/CompositionStartDate".
        if (_CompositionStartDate != null) _CompositionStartDate.Validate(prefix + "/CompositionStartDate");
        if (_CompositionEndDate != null) _CompositionEndDate.Validate(prefix + "/CompositionEndDate");
        {
            var index = 0;
            for (var e = _Sections.GetEnumerator(); e.MoveNext(); ) {
                // The index goes before the field name. With prefix "root", the second section is
                // validated as "root[1]/Sections".
                e.Current.Validate(prefix + "[" + index + "]" + "/Sections");
                ++index;
            }
        }
        {
            var index = 0;
            for (var e = _Parts.GetEnumerator(); e.MoveNext(); ) {
                // Parts are numbered separately from sections, starting again at 0.
                e.Current.Validate(prefix + "[" + index + "]" + "/Parts");
                ++index;
            }
        }
    }

    public void Clear()
    {
        // The required value fields go back to a new Sooid, and every reference and nullable field
        // goes back to null.
        _WorkId = new System.Sooid();
        _ZalsabexWorkId = null;
        // Lists are emptied in place rather than replaced, so a list obtained earlier from a
        // getter also appears empty afterwards.
        _SourceWorkIds.Clear();
        _ComposerId = new System.Sooid();
        _ComposerIds.Clear();
        _Title = null;
        _Type = null;
        _Form = null;
        _Period = null;
        _MainClassificationNumber = null;
        _SecondaryClassificationNumber = null;
        _CompositionStartDate = null;
        _CompositionEndDate = null;
        _LengthSeconds = null;
        _IsGloballyInteresting = null;
        _Popularity = null;
        _Sections.Clear();
        _Parts.Clear();
        _ContentHash = null;
        _Timestamp = null;
    }

}
}
