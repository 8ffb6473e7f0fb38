/*
 * Defines message types for local works, performances, lyrics, instrumentation and disc links,
 * each built the same way. A reader fills an instance with SetField and MakeObjectField, Validate
 * checks required fields, and Serialize writes it back out through an IMessageWriter. Any field
 * name a type does not recognise goes into a DynamicMessage, which is created on first use.
 * HasUnknownFields, Clone and Serialize carry that store along with the named fields. Required
 * value-type fields are tracked with bits in _setFlag0, because their default values cannot show
 * whether they were ever assigned.
 */
using System;
using System.Collections.Generic;
using Messaging;
using System;
using Zalsabex.Broker.Api;
using Eldelin.Msg.Metadata;

namespace MusicDb
{
/// <summary>
/// Message holding a work title and a list of composer ids. Title is required, and the list may be
/// empty.
/// </summary>
public class LocalWorkMetadata : IMessage, ICloneable , IReportsUnknownFields
{
    /// <summary>
    /// Stays null until SetField or MakeObjectField meets a name this type does not handle, so null
    /// means no unknown fields.
    /// </summary>
    private DynamicMessage _dynamicmessage;
    private string _Title;
    private List<Sooid> _ComposerIds = new List<Sooid>();

    /// <summary>
    /// Returns the one instance held by the nested Singleton class, so every caller gets the same
    /// object.
    /// </summary>
    public static LocalWorkMetadata Empty
    {
        get { return Singleton.Instance; }
    }
    /// <summary>
    /// Uses the runtime type, so a subclass reports its own full name rather than
    /// "MusicDb.LocalWorkMetadata".
    /// </summary>
    public string MessageTypeName { get { return GetType().FullName; } }

    public bool HasUnknownFields
    {
        get
        {
            // Only the unknown-field store is checked, because Title and the Sooid items have no
            // nested messages.
            if (_dynamicmessage != null) return true;
            return false;
        }
    }
    public string Title
    {
        get { return _Title; }
        set { _Title = value; }
    }
    public System.Collections.Generic.IList<Sooid> ComposerIds
    {
        get { return _ComposerIds; }
        // Copies the incoming sequence into a new list, so later changes to the caller's list do
        // not reach this message. A null argument makes the List constructor throw
        // ArgumentNullException.
        set { _ComposerIds = new System.Collections.Generic.List<Sooid>(value); }
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        // Switches on the first character to narrow the string comparisons. A null name throws
        // NullReferenceException and an empty name throws IndexOutOfRangeException. A name with a
        // matching first letter but different text falls through to the unknown-field store.
        switch(name[0])
        {
        case 'T':
            if (name == "Title") { string castValue = (string)value; Title = castValue; return; }
            break;
        case 'C':
            // Each call appends one id, so a repeated ComposerIds field builds the list one
            // element at a time instead of replacing it.
            if (name == "ComposerIds") { Sooid castValue = (Sooid)value; _ComposerIds.Add(castValue); return; }
            break;
        }
        // Any name not handled above is kept rather than rejected, so it can be serialized again
        // later.
        if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
        _dynamicmessage.SetField(name, value);
    }

    /// <summary>
    /// Sooid is a value type (it is used as Sooid? elsewhere in this file), so adding the items
    /// copies them. The unknown-field store is cloned separately, so the copy shares no mutable
    /// state with the original.
    /// </summary>
    public object Clone()
    {
        var copy = new LocalWorkMetadata();
        copy.Title = Title;
        foreach (var item in _ComposerIds) { copy.ComposerIds.Add(item); }
        if (_dynamicmessage != null) { copy._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
        return copy;
    }
    public void Serialize(IMessageWriter writer)
    {
        // Title is written even when null, because it is a required field.
        writer.WriteField("Title", _Title);
        // The array markers are written even when the list is empty, so an empty list still
        // appears as an empty array.
        writer.BeginArray("ComposerIds");
        foreach (var item in _ComposerIds) { writer.WriteField("ComposerIds", item); }
        writer.EndArray("ComposerIds");
        if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
    }

    /// <summary>
    /// This type has no object-valued fields, so every nested object request goes to the
    /// unknown-field store.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
        if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
        return _dynamicmessage.MakeObjectField(name);
    }

    /// <summary>
    /// Only Title is required. A prefix of "works[0]" produces the message "Non-nullable field
    /// works[0]/Title is missing".
    /// </summary>
    public void Validate(string prefix)
    {
        if (_Title == null) { throw new System.FormatException(string.Format("Non-nullable field {0}/Title is missing", prefix)); }
    }

