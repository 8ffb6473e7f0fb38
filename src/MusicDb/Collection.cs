/*
 * Holds a collection record as a message made of three parts: a required CollectionId tracked by
 * bit 0x01 of _setFlag0, optional scalars that Serialize omits when null, and a list of TagItem
 * entries. A reader sets scalars with SetField and obtains each TagItem from MakeObjectField,
 * which appends the new item before returning it for filling. Unknown names are kept in a
 * DynamicMessage so they survive Clone and Serialize. Clone copies the items through their own
 * Clone, and Validate checks CollectionId and then every item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  /// <summary>
  /// A collection from the first database version; the migration turns it into a tag.
  /// </summary>
  public class Collection : IMessage, System.ICloneable, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    System.Sooid _CollectionId;
    string _Name;
    string _Description;
    Nullable<long> _ImageId;
    Nullable<System.Sooid> _ProfileId;
    Nullable<System.Guid> _BrokerId;
    Nullable<long> _CreateTimestamp;
    Nullable<long> _Timestamp;
    Nullable<bool> _IsDeleted;
    Nullable<bool> _WasMigrated;
    /// <summary>
    /// Starts as an empty list so the members that iterate it need no null check.
    /// </summary>
    IList<TagItem> _Items = new List<TagItem>();
    /// <summary>
    /// One bit per required field (CollectionId), set when it is assigned, because a
    /// default value cannot show that by itself.
    /// </summary>
    uint _setFlag0;

    public Collection()
    {
    }

    class Singleton
    {
      static Singleton() { }
      internal static readonly Collection Instance = new Collection();
    }

    public static Collection Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// Asks each TagItem in turn and stops at the first that reports unknown fields; an empty list
    /// adds nothing.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null) ||
          this._Items.Any(x => x.HasUnknownFields) ||
      false;

    public System.Sooid CollectionId
    {
      get
      {
        return this._CollectionId;
      }
      set
      {
        this._setFlag0 |= 0x01;
        this._CollectionId = value;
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

    public IList<TagItem> Items
    {
      get
      {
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
      // Names are grouped by first letter, and the 'C' and 'I' cases hold several names each. A
      // name matching none of them, such as one differing only in case, goes to the dynamic store.
      switch (name[0])
      {
      case 'C':
        if (name == "CollectionId")
        {
          this.CollectionId = (System.Sooid)value;
          return;
        }
        else if (name == "CreateTimestamp")
        {
          this.CreateTimestamp = (long)value;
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
        else if (name == "Items")
        {
          // A TagItem passed here is appended as given, without cloning, so the caller and this
          // collection share it.
          this._Items.Add((TagItem)value);
          return;
        }
        break;
      case 'P':
        if (name == "ProfileId")
        {
          // Nullable<System.Sooid> requires Sooid to be a struct, so unboxing a null value here
          // throws instead of clearing ProfileId.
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
      case 'T':
        if (name == "Timestamp")
        {
          this.Timestamp = (long)value;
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
      }
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      this._dynamicmessage.SetField(name, value);
    }

    // ICloneable

    public object Clone()
    {
      var tgt = new Collection();
      // Copies CollectionId only when set, so the copy's flag state matches this one's.
      if ((this._setFlag0 & 0x01) != 0)
        tgt.CollectionId = this.CollectionId;
      tgt.Name = this.Name;
      tgt.Description = this.Description;
      tgt.ImageId = this.ImageId;
      tgt.ProfileId = this.ProfileId;
      tgt.BrokerId = this.BrokerId;
      tgt.CreateTimestamp = this.CreateTimestamp;
      tgt.Timestamp = this.Timestamp;
      tgt.IsDeleted = this.IsDeleted;
      tgt.WasMigrated = this.WasMigrated;
      // Each item is cloned, so the copy holds its own TagItem objects rather than sharing these.
      foreach (var item in this._Items)
        tgt.Items.Add((TagItem)item.Clone());
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // CollectionId is always written, so an unassigned one goes out as its default value.
      writer.WriteField("CollectionId", this._CollectionId);
      if (this._Name != null)
        writer.WriteField("Name", this._Name);
      if (this._Description != null)
        writer.WriteField("Description", this._Description);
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
      if (this._WasMigrated.HasValue)
        writer.WriteField("WasMigrated", this._WasMigrated.Value);
      // Items are written as a framed array even when empty, each one as a nested object under the
      // name Items.
      writer.BeginArray("Items");
      foreach (var item in this._Items)
        writer.WriteObject("Items", item);
      writer.EndArray("Items");
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
      // Appending before returning means the reader fills the item already in the list. Each call
      // adds one item, so N object fields named Items yield N entries.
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
      return this._dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
      // A missing CollectionId throws before any item is checked. Items are then validated in
      // order with the shared path prefix + "/Items", so for prefix "Root" every item error
      // appears under "Root/Items" with no index.
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/CollectionId is missing", prefix));
      foreach (var item in this._Items)
        item.Validate(prefix + "/Items");
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      // CollectionId returns to its default while bit 0x01 stays set, so Validate still passes
      // after Clear.
      this._CollectionId = default(System.Sooid);
      this._Name = null;
      this._Description = null;
      this._ImageId = default(Nullable<long>);
      this._ProfileId = default(Nullable<System.Sooid>);
      this._BrokerId = default(Nullable<System.Guid>);
      this._CreateTimestamp = default(Nullable<long>);
      this._Timestamp = default(Nullable<long>);
      this._IsDeleted = default(Nullable<bool>);
      this._WasMigrated = default(Nullable<bool>);
      // Items are removed from the list in place and the unknown-field store is kept, so
      // HasUnknownFields can still be true after Clear.
      this._Items.Clear();
    }
  }
}
