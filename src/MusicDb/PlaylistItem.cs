/*
 * Holds one playlist entry as a message object that a reader fills through SetField and
 * MakeObjectField, Validate checks and Serialize writes. Only PlaylistItemId is required and
 * tracked by an assignment bit. The track, storage backend, file key and broker ids are optional
 * and omitted when absent. Unknown names and all nested objects go into a DynamicMessage, and
 * Playlist reads this item's HasUnknownFields when it checks its items.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  public class PlaylistItem : IMessage, System.ICloneable, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    System.Sooid _PlaylistItemId;
    Nullable<long> _TrackId;
    Nullable<System.Guid> _StorageBackendId;
    Nullable<long> _FileKey;
    Nullable<System.Guid> _BrokerId;
    /// <summary>
    /// One bit per required field (PlaylistItemId), set when it is assigned, because a
    /// default value cannot show that by itself.
    /// </summary>
    uint _setFlag0;

    public PlaylistItem()
    {
    }

    class Singleton
    {
      static Singleton() { }
      internal static readonly PlaylistItem Instance = new PlaylistItem();
    }

    public static PlaylistItem Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// True once any unknown field or object has been stored.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null) ||
      false;

    public System.Sooid PlaylistItemId
    {
      get
      {
        return this._PlaylistItemId;
      }
      set
      {
        // Bit 0x01 is the only thing Validate checks for an item.
        this._setFlag0 |= 0x01;
        this._PlaylistItemId = value;
      }
    }

    public Nullable<long> TrackId
    {
      get
      {
        return this._TrackId;
      }
      set
      {
        this._TrackId = value;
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

    public Nullable<long> FileKey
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

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // Each case has one name; "Title" under 'T', for example, falls through to the unknown-field
      // store. A null or empty name throws.
      switch (name[0])
      {
      case 'P':
        if (name == "PlaylistItemId")
        {
          this.PlaylistItemId = (System.Sooid)value;
          return;
        }
        break;
      case 'T':
        if (name == "TrackId")
        {
          // Unboxing needs a boxed long exactly; a boxed int throws InvalidCastException.
          this.TrackId = (long)value;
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
          this.FileKey = (long)value;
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
      var tgt = new PlaylistItem();
      // Copies the id only if it was assigned, so the clone's Validate result matches the
      // source's.
      if ((this._setFlag0 & 0x01) != 0)
        tgt.PlaylistItemId = this.PlaylistItemId;
      tgt.TrackId = this.TrackId;
      tgt.StorageBackendId = this.StorageBackendId;
      tgt.FileKey = this.FileKey;
      tgt.BrokerId = this.BrokerId;
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // Written every time, as the default value if it was never assigned.
      writer.WriteField("PlaylistItemId", this._PlaylistItemId);
      if (this._TrackId.HasValue)
        writer.WriteField("TrackId", this._TrackId.Value);
      if (this._StorageBackendId.HasValue)
        writer.WriteField("StorageBackendId", this._StorageBackendId.Value);
      if (this._FileKey.HasValue)
        writer.WriteField("FileKey", this._FileKey.Value);
      if (this._BrokerId.HasValue)
        writer.WriteField("BrokerId", this._BrokerId.Value);
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// Items declare no nested objects, so every object name is created inside the unknown-field
    /// store.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      return this._dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
      // Playlist.Validate passes a path ending in "/Items", and the message shows that path in
      // front of the field name.
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/PlaylistItemId is missing", prefix));
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      // Optional ids become null, so Serialize omits them afterwards.
      this._PlaylistItemId = default(System.Sooid);
      this._TrackId = default(Nullable<long>);
      this._StorageBackendId = default(Nullable<System.Guid>);
      this._FileKey = default(Nullable<long>);
      this._BrokerId = default(Nullable<System.Guid>);
    }
  }
}