    public void Clear()
    {
        _Title = null;
        _ComposerIds.Clear();
    }
    /// <summary>
    /// Holds the instance behind Empty. The private constructor keeps the holder itself from being
    /// created.
    /// </summary>
    internal class Singleton
    {
        private Singleton() {}
        public static LocalWorkMetadata Instance = new LocalWorkMetadata();
    }
}
/// <summary>
/// Message with two lists of InstrumentationElement, Summary and Details. It forwards unknown-field
/// checks, cloning and validation to each element.
/// </summary>
public class Instrumentation : IMessage, ICloneable , IReportsUnknownFields
{
    private DynamicMessage _dynamicmessage;
    private List<InstrumentationElement> _Summary = new List<InstrumentationElement>();
    private List<InstrumentationElement> _Details = new List<InstrumentationElement>();

    public static Instrumentation Empty
    {
        get { return Singleton.Instance; }
    }
    public string MessageTypeName { get { return GetType().FullName; } }

    public bool HasUnknownFields
    {
        get
        {
            if (_dynamicmessage != null) return true;
            // An unknown field in any nested element counts, so a true result can come from an
            // element and not from this object.
            foreach (var item in _Summary) { if (item.HasUnknownFields) return true; }
            foreach (var item in _Details) { if (item.HasUnknownFields) return true; }
            return false;
        }
    }
    public System.Collections.Generic.IList<InstrumentationElement> Summary
    {
        get { return _Summary; }
        // The setter copies the sequence into a new list. The getter returns the live list, which
        // Clone and the readers add to directly.
        set { _Summary = new System.Collections.Generic.List<InstrumentationElement>(value); }
    }
    public System.Collections.Generic.IList<InstrumentationElement> Details
    {
        get { return _Details; }
        set { _Details = new System.Collections.Generic.List<InstrumentationElement>(value); }
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch(name[0])
        {
        case 'S':
            // The value must already be an InstrumentationElement, otherwise the cast throws
            // InvalidCastException. Repeated Summary fields append to the list.
            if (name == "Summary") { InstrumentationElement castValue = (InstrumentationElement)value; _Summary.Add(castValue); return; }
            break;
        case 'D':
            if (name == "Details") { InstrumentationElement castValue = (InstrumentationElement)value; _Details.Add(castValue); return; }
            break;
        }
        if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
        _dynamicmessage.SetField(name, value);
    }

    public object Clone()
    {
        var copy = new Instrumentation();
        // Each element is cloned, so changes to an element in the copy do not affect the original.
        foreach (var item in _Summary) { copy.Summary.Add((InstrumentationElement)item.Clone()); }
        foreach (var item in _Details) { copy.Details.Add((InstrumentationElement)item.Clone()); }
        if (_dynamicmessage != null) { copy._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
        return copy;
    }
    public void Serialize(IMessageWriter writer)
    {
        writer.BeginArray("Summary");
        // Elements are written as nested objects under the array name. An empty list still yields
        // a matching BeginArray and EndArray pair.
        foreach (var item in _Summary) { writer.WriteObject("Summary", item); }
        writer.EndArray("Summary");
        writer.BeginArray("Details");
        foreach (var item in _Details) { writer.WriteObject("Details", item); }
        writer.EndArray("Details");
        if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
    }

    public IMessage MakeObjectField(string name)
    {
        // Adds a new empty element to the list first and returns it for the caller to fill in. An
        // element that is never filled stays in the list and fails its own Validate.
        if (name == "Summary") { var field = new InstrumentationElement(); _Summary.Add(field); return field; }
        if (name == "Details") { var field = new InstrumentationElement(); _Details.Add(field); return field; }
        if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
        return _dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
        var itemIndex = 0;
        // The index goes into the prefix before the list name. A prefix "i" with a missing Type on
        // the third Summary element gives "Non-nullable field i[2]/Summary/Type is missing".
        foreach (var item in _Summary) { item.Validate(prefix + "[" + itemIndex + "]/Summary"); ++itemIndex; }
        itemIndex = 0;
        foreach (var item in _Details) { item.Validate(prefix + "[" + itemIndex + "]/Details"); ++itemIndex; }
    }

