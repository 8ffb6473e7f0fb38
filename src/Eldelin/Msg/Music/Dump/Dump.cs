/*
 * Defines the message types of a library dump as a tree. A Collection carries a version, id arrays
 * for albums and performers, and lists of StorageBackend and Track; each Track owns one MediaFile,
 * which owns a list of Tag. A reader fills the tree top-down: scalar and array values arrive
 * through SetField, and each nested message is first created and attached by MakeObjectField, then
 * filled through the returned object. Serialize writes each level in a fixed field order, and
 * Validate walks the same tree, extending the path prefix at each level. Unlike WorkLite, every
 * type here throws FormatException on a field name it doesn't know.
 */
using System;
using System.Collections.Generic;
using Messaging;

namespace Eldelin.Msg.Music.Dump
{
/// <summary>
/// The library's dump (Library.Dump): the albums, performers, storage backends and tracks with
/// their media files, as the broker holds them.
/// </summary>
public class Collection : IMessage
{
  public int Version { get; set; }
  /// <summary>
  /// Albums and Performers start null and are assigned as whole arrays. The two lists start empty
  /// and grow only through MakeObjectField.
  /// </summary>
  public Sooid[] Albums { get; set; }
  public Sooid[] Performers { get; set; }
  public List<StorageBackend> StorageBackends { get; set; } = new List<StorageBackend>();
  public List<Track> Tracks { get; set; } = new List<Track>();

  public string MessageTypeName { get { return GetType().FullName; } }
  public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }

/// <summary>
/// Only the three scalar and array fields are accepted here. The list names throw, because their
/// elements are created through MakeObjectField. Values are cast to the exact type, so Version
/// needs a boxed int.
/// </summary>
public void SetField(string name, object value)
    {
        switch (name)
        {
            case "Version": Version = (int)value; return;
            case "Albums": Albums = (Sooid[])value; return;
            case "Performers": Performers = (Sooid[])value; return;
        }
        throw new FormatException("Unknown field Collection/" + name);
    }

/// <summary>
/// Each call appends a new element and returns it for the reader to fill, so a dump with three
/// tracks makes three calls for "Tracks".
/// </summary>
public IMessage MakeObjectField(string name)
    {
        switch (name)
        {
            case "StorageBackends": { var m = new StorageBackend(); StorageBackends.Add(m); return m; }
            case "Tracks": { var m = new Track(); Tracks.Add(m); return m; }
        }
        throw new FormatException("Unknown field Collection/" + name);
    }

public void Serialize(IMessageWriter writer)
{
    writer.WriteField("Version", Version);
    // The id arrays go to the writer as single fields, null included, not as BeginArray/EndArray
    // sequences like the two lists.
    writer.WriteField("Albums", Albums);
    writer.WriteField("Performers", Performers);
    writer.BeginArray("StorageBackends");
    foreach (var m in StorageBackends) writer.WriteObject("StorageBackends", m);
    writer.EndArray("StorageBackends");
    writer.BeginArray("Tracks");
    foreach (var m in Tracks) writer.WriteObject("Tracks", m);
    writer.EndArray("Tracks");
}

/// <summary>
/// Nothing at this level is required; only the elements are checked. They all share one prefix with
/// no index, so an error in any track reads "Non-nullable field root/Tracks/MediaFile is missing".
/// </summary>
public void Validate(string prefix)
{
    foreach (var m in StorageBackends) m.Validate(prefix + "/StorageBackends");
    foreach (var m in Tracks) m.Validate(prefix + "/Tracks");
}

public void Clear()
{
    Version = 0;
    Albums = null;
    Performers = null;
    // The lists are emptied in place rather than replaced, so references taken from the getters
    // stay in use.
    StorageBackends.Clear();
    Tracks.Clear();
}
}

/// <summary>
/// A storage backend of the dump: its id, the name shown for it and its kind.
/// </summary>
public class StorageBackend : IMessage
{
  /// <summary>
  /// Validate accepts Guid.Empty here; only DisplayName is required.
  /// </summary>
  public Guid StorageBackendId { get; set; }
  public string DisplayName { get; set; }
  public StorageBackendType Type { get; set; }

  public string MessageTypeName { get { return GetType().FullName; } }
  public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }

public void SetField(string name, object value)
    {
        switch (name)
        {
            case "StorageBackendId": StorageBackendId = (Guid)value; return;
            case "DisplayName": DisplayName = (string)value; return;
            case "Type": Type = (StorageBackendType)value; return;
        }
        throw new FormatException("Unknown field StorageBackend/" + name);
    }

/// <summary>
/// StorageBackend has no nested messages, so every name is rejected.
/// </summary>
public IMessage MakeObjectField(string name) { throw new FormatException("Unknown field StorageBackend/" + name); }

