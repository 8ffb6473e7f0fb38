/*
 * Holds one tag record: a required TagId, optional enum, text, id, time and flag fields, and a
 * list of TagItem children, and moves them through the messaging layer. A reader fills it by
 * calling SetField for scalar values and MakeObjectField for each child item. Names it does not
 * match go to a DynamicMessage created on first need, so Clone keeps them and Serialize writes
 * them. Only TagId is tracked as assigned, through a bit in _setFlag0, and Validate fails when
 * that bit is clear or when any child lacks its Type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  /// <summary>
  /// A user, smart or explicit tag and its items.
  /// </summary>
  public class Tag : IMessage, System.ICloneable, IReportsUnknownFields
  {
    /// <summary>
    /// Stays null until SetField or MakeObjectField meets an unmatched name, or until an enum
    /// parse, which receives it by reference, assigns it.
    /// </summary>
    DynamicMessage _dynamicmessage;
    /// <summary>
    /// This field is not nullable, so an unassigned TagId reads as default(System.Sooid); only
    /// _setFlag0 tells whether it was ever set.
    /// </summary>
    System.Sooid _TagId;
    Nullable<TagType> _Type;
    Nullable<TagSubtype> _Subtype;
    Nullable<SmartTagType> _SmartType;
    /// <summary>
    /// Holds the caller's array as given; neither the property nor SetField copies it, so later
    /// writes to that array show here.
    /// </summary>
    byte[] _SmartCriteria;
    string _Name;
    string _Description;
    string _AnalyticsState;
    Nullable<long> _ImageId;
    Nullable<System.Sooid> _ProfileId;
    Nullable<System.Guid> _BrokerId;
    Nullable<long> _CreateTimestamp;
    Nullable<long> _Timestamp;
    Nullable<bool> _IsDeleted;
    Nullable<bool> _IsShowWhenEmpty;
    Nullable<bool> _WasMigrated;
    Nullable<System.Guid> _StorageBackendId;
    Nullable<System.Sooid> _FileKey;
    Nullable<long> _CreationTime;
    Nullable<long> _ModificationTime;
    /// <summary>
    /// Never null: it starts empty, Clear only empties it, and the setter either replaces it with a
    /// new copy or throws.
    /// </summary>
    IList<TagItem> _Items = new List<TagItem>();
    /// <summary>
    /// One bit per required field (TagId), set when it is assigned, because a
    /// default value cannot show that by itself.
    /// </summary>
    uint _setFlag0;

    public Tag()
    {
    }

    class Singleton
    {
      static Singleton() { }
      internal static readonly Tag Instance = new Tag();
    }

    /// <summary>
    /// One shared instance, built on the first read of Empty; changes to it are seen by every
    /// caller.
    /// </summary>
    public static Tag Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// True when this tag has its own unknown fields or any child item does; an empty Items list
    /// adds nothing.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null) ||
          this._Items.Any(x => x.HasUnknownFields) ||
      false;

    public System.Sooid TagId
    {
      get
      {
        return this._TagId;
      }
      set
      {
        // The bit is set even when value equals the default, so assigning default(System.Sooid)
        // still counts as present for Validate and Clone.
        this._setFlag0 |= 0x01;
        this._TagId = value;
      }
    }

    public Nullable<TagType> Type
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

    public Nullable<TagSubtype> Subtype
    {
      get
      {
        return this._Subtype;
      }
      set
      {
        this._Subtype = value;
      }
    }

    public Nullable<SmartTagType> SmartType
    {
      get
      {
        return this._SmartType;
      }
      set
      {
        this._SmartType = value;
      }
    }

    public byte[] SmartCriteria
    {
      get
      {
        return this._SmartCriteria;
      }
      set
      {
        this._SmartCriteria = value;
      }
    }

    public string Name
    {
      get
      {
        return this._Name;
      }
      set
      {
        this._Name = value;
      }
    }

    public string Description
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

    public string AnalyticsState
    {
      get
      {
        return this._AnalyticsState;
      }
      set
      {
        this._AnalyticsState = value;
      }
    }

    public Nullable<long> ImageId
    {
      get
      {
        return this._ImageId;
      }
      set
      {
        this._ImageId = value;
      }
    }

    public Nullable<System.Sooid> ProfileId
    {
      get
      {
        return this._ProfileId;
      }
      set
      {
        this._ProfileId = value;
      }
    }

    public Nullable<System.Guid> BrokerId
    {
      get
      {
        return this._BrokerId;
      }
      set
      {
        this._BrokerId = value;
      }
    }

    public Nullable<long> CreateTimestamp
    {
      get
      {
        return this._CreateTimestamp;
      }
      set
      {
        this._CreateTimestamp = value;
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

    public Nullable<bool> IsDeleted
    {
      get
      {
        return this._IsDeleted;
      }
      set
      {
        this._IsDeleted = value;
      }
    }

    public Nullable<bool> IsShowWhenEmpty
    {
      get
      {
        return this._IsShowWhenEmpty;
      }
      set
      {
        this._IsShowWhenEmpty = value;
      }
    }

    public Nullable<bool> WasMigrated
    {
      get
      {
        return this._WasMigrated;
      }
      set
      {
        this._WasMigrated = value;
      }
    }

    public Nullable<System.Guid> StorageBackendId
    {
      get
      {
        return this._StorageBackendId;
      }
      set
      {
        this._StorageBackendId = value;
      }
    }

    public Nullable<System.Sooid> FileKey
    {
      get
      {
        return this._FileKey;
      }
      set
      {
        this._FileKey = value;
      }
    }

    public Nullable<long> CreationTime
    {
      get
      {
        return this._CreationTime;
      }
      set
      {
        this._CreationTime = value;
      }
    }

    public Nullable<long> ModificationTime
    {
      get
      {
        return this._ModificationTime;
      }
      set
      {
        this._ModificationTime = value;
      }
    }

    public IList<TagItem> Items
    {
      get
      {
        // Returns the live list, so adding through the getter changes this tag; Clone fills its
        // copy this way.
        return this._Items;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._Items = new List<TagItem>(value);
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // Dispatch is by first letter, then by exact name, so "Type" and "Timestamp" share the 'T'
      // branch with "TagId". An empty name throws IndexOutOfRangeException at name[0].
      switch (name[0])
      {
      case 'T':
        if (name == "TagId")
        {
          // Unboxing needs the exact boxed type: a Sooid here, a long for the time and id fields,
          // a bool for the flags. A boxed int given for a long field throws InvalidCastException.
          this.TagId = (System.Sooid)value;
          return;
        }
        else if (name == "Type")
        {
          // The parse receives _dynamicmessage by reference, so the unknown-field store may be
          // created or replaced while the value is chosen.
          this.Type = EnumHelper.SetFieldParse<TagType>(name, value, ref this._dynamicmessage);
          return;
        }
        else if (name == "Timestamp")
        {
          this.Timestamp = (long)value;
          return;
        }
        break;
      case 'S':
        if (name == "Subtype")
        {
          this.Subtype = EnumHelper.SetFieldParse<TagSubtype>(name, value, ref this._dynamicmessage);
          return;
        }
        else if (name == "SmartType")
        {
          this.SmartType = EnumHelper.SetFieldParse<SmartTagType>(name, value, ref this._dynamicmessage);
          return;
        }
        else if (name == "SmartCriteria")
        {
          this.SmartCriteria = (byte[])value;
          return;
        }
        else if (name == "StorageBackendId")
        {
          this.StorageBackendId = (System.Guid)value;
          return;
        }
        break;
      case 'N':
        if (name == "Name")
        {
          this.Name = (string)value;
          return;
        }
        break;
      case 'D':
        if (name == "Description")
        {
          this.Description = (string)value;
          return;
        }
        break;
      case 'A':
        if (name == "AnalyticsState")
        {
          this.AnalyticsState = (string)value;
          return;
        }
        break;
      case 'I':
        if (name == "ImageId")
        {
          this.ImageId = (long)value;
          return;
        }
        else if (name == "IsDeleted")
        {
          this.IsDeleted = (bool)value;
          return;
        }
        else if (name == "IsShowWhenEmpty")
        {
          this.IsShowWhenEmpty = (bool)value;
          return;
        }
        else if (name == "Items")
        {
          // Appends one child per call, unlike the scalar cases, which overwrite. Two "Items"
          // values therefore give two children.
          this._Items.Add((TagItem)value);
          return;
        }
        break;
      case 'P':
        if (name == "ProfileId")
        {
          this.ProfileId = (System.Sooid)value;
          return;
        }
        break;
      case 'B':
        if (name == "BrokerId")
        {
          this.BrokerId = (System.Guid)value;
          return;
        }
        break;
      case 'C':
        if (name == "CreateTimestamp")
        {
          this.CreateTimestamp = (long)value;
          return;
        }
        else if (name == "CreationTime")
        {
          this.CreationTime = (long)value;
          return;
        }
        break;
      case 'W':
        if (name == "WasMigrated")
        {
          this.WasMigrated = (bool)value;
          return;
        }
        break;
      case 'F':
        if (name == "FileKey")
        {
          this.FileKey = (System.Sooid)value;
          return;
        }
        break;
      case 'M':
        if (name == "ModificationTime")
        {
          this.ModificationTime = (long)value;
          return;
        }
        break;
      }
      // Any unmatched name lands here. For example, "tagId" has first letter 't', matches no case,
      // and is kept as an unknown field rather than rejected.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      this._dynamicmessage.SetField(name, value);
    }

    // ICloneable

    public object Clone()
    {
      var tgt = new Tag();
      // The clone gets TagId only if the source's bit is set, so an unset source stays unset and
      // fails Validate in the same way.
      if ((this._setFlag0 & 0x01) != 0)
        tgt.TagId = this.TagId;
      tgt.Type = this.Type;
      tgt.Subtype = this.Subtype;
      tgt.SmartType = this.SmartType;
      // The byte array is assigned, not copied, so source and clone share it and a write to one
      // shows in the other.
      tgt.SmartCriteria = this.SmartCriteria;
      tgt.Name = this.Name;
      tgt.Description = this.Description;
      tgt.AnalyticsState = this.AnalyticsState;
      tgt.ImageId = this.ImageId;
      tgt.ProfileId = this.ProfileId;
      tgt.BrokerId = this.BrokerId;
      tgt.CreateTimestamp = this.CreateTimestamp;
      tgt.Timestamp = this.Timestamp;
      tgt.IsDeleted = this.IsDeleted;
      tgt.IsShowWhenEmpty = this.IsShowWhenEmpty;
      tgt.WasMigrated = this.WasMigrated;
      tgt.StorageBackendId = this.StorageBackendId;
      tgt.FileKey = this.FileKey;
      tgt.CreationTime = this.CreationTime;
      tgt.ModificationTime = this.ModificationTime;
      // Children are cloned one by one, so no TagItem object is shared between source and copy.
      foreach (var item in this._Items)
        tgt.Items.Add((TagItem)item.Clone());
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // Written without checking _setFlag0, so a tag whose TagId was never set still emits
      // default(System.Sooid).
      writer.WriteField("TagId", this._TagId);
      // An enum is written as its member name, and left out when null or when that name is
      // "Messaging_Unknown".
      if (this._Type.HasValue && this._Type.Value.ToString() != "Messaging_Unknown")
        writer.WriteField("Type", this._Type.Value.ToString());
      if (this._Subtype.HasValue && this._Subtype.Value.ToString() != "Messaging_Unknown")
        writer.WriteField("Subtype", this._Subtype.Value.ToString());
      if (this._SmartType.HasValue && this._SmartType.Value.ToString() != "Messaging_Unknown")
        writer.WriteField("SmartType", this._SmartType.Value.ToString());
      // Reference fields are left out only when null, so an empty array or string is still
      // written.
      if (this._SmartCriteria != null)
        writer.WriteField("SmartCriteria", this._SmartCriteria);
      if (this._Name != null)
        writer.WriteField("Name", this._Name);
      if (this._Description != null)
        writer.WriteField("Description", this._Description);
      if (this._AnalyticsState != null)
        writer.WriteField("AnalyticsState", this._AnalyticsState);
      // Each nullable field is written only when it has a value, so a field set to null is omitted
      // rather than written as null.
      if (this._ImageId.HasValue)
        writer.WriteField("ImageId", this._ImageId.Value);
      if (this._ProfileId.HasValue)
        writer.WriteField("ProfileId", this._ProfileId.Value);
      if (this._BrokerId.HasValue)
        writer.WriteField("BrokerId", this._BrokerId.Value);
      if (this._CreateTimestamp.HasValue)
        writer.WriteField("CreateTimestamp", this._CreateTimestamp.Value);
      if (this._Timestamp.HasValue)
        writer.WriteField("Timestamp", this._Timestamp.Value);
      if (this._IsDeleted.HasValue)
        writer.WriteField("IsDeleted", this._IsDeleted.Value);
      if (this._IsShowWhenEmpty.HasValue)
        writer.WriteField("IsShowWhenEmpty", this._IsShowWhenEmpty.Value);
      if (this._WasMigrated.HasValue)
        writer.WriteField("WasMigrated", this._WasMigrated.Value);
      if (this._StorageBackendId.HasValue)
        writer.WriteField("StorageBackendId", this._StorageBackendId.Value);
      if (this._FileKey.HasValue)
        writer.WriteField("FileKey", this._FileKey.Value);
      if (this._CreationTime.HasValue)
        writer.WriteField("CreationTime", this._CreationTime.Value);
      if (this._ModificationTime.HasValue)
        writer.WriteField("ModificationTime", this._ModificationTime.Value);
      // Items is always written as an array, even when empty, and unknown fields come after it.
      writer.BeginArray("Items");
      foreach (var item in this._Items)
        writer.WriteObject("Items", item);
      writer.EndArray("Items");
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
      // The new TagItem is appended before it is returned, so the reader fills it in place inside
      // this tag's list.
      if (name == "Items")
      {
        var tmp = new TagItem();
        this._Items.Add(tmp);
        return tmp;
      }
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      // Any other object field name is stored as unknown, and the nested object handed back comes
      // from that store.
      return this._dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
      // With prefix "Tag" and no TagId, this throws "Non-nullable field Tag/TagId is missing"
      // before any child is checked.
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/TagId is missing", prefix));
      // Children share the path prefix plus "/Items". Under prefix "Tag", a child without Type
      // reports "Tag/Items/Type is missing", with no index to say which child.
      foreach (var item in this._Items)
        item.Validate(prefix + "/Items");
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      // The TagId bit stays set, so after Clear, Validate passes and Clone copies
      // default(System.Sooid) as an assigned TagId.
      this._TagId = default(System.Sooid);
      this._Type = default(Nullable<TagType>);
      this._Subtype = default(Nullable<TagSubtype>);
      this._SmartType = default(Nullable<SmartTagType>);
      // The array is dropped, not zeroed, so a caller still holding it keeps its contents.
      this._SmartCriteria = null;
      this._Name = null;
      this._Description = null;
      this._AnalyticsState = null;
      this._ImageId = default(Nullable<long>);
      this._ProfileId = default(Nullable<System.Sooid>);
      this._BrokerId = default(Nullable<System.Guid>);
      this._CreateTimestamp = default(Nullable<long>);
      this._Timestamp = default(Nullable<long>);
      this._IsDeleted = default(Nullable<bool>);
      this._IsShowWhenEmpty = default(Nullable<bool>);
      this._WasMigrated = default(Nullable<bool>);
      this._StorageBackendId = default(Nullable<System.Guid>);
      this._FileKey = default(Nullable<System.Sooid>);
      this._CreationTime = default(Nullable<long>);
      this._ModificationTime = default(Nullable<long>);
      // The list object is kept and emptied, so a reference obtained earlier from the Items getter
      // sees it empty too.
      this._Items.Clear();
    }
  }
}
