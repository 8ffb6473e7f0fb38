/*
 * Holds the short form of a work as a message that can be read from and written to a binary
 * stream, and also filled or written by field name through SetField, MakeObjectField and
 * IMessageWriter. The required value fields WorkId and ComposerId record a bit in _setFlag0 when
 * their setters run, and Validate and Clone both read those bits, so only assignments made through
 * the properties count. Names the type doesn't know are kept in a DynamicMessage that is created
 * on first use. Serialize(IMessageWriter), Clone and HasUnknownFields all carry that
 * DynamicMessage along. The two composition dates are nested messages, and each is cloned,
 * validated and checked for unknown fields in turn.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Messaging;


namespace Eldelin.Msg.Metadata
{
/// <summary>
/// The short form of a work that lists and search results carry.
/// </summary>
public class WorkLite : IBinaryMessage, ICloneable, IReportsUnknownFields
{
    /// <summary>
    /// Holds fields whose names this type doesn't know. Null means none were ever stored, and
    /// SetField or MakeObjectField create it on first use.
    /// </summary>
    DynamicMessage _dynamicmessage;

    /// <summary>
    /// One bit per required value field, in declaration order. A bit is set only by the
    /// property setter, so Validate can tell a field that was never set from one set to zero.
    /// </summary>
    uint _setFlag0;

    /// <summary>
    /// Bit 1u of _setFlag0 records that this was assigned through the property, because the value
    /// alone can't show whether it was ever set.
    /// </summary>
    System.Sooid _WorkId;
    public System.Sooid WorkId {
        get { return _WorkId; }
        set { _WorkId = value; _setFlag0 |= 1u; }
    }

    /// <summary>
    /// Never null: it starts empty, and the setter copies the given elements into a new List. Later
    /// changes to the caller's collection therefore don't reach this list, and passing null to the
    /// setter throws.
    /// </summary>
    List<System.Sooid> _SourceWorkIds = new List<System.Sooid>();
    public IList<System.Sooid> SourceWorkIds {
        get { return _SourceWorkIds; }
        set { _SourceWorkIds = new List<System.Sooid>(value); }
    }

    /// <summary>
    /// Bit 2u of _setFlag0 marks this as set, and Validate checks it right after WorkId.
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
    /// Title is required, but unlike the ids it has no flag bit: Validate treats null as missing.
    /// </summary>
    string _Title;
    public string Title {
        get { return _Title; }
        set { _Title = value; }
    }

    string _Period;
    public string Period {
        get { return _Period; }
        set { _Period = value; }
    }

    string _Form;
    public string Form {
        get { return _Form; }
        set { _Form = value; }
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

    /// <summary>
    /// Optional scalars use null for absent. The binary writers take them as optional values, and
    /// Serialize(IMessageWriter) skips them when null.
    /// </summary>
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

    List<System.Sooid> _SampleAlbumCoverIds = new List<System.Sooid>();
    public IList<System.Sooid> SampleAlbumCoverIds {
        get { return _SampleAlbumCoverIds; }
        set { _SampleAlbumCoverIds = new List<System.Sooid>(value); }
    }

    double? _Popularity = null;
    public double? Popularity {
        get { return _Popularity; }
        set { _Popularity = value; }
    }

    double? _Weight = null;
    public double? Weight {
        get { return _Weight; }
        set { _Weight = value; }
    }

    public WorkLite() 
    {
    }

    /// <summary>
    /// Fixed constants of this message type, returned unchanged on every call; derived types can
    /// override them.
    /// </summary>
    public virtual int TypeId { get { return 14; } }
    public virtual int SchemaId { get { return 2; } }
    /// <summary>
    /// Returns the same instance on every call, created once when the static field of Singleton is
    /// initialized.
    /// </summary>
    public static WorkLite Empty { get { return Singleton.Instance; } }

    internal class Singleton
    {
        /// <summary>
        /// The private constructor means Singleton itself is never instantiated; the class only
        /// holds the static field.
        /// </summary>
        Singleton() { }
        public static WorkLite Instance = new WorkLite();
    }

    public string MessageTypeName {
        get { return GetType().FullName; }
    }

    public bool HasUnknownFields {
        get {
            // A non-null _dynamicmessage counts at once, whatever it holds. Otherwise the two
            // nested dates are asked, each only when present.
            if (_dynamicmessage != null) return true;
            if (_CompositionStartDate != null && _CompositionStartDate.HasUnknownFields) return true;
            if (_CompositionEndDate != null && _CompositionEndDate.HasUnknownFields) return true;
            return false;
        }
    }

    /// <summary>
    /// This field order is the wire format. Deserialize reads in the same order, and any change to
    /// one must be made in the other.
    /// </summary>
    public virtual void Serialize(Stream s)
    {
        // WorkId and ComposerId are written with the non-optional writers whether or not their
        // flag bits are set.
        BinaryMessageUtils.WriteSooid(WorkId, s);
        BinaryMessageUtils.WriteSooidArray(SourceWorkIds, s);
        BinaryMessageUtils.WriteSooid(ComposerId, s);
        BinaryMessageUtils.WriteSooidArray(ComposerIds, s);
        BinaryMessageUtils.WriteString(Title, s);
        BinaryMessageUtils.WriteOptionalString(Period, s);
        BinaryMessageUtils.WriteOptionalString(Form, s);
        BinaryMessageUtils.WriteOptionalString(MainClassificationNumber, s);
        BinaryMessageUtils.WriteOptionalString(SecondaryClassificationNumber, s);
        // The nested dates are written with WriteOptionalObject and read back with
        // ReadOptionalObject in the same two positions.
        BinaryMessageUtils.WriteOptionalObject(CompositionStartDate, s);
        BinaryMessageUtils.WriteOptionalObject(CompositionEndDate, s);
        BinaryMessageUtils.WriteOptionalInteger(LengthSeconds, s);
        BinaryMessageUtils.WriteOptionalBoolean(IsGloballyInteresting, s);
        BinaryMessageUtils.WriteSooidArray(SampleAlbumCoverIds, s);
        BinaryMessageUtils.WriteOptionalDouble(Popularity, s);
        BinaryMessageUtils.WriteOptionalDouble(Weight, s);
    }

    /// <summary>
    /// Assigns through the properties, so every required field read counts as set.
    /// </summary>
    public virtual void Deserialize(byte[] r, ref int pos)
    {
        // pos starts at this message's first byte, and each read moves it past what it consumed.
        // After the last read it points just past this message.
        WorkId = BinaryMessageUtils.ReadSooid(r, ref pos);
        // Going through the setter copies the read list into a fresh List rather than keeping the
        // returned one.
        SourceWorkIds = BinaryMessageUtils.ReadSooidArray(r, ref pos);
        ComposerId = BinaryMessageUtils.ReadSooid(r, ref pos);
        ComposerIds = BinaryMessageUtils.ReadSooidArray(r, ref pos);
        Title = BinaryMessageUtils.ReadString(r, ref pos);
        Period = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        Form = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        MainClassificationNumber = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        SecondaryClassificationNumber = BinaryMessageUtils.ReadOptionalString(r, ref pos);
        // The read object is cast to the expected class, and a null result passes through that
        // cast as null.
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
        SampleAlbumCoverIds = BinaryMessageUtils.ReadSooidArray(r, ref pos);
        Popularity = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
        Weight = BinaryMessageUtils.ReadOptionalDouble(r, ref pos);
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    /// <summary>
    /// Routes a named value to its field by first character, then by full name. A null name throws
    /// NullReferenceException and an empty one IndexOutOfRangeException at name[0]. Value fields
    /// are unboxed, so value must be a boxed instance of the exact target type: Weight takes a
    /// boxed double, while a boxed int or null throws.
    /// </summary>
    public void SetField(string name, object value)
    {
        // Example: "Weight" enters case 'W', fails the WorkId test, matches Weight and breaks.
        // "Wx" enters the same case, matches nothing and jumps to default.
        switch (name[0]) {
          case 'W': {
            if (name == "WorkId") {
                // Assigning through the property sets bit 1u, so an id set here passes Validate.
                WorkId = (System.Sooid)value;
                break;
            }
            if (name == "Weight") {
                Weight = (double)value;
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
            if (name == "SampleAlbumCoverIds") {
                // Appends one element per call instead of replacing the list.
                _SampleAlbumCoverIds.Add((System.Sooid)value);
                break;
            }
            goto default;
          }
          case 'C': {
            if (name == "ComposerId") {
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
            goto default;
          }
          case 'T': {
            if (name == "Title") {
                Title = (string)value;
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
            goto default;
          }
          case 'F': {
            if (name == "Form") {
                Form = (string)value;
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
            // Created on the first unknown name and reused after that, so all unknown fields of
            // one message gather in a single DynamicMessage.
            if (_dynamicmessage == null) _dynamicmessage = new DynamicMessage();
            _dynamicmessage.SetField(name, value);
            break;
          }
        }
    }

    /// <summary>
    /// Builds a new instance field by field. Ids are copied through their setters only when their
    /// flag bit is set, so the clone keeps exactly the same bits. With _setFlag0 == 1, the clone
    /// gets WorkId and bit 1u but leaves ComposerId at its default with bit 2u clear.
    /// </summary>
    public object Clone()
    {
        var o = new WorkLite();
        if ((_setFlag0 & 1u) != 0u) o.WorkId = WorkId;
        // Elements are added to the clone's own list, so the two lists can change independently
        // afterwards.
        for (var e = _SourceWorkIds.GetEnumerator(); e.MoveNext(); )
            o.SourceWorkIds.Add(e.Current);
        if ((_setFlag0 & 2u) != 0u) o.ComposerId = ComposerId;
        for (var e = _ComposerIds.GetEnumerator(); e.MoveNext(); )
            o.ComposerIds.Add(e.Current);
        // Strings and nullable scalars are copied directly: strings are immutable and the rest are
        // values, so sharing them is harmless.
        o._Title = _Title;
        o._Period = _Period;
        o._Form = _Form;
        o._MainClassificationNumber = _MainClassificationNumber;
        o._SecondaryClassificationNumber = _SecondaryClassificationNumber;
        // Nested dates and the unknown fields are cloned, so changes to the copy's nested messages
        // don't reach this instance.
        if (_CompositionStartDate != null) o._CompositionStartDate = (Eldelin.Msg.Common.DateTime)_CompositionStartDate.Clone();
        if (_CompositionEndDate != null) o._CompositionEndDate = (Eldelin.Msg.Common.DateTime)_CompositionEndDate.Clone();
        o._LengthSeconds = _LengthSeconds;
        o._IsGloballyInteresting = _IsGloballyInteresting;
        for (var e = _SampleAlbumCoverIds.GetEnumerator(); e.MoveNext(); )
            o.SampleAlbumCoverIds.Add(e.Current);
        o._Popularity = _Popularity;
        o._Weight = _Weight;
        if (_dynamicmessage != null)
            o._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone();
        return o;
    }

    /// <summary>
    /// Optional fields are written only when they hold a value; arrays are written even when empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
        // Required fields are written unconditionally, even when unset. Each array element is
        // written under the array's own name between BeginArray and EndArray.
        writer.WriteField("WorkId", _WorkId);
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
        if (_Period != null) writer.WriteField("Period", _Period);
        if (_Form != null) writer.WriteField("Form", _Form);
        if (_MainClassificationNumber != null) writer.WriteField("MainClassificationNumber", _MainClassificationNumber);
        if (_SecondaryClassificationNumber != null) writer.WriteField("SecondaryClassificationNumber", _SecondaryClassificationNumber);
        if (_CompositionStartDate != null) writer.WriteObject("CompositionStartDate", _CompositionStartDate);
        if (_CompositionEndDate != null) writer.WriteObject("CompositionEndDate", _CompositionEndDate);
        if (_LengthSeconds != null) writer.WriteField("LengthSeconds", (int)_LengthSeconds);
        if (_IsGloballyInteresting != null) writer.WriteField("IsGloballyInteresting", (bool)_IsGloballyInteresting);
        writer.BeginArray("SampleAlbumCoverIds");
        for (var e = _SampleAlbumCoverIds.GetEnumerator(); e.MoveNext(); )
            writer.WriteField("SampleAlbumCoverIds", e.Current);
        writer.EndArray("SampleAlbumCoverIds");
        if (_Popularity != null) writer.WriteField("Popularity", (double)_Popularity);
        if (_Weight != null) writer.WriteField("Weight", (double)_Weight);
        // Unknown fields are written last, after all known ones.
        if (_dynamicmessage != null) _dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// Gives the caller an empty nested message to fill. A known date name replaces any existing
    /// date with a fresh one, so a second call discards the first. Any other name is handed to the
    /// DynamicMessage, which is created if needed.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
        switch (name) {
          case "CompositionStartDate": {
            _CompositionStartDate = new Eldelin.Msg.Common.DateTime();
            return _CompositionStartDate;
          }
          case "CompositionEndDate": {
            _CompositionEndDate = new Eldelin.Msg.Common.DateTime();
            return _CompositionEndDate;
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
        // Example: a message that had only WorkId assigned has _setFlag0 == 1. It passes this test
        // and throws at the next one, naming "{prefix}/ComposerId".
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
        // Nested dates are checked only when present, with the field name appended to the path:
        // prefix "root" becomes "root/CompositionStartDate". No other optional field is checked.
        if (_CompositionStartDate != null) _CompositionStartDate.Validate(prefix + "/CompositionStartDate");
        if (_CompositionEndDate != null) _CompositionEndDate.Validate(prefix + "/CompositionEndDate");
    }

    public void Clear()
    {
        _WorkId = new System.Sooid();
        // Lists are emptied in place, so a list a caller took from a getter is still the one this
        // message uses.
        _SourceWorkIds.Clear();
        _ComposerId = new System.Sooid();
        _ComposerIds.Clear();
        _Title = null;
        _Period = null;
        _Form = null;
        _MainClassificationNumber = null;
        _SecondaryClassificationNumber = null;
        _CompositionStartDate = null;
        _CompositionEndDate = null;
        _LengthSeconds = null;
        _IsGloballyInteresting = null;
        _SampleAlbumCoverIds.Clear();
        _Popularity = null;
        _Weight = null;
    }

}
}