    public void Clear()
    {
        _Summary.Clear();
        _Details.Clear();
    }
    internal class Singleton
    {
        private Singleton() {}
        public static Instrumentation Instance = new Instrumentation();
    }
}
/// <summary>
/// One instrumentation entry with a required Type and Name and an optional custom flag and count.
/// </summary>
public class InstrumentationElement : IMessage, ICloneable , IReportsUnknownFields
{
    private DynamicMessage _dynamicmessage;
    /// <summary>
    /// Bit 0x1 records that Type was assigned. An enum always holds some value, so a null check
    /// cannot tell whether it was set.
    /// </summary>
    private uint _setFlag0;
    private InstrumentationElementType _Type;
    private string _Name;
    private bool? _IsCustom;
    private int? _Count;

    public static InstrumentationElement Empty
    {
        get { return Singleton.Instance; }
    }
    public string MessageTypeName { get { return GetType().FullName; } }

    public bool HasUnknownFields
    {
        get
        {
            if (_dynamicmessage != null) return true;
            return false;
        }
    }
    public InstrumentationElementType Type
    {
        get { return _Type; }
        // Every assignment sets the bit, including an assignment of the enum's default value.
        set { _Type = value; _setFlag0 |= 0x1u; }
    }
    public string Name
    {
        get { return _Name; }
        set { _Name = value; }
    }
    public bool? IsCustom
    {
        get { return _IsCustom; }
        set { _IsCustom = value; }
    }
    public int? Count
    {
        get { return _Count; }
        set { _Count = value; }
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch(name[0])
        {
        case 'T':
            // Enum parsing is handed to EnumHelper.SetFieldParse, which also receives the
            // unknown-field store by reference. The result goes through the property so the Type
            // bit is set.
            if (name == "Type") { InstrumentationElementType castValue = EnumHelper.SetFieldParse<InstrumentationElementType>(name, value, ref _dynamicmessage); Type = castValue; return; }
            break;
        case 'N':
            if (name == "Name") { string castValue = (string)value; Name = castValue; return; }
            break;
        case 'I':
            // Unboxing needs a boxed bool exactly. A different boxed type throws
            // InvalidCastException.
            if (name == "IsCustom") { bool castValue = (bool)value; IsCustom = castValue; return; }
            break;
        case 'C':
            // The value must be a boxed int. A boxed long, for example, throws
            // InvalidCastException rather than converting.
            if (name == "Count") { int castValue = (int)value; Count = castValue; return; }
            break;
        }
        if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
        _dynamicmessage.SetField(name, value);
    }

    public object Clone()
    {
        var copy = new InstrumentationElement();
        // Assigning through the property sets the copy's Type bit whatever the source's bit was.
        copy.Type = Type;
        copy.Name = Name;
        copy.IsCustom = IsCustom;
        copy.Count = Count;
        if (_dynamicmessage != null) { copy._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
        return copy;
    }
    public void Serialize(IMessageWriter writer)
    {
        // Type is left out when its name is "Messaging_Unknown". It is compared by name rather
        // than by enum value.
        if (_Type.ToString() != "Messaging_Unknown") { writer.WriteField("Type", _Type.ToString()); }
        writer.WriteField("Name", _Name);
        // Optional fields are written only when they hold a value, so null is shown by leaving the
        // field out.
        if (_IsCustom != null) writer.WriteField("IsCustom", _IsCustom.Value);
        if (_Count != null) writer.WriteField("Count", _Count.Value);
        if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
    }

    public IMessage MakeObjectField(string name)
    {
        if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
        return _dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
        // Type is checked before Name, so when both are missing only the Type error is reported.
        if ((_setFlag0 & 0x1u) == 0) { throw new System.FormatException(string.Format("Non-nullable field {0}/Type is missing", prefix)); }
        if (_Name == null) { throw new System.FormatException(string.Format("Non-nullable field {0}/Name is missing", prefix)); }
    }

    public void Clear()
    {
        // Type goes back to Instrument, not to an unknown value, so after Clear it is written by
        // Serialize.
        _Type = InstrumentationElementType.Instrument;
        _Name = null;
        _IsCustom = null;
        _Count = null;
    }
    internal class Singleton
    {
        private Singleton() {}
        public static InstrumentationElement Instance = new InstrumentationElement();
    }
}
/// <summary>
/// Message for one performance: a required PerformanceId, an optional timestamp and id, an optional
/// nested LocalPerformanceMetadata, and an optional flag.
/// </summary>
public class LocalPerformance : IMessage, ICloneable , IReportsUnknownFields
{
    private DynamicMessage _dynamicmessage;
    private uint _setFlag0;
    private Sooid _PerformanceId;
    private long? _Timestamp;
    /// <summary>
    /// Nullable&lt;Sooid&gt; is only allowed because Sooid is a struct, which is why PerformanceId
    /// needs a set bit instead of a null check.
    /// </summary>
    private Sooid? _MetadataPerformanceId;
    private LocalPerformanceMetadata _LocalMetadata;
    private bool? _MungedIsInteresting;

