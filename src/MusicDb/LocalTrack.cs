/*
 * Holds one track record as a message. It has seven required value fields tracked by bits in
 * _setFlag0, many optional values where null means absent, several nested child messages and four
 * lists. A reader fills it through SetField for scalars and list elements and through
 * MakeObjectField for children. Unrecognized names land in a lazily created DynamicMessage, so
 * they survive Clone and Serialize. Validate is the only step that rejects unset required fields,
 * so it must run after filling. Serialize writes required fields unconditionally, optional ones
 * only when present, arrays always, and unknown fields last.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Messaging;
using DateTime = Eldelin.Msg.Common.DateTime;

namespace MusicDb
{
  /// <summary>
  /// ModificationTime, FileKey, StorageBackendId, ClumpingVersion, AlbumId and LengthMs are required.
  /// </summary>
  public class LocalTrack : IMessage, System.ICloneable, IReportsUnknownFields
  {
    /// <summary>
    /// Holds every name the switches in SetField and MakeObjectField do not recognize. It stays
    /// null until the first such name arrives. A non-null store alone makes HasUnknownFields true
    /// and makes Serialize append its contents.
    /// </summary>
    DynamicMessage _dynamicmessage;
    /// <summary>
    /// These seven are plain value types, so each needs a bit in _setFlag0. TrackId is 0x01, then
    /// ModificationTime 0x02, FileKey 0x04, StorageBackendId 0x08, ClumpingVersion 0x10, AlbumId
    /// 0x20 and LengthMs 0x40, giving 0x7F when all are set.
    /// </summary>
    System.Sooid _TrackId;
    long _ModificationTime;
    System.Sooid _FileKey;
    System.Guid _StorageBackendId;
    int _ClumpingVersion;
    System.Sooid _AlbumId;
    int _LengthMs;
    /// <summary>
    /// From here on, optional values are Nullable or reference types, and null means absent.
    /// Serialize skips them, Clone copies the null, and Clear returns them to null.
    /// </summary>
    Nullable<bool> _IsDeleted;
    /// <summary>
    /// Byte arrays are held by reference. The setter and Clone keep the given array rather than
    /// copying it, so later changes to its bytes show up in this message.
    /// </summary>
    byte[] _Signature;
    Nullable<long> _Timestamp;
    Nullable<long> _InternalCreateTimestamp;
    Nullable<long> _CreationTime;
    Nullable<long> _FileSize;
    string _AlbumMainPerformer;
    string _TrackMainPerformer;
    string _AlbumTitle;
    string _Title;
    string _UserVisiblePath;
    string _ClumpingPath;
    Nullable<int> _MediaNumber;
    Nullable<int> _TrackNumber;
    Nullable<int> _MediaNumberFromFilename;
    Nullable<int> _TrackNumberFromFilename;
    Nullable<bool> _IsPodcast;
    Nullable<bool> _IsRadioBan;
    Nullable<bool> _IsAudioBook;
    Nullable<int> _EffectiveComputeVersion;
    byte[] _EffectiveComputeHash;
    Nullable<System.Sooid> _ComputedPerformanceId;
    string _MungedPartName;
    string _MungedSectionName;
    Nullable<System.Sooid> _DuplicateOf;
    Nullable<int> _TagExtractVersion;
    Nullable<System.Sooid> _MetadataTrackId;
    /// <summary>
    /// Enum values travel as their names, and Serialize never writes the value whose name is
    /// Messaging_Unknown.
    /// </summary>
    Nullable<MetadataLookupStatus> _MetadataLookupStatus;
    Nullable<System.Guid> _MetadataLookupClumpId;
    Nullable<long> _MetadataLookupStatusTimestamp;
    Nullable<long> _MetadataUpdateTimestamp;
    Nullable<int> _MetadataLookupAttemptCount;
    Nullable<bool> _IsCorrupt;
    Nullable<System.Sooid> _AlbumServiceId;
    Nullable<System.Sooid> _ServiceId;
    Nullable<System.Sooid> _AlbumMainPerformerServiceId;
    Nullable<int> _AnalysisVersion;
    Nullable<int> _NoiseStartMs;
    Nullable<int> _NoiseEndMs;
    Nullable<double> _Gain;
    Nullable<double> _Peak;
    Nullable<bool> _IsDts;
    Nullable<int> _MQASampleRate;
    Nullable<bool> _AnalysisUsedAnalysisService;
    Nullable<long> _StreamAnalysisFrameCount;
    Nullable<FileFormat> _Format;
    Nullable<int> _SampleRate;
    Nullable<int> _BitsPerSample;
    Nullable<int> _Channels;
    string _ChannelLayout;
    Nullable<long> _FrameCount;
    Nullable<int> _BitRate;
    byte[] _OrganizedStorageHash;
    Nullable<int> _OrganizedStorageVersion;
    Nullable<int> _TrackSettingsSeq;
    Nullable<int> _ClumpingSettingsSeq;
    Nullable<int> _ComputeSettingsSeq;
    /// <summary>
    /// Child messages start null. They are created either by MakeObjectField during reading or by
    /// assignment, and Validate, Clone and HasUnknownFields visit them only when non-null.
    /// </summary>
    LocalTrackMetadata _LocalMetadata;
    /// <summary>
    /// The four lists are created here and never become null: their setters copy into a new list,
    /// and Clear empties them in place. That is why Serialize, Clone and Clear use them without
    /// null checks.
    /// </summary>
    IList<long> _ImageIds = new List<long>();
    /// <summary>
    /// DateTime here is the aliased message type from the using directive, not System.DateTime. It
    /// is a reference that can be null and has its own Clone, Validate and unknown fields.
    /// </summary>
    DateTime _Date;
    IList<string> _TrackPerformers = new List<string>();
    IList<string> _TrackComposers = new List<string>();
    Eldelin.Msg.Metadata.TidalTrackCopyright _TidalTrackCopyright;
    DateTime _ImportDate;
    R128Data _R128Data;
    /// <summary>
    /// Unlike the other lists, its elements are child messages, so Clone copies each element, and
    /// Validate and HasUnknownFields check each one.
    /// </summary>
    IList<TrackSyncData> _SyncData = new List<TrackSyncData>();
    byte[] _Waveform;
    /// <summary>
    /// One bit per required field (TrackId, ModificationTime, FileKey, StorageBackendId, ClumpingVersion, AlbumId, LengthMs), set when it is assigned, because a
    /// default value cannot show that by itself.
    /// </summary>
    uint _setFlag0;

    /// <summary>
    /// A new instance has every required bit clear, so Validate throws for TrackId until it is
    /// assigned.
    /// </summary>
    public LocalTrack()
    {
    }

    class Singleton
    {
      /// <summary>
      /// The explicit static constructor keeps the runtime from building Instance before Empty is
      /// first read.
      /// </summary>
      static Singleton() { }
      internal static readonly LocalTrack Instance = new LocalTrack();
    }

    /// <summary>
    /// One shared object serves every caller. Its fields and lists are mutable, so changes made
    /// through Empty are seen by all later readers.
    /// </summary>
    public static LocalTrack Empty => Singleton.Instance;

    // IMessage

    public string MessageTypeName => GetType().FullName;

    /// <summary>
    /// True if this message or any present child reports unknown fields. Because &amp;&amp; binds
    /// tighter than ||, each child is asked only when non-null. The SyncData check walks every
    /// element; for example, two entries where only the second has unknown fields still give true.
    /// </summary>
    public bool HasUnknownFields => (this._dynamicmessage != null) ||
          (this._LocalMetadata != null) && this._LocalMetadata.HasUnknownFields ||
          (this._Date != null) && this._Date.HasUnknownFields ||
          (this._TidalTrackCopyright != null) && this._TidalTrackCopyright.HasUnknownFields ||
          (this._ImportDate != null) && this._ImportDate.HasUnknownFields ||
          (this._R128Data != null) && this._R128Data.HasUnknownFields ||
          this._SyncData.Any(x => x.HasUnknownFields) ||
      false;

    /// <summary>
    /// The required-field setters are the only code that sets these bits, and nothing in this class
    /// clears them. Once set, a required field counts as present for the object's lifetime.
    /// </summary>
    public System.Sooid TrackId
    {
      get
      {
        return this._TrackId;
      }
      set
      {
        // Each required setter sets its bit even when the value equals the default. That is the
        // only way Validate can tell an assigned zero from an unset field.
        this._setFlag0 |= 0x01;
        this._TrackId = value;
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
        this._setFlag0 |= 0x02;
        this._ModificationTime = value;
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

    public System.Sooid AlbumId
    {
      get
      {
        return this._AlbumId;
      }
      set
      {
        this._setFlag0 |= 0x20;
        this._AlbumId = value;
      }
    }

    public int LengthMs
    {
      get
      {
        return this._LengthMs;
      }
      set
      {
        this._setFlag0 |= 0x40;
        this._LengthMs = value;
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

    public Nullable<long> InternalCreateTimestamp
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

    public Nullable<long> FileSize
    {
      get
      {
        return this._FileSize;
      }
      set
      {
        this._FileSize = value;
      }
    }

    public string AlbumMainPerformer
    {
      get
      {
        return this._AlbumMainPerformer;
      }
      set
      {
        this._AlbumMainPerformer = value;
      }
    }

    public string TrackMainPerformer
    {
      get
      {
        return this._TrackMainPerformer;
      }
      set
      {
        this._TrackMainPerformer = value;
      }
    }

    public string AlbumTitle
    {
      get
      {
        return this._AlbumTitle;
      }
      set
      {
        this._AlbumTitle = value;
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

    public string UserVisiblePath
    {
      get
      {
        return this._UserVisiblePath;
      }
      set
      {
        this._UserVisiblePath = value;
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

    public Nullable<int> MediaNumber
    {
      get
      {
        return this._MediaNumber;
      }
      set
      {
        this._MediaNumber = value;
      }
    }

    public Nullable<int> TrackNumber
    {
      get
      {
        return this._TrackNumber;
      }
      set
      {
        this._TrackNumber = value;
      }
    }

    public Nullable<int> MediaNumberFromFilename
    {
      get
      {
        return this._MediaNumberFromFilename;
      }
      set
      {
        this._MediaNumberFromFilename = value;
      }
    }

    public Nullable<int> TrackNumberFromFilename
    {
      get
      {
        return this._TrackNumberFromFilename;
      }
      set
      {
        this._TrackNumberFromFilename = value;
      }
    }

    public Nullable<bool> IsPodcast
    {
      get
      {
        return this._IsPodcast;
      }
      set
      {
        this._IsPodcast = value;
      }
    }

    public Nullable<bool> IsRadioBan
    {
      get
      {
        return this._IsRadioBan;
      }
      set
      {
        this._IsRadioBan = value;
      }
    }

    public Nullable<bool> IsAudioBook
    {
      get
      {
        return this._IsAudioBook;
      }
      set
      {
        this._IsAudioBook = value;
      }
    }

    public Nullable<int> EffectiveComputeVersion
    {
      get
      {
        return this._EffectiveComputeVersion;
      }
      set
      {
        this._EffectiveComputeVersion = value;
      }
    }

    public byte[] EffectiveComputeHash
    {
      get
      {
        return this._EffectiveComputeHash;
      }
      set
      {
        this._EffectiveComputeHash = value;
      }
    }

    public Nullable<System.Sooid> ComputedPerformanceId
    {
      get
      {
        return this._ComputedPerformanceId;
      }
      set
      {
        this._ComputedPerformanceId = value;
      }
    }

    public string MungedPartName
    {
      get
      {
        return this._MungedPartName;
      }
      set
      {
        this._MungedPartName = value;
      }
    }

    public string MungedSectionName
    {
      get
      {
        return this._MungedSectionName;
      }
      set
      {
        this._MungedSectionName = value;
      }
    }

    public Nullable<System.Sooid> DuplicateOf
    {
      get
      {
        return this._DuplicateOf;
      }
      set
      {
        this._DuplicateOf = value;
      }
    }

    public Nullable<int> TagExtractVersion
    {
      get
      {
        return this._TagExtractVersion;
      }
      set
      {
        this._TagExtractVersion = value;
      }
    }

    public Nullable<System.Sooid> MetadataTrackId
    {
      get
      {
        return this._MetadataTrackId;
      }
      set
      {
        this._MetadataTrackId = value;
      }
    }

    public Nullable<MetadataLookupStatus> MetadataLookupStatus
    {
      get
      {
        return this._MetadataLookupStatus;
      }
      set
      {
        this._MetadataLookupStatus = value;
      }
    }

    public Nullable<System.Guid> MetadataLookupClumpId
    {
      get
      {
        return this._MetadataLookupClumpId;
      }
      set
      {
        this._MetadataLookupClumpId = value;
      }
    }

    public Nullable<long> MetadataLookupStatusTimestamp
    {
      get
      {
        return this._MetadataLookupStatusTimestamp;
      }
      set
      {
        this._MetadataLookupStatusTimestamp = value;
      }
    }

    public Nullable<long> MetadataUpdateTimestamp
    {
      get
      {
        return this._MetadataUpdateTimestamp;
      }
      set
      {
        this._MetadataUpdateTimestamp = value;
      }
    }

    public Nullable<int> MetadataLookupAttemptCount
    {
      get
      {
        return this._MetadataLookupAttemptCount;
      }
      set
      {
        this._MetadataLookupAttemptCount = value;
      }
    }

    public Nullable<bool> IsCorrupt
    {
      get
      {
        return this._IsCorrupt;
      }
      set
      {
        this._IsCorrupt = value;
      }
    }

    public Nullable<System.Sooid> AlbumServiceId
    {
      get
      {
        return this._AlbumServiceId;
      }
      set
      {
        this._AlbumServiceId = value;
      }
    }

    public Nullable<System.Sooid> ServiceId
    {
      get
      {
        return this._ServiceId;
      }
      set
      {
        this._ServiceId = value;
      }
    }

    public Nullable<System.Sooid> AlbumMainPerformerServiceId
    {
      get
      {
        return this._AlbumMainPerformerServiceId;
      }
      set
      {
        this._AlbumMainPerformerServiceId = value;
      }
    }

    public Nullable<int> AnalysisVersion
    {
      get
      {
        return this._AnalysisVersion;
      }
      set
      {
        this._AnalysisVersion = value;
      }
    }

    public Nullable<int> NoiseStartMs
    {
      get
      {
        return this._NoiseStartMs;
      }
      set
      {
        this._NoiseStartMs = value;
      }
    }

    public Nullable<int> NoiseEndMs
    {
      get
      {
        return this._NoiseEndMs;
      }
      set
      {
        this._NoiseEndMs = value;
      }
    }

    public Nullable<double> Gain
    {
      get
      {
        return this._Gain;
      }
      set
      {
        this._Gain = value;
      }
    }

    public Nullable<double> Peak
    {
      get
      {
        return this._Peak;
      }
      set
      {
        this._Peak = value;
      }
    }

    public Nullable<bool> IsDts
    {
      get
      {
        return this._IsDts;
      }
      set
      {
        this._IsDts = value;
      }
    }

    public Nullable<int> MQASampleRate
    {
      get
      {
        return this._MQASampleRate;
      }
      set
      {
        this._MQASampleRate = value;
      }
    }

    public Nullable<bool> AnalysisUsedAnalysisService
    {
      get
      {
        return this._AnalysisUsedAnalysisService;
      }
      set
      {
        this._AnalysisUsedAnalysisService = value;
      }
    }

    public Nullable<long> StreamAnalysisFrameCount
    {
      get
      {
        return this._StreamAnalysisFrameCount;
      }
      set
      {
        this._StreamAnalysisFrameCount = value;
      }
    }

    public Nullable<FileFormat> Format
    {
      get
      {
        return this._Format;
      }
      set
      {
        this._Format = value;
      }
    }

    public Nullable<int> SampleRate
    {
      get
      {
        return this._SampleRate;
      }
      set
      {
        this._SampleRate = value;
      }
    }

    public Nullable<int> BitsPerSample
    {
      get
      {
        return this._BitsPerSample;
      }
      set
      {
        this._BitsPerSample = value;
      }
    }

    public Nullable<int> Channels
    {
      get
      {
        return this._Channels;
      }
      set
      {
        this._Channels = value;
      }
    }

    public string ChannelLayout
    {
      get
      {
        return this._ChannelLayout;
      }
      set
      {
        this._ChannelLayout = value;
      }
    }

    public Nullable<long> FrameCount
    {
      get
      {
        return this._FrameCount;
      }
      set
      {
        this._FrameCount = value;
      }
    }

    public Nullable<int> BitRate
    {
      get
      {
        return this._BitRate;
      }
      set
      {
        this._BitRate = value;
      }
    }

    public byte[] OrganizedStorageHash
    {
      get
      {
        return this._OrganizedStorageHash;
      }
      set
      {
        this._OrganizedStorageHash = value;
      }
    }

    public Nullable<int> OrganizedStorageVersion
    {
      get
      {
        return this._OrganizedStorageVersion;
      }
      set
      {
        this._OrganizedStorageVersion = value;
      }
    }

    public Nullable<int> TrackSettingsSeq
    {
      get
      {
        return this._TrackSettingsSeq;
      }
      set
      {
        this._TrackSettingsSeq = value;
      }
    }

    public Nullable<int> ClumpingSettingsSeq
    {
      get
      {
        return this._ClumpingSettingsSeq;
      }
      set
      {
        this._ClumpingSettingsSeq = value;
      }
    }

    public Nullable<int> ComputeSettingsSeq
    {
      get
      {
        return this._ComputeSettingsSeq;
      }
      set
      {
        this._ComputeSettingsSeq = value;
      }
    }

    public LocalTrackMetadata LocalMetadata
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

    /// <summary>
    /// The getter hands out the live list, so callers and SetField add to it in place; only the
    /// setter swaps in a new copy.
    /// </summary>
    public IList<long> ImageIds
    {
      get
      {
        return this._ImageIds;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._ImageIds = new List<long>(value);
      }
    }

    /// <summary>
    /// Assigning stores the given message object itself; Clone later deep-copies it.
    /// </summary>
    public DateTime Date
    {
      get
      {
        return this._Date;
      }
      set
      {
        this._Date = value;
      }
    }

    /// <summary>
    /// Like the other list properties, reading returns the list this track owns, and assigning
    /// replaces it with a copy of the given items.
    /// </summary>
    public IList<string> TrackPerformers
    {
      get
      {
        return this._TrackPerformers;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._TrackPerformers = new List<string>(value);
      }
    }

    public IList<string> TrackComposers
    {
      get
      {
        return this._TrackComposers;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._TrackComposers = new List<string>(value);
      }
    }

    public Eldelin.Msg.Metadata.TidalTrackCopyright TidalTrackCopyright
    {
      get
      {
        return this._TidalTrackCopyright;
      }
      set
      {
        this._TidalTrackCopyright = value;
      }
    }

    public DateTime ImportDate
    {
      get
      {
        return this._ImportDate;
      }
      set
      {
        this._ImportDate = value;
      }
    }

    public R128Data R128Data
    {
      get
      {
        return this._R128Data;
      }
      set
      {
        this._R128Data = value;
      }
    }

    /// <summary>
    /// Assigning copies only the sequence of references; the TrackSyncData elements stay shared
    /// with the caller until Clone makes copies.
    /// </summary>
    public IList<TrackSyncData> SyncData
    {
      get
      {
        return this._SyncData;
      }
      set
      {
        // Copies the incoming sequence; a null value throws from the List constructor.
        this._SyncData = new List<TrackSyncData>(value);
      }
    }

    public byte[] Waveform
    {
      get
      {
        return this._Waveform;
      }
      set
      {
        this._Waveform = value;
      }
    }

    public override string ToString()
    {
      return StringMessageWriter.MessageToStringForLog(this);
    }

    /// <summary>
    /// A reader calls this once per scalar value or list element. The value must already be boxed
    /// as the field's exact type, and list names append rather than replace.
    /// </summary>
    public void SetField(string name, object value)
    {
      // Branching on the first letter keeps each call to a few string comparisons. For example,
      // "Title" enters case 'T' and matches on the fourth test, after TrackId, Timestamp and
      // TrackMainPerformer. An empty name throws IndexOutOfRangeException before any case runs,
      // and a null name throws NullReferenceException.
      switch (name[0])
      {
      case 'T':
        if (name == "TrackId")
        {
          // Going through the property sets bit 0x01. Writing _TrackId directly would leave
          // Validate reporting TrackId as unset.
          this.TrackId = (System.Sooid)value;
          return;
        }
        else if (name == "Timestamp")
        {
          // The cast unboxes exactly: a boxed long 5 gives Timestamp 5, but a boxed int 5 throws
          // InvalidCastException. A null value throws NullReferenceException instead of clearing
          // the field.
          this.Timestamp = (long)value;
          return;
        }
        else if (name == "TrackMainPerformer")
        {
          this.TrackMainPerformer = (string)value;
          return;
        }
        else if (name == "Title")
        {
          this.Title = (string)value;
          return;
        }
        else if (name == "TrackNumber")
        {
          // Nullable int fields take a boxed int here, and the setter widens the cast result to
          // Nullable<int>.
          this.TrackNumber = (int)value;
          return;
        }
        else if (name == "TrackNumberFromFilename")
        {
          this.TrackNumberFromFilename = (int)value;
          return;
        }
        else if (name == "TagExtractVersion")
        {
          this.TagExtractVersion = (int)value;
          return;
        }
        else if (name == "TrackSettingsSeq")
        {
          this.TrackSettingsSeq = (int)value;
          return;
        }
        else if (name == "TrackPerformers")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._TrackPerformers.Add((string)value);
          return;
        }
        else if (name == "TrackComposers")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._TrackComposers.Add((string)value);
          return;
        }
        else if (name == "TidalTrackCopyright")
        {
          // The child arrives already built and is stored as given, so later edits to that object
          // show up in this track.
          this.TidalTrackCopyright = (Eldelin.Msg.Metadata.TidalTrackCopyright)value;
          return;
        }
        break;
      case 'M':
        if (name == "ModificationTime")
        {
          // Going through the setter sets bit 0x02; every required field in this switch is
          // assigned the same way.
          this.ModificationTime = (long)value;
          return;
        }
        else if (name == "MediaNumber")
        {
          this.MediaNumber = (int)value;
          return;
        }
        else if (name == "MediaNumberFromFilename")
        {
          this.MediaNumberFromFilename = (int)value;
          return;
        }
        else if (name == "MungedPartName")
        {
          this.MungedPartName = (string)value;
          return;
        }
        else if (name == "MungedSectionName")
        {
          this.MungedSectionName = (string)value;
          return;
        }
        else if (name == "MetadataTrackId")
        {
          // Nullable identifier fields take a boxed non-nullable value, and any other boxed type
          // throws InvalidCastException.
          this.MetadataTrackId = (System.Sooid)value;
          return;
        }
        else if (name == "MetadataLookupStatus")
        {
          // Enum fields go through EnumHelper.SetFieldParse. It receives the unknown-field store
          // by reference, so it can create or replace that store, and its result becomes the
          // nullable status.
          this.MetadataLookupStatus = EnumHelper.SetFieldParse<MetadataLookupStatus>(name, value, ref this._dynamicmessage);
          return;
        }
        else if (name == "MetadataLookupClumpId")
        {
          this.MetadataLookupClumpId = (System.Guid)value;
          return;
        }
        else if (name == "MetadataLookupStatusTimestamp")
        {
          this.MetadataLookupStatusTimestamp = (long)value;
          return;
        }
        else if (name == "MetadataUpdateTimestamp")
        {
          this.MetadataUpdateTimestamp = (long)value;
          return;
        }
        else if (name == "MetadataLookupAttemptCount")
        {
          this.MetadataLookupAttemptCount = (int)value;
          return;
        }
        else if (name == "MQASampleRate")
        {
          this.MQASampleRate = (int)value;
          return;
        }
        break;
      case 'F':
        if (name == "FileKey")
        {
          // FileKey sets bit 0x04 through its setter.
          this.FileKey = (System.Sooid)value;
          return;
        }
        else if (name == "FileSize")
        {
          this.FileSize = (long)value;
          return;
        }
        else if (name == "Format")
        {
          // Format is parsed the same way as MetadataLookupStatus and shares the same store
          // reference.
          this.Format = EnumHelper.SetFieldParse<FileFormat>(name, value, ref this._dynamicmessage);
          return;
        }
        else if (name == "FrameCount")
        {
          this.FrameCount = (long)value;
          return;
        }
        break;
      case 'S':
        if (name == "StorageBackendId")
        {
          // The Guid cast must match exactly, and the setter sets bit 0x08.
          this.StorageBackendId = (System.Guid)value;
          return;
        }
        else if (name == "Signature")
        {
          // The byte array is stored as the same reference the reader passed in.
          this.Signature = (byte[])value;
          return;
        }
        else if (name == "ServiceId")
        {
          this.ServiceId = (System.Sooid)value;
          return;
        }
        else if (name == "StreamAnalysisFrameCount")
        {
          this.StreamAnalysisFrameCount = (long)value;
          return;
        }
        else if (name == "SampleRate")
        {
          this.SampleRate = (int)value;
          return;
        }
        else if (name == "SyncData")
        {
          // SyncData also appends one element per call, bypassing the copying setter so the list
          // keeps its identity.
          this._SyncData.Add((TrackSyncData)value);
          return;
        }
        break;
      case 'C':
        if (name == "ClumpingVersion")
        {
          // ClumpingVersion sets bit 0x10.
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
        else if (name == "ComputedPerformanceId")
        {
          this.ComputedPerformanceId = (System.Sooid)value;
          return;
        }
        else if (name == "Channels")
        {
          this.Channels = (int)value;
          return;
        }
        else if (name == "ChannelLayout")
        {
          this.ChannelLayout = (string)value;
          return;
        }
        else if (name == "ClumpingSettingsSeq")
        {
          this.ClumpingSettingsSeq = (int)value;
          return;
        }
        else if (name == "ComputeSettingsSeq")
        {
          this.ComputeSettingsSeq = (int)value;
          return;
        }
        break;
      case 'A':
        if (name == "AlbumId")
        {
          // AlbumId sets bit 0x20.
          this.AlbumId = (System.Sooid)value;
          return;
        }
        else if (name == "AlbumMainPerformer")
        {
          this.AlbumMainPerformer = (string)value;
          return;
        }
        else if (name == "AlbumTitle")
        {
          this.AlbumTitle = (string)value;
          return;
        }
        else if (name == "AlbumServiceId")
        {
          this.AlbumServiceId = (System.Sooid)value;
          return;
        }
        else if (name == "AlbumMainPerformerServiceId")
        {
          this.AlbumMainPerformerServiceId = (System.Sooid)value;
          return;
        }
        else if (name == "AnalysisVersion")
        {
          this.AnalysisVersion = (int)value;
          return;
        }
        else if (name == "AnalysisUsedAnalysisService")
        {
          this.AnalysisUsedAnalysisService = (bool)value;
          return;
        }
        break;
      case 'L':
        if (name == "LengthMs")
        {
          // LengthMs sets bit 0x40, the highest of the seven required bits.
          this.LengthMs = (int)value;
          return;
        }
        else if (name == "LocalMetadata")
        {
          // Assigning a whole child replaces any child built earlier by MakeObjectField; the two
          // are not merged.
          this.LocalMetadata = (LocalTrackMetadata)value;
          return;
        }
        break;
      case 'I':
        if (name == "IsDeleted")
        {
          this.IsDeleted = (bool)value;
          return;
        }
        else if (name == "InternalCreateTimestamp")
        {
          this.InternalCreateTimestamp = (long)value;
          return;
        }
        else if (name == "IsPodcast")
        {
          this.IsPodcast = (bool)value;
          return;
        }
        else if (name == "IsRadioBan")
        {
          this.IsRadioBan = (bool)value;
          return;
        }
        else if (name == "IsAudioBook")
        {
          this.IsAudioBook = (bool)value;
          return;
        }
        else if (name == "IsCorrupt")
        {
          this.IsCorrupt = (bool)value;
          return;
        }
        else if (name == "IsDts")
        {
          this.IsDts = (bool)value;
          return;
        }
        else if (name == "ImageIds")
        {
          // Appends one element per call, because list fields are read one element at a time.
          this._ImageIds.Add((long)value);
          return;
        }
        else if (name == "ImportDate")
        {
          // The cast targets the aliased message DateTime, so a boxed System.DateTime throws
          // InvalidCastException.
          this.ImportDate = (DateTime)value;
          return;
        }
        break;
      case 'U':
        if (name == "UserVisiblePath")
        {
          this.UserVisiblePath = (string)value;
          return;
        }
        break;
      case 'E':
        if (name == "EffectiveComputeVersion")
        {
          this.EffectiveComputeVersion = (int)value;
          return;
        }
        else if (name == "EffectiveComputeHash")
        {
          this.EffectiveComputeHash = (byte[])value;
          return;
        }
        break;
      case 'D':
        if (name == "DuplicateOf")
        {
          this.DuplicateOf = (System.Sooid)value;
          return;
        }
        else if (name == "Date")
        {
          // A Date given here replaces any Date built earlier through MakeObjectField.
          this.Date = (DateTime)value;
          return;
        }
        break;
      case 'N':
        if (name == "NoiseStartMs")
        {
          this.NoiseStartMs = (int)value;
          return;
        }
        else if (name == "NoiseEndMs")
        {
          this.NoiseEndMs = (int)value;
          return;
        }
        break;
      case 'G':
        if (name == "Gain")
        {
          // Gain and Peak need a boxed double; a boxed float or int throws InvalidCastException
          // even though the number would fit.
          this.Gain = (double)value;
          return;
        }
        break;
      case 'P':
        if (name == "Peak")
        {
          this.Peak = (double)value;
          return;
        }
        break;
      case 'B':
        if (name == "BitsPerSample")
        {
          this.BitsPerSample = (int)value;
          return;
        }
        else if (name == "BitRate")
        {
          this.BitRate = (int)value;
          return;
        }
        break;
      case 'O':
        if (name == "OrganizedStorageHash")
        {
          this.OrganizedStorageHash = (byte[])value;
          return;
        }
        else if (name == "OrganizedStorageVersion")
        {
          this.OrganizedStorageVersion = (int)value;
          return;
        }
        break;
      case 'R':
        if (name == "R128Data")
        {
          // The same name serves as both field and type here; the cast is to the R128Data message
          // type.
          this.R128Data = (R128Data)value;
          return;
        }
        break;
      case 'W':
        if (name == "Waveform")
        {
          this.Waveform = (byte[])value;
          return;
        }
        break;
      }
      // Any name no case returned for is kept in the unknown-field store so it can be written back
      // out. That includes a name with a known first letter but no matching spelling.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      this._dynamicmessage.SetField(name, value);
    }

    // ICloneable

    public object Clone()
    {
      // The target starts with its own empty lists and clear flags, so the steps below only add or
      // assign and never reset anything.
      var tgt = new LocalTrack();
      // Required fields are copied only when their bit is set, which keeps the clone's _setFlag0
      // equal to the source's. For example, a source with flags 0x21 (TrackId and AlbumId) yields
      // a clone with 0x21, and Validate fails on both alike. Copying unconditionally would give
      // 0x7F.
      if ((this._setFlag0 & 0x01) != 0)
        tgt.TrackId = this.TrackId;
      if ((this._setFlag0 & 0x02) != 0)
        tgt.ModificationTime = this.ModificationTime;
      if ((this._setFlag0 & 0x04) != 0)
        tgt.FileKey = this.FileKey;
      if ((this._setFlag0 & 0x08) != 0)
        tgt.StorageBackendId = this.StorageBackendId;
      if ((this._setFlag0 & 0x10) != 0)
        tgt.ClumpingVersion = this.ClumpingVersion;
      if ((this._setFlag0 & 0x20) != 0)
        tgt.AlbumId = this.AlbumId;
      if ((this._setFlag0 & 0x40) != 0)
        tgt.LengthMs = this.LengthMs;
      // Optional values are assigned as they are, nulls included, since a Nullable or string
      // carries absence itself.
      tgt.IsDeleted = this.IsDeleted;
      // The byte array reference is shared with the source, as with the other byte[] fields below.
      tgt.Signature = this.Signature;
      tgt.Timestamp = this.Timestamp;
      tgt.InternalCreateTimestamp = this.InternalCreateTimestamp;
      tgt.CreationTime = this.CreationTime;
      tgt.FileSize = this.FileSize;
      tgt.AlbumMainPerformer = this.AlbumMainPerformer;
      tgt.TrackMainPerformer = this.TrackMainPerformer;
      tgt.AlbumTitle = this.AlbumTitle;
      tgt.Title = this.Title;
      tgt.UserVisiblePath = this.UserVisiblePath;
      tgt.ClumpingPath = this.ClumpingPath;
      tgt.MediaNumber = this.MediaNumber;
      tgt.TrackNumber = this.TrackNumber;
      tgt.MediaNumberFromFilename = this.MediaNumberFromFilename;
      tgt.TrackNumberFromFilename = this.TrackNumberFromFilename;
      tgt.IsPodcast = this.IsPodcast;
      tgt.IsRadioBan = this.IsRadioBan;
      tgt.IsAudioBook = this.IsAudioBook;
      tgt.EffectiveComputeVersion = this.EffectiveComputeVersion;
      tgt.EffectiveComputeHash = this.EffectiveComputeHash;
      tgt.ComputedPerformanceId = this.ComputedPerformanceId;
      tgt.MungedPartName = this.MungedPartName;
      tgt.MungedSectionName = this.MungedSectionName;
      tgt.DuplicateOf = this.DuplicateOf;
      tgt.TagExtractVersion = this.TagExtractVersion;
      tgt.MetadataTrackId = this.MetadataTrackId;
      tgt.MetadataLookupStatus = this.MetadataLookupStatus;
      tgt.MetadataLookupClumpId = this.MetadataLookupClumpId;
      tgt.MetadataLookupStatusTimestamp = this.MetadataLookupStatusTimestamp;
      tgt.MetadataUpdateTimestamp = this.MetadataUpdateTimestamp;
      tgt.MetadataLookupAttemptCount = this.MetadataLookupAttemptCount;
      tgt.IsCorrupt = this.IsCorrupt;
      tgt.AlbumServiceId = this.AlbumServiceId;
      tgt.ServiceId = this.ServiceId;
      tgt.AlbumMainPerformerServiceId = this.AlbumMainPerformerServiceId;
      tgt.AnalysisVersion = this.AnalysisVersion;
      tgt.NoiseStartMs = this.NoiseStartMs;
      tgt.NoiseEndMs = this.NoiseEndMs;
      tgt.Gain = this.Gain;
      tgt.Peak = this.Peak;
      tgt.IsDts = this.IsDts;
      tgt.MQASampleRate = this.MQASampleRate;
      tgt.AnalysisUsedAnalysisService = this.AnalysisUsedAnalysisService;
      tgt.StreamAnalysisFrameCount = this.StreamAnalysisFrameCount;
      tgt.Format = this.Format;
      tgt.SampleRate = this.SampleRate;
      tgt.BitsPerSample = this.BitsPerSample;
      tgt.Channels = this.Channels;
      tgt.ChannelLayout = this.ChannelLayout;
      tgt.FrameCount = this.FrameCount;
      tgt.BitRate = this.BitRate;
      tgt.OrganizedStorageHash = this.OrganizedStorageHash;
      tgt.OrganizedStorageVersion = this.OrganizedStorageVersion;
      tgt.TrackSettingsSeq = this.TrackSettingsSeq;
      tgt.ClumpingSettingsSeq = this.ClumpingSettingsSeq;
      tgt.ComputeSettingsSeq = this.ComputeSettingsSeq;
      // Child messages are deep-copied through their own Clone, so editing the clone's children
      // leaves the source untouched.
      if (this._LocalMetadata != null)
        tgt.LocalMetadata = (LocalTrackMetadata)this.LocalMetadata.Clone();
      // The values are added to the target's existing lists; for example, ImageIds [3, 7] becomes
      // [3, 7] in a separate list. Going through the getter avoids the setter and keeps the
      // target's initial list object.
      foreach (var item in this._ImageIds)
        tgt.ImageIds.Add(item);
      // Date and ImportDate are cloned through their own Clone and cast back to the aliased
      // message type.
      if (this._Date != null)
        tgt.Date = (DateTime)this.Date.Clone();
      foreach (var item in this._TrackPerformers)
        tgt.TrackPerformers.Add(item);
      foreach (var item in this._TrackComposers)
        tgt.TrackComposers.Add(item);
      if (this._TidalTrackCopyright != null)
        tgt.TidalTrackCopyright = (Eldelin.Msg.Metadata.TidalTrackCopyright)this.TidalTrackCopyright.Clone();
      if (this._ImportDate != null)
        tgt.ImportDate = (DateTime)this.ImportDate.Clone();
      if (this._R128Data != null)
        tgt.R128Data = (R128Data)this.R128Data.Clone();
      // Each sync entry is cloned, not shared, matching how the single child messages are handled.
      foreach (var item in this._SyncData)
        tgt.SyncData.Add((TrackSyncData)item.Clone());
      tgt.Waveform = this.Waveform;
      // Unknown fields are cloned too, so a cloned track serializes the same unrecognized data as
      // the source.
      if (this._dynamicmessage != null)
        tgt._dynamicmessage = (DynamicMessage)this._dynamicmessage.Clone();
      return tgt;
    }

    /// <summary>
    /// Write order is fixed: required fields first, then optional scalars, children and arrays in
    /// declaration order, then unknown fields. Field names reach the writer as literal strings, so
    /// renaming one here changes what is written.
    /// </summary>
    public void Serialize(IMessageWriter writer)
    {
      // The seven required fields are written without checking their bits, so an unset LengthMs
      // goes out as 0. Calling Validate first is the only way to catch that.
      writer.WriteField("TrackId", this._TrackId);
      writer.WriteField("ModificationTime", this._ModificationTime);
      writer.WriteField("FileKey", this._FileKey);
      writer.WriteField("StorageBackendId", this._StorageBackendId);
      writer.WriteField("ClumpingVersion", this._ClumpingVersion);
      writer.WriteField("AlbumId", this._AlbumId);
      writer.WriteField("LengthMs", this._LengthMs);
      // Optional scalars are written only when present, so a null IsDeleted produces no field at
      // all rather than false.
      if (this._IsDeleted.HasValue)
        writer.WriteField("IsDeleted", this._IsDeleted.Value);
      // Reference-typed optional values such as byte arrays and strings are skipped only when
      // null; an empty array or empty string is still written.
      if (this._Signature != null)
        writer.WriteField("Signature", this._Signature);
      if (this._Timestamp.HasValue)
        writer.WriteField("Timestamp", this._Timestamp.Value);
      if (this._InternalCreateTimestamp.HasValue)
        writer.WriteField("InternalCreateTimestamp", this._InternalCreateTimestamp.Value);
      if (this._CreationTime.HasValue)
        writer.WriteField("CreationTime", this._CreationTime.Value);
      if (this._FileSize.HasValue)
        writer.WriteField("FileSize", this._FileSize.Value);
      if (this._AlbumMainPerformer != null)
        writer.WriteField("AlbumMainPerformer", this._AlbumMainPerformer);
      if (this._TrackMainPerformer != null)
        writer.WriteField("TrackMainPerformer", this._TrackMainPerformer);
      if (this._AlbumTitle != null)
        writer.WriteField("AlbumTitle", this._AlbumTitle);
      if (this._Title != null)
        writer.WriteField("Title", this._Title);
      if (this._UserVisiblePath != null)
        writer.WriteField("UserVisiblePath", this._UserVisiblePath);
      if (this._ClumpingPath != null)
        writer.WriteField("ClumpingPath", this._ClumpingPath);
      if (this._MediaNumber.HasValue)
        writer.WriteField("MediaNumber", this._MediaNumber.Value);
      if (this._TrackNumber.HasValue)
        writer.WriteField("TrackNumber", this._TrackNumber.Value);
      if (this._MediaNumberFromFilename.HasValue)
        writer.WriteField("MediaNumberFromFilename", this._MediaNumberFromFilename.Value);
      if (this._TrackNumberFromFilename.HasValue)
        writer.WriteField("TrackNumberFromFilename", this._TrackNumberFromFilename.Value);
      if (this._IsPodcast.HasValue)
        writer.WriteField("IsPodcast", this._IsPodcast.Value);
      if (this._IsRadioBan.HasValue)
        writer.WriteField("IsRadioBan", this._IsRadioBan.Value);
      if (this._IsAudioBook.HasValue)
        writer.WriteField("IsAudioBook", this._IsAudioBook.Value);
      if (this._EffectiveComputeVersion.HasValue)
        writer.WriteField("EffectiveComputeVersion", this._EffectiveComputeVersion.Value);
      if (this._EffectiveComputeHash != null)
        writer.WriteField("EffectiveComputeHash", this._EffectiveComputeHash);
      if (this._ComputedPerformanceId.HasValue)
        writer.WriteField("ComputedPerformanceId", this._ComputedPerformanceId.Value);
      if (this._MungedPartName != null)
        writer.WriteField("MungedPartName", this._MungedPartName);
      if (this._MungedSectionName != null)
        writer.WriteField("MungedSectionName", this._MungedSectionName);
      if (this._DuplicateOf.HasValue)
        writer.WriteField("DuplicateOf", this._DuplicateOf.Value);
      if (this._TagExtractVersion.HasValue)
        writer.WriteField("TagExtractVersion", this._TagExtractVersion.Value);
      if (this._MetadataTrackId.HasValue)
        writer.WriteField("MetadataTrackId", this._MetadataTrackId.Value);
      // Enums are written as their name text, and the Messaging_Unknown value is dropped as if
      // absent. A status holding that value writes nothing for MetadataLookupStatus, so reading
      // the output back leaves the field null.
      if (this._MetadataLookupStatus.HasValue && this._MetadataLookupStatus.Value.ToString() != "Messaging_Unknown")
        writer.WriteField("MetadataLookupStatus", this._MetadataLookupStatus.Value.ToString());
      if (this._MetadataLookupClumpId.HasValue)
        writer.WriteField("MetadataLookupClumpId", this._MetadataLookupClumpId.Value);
      if (this._MetadataLookupStatusTimestamp.HasValue)
        writer.WriteField("MetadataLookupStatusTimestamp", this._MetadataLookupStatusTimestamp.Value);
      if (this._MetadataUpdateTimestamp.HasValue)
        writer.WriteField("MetadataUpdateTimestamp", this._MetadataUpdateTimestamp.Value);
      if (this._MetadataLookupAttemptCount.HasValue)
        writer.WriteField("MetadataLookupAttemptCount", this._MetadataLookupAttemptCount.Value);
      if (this._IsCorrupt.HasValue)
        writer.WriteField("IsCorrupt", this._IsCorrupt.Value);
      if (this._AlbumServiceId.HasValue)
        writer.WriteField("AlbumServiceId", this._AlbumServiceId.Value);
      if (this._ServiceId.HasValue)
        writer.WriteField("ServiceId", this._ServiceId.Value);
      if (this._AlbumMainPerformerServiceId.HasValue)
        writer.WriteField("AlbumMainPerformerServiceId", this._AlbumMainPerformerServiceId.Value);
      if (this._AnalysisVersion.HasValue)
        writer.WriteField("AnalysisVersion", this._AnalysisVersion.Value);
      if (this._NoiseStartMs.HasValue)
        writer.WriteField("NoiseStartMs", this._NoiseStartMs.Value);
      if (this._NoiseEndMs.HasValue)
        writer.WriteField("NoiseEndMs", this._NoiseEndMs.Value);
      if (this._Gain.HasValue)
        writer.WriteField("Gain", this._Gain.Value);
      if (this._Peak.HasValue)
        writer.WriteField("Peak", this._Peak.Value);
      if (this._IsDts.HasValue)
        writer.WriteField("IsDts", this._IsDts.Value);
      if (this._MQASampleRate.HasValue)
        writer.WriteField("MQASampleRate", this._MQASampleRate.Value);
      if (this._AnalysisUsedAnalysisService.HasValue)
        writer.WriteField("AnalysisUsedAnalysisService", this._AnalysisUsedAnalysisService.Value);
      if (this._StreamAnalysisFrameCount.HasValue)
        writer.WriteField("StreamAnalysisFrameCount", this._StreamAnalysisFrameCount.Value);
      // Format follows the same rule as MetadataLookupStatus: its name is written only when
      // present and not Messaging_Unknown.
      if (this._Format.HasValue && this._Format.Value.ToString() != "Messaging_Unknown")
        writer.WriteField("Format", this._Format.Value.ToString());
      if (this._SampleRate.HasValue)
        writer.WriteField("SampleRate", this._SampleRate.Value);
      if (this._BitsPerSample.HasValue)
        writer.WriteField("BitsPerSample", this._BitsPerSample.Value);
      if (this._Channels.HasValue)
        writer.WriteField("Channels", this._Channels.Value);
      if (this._ChannelLayout != null)
        writer.WriteField("ChannelLayout", this._ChannelLayout);
      if (this._FrameCount.HasValue)
        writer.WriteField("FrameCount", this._FrameCount.Value);
      if (this._BitRate.HasValue)
        writer.WriteField("BitRate", this._BitRate.Value);
      if (this._OrganizedStorageHash != null)
        writer.WriteField("OrganizedStorageHash", this._OrganizedStorageHash);
      if (this._OrganizedStorageVersion.HasValue)
        writer.WriteField("OrganizedStorageVersion", this._OrganizedStorageVersion.Value);
      if (this._TrackSettingsSeq.HasValue)
        writer.WriteField("TrackSettingsSeq", this._TrackSettingsSeq.Value);
      if (this._ClumpingSettingsSeq.HasValue)
        writer.WriteField("ClumpingSettingsSeq", this._ClumpingSettingsSeq.Value);
      if (this._ComputeSettingsSeq.HasValue)
        writer.WriteField("ComputeSettingsSeq", this._ComputeSettingsSeq.Value);
      // Child messages are handed to WriteObject with their field name, while scalars use
      // WriteField.
      if (this._LocalMetadata != null)
        writer.WriteObject("LocalMetadata", this._LocalMetadata);
      // Arrays are always bracketed by BeginArray and EndArray, even when empty, and each element
      // is written under the array's own name. An empty ImageIds writes just the two brackets.
      writer.BeginArray("ImageIds");
      foreach (var item in this._ImageIds)
        writer.WriteField("ImageIds", item);
      writer.EndArray("ImageIds");
      // Date is skipped when null, like the other children.
      if (this._Date != null)
        writer.WriteObject("Date", this._Date);
      writer.BeginArray("TrackPerformers");
      foreach (var item in this._TrackPerformers)
        writer.WriteField("TrackPerformers", item);
      writer.EndArray("TrackPerformers");
      writer.BeginArray("TrackComposers");
      foreach (var item in this._TrackComposers)
        writer.WriteField("TrackComposers", item);
      writer.EndArray("TrackComposers");
      if (this._TidalTrackCopyright != null)
        writer.WriteObject("TidalTrackCopyright", this._TidalTrackCopyright);
      if (this._ImportDate != null)
        writer.WriteObject("ImportDate", this._ImportDate);
      if (this._R128Data != null)
        writer.WriteObject("R128Data", this._R128Data);
      // SyncData elements are messages, so each goes through WriteObject inside the array.
      writer.BeginArray("SyncData");
      foreach (var item in this._SyncData)
        writer.WriteObject("SyncData", item);
      writer.EndArray("SyncData");
      if (this._Waveform != null)
        writer.WriteField("Waveform", this._Waveform);
      // Unknown fields come last, so known fields keep their positions whatever the store holds.
      if (this._dynamicmessage != null)
        this._dynamicmessage.Serialize(writer);
    }

    /// <summary>
    /// A reader calls this when it meets a nested message field. It returns the empty child the
    /// reader must fill next, already attached to this track.
    /// </summary>
    public IMessage MakeObjectField(string name)
    {
      if (name == "LocalMetadata")
      {
        // Each call builds a new child and drops any earlier one, so if a field appears twice only
        // the last copy is kept.
        this._LocalMetadata = new LocalTrackMetadata();
        return this._LocalMetadata;
      }
      if (name == "Date")
      {
        // Date and ImportDate both create the aliased message DateTime, the same type SetField
        // casts to.
        this._Date = new DateTime();
        return this._Date;
      }
      if (name == "TidalTrackCopyright")
      {
        this._TidalTrackCopyright = new Eldelin.Msg.Metadata.TidalTrackCopyright();
        return this._TidalTrackCopyright;
      }
      if (name == "ImportDate")
      {
        this._ImportDate = new DateTime();
        return this._ImportDate;
      }
      if (name == "R128Data")
      {
        this._R128Data = new R128Data();
        return this._R128Data;
      }
      // SyncData is a list, so each call appends a new element instead of replacing; three entries
      // in the input give three elements.
      if (name == "SyncData")
      {
        var tmp = new TrackSyncData();
        this._SyncData.Add(tmp);
        return tmp;
      }
      // Unrecognized nested names are built inside the unknown-field store, which is created here
      // if needed.
      if (this._dynamicmessage == null)
      {
        this._dynamicmessage = new DynamicMessage();
      }
      return this._dynamicmessage.MakeObjectField(name);
    }

    /// <summary>
    /// Throws FormatException for the first unset required field, checked in bit order from TrackId
    /// to LengthMs. For example, flags 0x7B lack only bit 0x04, so the message names FileKey. With
    /// flags 0x00 it names TrackId and stops there.
    /// </summary>
    public void Validate(string prefix)
    {
      if ((this._setFlag0 & 0x01) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/TrackId is missing", prefix));
      if ((this._setFlag0 & 0x02) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/ModificationTime is missing", prefix));
      if ((this._setFlag0 & 0x04) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/FileKey is missing", prefix));
      if ((this._setFlag0 & 0x08) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/StorageBackendId is missing", prefix));
      if ((this._setFlag0 & 0x10) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/ClumpingVersion is missing", prefix));
      if ((this._setFlag0 & 0x20) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/AlbumId is missing", prefix));
      if ((this._setFlag0 & 0x40) == 0)
        throw new FormatException(string.Format("Non-nullable field {0}/LengthMs is missing", prefix));
      // Present children are validated with the field name appended to the path, so prefix "/t"
      // gives "/t/LocalMetadata" in any error they raise.
      if (this._LocalMetadata != null)
        this._LocalMetadata.Validate(prefix + "/LocalMetadata");
      // Date and ImportDate run the aliased message's own Validate under their field paths.
      if (this._Date != null)
        this._Date.Validate(prefix + "/Date");
      if (this._TidalTrackCopyright != null)
        this._TidalTrackCopyright.Validate(prefix + "/TidalTrackCopyright");
      if (this._ImportDate != null)
        this._ImportDate.Validate(prefix + "/ImportDate");
      if (this._R128Data != null)
        this._R128Data.Validate(prefix + "/R128Data");
      // Every SyncData element is checked with the same path ending in "/SyncData", with no index
      // added.
      foreach (var item in this._SyncData)
        item.Validate(prefix + "/SyncData");
    }

    /// <summary>
    /// The set flags and unknown fields are not reset.
    /// </summary>
    public void Clear() {
      // Required fields return to their defaults but keep their bits. Validate therefore keeps
      // passing for fields that were set before, and Serialize writes the defaults.
      this._TrackId = default(System.Sooid);
      this._ModificationTime = default(long);
      this._FileKey = default(System.Sooid);
      this._StorageBackendId = default(System.Guid);
      this._ClumpingVersion = default(int);
      this._AlbumId = default(System.Sooid);
      this._LengthMs = default(int);
      this._IsDeleted = default(Nullable<bool>);
      // Byte arrays are dropped, not zeroed, so arrays shared with clones or callers keep their
      // contents.
      this._Signature = null;
      this._Timestamp = default(Nullable<long>);
      this._InternalCreateTimestamp = default(Nullable<long>);
      this._CreationTime = default(Nullable<long>);
      this._FileSize = default(Nullable<long>);
      this._AlbumMainPerformer = null;
      this._TrackMainPerformer = null;
      this._AlbumTitle = null;
      this._Title = null;
      this._UserVisiblePath = null;
      this._ClumpingPath = null;
      this._MediaNumber = default(Nullable<int>);
      this._TrackNumber = default(Nullable<int>);
      this._MediaNumberFromFilename = default(Nullable<int>);
      this._TrackNumberFromFilename = default(Nullable<int>);
      this._IsPodcast = default(Nullable<bool>);
      this._IsRadioBan = default(Nullable<bool>);
      this._IsAudioBook = default(Nullable<bool>);
      this._EffectiveComputeVersion = default(Nullable<int>);
      this._EffectiveComputeHash = null;
      this._ComputedPerformanceId = default(Nullable<System.Sooid>);
      this._MungedPartName = null;
      this._MungedSectionName = null;
      this._DuplicateOf = default(Nullable<System.Sooid>);
      this._TagExtractVersion = default(Nullable<int>);
      this._MetadataTrackId = default(Nullable<System.Sooid>);
      this._MetadataLookupStatus = default(Nullable<MetadataLookupStatus>);
      this._MetadataLookupClumpId = default(Nullable<System.Guid>);
      this._MetadataLookupStatusTimestamp = default(Nullable<long>);
      this._MetadataUpdateTimestamp = default(Nullable<long>);
      this._MetadataLookupAttemptCount = default(Nullable<int>);
      this._IsCorrupt = default(Nullable<bool>);
      this._AlbumServiceId = default(Nullable<System.Sooid>);
      this._ServiceId = default(Nullable<System.Sooid>);
      this._AlbumMainPerformerServiceId = default(Nullable<System.Sooid>);
      this._AnalysisVersion = default(Nullable<int>);
      this._NoiseStartMs = default(Nullable<int>);
      this._NoiseEndMs = default(Nullable<int>);
      this._Gain = default(Nullable<double>);
      this._Peak = default(Nullable<double>);
      this._IsDts = default(Nullable<bool>);
      this._MQASampleRate = default(Nullable<int>);
      this._AnalysisUsedAnalysisService = default(Nullable<bool>);
      this._StreamAnalysisFrameCount = default(Nullable<long>);
      this._Format = default(Nullable<FileFormat>);
      this._SampleRate = default(Nullable<int>);
      this._BitsPerSample = default(Nullable<int>);
      this._Channels = default(Nullable<int>);
      this._ChannelLayout = null;
      this._FrameCount = default(Nullable<long>);
      this._BitRate = default(Nullable<int>);
      this._OrganizedStorageHash = null;
      this._OrganizedStorageVersion = default(Nullable<int>);
      this._TrackSettingsSeq = default(Nullable<int>);
      this._ClumpingSettingsSeq = default(Nullable<int>);
      this._ComputeSettingsSeq = default(Nullable<int>);
      // Children are detached, not cleared, so a child held elsewhere keeps its data after this
      // track is cleared.
      this._LocalMetadata = null;
      // Lists are emptied in place rather than replaced, so any reference a caller holds from the
      // getters now sees an empty list.
      this._ImageIds.Clear();
      this._Date = null;
      this._TrackPerformers.Clear();
      this._TrackComposers.Clear();
      this._TidalTrackCopyright = null;
      this._ImportDate = null;
      this._R128Data = null;
      this._SyncData.Clear();
      this._Waveform = null;
    }
  }
}
