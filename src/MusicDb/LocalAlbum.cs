/*
 * Holds one album record as a message that a reader fills by name and a writer emits field by
 * field. A reader calls SetField for scalar and repeated values and MakeObjectField for the nested
 * LocalMetadata, then calls Validate. Names the class does not handle go to a lazily created
 * DynamicMessage, which Serialize writes after the known fields and HasUnknownFields reports. Only
 * AlbumId is required: its setter records a bit in _setFlag0 that Validate checks before
 * descending into the nested metadata.
 */
using System;
using System.Collections.Generic;
using System.Collections;

using Messaging;
using System;

namespace MusicDb
{
  public class LocalAlbum : IMessage, System.ICloneable, IReportsUnknownFields
  {
    /// <summary>
    /// Created only when SetField or MakeObjectField meets a name not handled below; a non-null
    /// value alone makes HasUnknownFields true.
    /// </summary>
    DynamicMessage _dynamicmessage;
    Sooid _AlbumId;
    Nullable<long> _Timestamp;
    LocalAlbumMetadata _LocalMetadata;
    Nullable<Sooid> _MetadataAlbumId;
    Nullable<Int32> _AlbumSettingsSeq;
    List<Sooid> _AuxFileIds = new List<Sooid>();
    Nullable<long> _BestFolderImageId;
    string _Version;
    /// <summary>
    /// Bit 0x01 records that AlbumId went through its setter; Validate reads this bit because the
    /// field itself always holds some value, even when it was never assigned.
    /// </summary>
    uint _setFlag0;

    public LocalAlbum()
    {
    }

    /// <summary>
    /// The explicit static constructor keeps the runtime from initializing Instance early, so the
    /// shared empty album is built on the first read of Empty.
    /// </summary>
    class Singleton
    {
      static Singleton() { }
      internal static readonly LocalAlbum Instance = new LocalAlbum();
    }

    public static LocalAlbum Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// A null LocalMetadata counts as having no unknown fields, so only this album's own store can
    /// make the result true in that case.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null) ||
          (this._LocalMetadata != null) && this._LocalMetadata.HasUnknownFields ||
      false;