public void Serialize(IMessageWriter writer)
{
    writer.WriteField("StorageBackendId", StorageBackendId);
    writer.WriteField("DisplayName", DisplayName);
    writer.WriteField("Type", Type);
}

public void Validate(string prefix)
{
    if (DisplayName == null) throw new FormatException(String.Format("Non-nullable field {0}/DisplayName is missing", prefix));
}

public void Clear()
{
    StorageBackendId = Guid.Empty;
    DisplayName = null;
    // default(StorageBackendType) is the first member, PermanentDrive, because the enum sets no
    // explicit values.
    Type = default(StorageBackendType);
}
}

/// <summary>
/// A track of the dump: its ids, the storage backend and media file it comes from, and how its
/// metadata lookup stands.
/// </summary>
public class Track : IMessage
{
  /// <summary>
  /// MediaFile is the only required member. The nullable members stand for absent values.
  /// </summary>
  public Sooid TrackId { get; set; }
  public Guid StorageBackendId { get; set; }
  public MediaFile MediaFile { get; set; }
  public Sooid? MetadataTrackId { get; set; }
  public MetadataLookupStatus? MetadataLookupStatus { get; set; }
  public long? MetadataLookupStatusTimestamp { get; set; }

  public string MessageTypeName { get { return GetType().FullName; } }
  public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }

public void SetField(string name, object value)
    {
        switch (name)
        {
            case "TrackId": TrackId = (Sooid)value; return;
            case "StorageBackendId": StorageBackendId = (Guid)value; return;
            // The nullable casts accept null, so these fields can be cleared through SetField.
            case "MetadataTrackId": MetadataTrackId = (Sooid?)value; return;
            case "MetadataLookupStatus": MetadataLookupStatus = (MetadataLookupStatus?)value; return;
            case "MetadataLookupStatusTimestamp": MetadataLookupStatusTimestamp = (long?)value; return;
        }
        throw new FormatException("Unknown field Track/" + name);
    }

public IMessage MakeObjectField(string name)
    {
        // Each call replaces any existing MediaFile with a new one and returns it.
        if (name == "MediaFile") return MediaFile = new MediaFile();
        throw new FormatException("Unknown field Track/" + name);
    }

public void Serialize(IMessageWriter writer)
{
    writer.WriteField("TrackId", TrackId);
    writer.WriteField("StorageBackendId", StorageBackendId);
    // MediaFile is skipped when null, but the three nullable fields are always passed to the
    // writer, null included.
    if (MediaFile != null) writer.WriteObject("MediaFile", MediaFile);
    writer.WriteField("MetadataTrackId", MetadataTrackId);
    writer.WriteField("MetadataLookupStatus", MetadataLookupStatus);
    writer.WriteField("MetadataLookupStatusTimestamp", MetadataLookupStatusTimestamp);
}

public void Validate(string prefix)
{
    // Checks presence first, then recurses with "/MediaFile" appended. A tag error therefore reads
    // "Non-nullable field {prefix}/MediaFile/Tags/Key is missing".
    if (MediaFile == null) throw new FormatException(String.Format("Non-nullable field {0}/MediaFile is missing", prefix));
    MediaFile.Validate(prefix + "/MediaFile");
}

public void Clear()
{
    TrackId = default(Sooid);
    StorageBackendId = Guid.Empty;
    MediaFile = null;
    MetadataTrackId = null;
    MetadataLookupStatus = null;
    MetadataLookupStatusTimestamp = null;
}
}

/// <summary>
/// A track's media file: its key, type, signature, clumping path, size and tags.
/// </summary>
public class MediaFile : IMessage
{
  /// <summary>
  /// Validate requires none of these fields; only the tags are checked.
  /// </summary>
  public Sooid FileKey { get; set; }
  public MediaFileType Type { get; set; }
  public byte[] Signature { get; set; }
  public string ClumpingPath { get; set; }
  public string UserVisiblePath { get; set; }
  public long Size { get; set; }
  public List<Tag> Tags { get; set; } = new List<Tag>();

  public string MessageTypeName { get { return GetType().FullName; } }
  public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }

public void SetField(string name, object value)
    {
        switch (name)
        {
            case "FileKey": FileKey = (Sooid)value; return;
            case "Type": Type = (MediaFileType)value; return;
            case "Signature": Signature = (byte[])value; return;
            case "ClumpingPath": ClumpingPath = (string)value; return;
            case "UserVisiblePath": UserVisiblePath = (string)value; return;
            case "Size": Size = (long)value; return;
        }
        throw new FormatException("Unknown field MediaFile/" + name);
    }

