/*
 * Holds a user's changes to one work as a message: optional replacement values, a nullable
 * ClearBase flag paired with most of them, add and remove lists for composer ids and catalog
 * numbers, and tags. A reader fills it through SetField for scalars and single list elements and
 * through MakeObjectField for nested messages. Names it does not recognise go into a lazily
 * created DynamicMessage, which Serialize writes after the known fields. Validate needs WorkId to
 * have been assigned and then recurses into nested messages. Clone makes a deep copy, and Clear
 * resets the values but keeps the WorkId set bit and the unknown fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  /// <summary>
  /// The user's edits to one work.
  /// </summary>
  public class WorkOverlay : IMessage, System.ICloneable, IReportsUnknownFields
  {
    /// <summary>
    /// Stays null until SetField or MakeObjectField meets a name with no matching field; after that
    /// it keeps every such field so Serialize and Clone can carry them along.
    /// </summary>
    DynamicMessage _dynamicmessage;
    /// <summary>
    /// System.Sooid is a value type, because Nullable&lt;System.Sooid&gt; is used below, so this
    /// field can never be null; only _setFlag0 shows whether it was assigned.
    /// </summary>
    System.Sooid _WorkId;
    /// <summary>
    /// For the nullable scalars and the string and message fields below, null means "not given":
    /// Serialize then omits the field entirely and Clone copies the null.
    /// </summary>
    Nullable<long> _Timestamp;
    string _Title;
    Nullable<bool> _ClearBaseType;
    string _Type;
    Nullable<bool> _ClearBaseForm;
    string _Form;
    Nullable<bool> _ClearBasePeriod;
    string _Period;
    Nullable<bool> _ClearBaseCompositionStartDate;
    DateTime _CompositionStartDate;
    Nullable<bool> _ClearBaseCompositionEndDate;
    DateTime _CompositionEndDate;
    Nullable<bool> _ClearBaseComposerIds;
    /// <summary>
    /// The list fields start as empty lists and are only ever replaced by new lists, never by null,
    /// so the code below iterates them without null checks.
    /// </summary>
    IList<System.Sooid> _AddComposerIds = new List<System.Sooid>();
    IList<System.Sooid> _RemoveComposerIds = new List<System.Sooid>();
    Nullable<bool> _ClearBaseCatalogNumbers;
    IList<CatalogNumber> _AddCatalogNumbers = new List<CatalogNumber>();
    IList<CatalogNumber> _RemoveCatalogNumbers = new List<CatalogNumber>();
    Nullable<bool> _ClearBaseInstrumentation;
    Instrumentation _Instrumentation;
    Nullable<bool> _ClearBaseDescription;
    Eldelin.Msg.Metadata.Description _Description;
    Nullable<System.Sooid> _WorkMapping;
    IList<string> _Tags = new List<string>();
    /// <summary>
    /// One bit per required field (WorkId), set when it is assigned, because a
    /// default value cannot show that by itself.
    /// </summary>
    uint _setFlag0;

    /// <summary>
    /// Leaves every field at its default: lists empty, optional values null, and WorkId unset in
    /// _setFlag0, so Validate on a fresh instance throws until WorkId is assigned.
    /// </summary>
    public WorkOverlay()
    {
    }

    /// <summary>
    /// Because of the explicit static constructor, the runtime builds Instance only on the first
    /// access to Singleton, which happens the first time Empty is read, and not earlier.
    /// </summary>
    class Singleton
    {
      static Singleton() { }
      internal static readonly WorkOverlay Instance = new WorkOverlay();
    }

    /// <summary>
    /// Always returns the same shared instance, so any change made through it is seen by every
    /// later caller of Empty.
    /// </summary>
    public static WorkOverlay Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// Is true as soon as any unrecognised field has been stored, or when a nested message or a
    /// catalog number in either list reports unknown fields itself; composer ids and tags are not
    /// messages and are not checked.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null) ||
          (this._CompositionStartDate != null) && this._CompositionStartDate.HasUnknownFields ||
          (this._CompositionEndDate != null) && this._CompositionEndDate.HasUnknownFields ||
          (this._Instrumentation != null) && this._Instrumentation.HasUnknownFields ||
          (this._Description != null) && this._Description.HasUnknownFields ||
          this._AddCatalogNumbers.Any(x => x.HasUnknownFields) ||
          this._RemoveCatalogNumbers.Any(x => x.HasUnknownFields) ||
      false;

    /// <summary>
    /// The setter marks bit 0x01 of _setFlag0 even when the value is the default, so an explicit
    /// assignment of the default Sooid still passes Validate.
    /// </summary>
    public System.Sooid WorkId
    {
      get
      {
        return this._WorkId;
      }
      set
      {
        this._setFlag0 |= 0x01;
        this._WorkId = value;
      }
    }

    public Nullable<long> Timestamp
    {
      get
      {
        return this._Timestamp;
      }
      set
      {
        this._Timestamp = value;
      }
    }

    public string Title
    {
      get
      {
        return this._Title;
      }
      set
      {
        this._Title = value;
      }
    }

    public Nullable<bool> ClearBaseType
    {
      get
      {
        return this._ClearBaseType;
      }
      set
      {
        this._ClearBaseType = value;
      }
    }

    public string Type
    {
      get
      {
        return this._Type;
      }
      set
      {
        this._Type = value;
      }
    }

    public Nullable<bool> ClearBaseForm
    {
      get
      {
        return this._ClearBaseForm;
      }
      set
      {
        this._ClearBaseForm = value;
      }
    }

    public string Form
    {
      get
      {
        return this._Form;
      }
      set
      {
        this._Form = value;
      }
    }

    public Nullable<bool> ClearBasePeriod
    {
      get
      {
        return this._ClearBasePeriod;
      }
      set
      {
        this._ClearBasePeriod = value;
      }
    }

    public string Period
    {
      get
      {
        return this._Period;
      }
      set
      {
        this._Period = value;
      }
    }

    public Nullable<bool> ClearBaseCompositionStartDate
    {
      get
      {
        return this._ClearBaseCompositionStartDate;
      }
      set
      {
        this._ClearBaseCompositionStartDate = value;
      }
    }

    public DateTime CompositionStartDate
    {
      get
      {
        return this._CompositionStartDate;
      }
      set
      {
        this._CompositionStartDate = value;
      }
    }

    public Nullable<bool> ClearBaseCompositionEndDate
    {
      get
      {
        return this._ClearBaseCompositionEndDate;
      }
      set
      {
        this._ClearBaseCompositionEndDate = value;
      }
    }

    public DateTime CompositionEndDate
    {
      get
      {
        return this._CompositionEndDate;
      }
      set
      {
        this._CompositionEndDate = value;
      }
    }

    public Nullable<bool> ClearBaseComposerIds
    {
      get
      {
        return this._ClearBaseComposerIds;
      }
      set
      {
        this._ClearBaseComposerIds = value;
      }
    }

    /// <summary>
    /// The getter returns the live list, so callers may add to it directly, which is what Clone
    /// does; the setter instead replaces it with a copy, so later changes to the caller's sequence
    /// are not seen here.
    /// </summary>
    public IList<System.Sooid> AddComposerIds
    {
      get
      {
        return this._AddComposerIds;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._AddComposerIds = new List<System.Sooid>(value);
      }
    }

    public IList<System.Sooid> RemoveComposerIds
    {
      get
      {
        return this._RemoveComposerIds;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._RemoveComposerIds = new List<System.Sooid>(value);
      }
    }

    public Nullable<bool> ClearBaseCatalogNumbers
    {
      get
      {
        return this._ClearBaseCatalogNumbers;
      }
      set
      {
        this._ClearBaseCatalogNumbers = value;
      }
    }

    public IList<CatalogNumber> AddCatalogNumbers
    {
      get
      {
        return this._AddCatalogNumbers;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._AddCatalogNumbers = new List<CatalogNumber>(value);
      }
    }

    public IList<CatalogNumber> RemoveCatalogNumbers
    {
      get
      {
        return this._RemoveCatalogNumbers;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._RemoveCatalogNumbers = new List<CatalogNumber>(value);
      }
    }

    public Nullable<bool> ClearBaseInstrumentation
    {
      get
      {
        return this._ClearBaseInstrumentation;
      }
      set
      {
        this._ClearBaseInstrumentation = value;
      }
    }

    public Instrumentation Instrumentation
    {
      get
      {
        return this._Instrumentation;
      }
      set
      {
        this._Instrumentation = value;
      }
    }

    public Nullable<bool> ClearBaseDescription
    {
      get
      {
        return this._ClearBaseDescription;
      }
      set
      {
        this._ClearBaseDescription = value;
      }
    }

    public Eldelin.Msg.Metadata.Description Description
    {
      get
      {
        return this._Description;
      }
      set
      {
        this._Description = value;
      }
    }

    public Nullable<System.Sooid> WorkMapping
    {
      get
      {
        return this._WorkMapping;
      }
      set
      {
        this._WorkMapping = value;
      }
    }

    public IList<string> Tags
    {
      get
      {
        return this._Tags;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._Tags = new List<string>(value);
      }
    }

    /// <summary>
    /// Delegates the text form to StringMessageWriter, so it lists the same fields that Serialize
    /// writes.
    /// </summary>
    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    /// <summary>
    /// Called once per incoming field by a reader. It switches on the first character to narrow the
    /// candidate names, then compares the full name. An empty name throws IndexOutOfRangeException
    /// at name[0], and a null name throws NullReferenceException.
    /// </summary>
    public void SetField(string name, object value)
    {
      // Every case ends in either return or break. A break means the name matched no known field
      // and falls through to the DynamicMessage below; for example "Tempo" hits no case and is
      // stored there.
      switch (name[0])
      {
      case 'W':
        if (name == "WorkId")
        {
          this.WorkId = (System.Sooid)value;
          return;
        }
        else if (name == "WorkMapping")
        {
          // The value arrives as a boxed Sooid and is wrapped into the nullable property by an
          // implicit conversion, so SetField cannot clear WorkMapping back to null.
          this.WorkMapping = (System.Sooid)value;
          return;
        }
        break;
      case 'T':
        if (name == "Timestamp")
        {
          // Unboxing needs exactly a boxed long; a boxed int throws InvalidCastException here, and
          // so does a null value for the bool and long fields in this switch.
          this.Timestamp = (long)value;
          return;
        }
        else if (name == "Title")
        {
          this.Title = (string)value;
          return;
        }
        else if (name == "Type")
        {
          this.Type = (string)value;
          return;
        }
        else if (name == "Tags")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._Tags.Add((string)value);
          return;
        }
        break;
      case 'C':
        if (name == "ClearBaseType")
        {
          this.ClearBaseType = (bool)value;
          return;
        }
        else if (name == "ClearBaseForm")
        {
          this.ClearBaseForm = (bool)value;
          return;
        }
        else if (name == "ClearBasePeriod")
        {
          this.ClearBasePeriod = (bool)value;
          return;
        }
        else if (name == "ClearBaseCompositionStartDate")
        {
          this.ClearBaseCompositionStartDate = (bool)value;
          return;
        }
        else if (name == "CompositionStartDate")
        {
          this.CompositionStartDate = (DateTime)value;
          return;
        }
        else if (name == "ClearBaseCompositionEndDate")
        {
          this.ClearBaseCompositionEndDate = (bool)value;
          return;
        }
        else if (name == "CompositionEndDate")
        {
          this.CompositionEndDate = (DateTime)value;
          return;
        }
        else if (name == "ClearBaseComposerIds")
        {
          this.ClearBaseComposerIds = (bool)value;
          return;
        }
        else if (name == "ClearBaseCatalogNumbers")
        {
          this.ClearBaseCatalogNumbers = (bool)value;
          return;
        }
        else if (name == "ClearBaseDescription")
        {
          this.ClearBaseDescription = (bool)value;
          return;
        }
        else if (name == "ClearBaseInstrumentation")
        {
          this.ClearBaseInstrumentation = (bool)value;
          return;
        }
        break;
      case 'F':
        if (name == "Form")
        {
          this.Form = (string)value;
          return;
        }
        break;
      case 'P':
        if (name == "Period")
        {
          this.Period = (string)value;
          return;
        }
        break;
      case 'A':
        if (name == "AddComposerIds")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._AddComposerIds.Add((System.Sooid)value);
          return;
        }
        else if (name == "AddCatalogNumbers")
        {
          // As with the id lists, each call adds one item, so a reader calling SetField three
          // times with "AddCatalogNumbers" leaves three entries.
          this._AddCatalogNumbers.Add((CatalogNumber)value);
          return;
        }
        break;
      case 'R':
        if (name == "RemoveComposerIds")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._RemoveComposerIds.Add((System.Sooid)value);
          return;
        }
        else if (name == "RemoveCatalogNumbers")
        {
          this._RemoveCatalogNumbers.Add((CatalogNumber)value);
          return;
        }
        break;
      case 'I':
        if (name == "Instrumentation")
        {
          this.Instrumentation = (Instrumentation)value;
          return;
        }
        break;
      case 'D':
        if (name == "Description")
        {
          this.Description = (Eldelin.Msg.Metadata.Description)value;
          return;
        }
        break;
      }
      // Reached only when no known field matched; the DynamicMessage is created on the first
      // unknown name and reused for the later ones.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      this._dynamicmessage.SetField(name, value);
    }

    // ICloneable

    public object Clone()
    {
      // A new instance is used so that its WorkId bit starts clear and is copied only when it is
      // set here; a copy of an instance without WorkId therefore still fails Validate.
      var tgt = new WorkOverlay();
      if ((this._setFlag0 & 0x01) != 0)
        tgt.WorkId = this.WorkId;
      tgt.Timestamp = this.Timestamp;
      tgt.Title = this.Title;
      tgt.ClearBaseType = this.ClearBaseType;
      tgt.Type = this.Type;
      tgt.ClearBaseForm = this.ClearBaseForm;
      tgt.Form = this.Form;
      tgt.ClearBasePeriod = this.ClearBasePeriod;
      tgt.Period = this.Period;
      tgt.ClearBaseCompositionStartDate = this.ClearBaseCompositionStartDate;
      // Nested messages and catalog numbers are cloned rather than shared, so editing the copy's
      // CompositionStartDate or a catalog number leaves the source unchanged.
      if (this._CompositionStartDate != null)
        tgt.CompositionStartDate = (DateTime)this.CompositionStartDate.Clone();
      tgt.ClearBaseCompositionEndDate = this.ClearBaseCompositionEndDate;
      if (this._CompositionEndDate != null)
        tgt.CompositionEndDate = (DateTime)this.CompositionEndDate.Clone();
      tgt.ClearBaseComposerIds = this.ClearBaseComposerIds;
      // Sooids and strings are copied element by element into the target's already empty lists;
      // strings are immutable and Sooid is a value type, so no deeper copy is needed.
      foreach (var item in this._AddComposerIds)
        tgt.AddComposerIds.Add(item);
      foreach (var item in this._RemoveComposerIds)
        tgt.RemoveComposerIds.Add(item);
      tgt.ClearBaseCatalogNumbers = this.ClearBaseCatalogNumbers;
      foreach (var item in this._AddCatalogNumbers)
        tgt.AddCatalogNumbers.Add((CatalogNumber)item.Clone());
      foreach (var item in this._RemoveCatalogNumbers)
        tgt.RemoveCatalogNumbers.Add((CatalogNumber)item.Clone());
      tgt.ClearBaseInstrumentation = this.ClearBaseInstrumentation;
      if (this._Instrumentation != null)
        tgt.Instrumentation = (Instrumentation)this.Instrumentation.Clone();
      tgt.ClearBaseDescription = this.ClearBaseDescription;
      if (this._Description != null)
        tgt.Description = (Eldelin.Msg.Metadata.Description)this.Description.Clone();
      tgt.WorkMapping = this.WorkMapping;
      foreach (var item in this._Tags)
        tgt.Tags.Add(item);
      // Unknown fields are cloned as well, so serialising the copy yields the same extra fields as
      // the source.
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    /// <summary>
    /// Writes fields in declaration order. WorkId is written unconditionally, even if it was never
    /// assigned, in which case its default value is written. Nullable and reference fields appear
    /// only when present, and the four lists plus Tags are always written as arrays, possibly
    /// empty.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
      writer.WriteField("WorkId", this._WorkId);
      if (this._Timestamp.HasValue)
        writer.WriteField("Timestamp", this._Timestamp.Value);
      if (this._Title != null)
        writer.WriteField("Title", this._Title);
      if (this._ClearBaseType.HasValue)
        writer.WriteField("ClearBaseType", this._ClearBaseType.Value);
      if (this._Type != null)
        writer.WriteField("Type", this._Type);
      if (this._ClearBaseForm.HasValue)
        writer.WriteField("ClearBaseForm", this._ClearBaseForm.Value);
      if (this._Form != null)
        writer.WriteField("Form", this._Form);
      if (this._ClearBasePeriod.HasValue)
        writer.WriteField("ClearBasePeriod", this._ClearBasePeriod.Value);
      if (this._Period != null)
        writer.WriteField("Period", this._Period);
      if (this._ClearBaseCompositionStartDate.HasValue)
        writer.WriteField("ClearBaseCompositionStartDate", this._ClearBaseCompositionStartDate.Value);
      if (this._CompositionStartDate != null)
        writer.WriteObject("CompositionStartDate", this._CompositionStartDate);
      if (this._ClearBaseCompositionEndDate.HasValue)
        writer.WriteField("ClearBaseCompositionEndDate", this._ClearBaseCompositionEndDate.Value);
      if (this._CompositionEndDate != null)
        writer.WriteObject("CompositionEndDate", this._CompositionEndDate);
      if (this._ClearBaseComposerIds.HasValue)
        writer.WriteField("ClearBaseComposerIds", this._ClearBaseComposerIds.Value);
      // BeginArray and EndArray bracket the items, and each item is written under the array's own
      // name; an empty list still produces the begin and end markers.
      writer.BeginArray("AddComposerIds");
      foreach (var item in this._AddComposerIds)
        writer.WriteField("AddComposerIds", item);
      writer.EndArray("AddComposerIds");
      writer.BeginArray("RemoveComposerIds");
      foreach (var item in this._RemoveComposerIds)
        writer.WriteField("RemoveComposerIds", item);
      writer.EndArray("RemoveComposerIds");
      if (this._ClearBaseCatalogNumbers.HasValue)
        writer.WriteField("ClearBaseCatalogNumbers", this._ClearBaseCatalogNumbers.Value);
      writer.BeginArray("AddCatalogNumbers");
      foreach (var item in this._AddCatalogNumbers)
        writer.WriteObject("AddCatalogNumbers", item);
      writer.EndArray("AddCatalogNumbers");
      writer.BeginArray("RemoveCatalogNumbers");
      foreach (var item in this._RemoveCatalogNumbers)
        writer.WriteObject("RemoveCatalogNumbers", item);
      writer.EndArray("RemoveCatalogNumbers");
      if (this._ClearBaseInstrumentation.HasValue)
        writer.WriteField("ClearBaseInstrumentation", this._ClearBaseInstrumentation.Value);
      if (this._Instrumentation != null)
        writer.WriteObject("Instrumentation", this._Instrumentation);
      if (this._ClearBaseDescription.HasValue)
        writer.WriteField("ClearBaseDescription", this._ClearBaseDescription.Value);
      if (this._Description != null)
        writer.WriteObject("Description", this._Description);
      if (this._WorkMapping.HasValue)
        writer.WriteField("WorkMapping", this._WorkMapping.Value);
      writer.BeginArray("Tags");
      foreach (var item in this._Tags)
        writer.WriteField("Tags", item);
      writer.EndArray("Tags");
      // Unknown fields come last, after every known field, whatever position they had in the
      // input.
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// Gives the reader a fresh nested message to fill in place. A single-valued field is replaced,
    /// so a second "Instrumentation" drops the first one. A list field gets the new item appended
    /// before it is returned, so the reader fills an element already in the list.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
      if (name == "CompositionStartDate")
      {
        this._CompositionStartDate = new DateTime();
        return this._CompositionStartDate;
      }
      if (name == "CompositionEndDate")
      {
        this._CompositionEndDate = new DateTime();
        return this._CompositionEndDate;
      }
      // Both catalog number lists grow by one per call; the empty item returned is filled by the
      // caller after it has been added.
      if (name == "AddCatalogNumbers")
      {
        var tmp = new CatalogNumber();
        this._AddCatalogNumbers.Add(tmp);
        return tmp;
      }
      if (name == "RemoveCatalogNumbers")
      {
        var tmp = new CatalogNumber();
        this._RemoveCatalogNumbers.Add(tmp);
        return tmp;
      }
      if (name == "Instrumentation")
      {
        this._Instrumentation = new Instrumentation();
        return this._Instrumentation;
      }
      if (name == "Description")
      {
        this._Description = new Eldelin.Msg.Metadata.Description();
        return this._Description;
      }
      // Unknown names get their nested message from the DynamicMessage, which is created here if
      // no unknown field has come before.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      return this._dynamicmessage.MakeObjectField(name);
    }

    /// <summary>
    /// The prefix builds a path for error messages: with prefix "/Works" a missing id reports
    /// "Non-nullable field /Works/WorkId is missing", and a nested check receives
    /// "/Works/Instrumentation". Every item of a list gets the same path, without an index.
    /// </summary>
    public void Validate(string prefix)
    {
      // Only the set bit is checked, not the value, so any assigned WorkId passes.
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/WorkId is missing", prefix));
      if (this._CompositionStartDate != null)
        this._CompositionStartDate.Validate(prefix + "/CompositionStartDate");
      if (this._CompositionEndDate != null)
        this._CompositionEndDate.Validate(prefix + "/CompositionEndDate");
      // Both catalog number lists are validated item by item, and the first item that fails stops
      // the whole check by throwing.
      foreach (var item in this._AddCatalogNumbers)
        item.Validate(prefix + "/AddCatalogNumbers");
      foreach (var item in this._RemoveCatalogNumbers)
        item.Validate(prefix + "/RemoveCatalogNumbers");
      if (this._Instrumentation != null)
        this._Instrumentation.Validate(prefix + "/Instrumentation");
      if (this._Description != null)
        this._Description.Validate(prefix + "/Description");
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      // WorkId is reset to its default, but bit 0x01 of _setFlag0 stays as it was, so whether
      // Validate accepts WorkId after Clear depends only on whether it was assigned before.
      this._WorkId = default(System.Sooid);
      this._Timestamp = default(Nullable<long>);
      this._Title = null;
      this._ClearBaseType = default(Nullable<bool>);
      this._Type = null;
      this._ClearBaseForm = default(Nullable<bool>);
      this._Form = null;
      this._ClearBasePeriod = default(Nullable<bool>);
      this._Period = null;
      this._ClearBaseCompositionStartDate = default(Nullable<bool>);
      this._CompositionStartDate = null;
      this._ClearBaseCompositionEndDate = default(Nullable<bool>);
      this._CompositionEndDate = null;
      this._ClearBaseComposerIds = default(Nullable<bool>);
      // Lists are emptied in place rather than replaced, so a list reference obtained earlier from
      // a getter sees the clearing.
      this._AddComposerIds.Clear();
      this._RemoveComposerIds.Clear();
      this._ClearBaseCatalogNumbers = default(Nullable<bool>);
      this._AddCatalogNumbers.Clear();
      this._RemoveCatalogNumbers.Clear();
      this._ClearBaseInstrumentation = default(Nullable<bool>);
      this._Instrumentation = null;
      this._ClearBaseDescription = default(Nullable<bool>);
      this._Description = null;
      this._WorkMapping = default(Nullable<System.Sooid>);
      this._Tags.Clear();
    }
  }
}
