/*
 * Holds one child entry of a tag: a required Type plus optional id, key, genre, time and flag
 * fields, with no nested messages. A reader sets each field through SetField. Unmatched names, and
 * every name passed to MakeObjectField, go to a DynamicMessage created on first need, so Clone and
 * Serialize keep them. Only Type is tracked as assigned, through a bit in _setFlag0, which
 * Validate checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  /// <summary>
  /// One item of a tag: an album, track, work, performer, composer, genre, playlist or tag.
  /// </summary>
  public class TagItem : IMessage, System.ICloneable, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    /// <summary>
    /// This field is not nullable, so an unset Type reads as default(TagItemType); the bit in
    /// _setFlag0 is what tells set from unset.
    /// </summary>
    TagItemType _Type;
    Nullable<System.Sooid> _ItemId;
    Nullable<long> _TinyItemId;
    string _Genre;
    Nullable<long> _Timestamp;
    Nullable<bool> _IsDeleted;
    Nullable<bool> _IsUserTagItem;
    Nullable<System.Guid> _StorageBackendId;
    Nullable<System.Sooid> _FileKey;
    Nullable<long> _TinyFileKey;
    /// <summary>
    /// One bit per required field (Type), set when it is assigned, because a
    /// default value cannot show that by itself.
    /// </summary>
    uint _setFlag0;

    public TagItem()
    {
    }

    class Singleton
    {
      static Singleton() { }
      internal static readonly TagItem Instance = new TagItem();
    }

    public static TagItem Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// Only this item's own store counts, since the item holds no child messages.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null) ||
      false;

    public TagItemType Type
    {
      get
      {
        return this._Type;
      }
      set
      {
        // The bit is set even when the default member is assigned, so an explicit default still
        // passes Validate.
        this._setFlag0 |= 0x01;
        this._Type = value;
      }
    }

    public Nullable<System.Sooid> ItemId
    {
      get
      {
        return this._ItemId;
      }
      set
      {
        this._ItemId = value;
      }
    }

    public Nullable<long> TinyItemId
    {
      get
      {
        return this._TinyItemId;
      }
      set
      {
        this._TinyItemId = value;
      }
    }

    public string Genre
    {
      get
      {
        return this._Genre;
      }
      set
      {
        this._Genre = value;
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

    public Nullable<bool> IsUserTagItem
    {
      get
      {
        return this._IsUserTagItem;
      }
      set
      {
        this._IsUserTagItem = value;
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

    public Nullable<long> TinyFileKey
    {
      get
      {
        return this._TinyFileKey;
      }
      set
      {
        this._TinyFileKey = value;
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // 'T' leads to four names: Type, TinyItemId, Timestamp and TinyFileKey. An empty name throws
      // IndexOutOfRangeException at name[0].
      switch (name[0])
      {
      case 'T':
        if (name == "Type")
        {
          // The parse is handed _dynamicmessage by reference, so the unknown-field store may be
          // created or replaced during the call.
          this.Type = EnumHelper.SetFieldParse<TagItemType>(name, value, ref this._dynamicmessage);
          return;
        }
        else if (name == "TinyItemId")
        {
          // TinyItemId and TinyFileKey need a boxed long, while ItemId and FileKey need a boxed
          // System.Sooid. A boxed int given for a long field throws InvalidCastException.
          this.TinyItemId = (long)value;
          return;
        }
        else if (name == "Timestamp")
        {
          this.Timestamp = (long)value;
          return;
        }
        else if (name == "TinyFileKey")
        {
          this.TinyFileKey = (long)value;
          return;
        }
        break;
      case 'I':
        if (name == "ItemId")
        {
          this.ItemId = (System.Sooid)value;
          return;
        }
        else if (name == "IsDeleted")
        {
          this.IsDeleted = (bool)value;
          return;
        }
        else if (name == "IsUserTagItem")
        {
          this.IsUserTagItem = (bool)value;
          return;
        }
        break;
      case 'G':
        if (name == "Genre")
        {
          this.Genre = (string)value;
          return;
        }
        break;
      case 'S':
        if (name == "StorageBackendId")
        {
          this.StorageBackendId = (System.Guid)value;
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
      }
      // Names such as "Genres" or "itemId" fall through to here and are kept as unknown fields,
      // not rejected.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      this._dynamicmessage.SetField(name, value);
    }

    // ICloneable

    public object Clone()
    {
      var tgt = new TagItem();
      // Type is copied only when the source bit is set, so an unset item stays unset and fails
      // Validate in the clone too.
      if ((this._setFlag0 & 0x01) != 0)
        tgt.Type = this.Type;
      tgt.ItemId = this.ItemId;
      tgt.TinyItemId = this.TinyItemId;
      tgt.Genre = this.Genre;
      tgt.Timestamp = this.Timestamp;
      tgt.IsDeleted = this.IsDeleted;
      tgt.IsUserTagItem = this.IsUserTagItem;
      tgt.StorageBackendId = this.StorageBackendId;
      // Every field is a nullable value type or a string, so plain assignment gives an independent
      // copy; only the unknown-field store needs its own Clone.
      tgt.FileKey = this.FileKey;
      tgt.TinyFileKey = this.TinyFileKey;
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // Type is written by member name even if it was never set, unless that name is
      // "Messaging_Unknown"; the remaining fields are written only when they have a value.
      if (this._Type.ToString() != "Messaging_Unknown")
        writer.WriteField("Type", this._Type.ToString());
      if (this._ItemId.HasValue)
        writer.WriteField("ItemId", this._ItemId.Value);
      if (this._TinyItemId.HasValue)
        writer.WriteField("TinyItemId", this._TinyItemId.Value);
      if (this._Genre != null)
        writer.WriteField("Genre", this._Genre);
      if (this._Timestamp.HasValue)
        writer.WriteField("Timestamp", this._Timestamp.Value);
      if (this._IsDeleted.HasValue)
        writer.WriteField("IsDeleted", this._IsDeleted.Value);
      if (this._IsUserTagItem.HasValue)
        writer.WriteField("IsUserTagItem", this._IsUserTagItem.Value);
      if (this._StorageBackendId.HasValue)
        writer.WriteField("StorageBackendId", this._StorageBackendId.Value);
      if (this._FileKey.HasValue)
        writer.WriteField("FileKey", this._FileKey.Value);
      if (this._TinyFileKey.HasValue)
        writer.WriteField("TinyFileKey", this._TinyFileKey.Value);
      // Unknown fields are written after all known fields.
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
      // The item declares no object fields, so every nested object name is stored as unknown.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      return this._dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
      // Under prefix "Tag/Items", an item without Type throws "Non-nullable field Tag/Items/Type
      // is missing".
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/Type is missing", prefix));
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      // The Type bit stays set, so a cleared item passes Validate and its clone copies
      // default(TagItemType) as an assigned Type.
      this._Type = default(TagItemType);
      this._ItemId = default(Nullable<System.Sooid>);
      this._TinyItemId = default(Nullable<long>);
      this._Genre = null;
      this._Timestamp = default(Nullable<long>);
      this._IsDeleted = default(Nullable<bool>);
      this._IsUserTagItem = default(Nullable<bool>);
      this._StorageBackendId = default(Nullable<System.Guid>);
      this._FileKey = default(Nullable<System.Sooid>);
      this._TinyFileKey = default(Nullable<long>);
    }
  }
}
