/*
 * Describes one non-audio file as a Messaging message in which eight fields are required and the
 * rest optional. Each required field's setter records a bit in _setFlag0. Validate reads those
 * bits and throws for the first field never assigned, and Clone copies a required field only when
 * its bit is set, so the copy's bits match. A reader fills the object through SetField and
 * MakeObjectField, with unmatched names kept in a DynamicMessage that Serialize writes last. The
 * image and document properties are nested messages that are validated, cloned and checked for
 * unknown fields along with this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  /// <summary>
  /// A file beside the tracks that is not audio (cover image, booklet), on a storage location.
  /// </summary>
  public class LocalAuxFile : IMessage, System.ICloneable, IReportsUnknownFields
  {
    DynamicMessage _dynamicmessage;
    System.Sooid _AuxFileId;
    AuxFileType _Type;
    System.Sooid _FileKey;
    System.Guid _StorageBackendId;
    int _ClumpingVersion;
    long _ModificationTime;
    long _CreationTime;
    long _FileSize;
    /// <summary>
    /// Carries no set bit, so Validate never requires it, yet Serialize always writes it.
    /// </summary>
    long _InternalCreateTimestamp;
    Nullable<long> _Timestamp;
    string _ClumpingPath;
    byte[] _Signature;
    Nullable<bool> _IsDeleted;
    AuxFileImageProperties _ImageProperties;
    AuxFileDocumentProperties _DocumentProperties;
    /// <summary>
    /// One bit per required field (AuxFileId, Type, FileKey, StorageBackendId, ClumpingVersion, ModificationTime, CreationTime, FileSize), set when it is assigned, because a
    /// default value cannot show that by itself.
    /// </summary>
    uint _setFlag0;

    public LocalAuxFile()
    {
    }

    class Singleton
    {
      static Singleton() { }
      internal static readonly LocalAuxFile Instance = new LocalAuxFile();
    }

    /// <summary>
    /// Every call returns the same lazily built instance, so a change made through Empty is seen by
    /// every caller.
    /// </summary>
    public static LocalAuxFile Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so each nested object counts only when it exists; the
    /// trailing false changes nothing.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null) ||
          (this._ImageProperties != null) && this._ImageProperties.HasUnknownFields ||
          (this._DocumentProperties != null) && this._DocumentProperties.HasUnknownFields ||
      false;

    public System.Sooid AuxFileId
    {
      get
      {
        return this._AuxFileId;
      }
      set
      {
        // Marks AuxFileId as assigned even when the value is the default; the other required
        // setters do the same with bits 0x02 up to 0x80.
        this._setFlag0 |= 0x01;
        this._AuxFileId = value;
      }
    }

    public AuxFileType Type
    {
      get
      {
        return this._Type;
      }
      set
      {
        this._setFlag0 |= 0x02;
        this._Type = value;
      }
    }

    public System.Sooid FileKey
    {
      get
      {
        return this._FileKey;
      }
      set
      {
        this._setFlag0 |= 0x04;
        this._FileKey = value;
      }
    }

    public System.Guid StorageBackendId
    {
      get
      {
        return this._StorageBackendId;
      }
      set
      {
        this._setFlag0 |= 0x08;
        this._StorageBackendId = value;
      }
    }

    public int ClumpingVersion
    {
      get
      {
        return this._ClumpingVersion;
      }
      set
      {
        this._setFlag0 |= 0x10;
        this._ClumpingVersion = value;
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
        this._setFlag0 |= 0x20;
        this._ModificationTime = value;
      }
    }

    public long CreationTime
    {
      get
      {
        return this._CreationTime;
      }
      set
      {
        this._setFlag0 |= 0x40;
        this._CreationTime = value;
      }
    }

    public long FileSize
    {
      get
      {
        return this._FileSize;
      }
      set
      {
        this._setFlag0 |= 0x80;
        this._FileSize = value;
      }
    }

    public long InternalCreateTimestamp
    {
      get
      {
        return this._InternalCreateTimestamp;
      }
      set
      {
        this._InternalCreateTimestamp = value;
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

    public string ClumpingPath
    {
      get
      {
        return this._ClumpingPath;
      }
      set
      {
        this._ClumpingPath = value;
      }
    }

    public byte[] Signature
    {
      get
      {
        return this._Signature;
      }
      set
      {
        this._Signature = value;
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

    public AuxFileImageProperties ImageProperties
    {
      get
      {
        return this._ImageProperties;
      }
      set
      {
        this._ImageProperties = value;
      }
    }

    public AuxFileDocumentProperties DocumentProperties
    {
      get
      {
        return this._DocumentProperties;
      }
      set
      {
        this._DocumentProperties = value;
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    public void SetField(string name, object value)
    {
      // First letter, then full name. An empty name throws, and a null value for a value-type
      // field throws on unboxing.
      switch (name[0])
      {
      case 'A':
        if (name == "AuxFileId")
        {
          this.AuxFileId = (System.Sooid)value;
          return;
        }
        break;
      case 'T':
        if (name == "Type")
        {
          // The parse helper is handed the unknown-field store by reference. Its result goes
          // through the setter, so bit 0x02 is set whatever it returns.
          this.Type = EnumHelper.SetFieldParse<AuxFileType>(name, value, ref this._dynamicmessage);
          return;
        }
        else if (name == "Timestamp")
        {
          this.Timestamp = (long)value;
          return;
        }
        break;
      case 'F':
        if (name == "FileKey")
        {
          this.FileKey = (System.Sooid)value;
          return;
        }
        else if (name == "FileSize")
        {
          this.FileSize = (long)value;
          return;
        }
        break;
      case 'S':
        if (name == "StorageBackendId")
        {
          this.StorageBackendId = (System.Guid)value;
          return;
        }
        else if (name == "Signature")
        {
          this.Signature = (byte[])value;
          return;
        }
        break;
      case 'C':
        if (name == "ClumpingVersion")
        {
          this.ClumpingVersion = (int)value;
          return;
        }
        else if (name == "CreationTime")
        {
          this.CreationTime = (long)value;
          return;
        }
        else if (name == "ClumpingPath")
        {
          this.ClumpingPath = (string)value;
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
      case 'I':
        if (name == "InternalCreateTimestamp")
        {
          this.InternalCreateTimestamp = (long)value;
          return;
        }
        else if (name == "IsDeleted")
        {
          this.IsDeleted = (bool)value;
          return;
        }
        else if (name == "ImageProperties")
        {
          // Through SetField a nested object is stored as given, while MakeObjectField instead
          // builds a fresh one.
          this.ImageProperties = (AuxFileImageProperties)value;
          return;
        }
        break;
      case 'D':
        if (name == "DocumentProperties")
        {
          this.DocumentProperties = (AuxFileDocumentProperties)value;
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
      var tgt = new LocalAuxFile();
      // For example, a source with only AuxFileId and FileSize set (flags 0x81) yields a clone
      // whose flags are also 0x81. Unset required fields stay at their default in both objects.
      if ((this._setFlag0 & 0x01) != 0)
        tgt.AuxFileId = this.AuxFileId;
      if ((this._setFlag0 & 0x02) != 0)
        tgt.Type = this.Type;
      if ((this._setFlag0 & 0x04) != 0)
        tgt.FileKey = this.FileKey;
      if ((this._setFlag0 & 0x08) != 0)
        tgt.StorageBackendId = this.StorageBackendId;
      if ((this._setFlag0 & 0x10) != 0)
        tgt.ClumpingVersion = this.ClumpingVersion;
      if ((this._setFlag0 & 0x20) != 0)
        tgt.ModificationTime = this.ModificationTime;
      if ((this._setFlag0 & 0x40) != 0)
        tgt.CreationTime = this.CreationTime;
      if ((this._setFlag0 & 0x80) != 0)
        tgt.FileSize = this.FileSize;
      tgt.InternalCreateTimestamp = this.InternalCreateTimestamp;
      tgt.Timestamp = this.Timestamp;
      tgt.ClumpingPath = this.ClumpingPath;
      // Signature is a reference copy, so the clone and the original point at the same byte array.
      tgt.Signature = this.Signature;
      tgt.IsDeleted = this.IsDeleted;
      if (this._ImageProperties != null)
        tgt.ImageProperties = (AuxFileImageProperties)this.ImageProperties.Clone();
      if (this._DocumentProperties != null)
        tgt.DocumentProperties = (AuxFileDocumentProperties)this.DocumentProperties.Clone();
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // Required fields are written unconditionally; one never set goes out with its default
      // value.
      writer.WriteField("AuxFileId", this._AuxFileId);
      // Type is compared and written by the enum's string form, and it is skipped when that form
      // is "Messaging_Unknown".
      if (this._Type.ToString() != "Messaging_Unknown")
        writer.WriteField("Type", this._Type.ToString());
      writer.WriteField("FileKey", this._FileKey);
      writer.WriteField("StorageBackendId", this._StorageBackendId);
      writer.WriteField("ClumpingVersion", this._ClumpingVersion);
      writer.WriteField("ModificationTime", this._ModificationTime);
      writer.WriteField("CreationTime", this._CreationTime);
      writer.WriteField("FileSize", this._FileSize);
      writer.WriteField("InternalCreateTimestamp", this._InternalCreateTimestamp);
      if (this._Timestamp.HasValue)
        writer.WriteField("Timestamp", this._Timestamp.Value);
      if (this._ClumpingPath != null)
        writer.WriteField("ClumpingPath", this._ClumpingPath);
      if (this._Signature != null)
        writer.WriteField("Signature", this._Signature);
      if (this._IsDeleted.HasValue)
        writer.WriteField("IsDeleted", this._IsDeleted.Value);
      if (this._ImageProperties != null)
        writer.WriteObject("ImageProperties", this._ImageProperties);
      if (this._DocumentProperties != null)
        writer.WriteObject("DocumentProperties", this._DocumentProperties);
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    public IMessage MakeObjectField(string name)
    {
      // Each request replaces any nested object already held with a new empty one, which the
      // reader then fills.
      if (name == "ImageProperties")
      {
        this._ImageProperties = new AuxFileImageProperties();
        return this._ImageProperties;
      }
      if (name == "DocumentProperties")
      {
        this._DocumentProperties = new AuxFileDocumentProperties();
        return this._DocumentProperties;
      }
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      return this._dynamicmessage.MakeObjectField(name);
    }

    public void Validate(string prefix)
    {
      // Bits are checked from 0x01 upward, so the first missing field in declaration order is
      // reported. For example, prefix "/Aux" with FileKey unset throws FormatException
      // "Non-nullable field /Aux/FileKey is missing". Nested properties are checked only once all
      // eight required fields pass.
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/AuxFileId is missing", prefix));
      if ((this._setFlag0 & 0x02) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/Type is missing", prefix));
      if ((this._setFlag0 & 0x04) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/FileKey is missing", prefix));
      if ((this._setFlag0 & 0x08) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/StorageBackendId is missing", prefix));
      if ((this._setFlag0 & 0x10) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/ClumpingVersion is missing", prefix));
      if ((this._setFlag0 & 0x20) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/ModificationTime is missing", prefix));
      if ((this._setFlag0 & 0x40) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/CreationTime is missing", prefix));
      if ((this._setFlag0 & 0x80) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/FileSize is missing", prefix));
      if (this._ImageProperties != null)
        this._ImageProperties.Validate(prefix + "/ImageProperties");
      if (this._DocumentProperties != null)
        this._DocumentProperties.Validate(prefix + "/DocumentProperties");
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      // Because _setFlag0 keeps its bits, a field assigned before Clear still passes Validate
      // afterward while holding its default value.
      this._AuxFileId = default(System.Sooid);
      this._Type = default(AuxFileType);
      this._FileKey = default(System.Sooid);
      this._StorageBackendId = default(System.Guid);
      this._ClumpingVersion = default(int);
      this._ModificationTime = default(long);
      this._CreationTime = default(long);
      this._FileSize = default(long);
      this._InternalCreateTimestamp = default(long);
      this._Timestamp = default(Nullable<long>);
      this._ClumpingPath = null;
      this._Signature = null;
      this._IsDeleted = default(Nullable<bool>);
      this._ImageProperties = null;
      this._DocumentProperties = null;
    }
  }
}