    public static LocalPerformance Empty
    {
        get { return Singleton.Instance; }
    }
    public string MessageTypeName { get { return GetType().FullName; } }

    public bool HasUnknownFields
    {
        get
        {
            if (_dynamicmessage != null) return true;
            // Unknown fields are also looked for in the nested metadata when it is present.
            if (_LocalMetadata != null && _LocalMetadata.HasUnknownFields) return true;
            return false;
        }
    }
    public Sooid PerformanceId
    {
        get { return _PerformanceId; }
        set { _PerformanceId = value; _setFlag0 |= 0x1u; }
    }
    public long? Timestamp
    {
        get { return _Timestamp; }
        set { _Timestamp = value; }
    }
    public Sooid? MetadataPerformanceId
    {
        get { return _MetadataPerformanceId; }
        set { _MetadataPerformanceId = value; }
    }
    public LocalPerformanceMetadata LocalMetadata
    {
        get { return _LocalMetadata; }
        set { _LocalMetadata = value; }
    }
    public bool? MungedIsInteresting
    {
        get { return _MungedIsInteresting; }
        set { _MungedIsInteresting = value; }
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch(name[0])
        {
        case 'P':
            if (name == "PerformanceId") { Sooid castValue = (Sooid)value; PerformanceId = castValue; return; }
            break;
        case 'T':
            // Needs a boxed long. A boxed int throws InvalidCastException.
            if (name == "Timestamp") { long castValue = (long)value; Timestamp = castValue; return; }
            break;
        // Both names start with 'M', so this case tries each in turn before falling through.
        case 'M':
            if (name == "MetadataPerformanceId") { Sooid castValue = (Sooid)value; MetadataPerformanceId = castValue; return; }
            if (name == "MungedIsInteresting") { bool castValue = (bool)value; MungedIsInteresting = castValue; return; }
            break;
        case 'L':
            // A whole LocalPerformanceMetadata can be set directly here. MakeObjectField is the
            // other way to supply it.
            if (name == "LocalMetadata") { LocalPerformanceMetadata castValue = (LocalPerformanceMetadata)value; LocalMetadata = castValue; return; }
            break;
        }
        if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
        _dynamicmessage.SetField(name, value);
    }

    public object Clone()
    {
        var copy = new LocalPerformance();
        copy.PerformanceId = PerformanceId;
        copy.Timestamp = Timestamp;
        copy.MetadataPerformanceId = MetadataPerformanceId;
        // The nested metadata is cloned rather than shared, so the copy can be changed on its own.
        if (_LocalMetadata != null) { copy.LocalMetadata = (LocalPerformanceMetadata)LocalMetadata.Clone(); }
        copy.MungedIsInteresting = MungedIsInteresting;
        if (_dynamicmessage != null) { copy._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
        return copy;
    }
    public void Serialize(IMessageWriter writer)
    {
        // PerformanceId is always written, even when it was never set and still holds
        // default(Sooid).
        writer.WriteField("PerformanceId", _PerformanceId);
        if (_Timestamp != null) writer.WriteField("Timestamp", _Timestamp.Value);
        if (_MetadataPerformanceId != null) writer.WriteField("MetadataPerformanceId", _MetadataPerformanceId.Value);
        if (_LocalMetadata != null) { writer.WriteObject("LocalMetadata", _LocalMetadata); }
        if (_MungedIsInteresting != null) writer.WriteField("MungedIsInteresting", _MungedIsInteresting.Value);
        if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
    }

    public IMessage MakeObjectField(string name)
    {
        // Each call replaces any earlier LocalMetadata with a new empty one, which the caller then
        // fills in.
        if (name == "LocalMetadata") { _LocalMetadata = new LocalPerformanceMetadata(); return _LocalMetadata; }
        if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
        return _dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
        // The PerformanceId check runs first. The nested metadata is checked only when present,
        // under prefix + "/LocalMetadata".
        if ((_setFlag0 & 0x1u) == 0) { throw new System.FormatException(string.Format("Non-nullable field {0}/PerformanceId is missing", prefix)); }
        if (_LocalMetadata != null) { _LocalMetadata.Validate(prefix + "/LocalMetadata"); }
    }

