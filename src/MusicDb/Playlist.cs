/*
 * Holds one stored playlist as a message object that a messaging reader fills and a writer emits.
 * A reader calls SetField for scalar fields and list elements and MakeObjectField for nested
 * objects, so list fields grow by one entry per call. Names the class does not know go into a
 * DynamicMessage. Validate then checks that PlaylistId, Type and Timestamp were assigned and
 * recurses into items, sync data and sync queue. Serialize writes the known fields in a fixed
 * order and the unknown ones last, and Clone builds a deep copy through the same setters so the
 * assignment bits carry over.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  /// <summary>
  /// A playlist as stored.
  /// </summary>
  public class Playlist : IMessage, System.ICloneable, IReportsUnknownFields
  {
    /// <summary>
    /// Store for fields this class does not name, created on demand by SetField or MakeObjectField
    /// and written after the known fields; if it exists, HasUnknownFields is true.
    /// </summary>
    DynamicMessage _dynamicmessage;
    System.Sooid _PlaylistId;
    PlaylistType _Type;
    string _Name;
    string _Description;
    long _Timestamp;
    /// <summary>
    /// Optional fields are nullable so that Serialize can leave them out when they hold no value;
    /// required fields are plain values tracked by _setFlag0 instead.
    /// </summary>
    Nullable<long> _CreateTimestamp;
    Nullable<System.Guid> _StorageBackendId;
    Nullable<long> _CreationTime;
    Nullable<long> _ModificationTime;
    Nullable<long> _UserModificationTime;
    Nullable<long> _FileKey;
    /// <summary>
    /// Starts as an empty list and the setter always builds a new one, so it is never null; readers
    /// can append at once and Serialize can always write the array.
    /// </summary>
    IList<PlaylistItem> _Items = new List<PlaylistItem>();
    PlaylistSyncData _SyncData;
    Nullable<System.Sooid> _ProfileId;
    Nullable<System.Sooid> _PlaylistFolderId;
    Nullable<bool> _IsReadOnly;
    Nullable<long> _CoverImageId;
    PlaylistSyncQueue _SyncQueue;
    IList<long> _SeenImprovementIds = new List<long>();
    /// <summary>
    /// Opaque byte blobs: the setter and Clone keep the same array reference, so a change to the
    /// array's contents shows in every playlist that holds it.
    /// </summary>
    byte[] _AlbumCriteria;
    byte[] _TrackCriteria;
    /// <summary>
    /// One bit per required field (PlaylistId, Type, Timestamp), set when it is assigned, because a
    /// default value cannot show that by itself.
    /// </summary>
    uint _setFlag0;

    /// <summary>
    /// Leaves every required field unassigned, so a new instance fails Validate until PlaylistId,
    /// Type and Timestamp have been set.
    /// </summary>
    public Playlist()
    {
    }

    /// <summary>
    /// The explicit static constructor stops the runtime from initializing Instance early, so the
    /// shared empty playlist is built on the first read of Empty.
    /// </summary>
    class Singleton
    {
      static Singleton() { }
      internal static readonly Playlist Instance = new Playlist();
    }

    /// <summary>
    /// Every caller gets the same object, and its setters are public, so writing to it changes what
    /// every other reader of Empty sees.
    /// </summary>
    public static Playlist Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// True when this playlist has kept an unknown field itself, or when its sync data, its sync
    /// queue or any item reports one; null children are skipped.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null) ||
          (this._SyncData != null) && this._SyncData.HasUnknownFields ||
          (this._SyncQueue != null) && this._SyncQueue.HasUnknownFields ||
          this._Items.Any(x => x.HasUnknownFields) ||
      false;

    public System.Sooid PlaylistId
    {
      get
      {
        return this._PlaylistId;
      }
      set
      {
        // Marks PlaylistId as assigned even when the value equals the default, because Validate
        // and Clone test this bit and not the value.
        this._setFlag0 |= 0x01;
        this._PlaylistId = value;
      }
    }

    public PlaylistType Type
    {
      get
      {
        return this._Type;
      }
      set
      {
        // Bit 0x02 records that Type was assigned, for Validate and Clone.
        this._setFlag0 |= 0x02;
        this._Type = value;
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

    public long Timestamp
    {
      get
      {
        return this._Timestamp;
      }
      set
      {
        // Bit 0x04 records that Timestamp was assigned, so an explicit 0 still counts as present.
        this._setFlag0 |= 0x04;
        this._Timestamp = value;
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

    public Nullable<long> UserModificationTime
    {
      get
      {
        return this._UserModificationTime;
      }
      set
      {
        this._UserModificationTime = value;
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

    public IList<PlaylistItem> Items
    {
      get
      {
        // Returns the live list, so adding or removing through it changes this playlist directly;
        // Clone relies on this to fill the copy.
        return this._Items;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._Items = new List<PlaylistItem>(value);
      }
    }

    public PlaylistSyncData SyncData
    {
      get
      {
        return this._SyncData;
      }
      set
      {
        this._SyncData = value;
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

    public Nullable<System.Sooid> PlaylistFolderId
    {
      get
      {
        return this._PlaylistFolderId;
      }
      set
      {
        this._PlaylistFolderId = value;
      }
    }

    public Nullable<bool> IsReadOnly
    {
      get
      {
        return this._IsReadOnly;
      }
      set
      {
        this._IsReadOnly = value;
      }
    }

    public Nullable<long> CoverImageId
    {
      get
      {
        return this._CoverImageId;
      }
      set
      {
        this._CoverImageId = value;
      }
    }

    public PlaylistSyncQueue SyncQueue
    {
      get
      {
        return this._SyncQueue;
      }
      set
      {
        this._SyncQueue = value;
      }
    }

    public IList<long> SeenImprovementIds
    {
      get
      {
        return this._SeenImprovementIds;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._SeenImprovementIds = new List<long>(value);
      }
    }

    public byte[] AlbumCriteria
    {
      get
      {
        return this._AlbumCriteria;
      }
      set
      {
        this._AlbumCriteria = value;
      }
    }

    public byte[] TrackCriteria
    {
      get
      {
        return this._TrackCriteria;
      }
      set
      {
        this._TrackCriteria = value;
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // Dispatches on the first letter and then on the exact name. An empty name throws
      // IndexOutOfRangeException and a null name throws NullReferenceException, both before any
      // field changes. Example: "Timestamp" takes case 'T', fails the "Type" test, matches the
      // second test and also sets bit 0x04.
      switch (name[0])
      {
      case 'P':
        if (name == "PlaylistId")
        {
          // Assigns through the property rather than the field, so the required-field bit is set
          // as well.
          this.PlaylistId = (System.Sooid)value;
          return;
        }
        else if (name == "ProfileId")
        {
          // The unboxing cast gives the nullable a value, and a null value throws instead of
          // clearing the field, so SetField cannot set an optional field back to absent.
          this.ProfileId = (System.Sooid)value;
          return;
        }
        else if (name == "PlaylistFolderId")
        {
          this.PlaylistFolderId = (System.Sooid)value;
          return;
        }
        break;
      case 'T':
        if (name == "Type")
        {
          // The parse helper receives the unknown-field store by reference, so it may create or
          // fill it while it produces the enum value.
          this.Type = EnumHelper.SetFieldParse<PlaylistType>(name, value, ref this._dynamicmessage);
          return;
        }
        else if (name == "Timestamp")
        {
          // Unboxing needs a boxed long exactly; a boxed int passed here throws
          // InvalidCastException.
          this.Timestamp = (long)value;
          return;
        }
        else if (name == "TrackCriteria")
        {
          this.TrackCriteria = (byte[])value;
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
        else if (name == "CoverImageId")
        {
          this.CoverImageId = (long)value;
          return;
        }
        break;
      case 'S':
        if (name == "StorageBackendId")
        {
          this.StorageBackendId = (System.Guid)value;
          return;
        }
        else if (name == "SyncData")
        {
          this.SyncData = (PlaylistSyncData)value;
          return;
        }
        else if (name == "SyncQueue")
        {
          this.SyncQueue = (PlaylistSyncQueue)value;
          return;
        }
        else if (name == "SeenImprovementIds")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._SeenImprovementIds.Add((long)value);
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
      case 'U':
        if (name == "UserModificationTime")
        {
          this.UserModificationTime = (long)value;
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
      case 'I':
        if (name == "Items")
        {
          // Appends to the list directly instead of going through the Items setter, which would
          // replace the whole list with a copy.
          this._Items.Add((PlaylistItem)value);
          return;
        }
        else if (name == "IsReadOnly")
        {
          this.IsReadOnly = (bool)value;
          return;
        }
        break;
      case 'A':
        if (name == "AlbumCriteria")
        {
          this.AlbumCriteria = (byte[])value;
          return;
        }
        break;
      }
      // Ends here for any name that no case accepted, including a known first letter with an
      // unknown name such as "Tags" under case 'T'; the value is kept so Serialize can write it
      // back.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      this._dynamicmessage.SetField(name, value);
    }

    // ICloneable

    public object Clone()
    {
      // Copies each required field only when its bit is set, so an unassigned field stays
      // unassigned in the copy and Validate gives the same answer for both.
      var tgt = new Playlist();
      if ((this._setFlag0 & 0x01) != 0)
        tgt.PlaylistId = this.PlaylistId;
      if ((this._setFlag0 & 0x02) != 0)
        tgt.Type = this.Type;
      tgt.Name = this.Name;
      tgt.Description = this.Description;
      if ((this._setFlag0 & 0x04) != 0)
        tgt.Timestamp = this.Timestamp;
      tgt.CreateTimestamp = this.CreateTimestamp;
      tgt.StorageBackendId = this.StorageBackendId;
      tgt.CreationTime = this.CreationTime;
      tgt.ModificationTime = this.ModificationTime;
      tgt.UserModificationTime = this.UserModificationTime;
      tgt.FileKey = this.FileKey;
      // Items, sync data, sync queue and unknown fields are cloned object by object; nullable and
      // string values are assigned as they are.
      foreach (var item in this._Items)
        tgt.Items.Add((PlaylistItem)item.Clone());
      if (this._SyncData != null)
        tgt.SyncData = (PlaylistSyncData)this.SyncData.Clone();
      tgt.ProfileId = this.ProfileId;
      tgt.PlaylistFolderId = this.PlaylistFolderId;
      tgt.IsReadOnly = this.IsReadOnly;
      tgt.CoverImageId = this.CoverImageId;
      if (this._SyncQueue != null)
        tgt.SyncQueue = (PlaylistSyncQueue)this.SyncQueue.Clone();
      foreach (var item in this._SeenImprovementIds)
        tgt.SeenImprovementIds.Add(item);
      tgt.AlbumCriteria = this.AlbumCriteria;
      tgt.TrackCriteria = this.TrackCriteria;
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    /// <summary>
    /// Writes PlaylistId and Timestamp every time, even if never assigned, and optional fields only
    /// when they hold a value. Both arrays are always written with begin and end markers, so an
    /// empty list still appears.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
      writer.WriteField("PlaylistId", this._PlaylistId);
      // Type is left out when its name is "Messaging_Unknown"; an enum value outside the declared
      // names prints as a number and is written.
      if (this._Type.ToString() != "Messaging_Unknown")
        writer.WriteField("Type", this._Type.ToString());
      if (this._Name != null)
        writer.WriteField("Name", this._Name);
      if (this._Description != null)
        writer.WriteField("Description", this._Description);
      writer.WriteField("Timestamp", this._Timestamp);
      if (this._CreateTimestamp.HasValue)
        writer.WriteField("CreateTimestamp", this._CreateTimestamp.Value);
      if (this._StorageBackendId.HasValue)
        writer.WriteField("StorageBackendId", this._StorageBackendId.Value);
      if (this._CreationTime.HasValue)
        writer.WriteField("CreationTime", this._CreationTime.Value);
      if (this._ModificationTime.HasValue)
        writer.WriteField("ModificationTime", this._ModificationTime.Value);
      if (this._UserModificationTime.HasValue)
        writer.WriteField("UserModificationTime", this._UserModificationTime.Value);
      if (this._FileKey.HasValue)
        writer.WriteField("FileKey", this._FileKey.Value);
      // Each item is written as an object under the array name, in list order.
      writer.BeginArray("Items");
      foreach (var item in this._Items)
        writer.WriteObject("Items", item);
      writer.EndArray("Items");
      if (this._SyncData != null)
        writer.WriteObject("SyncData", this._SyncData);
      if (this._ProfileId.HasValue)
        writer.WriteField("ProfileId", this._ProfileId.Value);
      if (this._PlaylistFolderId.HasValue)
        writer.WriteField("PlaylistFolderId", this._PlaylistFolderId.Value);
      if (this._IsReadOnly.HasValue)
        writer.WriteField("IsReadOnly", this._IsReadOnly.Value);
      if (this._CoverImageId.HasValue)
        writer.WriteField("CoverImageId", this._CoverImageId.Value);
      if (this._SyncQueue != null)
        writer.WriteObject("SyncQueue", this._SyncQueue);
      writer.BeginArray("SeenImprovementIds");
      foreach (var item in this._SeenImprovementIds)
        writer.WriteField("SeenImprovementIds", item);
      writer.EndArray("SeenImprovementIds");
      if (this._AlbumCriteria != null)
        writer.WriteField("AlbumCriteria", this._AlbumCriteria);
      if (this._TrackCriteria != null)
        writer.WriteField("TrackCriteria", this._TrackCriteria);
      // Unknown fields go last, in whatever form the DynamicMessage stores them.
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// A reader calls this when it meets a nested object, and fills the instance it gets back.
    /// Example: three "Items" objects give three calls, each appending a fresh PlaylistItem, while
    /// a second "SyncData" replaces the first.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
      if (name == "Items")
      {
        var tmp = new PlaylistItem();
        this._Items.Add(tmp);
        return tmp;
      }
      if (name == "SyncData")
      {
        this._SyncData = new PlaylistSyncData();
        return this._SyncData;
      }
      if (name == "SyncQueue")
      {
        this._SyncQueue = new PlaylistSyncQueue();
        return this._SyncQueue;
      }
      // Unknown object names get a nested object inside the unknown-field store.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      return this._dynamicmessage.MakeObjectField(name);
    }

    /// <summary>
    /// Stops at the first missing required field, in the order PlaylistId, Type, Timestamp, then
    /// checks each child under a longer path. Example: Validate("/P") when the second item lacks
    /// its id throws "Non-nullable field /P/Items/PlaylistItemId is missing".
    /// </summary>
    public void Validate(string prefix)
    {
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/PlaylistId is missing", prefix));
      if ((this._setFlag0 & 0x02) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/Type is missing", prefix));
      if ((this._setFlag0 & 0x04) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/Timestamp is missing", prefix));
      foreach (var item in this._Items)
        item.Validate(prefix + "/Items");
      if (this._SyncData != null)
        this._SyncData.Validate(prefix + "/SyncData");
      if (this._SyncQueue != null)
        this._SyncQueue.Validate(prefix + "/SyncQueue");
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      // Resets values to their defaults and empties both lists in place, so a list already
      // obtained from Items or SeenImprovementIds is still the one in use.
      this._PlaylistId = default(System.Sooid);
      this._Type = default(PlaylistType);
      this._Name = null;
      this._Description = null;
      this._Timestamp = default(long);
      this._CreateTimestamp = default(Nullable<long>);
      this._StorageBackendId = default(Nullable<System.Guid>);
      this._CreationTime = default(Nullable<long>);
      this._ModificationTime = default(Nullable<long>);
      this._UserModificationTime = default(Nullable<long>);
      this._FileKey = default(Nullable<long>);
      this._Items.Clear();
      this._SyncData = null;
      this._ProfileId = default(Nullable<System.Sooid>);
      this._PlaylistFolderId = default(Nullable<System.Sooid>);
      this._IsReadOnly = default(Nullable<bool>);
      this._CoverImageId = default(Nullable<long>);
      this._SyncQueue = null;
      this._SeenImprovementIds.Clear();
      this._AlbumCriteria = null;
      this._TrackCriteria = null;
    }
  }
}