public IMessage MakeObjectField(string name)
    {
        // Each call appends a new Tag, so the reader makes one call per tag.
        if (name == "Tags") { var m = new Tag(); Tags.Add(m); return m; }
        throw new FormatException("Unknown field MediaFile/" + name);
    }

public void Serialize(IMessageWriter writer)
{
    writer.WriteField("FileKey", FileKey);
    writer.WriteField("Type", Type);
    writer.WriteField("Signature", Signature);
    writer.WriteField("ClumpingPath", ClumpingPath);
    writer.WriteField("UserVisiblePath", UserVisiblePath);
    writer.WriteField("Size", Size);
    writer.BeginArray("Tags");
    foreach (var m in Tags) writer.WriteObject("Tags", m);
    writer.EndArray("Tags");
}

public void Validate(string prefix)
{
    foreach (var m in Tags) m.Validate(prefix + "/Tags");
}

public void Clear()
{
    FileKey = default(Sooid);
    Type = default(MediaFileType);
    Signature = null;
    ClumpingPath = null;
    UserVisiblePath = null;
    Size = 0;
    Tags.Clear();
}
}

/// <summary>
/// One tag value of a media file.
/// </summary>
public class Tag : IMessage
{
  public string Key { get; set; }
  public string Value { get; set; }

  public string MessageTypeName { get { return GetType().FullName; } }
  public override string ToString() { return StringMessageWriter.MessageToStringForLog(this); }

public void SetField(string name, object value)
    {
        switch (name)
        {
            case "Key": Key = (string)value; return;
            case "Value": Value = (string)value; return;
        }
        throw new FormatException("Unknown field Tag/" + name);
    }

public IMessage MakeObjectField(string name) { throw new FormatException("Unknown field Tag/" + name); }

public void Serialize(IMessageWriter writer)
{
    writer.WriteField("Key", Key);
    writer.WriteField("Value", Value);
}

public void Validate(string prefix)
{
    // Key is checked before Value, so a tag missing both reports only Key.
    if (Key == null) throw new FormatException(String.Format("Non-nullable field {0}/Key is missing", prefix));
    if (Value == null) throw new FormatException(String.Format("Non-nullable field {0}/Value is missing", prefix));
}

public void Clear()
{
    Key = null;
    Value = null;
}
}

/// <summary>
/// The media file types of the dump, one for each file format the library imports.
/// </summary>
public enum MediaFileType
{
    /// <summary>
    /// No member has an explicit value, so members number from 0 in order: Raw__MP3 is 0 and
    /// Raw__MP2 is 1. Inserting or reordering members changes the number of every later one, and
    /// default(MediaFileType), which Clear uses, is Raw__MP3.
    /// </summary>
    Raw__MP3,
    Raw__MP2,
    Raw__AAC,
    Raw__HLS,
    Raw__AIFF,
    Raw__WAV,
    Raw__FLAC,
    Raw__TS,
    Raw__RadioStream,
    Raw__DSD1,
    Raw__DSD2,
    Raw__DSD3,
    Alac,
    Wma,
    DsdIff,
    Opus,
    OggVorbis,
    TidalStreaming,
    Deezer,
    Mov,
    M4P,
    M4A,
    Mp4,
    Mp3,
    Flac,
    Wav,
    Aif,
    AppleLossless,
    Ogg,
    Ape,
    Vorbis,
    Shn,
    Wv,
    Tta,
    Dsf,
}

/// <summary>
/// The kinds of storage backend, by the names the storage layer gives them.
/// </summary>
public enum StorageBackendType
{
    /// <summary>
    /// Numbered from 0 in declaration order, like MediaFileType, so PermanentDrive is 0 and the
    /// default.
    /// </summary>
    PermanentDrive,
    RemovableDrive,
    OpticalDisk,
    Folder,
    ITunes,
    Spotify,
    Rara,
    OrganizedDirectory,
    DefaultMusicFolder,
    DeviceSync,
    Universal,
    IPod,
    CIFSShare,
    OrganizedCIFSShare,
    AppFolder,
    Tidal,
    Qobuz,
    KKBox,
    Excluded,
    Local,
    Nas,
    NtfsChangeJournal,
    Upnp,
    Airplay,
    WebService,
    Welratra,
    CloudDrive,
    Volatile,
    Lastfm,
    Local2,
}

/// <summary>
/// How a track's metadata lookup stands, by the names the library stores.
/// </summary>
public enum MetadataLookupStatus
{
    /// <summary>
    /// Never is 0 and so the default of this enum, yet Track.Clear sets the nullable status to null
    /// rather than to Never.
    /// </summary>
    Never,
    Success,
    Failure,
    NotFound,
    Manual,
    Deleted,
}
}