    public void Clear()
    {
        // Resets to default(Sooid) and the nullables to null, so after Clear only PerformanceId is
        // still written by Serialize.
        _PerformanceId = default(Sooid);
        _Timestamp = null;
        _MetadataPerformanceId = null;
        _LocalMetadata = null;
        _MungedIsInteresting = null;
    }
    internal class Singleton
    {
        private Singleton() {}
        public static LocalPerformance Instance = new LocalPerformance();
    }
}
/// <summary>
/// Message pairing a required lyrics id with an optional timestamp.
/// </summary>
public class LocalLyrics : IMessage, ICloneable , IReportsUnknownFields
{
    private DynamicMessage _dynamicmessage;
    private uint _setFlag0;
    private Sooid _LyricsId;
    private long? _Timestamp;

    public static LocalLyrics Empty
    {
        get { return Singleton.Instance; }
    }
    public string MessageTypeName { get { return GetType().FullName; } }

    public bool HasUnknownFields
    {
        get
        {
            if (_dynamicmessage != null) return true;
            return false;
        }
    }
    public Sooid LyricsId
    {
        get { return _LyricsId; }
        // Bit 0x1 records that LyricsId was assigned, which Validate checks because a Sooid cannot
        // be null.
        set { _LyricsId = value; _setFlag0 |= 0x1u; }
    }
    public long? Timestamp
    {
        get { return _Timestamp; }
        set { _Timestamp = value; }
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch(name[0])
        {
        case 'L':
            // The value must be a boxed Sooid, otherwise the cast throws InvalidCastException.
            if (name == "LyricsId") { Sooid castValue = (Sooid)value; LyricsId = castValue; return; }
            break;
        case 'T':
            if (name == "Timestamp") { long castValue = (long)value; Timestamp = castValue; return; }
            break;
        }
        if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
        _dynamicmessage.SetField(name, value);
    }

    public object Clone()
    {
        var copy = new LocalLyrics();
        copy.LyricsId = LyricsId;
        copy.Timestamp = Timestamp;
        if (_dynamicmessage != null) { copy._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
        return copy;
    }
    public void Serialize(IMessageWriter writer)
    {
        // LyricsId is written whether or not it was set. Timestamp is written only when non-null.
        writer.WriteField("LyricsId", _LyricsId);
        if (_Timestamp != null) writer.WriteField("Timestamp", _Timestamp.Value);
        if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
    }

    public IMessage MakeObjectField(string name)
    {
        if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
        return _dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
        // LyricsId is the only required field, so this one bit check is all of the validation.
        if ((_setFlag0 & 0x1u) == 0) { throw new System.FormatException(string.Format("Non-nullable field {0}/LyricsId is missing", prefix)); }
    }

    public void Clear()
    {
        _LyricsId = default(Sooid);
        _Timestamp = null;
    }
    internal class Singleton
    {
        private Singleton() {}
        public static LocalLyrics Instance = new LocalLyrics();
    }
}
/// <summary>
/// Message carrying just the required work id for a performance. It is nested in LocalPerformance
/// as LocalMetadata.
/// </summary>
public class LocalPerformanceMetadata : IMessage, ICloneable , IReportsUnknownFields
{
    private DynamicMessage _dynamicmessage;
    private uint _setFlag0;
    private Sooid _WorkId;

    public static LocalPerformanceMetadata Empty
    {
        get { return Singleton.Instance; }
    }
    public string MessageTypeName { get { return GetType().FullName; } }

    public bool HasUnknownFields
    {
        get
        {
            if (_dynamicmessage != null) return true;
            return false;
        }
    }
    public Sooid WorkId
    {
        get { return _WorkId; }
        set { _WorkId = value; _setFlag0 |= 0x1u; }
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch(name[0])
        {
        case 'W':
            // This type has only one known field, so this switch has a single case. Every other
            // name is stored as unknown.
            if (name == "WorkId") { Sooid castValue = (Sooid)value; WorkId = castValue; return; }
            break;
        }
        if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
        _dynamicmessage.SetField(name, value);
    }

    public object Clone()
    {
        var copy = new LocalPerformanceMetadata();
        // Assigning through the property marks WorkId as set on the copy.
        copy.WorkId = WorkId;
        if (_dynamicmessage != null) { copy._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
        return copy;
    }
    public void Serialize(IMessageWriter writer)
    {
        // WorkId is written even when unset, as default(Sooid).
        writer.WriteField("WorkId", _WorkId);
        if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
    }