    public Sooid AlbumId
    {
      get
      {
        return this._AlbumId;
      }
      set
      {
        this._setFlag0 |= 0x01;
        this._AlbumId = value;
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

    public LocalAlbumMetadata LocalMetadata
    {
      get
      {
        return this._LocalMetadata;
      }
      set
      {
        this._LocalMetadata = value;
      }
    }

    public Nullable<Sooid> MetadataAlbumId
    {
      get
      {
        return this._MetadataAlbumId;
      }
      set
      {
        this._MetadataAlbumId = value;
      }
    }

    public Nullable<Int32> AlbumSettingsSeq
    {
      get
      {
        return this._AlbumSettingsSeq;
      }
      set
      {
        this._AlbumSettingsSeq = value;
      }
    }

    public IList<Sooid> AuxFileIds
    {
      get
      {
        return this._AuxFileIds;
      }
      set
      {
        // Copies the given sequence into a new list, so later changes to the caller's collection
        // are not seen here; the getter, by contrast, hands out the live list.
        this._AuxFileIds = new List<Sooid>(value);
      }
    }

    public Nullable<long> BestFolderImageId
    {
      get
      {
        return this._BestFolderImageId;
      }
      set
      {
        this._BestFolderImageId = value;
      }
    }

    public string Version
    {
      get
      {
        return this._Version;
      }
      set
      {
        this._Version = value;
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    /// <summary>
    /// Switches on the first character to narrow the string comparisons, so an empty name throws
    /// IndexOutOfRangeException. Each value is unboxed to the field's exact type: a boxed int
    /// passed for Timestamp throws InvalidCastException.
    /// </summary>
    public void SetField(string name, object value)
    {
      switch (name[0])
      {
      case 'A':
        if (name == "AlbumId")
        {
          this.AlbumId = (Sooid)value;
          return;
        }
        else if (name == "AlbumSettingsSeq")
        {
          this.AlbumSettingsSeq = (Int32)value;
          return;
        }
        else if (name == "AuxFileIds")
        {
          // A repeated field arrives one element per call, so each call appends; three calls named
          // AuxFileIds leave three ids in the list.
          this._AuxFileIds.Add((Sooid)value);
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
      case 'L':
        if (name == "LocalMetadata")
        {
          this.LocalMetadata = (LocalAlbumMetadata)value;
          return;
        }
        break;
      case 'M':
        if (name == "MetadataAlbumId")
        {
          this.MetadataAlbumId = (Sooid)value;
          return;
        }
        break;
      case 'B':
        if (name == "BestFolderImageId")
        {
          this.BestFolderImageId = (long)value;
          return;
        }
        break;
      case 'V':
        if (name == "Version")
        {
          this.Version = (string)value;
          return;
        }
        break;
      }
      // Any name not matched above lands here, including one whose first letter matches a case,
      // and is kept as an unknown field.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      this._dynamicmessage.SetField(name, value);
    }

    // ICloneable

    public object Clone()
    {
      // LocalMetadata and the unknown fields are cloned rather than shared; the ids are copied by
      // value, since Nullable<Sooid> requires Sooid to be a struct.
      var tgt = new LocalAlbum();
      tgt.AlbumId = this.AlbumId;
      tgt.Timestamp = this.Timestamp;
      if (this._LocalMetadata != null)
        tgt.LocalMetadata = (LocalAlbumMetadata)this.LocalMetadata.Clone();
      tgt.MetadataAlbumId = this.MetadataAlbumId;
      tgt.AlbumSettingsSeq = this.AlbumSettingsSeq;
      foreach (var item in this._AuxFileIds)
        tgt.AuxFileIds.Add(item);
      tgt.BestFolderImageId = this.BestFolderImageId;
      tgt.Version = this.Version;
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    public void Serialize(IMessageWriter writer)
    {
      // AlbumId is written unconditionally; optional values are written only when present, and
      // unknown fields come last.
      writer.WriteField("AlbumId", this._AlbumId);
      if (this._Timestamp.HasValue)
        writer.WriteField("Timestamp", this._Timestamp.Value);
      if (this._LocalMetadata != null)
        writer.WriteObject("LocalMetadata", this._LocalMetadata);
      if (this._MetadataAlbumId.HasValue)
        writer.WriteField("MetadataAlbumId", this._MetadataAlbumId.Value);
      if (this._AlbumSettingsSeq.HasValue)
        writer.WriteField("AlbumSettingsSeq", this._AlbumSettingsSeq.Value);
      // The array markers are written even for an empty list.
      writer.BeginArray("AuxFileIds");
      foreach (var item in this._AuxFileIds)
        writer.WriteField("AuxFileIds", item);
      writer.EndArray("AuxFileIds");
      if (this._BestFolderImageId.HasValue)
        writer.WriteField("BestFolderImageId", this._BestFolderImageId.Value);
      if (this._Version != null)
        writer.WriteField("Version", this._Version);
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// For LocalMetadata, any earlier instance is replaced by a fresh one that the caller fills;
    /// any other name gets a child from the unknown-field store.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
      if (name == "LocalMetadata")
      {
        this._LocalMetadata = new LocalAlbumMetadata();
        return this._LocalMetadata;
      }
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      return this._dynamicmessage.MakeObjectField(name);
    }

    /// <summary>
    /// With prefix "/Album", a missing AlbumId throws "Non-nullable field /Album/AlbumId is
    /// missing"; the nested metadata is checked under "/Album/LocalMetadata".
    /// </summary>
    public void Validate(string prefix)
    {
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/AlbumId is missing", prefix));
      if (this._LocalMetadata != null)
        this._LocalMetadata.Validate(prefix + "/LocalMetadata");
    }

    /// <summary>
    /// The id list is emptied in place, so a reference obtained earlier from AuxFileIds also sees
    /// it empty.
    /// </summary>
    public void Clear() {
      this._AlbumId = default(Sooid);
      this._Timestamp = default(Nullable<long>);
      this._LocalMetadata = null;
      this._MetadataAlbumId = default(Nullable<Sooid>);
      this._AlbumSettingsSeq = default(Nullable<Int32>);
      this._AuxFileIds.Clear();
      this._BestFolderImageId = default(Nullable<long>);
      this._Version = null;
    }
  }
}
