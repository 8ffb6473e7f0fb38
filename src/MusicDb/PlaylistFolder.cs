/*
 * Holds one playlist folder as a message object with the same read, validate, clone and write
 * cycle as Playlist, but without lists or known nested messages. A reader calls SetField once per
 * field; unknown names and every nested object go into a DynamicMessage created on first use.
 * PlaylistFolderId, PlaylistFolderType and ModificationTime are required and tracked by assignment
 * bits that Validate and Clone read, while Name and ParentId are optional and Serialize skips them
 * when absent.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  public class PlaylistFolder : IMessage, System.ICloneable, IReportsUnknownFields
  {
    /// <summary>
    /// Keeps the fields this class does not name; HasUnknownFields is true exactly when this store
    /// exists.
    /// </summary>
    DynamicMessage _dynamicmessage;
    System.Sooid _PlaylistFolderId;
    PlaylistFolderType _PlaylistFolderType;
    string _Name;
    /// <summary>
    /// Nullable, so a folder without a parent writes no ParentId field.
    /// </summary>
    Nullable<System.Sooid> _ParentId;
    long _ModificationTime;
    /// <summary>
    /// One bit per required field (PlaylistFolderId, PlaylistFolderType, ModificationTime), set when it is assigned, because a
    /// default value cannot show that by itself.
    /// </summary>
    uint _setFlag0;

    public PlaylistFolder()
    {
    }

    /// <summary>
    /// Holds the shared Empty folder; because of the explicit static constructor it is built on the
    /// first read of Empty.
    /// </summary>
    class Singleton
    {
      static Singleton() { }
      internal static readonly PlaylistFolder Instance = new PlaylistFolder();
    }

    public static PlaylistFolder Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    public bool HasUnknownFields => (this._dynamicmessage != null) ||
      false;

    public System.Sooid PlaylistFolderId
    {
      get
      {
        return this._PlaylistFolderId;
      }
      set
      {
        // Bit 0x01 records that the id was assigned, even when the value is the default.
        this._setFlag0 |= 0x01;
        this._PlaylistFolderId = value;
      }
    }

    public PlaylistFolderType PlaylistFolderType
    {
      get
      {
        return this._PlaylistFolderType;
      }
      set
      {
        this._setFlag0 |= 0x02;
        this._PlaylistFolderType = value;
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

    public Nullable<System.Sooid> ParentId
    {
      get
      {
        return this._ParentId;
      }
      set
      {
        this._ParentId = value;
      }
    }

    public long ModificationTime
    {
      get
      {
        return this._ModificationTime;
      }
      set
      {
        this._setFlag0 |= 0x04;
        this._ModificationTime = value;
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // Dispatches on the first letter and then on the exact name; all three 'P' names share one
      // case. A null or empty name throws before any field changes.
      switch (name[0])
      {
      case 'P':
        if (name == "PlaylistFolderId")
        {
          this.PlaylistFolderId = (System.Sooid)value;
          return;
        }
        else if (name == "PlaylistFolderType")
        {
          // The parse helper gets the unknown-field store by reference, so it may create or fill
          // it.
          this.PlaylistFolderType = EnumHelper.SetFieldParse<PlaylistFolderType>(name, value, ref this._dynamicmessage);
          return;
        }
        else if (name == "ParentId")
        {
          this.ParentId = (System.Sooid)value;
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
      case 'M':
        if (name == "ModificationTime")
        {
          this.ModificationTime = (long)value;
          return;
        }
        break;
      }
      // Anything unmatched, such as "Path" under case 'P', is kept as an unknown field and written
      // back by Serialize.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      this._dynamicmessage.SetField(name, value);
    }

    // ICloneable

    public object Clone()
    {
      var tgt = new PlaylistFolder();
      // Copies only the required fields that were assigned, so the clone fails Validate in the
      // same way as the source.
      if ((this._setFlag0 & 0x01) != 0)
        tgt.PlaylistFolderId = this.PlaylistFolderId;
      if ((this._setFlag0 & 0x02) != 0)
        tgt.PlaylistFolderType = this.PlaylistFolderType;
      tgt.Name = this.Name;
      tgt.ParentId = this.ParentId;
      if ((this._setFlag0 & 0x04) != 0)
        tgt.ModificationTime = this.ModificationTime;
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    /// <summary>
    /// Writes PlaylistFolderId and ModificationTime every time, optional fields only when present,
    /// and unknown fields last.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
      writer.WriteField("PlaylistFolderId", this._PlaylistFolderId);
      // None of the declared PlaylistFolderType names is "Messaging_Unknown", so each declared
      // value is written.
      if (this._PlaylistFolderType.ToString() != "Messaging_Unknown")
        writer.WriteField("PlaylistFolderType", this._PlaylistFolderType.ToString());
      if (this._Name != null)
        writer.WriteField("Name", this._Name);
      if (this._ParentId.HasValue)
        writer.WriteField("ParentId", this._ParentId.Value);
      writer.WriteField("ModificationTime", this._ModificationTime);
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// Folders declare no nested objects, so every object name is created inside the unknown-field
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

    /// <summary>
    /// Throws on the first missing required field, in declaration order; there are no children to
    /// check.
    /// </summary>
    public void Validate(string prefix)
    {
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/PlaylistFolderId is missing", prefix));
      if ((this._setFlag0 & 0x02) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/PlaylistFolderType is missing", prefix));
      if ((this._setFlag0 & 0x04) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/ModificationTime is missing", prefix));
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      // After this, Name is null and ParentId has no value, so Serialize leaves both out.
      this._PlaylistFolderId = default(System.Sooid);
      this._PlaylistFolderType = default(PlaylistFolderType);
      this._Name = null;
      this._ParentId = default(Nullable<System.Sooid>);
      this._ModificationTime = default(long);
    }
  }
}