    public IMessage MakeObjectField(string name)
    {
        if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
        return _dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
        // The message uses the prefix LocalPerformance passes in, for example
        // "p/LocalMetadata/WorkId".
        if ((_setFlag0 & 0x1u) == 0) { throw new System.FormatException(string.Format("Non-nullable field {0}/WorkId is missing", prefix)); }
    }

    public void Clear()
    {
        _WorkId = default(Sooid);
    }
    internal class Singleton
    {
        private Singleton() {}
        public static LocalPerformanceMetadata Instance = new LocalPerformanceMetadata();
    }
}
/// <summary>
/// Message linking to an album, with a required id and Source and an optional confidence.
/// </summary>
public class DiscLink : IMessage, ICloneable , IReportsUnknownFields
{
    private DynamicMessage _dynamicmessage;
    /// <summary>
    /// Bit 0x1 marks AlbumId as set and bit 0x2 marks Source. Both are value types, so neither can
    /// be checked for null.
    /// </summary>
    private uint _setFlag0;
    private Sooid _AlbumId;
    private DiscLinkSource _Source;
    private int? _Confidence;

    public static DiscLink Empty
    {
        get { return Singleton.Instance; }
    }
    public string MessageTypeName { get { return GetType().FullName; } }

    public bool HasUnknownFields
    {
        get
        {
            if (_dynamicmessage != null) return true;
            return false;
        }
    }
    public Sooid AlbumId
    {
        get { return _AlbumId; }
        set { _AlbumId = value; _setFlag0 |= 0x1u; }
    }
    public DiscLinkSource Source
    {
        get { return _Source; }
        // Setting Source to any value, None included, sets bit 0x2.
        set { _Source = value; _setFlag0 |= 0x2u; }
    }
    public int? Confidence
    {
        get { return _Confidence; }
        set { _Confidence = value; }
    }

    public override string ToString()
    {
        return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
        switch(name[0])
        {
        case 'A':
            if (name == "AlbumId") { Sooid castValue = (Sooid)value; AlbumId = castValue; return; }
            break;
        case 'S':
            // Parsed through EnumHelper.SetFieldParse like InstrumentationElement.Type. The
            // property setter then marks Source as set.
            if (name == "Source") { DiscLinkSource castValue = EnumHelper.SetFieldParse<DiscLinkSource>(name, value, ref _dynamicmessage); Source = castValue; return; }
            break;
        case 'C':
            if (name == "Confidence") { int castValue = (int)value; Confidence = castValue; return; }
            break;
        }
        if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
        _dynamicmessage.SetField(name, value);
    }

    public object Clone()
    {
        var copy = new DiscLink();
        copy.AlbumId = AlbumId;
        // Copying through the setters sets both bits on the copy, so the copy passes the
        // required-field checks in Validate.
        copy.Source = Source;
        copy.Confidence = Confidence;
        if (_dynamicmessage != null) { copy._dynamicmessage = (DynamicMessage)_dynamicmessage.Clone(); }
        return copy;
    }
    public void Serialize(IMessageWriter writer)
    {
        writer.WriteField("AlbumId", _AlbumId);
        // Source is left out when its name is "Messaging_Unknown". Any other value, None included,
        // is written as its name.
        if (_Source.ToString() != "Messaging_Unknown") { writer.WriteField("Source", _Source.ToString()); }
        if (_Confidence != null) writer.WriteField("Confidence", _Confidence.Value);
        if (_dynamicmessage != null) { _dynamicmessage.Serialize(writer); }
    }

    public IMessage MakeObjectField(string name)
    {
        if (_dynamicmessage == null) { _dynamicmessage = new DynamicMessage(); }
        return _dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
        // AlbumId is checked first, so a message missing both fields reports only AlbumId.
        if ((_setFlag0 & 0x1u) == 0) { throw new System.FormatException(string.Format("Non-nullable field {0}/AlbumId is missing", prefix)); }
        if ((_setFlag0 & 0x2u) == 0) { throw new System.FormatException(string.Format("Non-nullable field {0}/Source is missing", prefix)); }
    }

    public void Clear()
    {
        _AlbumId = default(Sooid);
        // Clear puts Source back to None.
        _Source = DiscLinkSource.None;
        _Confidence = null;
    }
    /// <summary>
    /// Supplies the shared instance returned by Empty. It is created once, when the static field is
    /// initialized.
    /// </summary>
    internal class Singleton
    {
        private Singleton() {}
        public static DiscLink Instance = new DiscLink();
    }
}
}
