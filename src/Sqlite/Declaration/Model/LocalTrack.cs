/*
 * Declares the stored shape of a local music track as a sealed record of init-only properties,
 * plus several static descriptions of the same fields for the storage and promotion layers. The
 * scalar columns appear in four places that must stay in step: the properties, the
 * PromotedManifest string, the FieldDef list in Schema, and PromotedFieldNames. Struct-valued and
 * list-valued members are kept out of that column list and described separately, in
 * PromotedStructs, PromotedLists and the RowsLayout of Schema. Album turns the foreign key AlbumId
 * into its LocalAlbum through Ref whenever it is read.
 */
using System;
using System.Collections.Generic;
using Sqlite.Declaration.Schema;

namespace Sqlite.Declaration.Model;

/// <summary>A track on disk and in the store, grouping its computed metadata</summary>
[Index("localtrack_signature", "Signature", Where = "Signature IS NOT NULL")]
[Index("localtrack_album", "AlbumId", Where = "IsDeleted = 0")]
public sealed record LocalTrack : Node
{
    /// <summary>
    /// Passed with PromotedRecordType into the PromotionMapping at the end of Schema, so both
    /// constants identify this type's promoted messages together.
    /// </summary>
    public const string PromotedMessageType = "MusicDb.LocalTrack";
    public const byte PromotedRecordType = 20;
    /// <summary>
    /// Semicolon-separated Name:Type entries, where a trailing ? marks a nullable type; for example
    /// "IsDeleted:bool?" is the field IsDeleted of type bool?. The order is the id first, then the
    /// base fields in the same order as the Schema FieldDef list, then AlbumId last with an extra
    /// :fk suffix matching its ForeignKeyDef. This order differs from the property declaration
    /// order, where AlbumId sits after ClumpingVersion.
    /// </summary>
    public const string PromotedManifest = "TrackId:System.Sooid;ModificationTime:long;FileKey:System.Sooid;StorageBackendId:System.Guid;ClumpingVersion:int;LengthMs:int;IsDeleted:bool?;Signature:System.Byte[]?;Timestamp:long?;InternalCreateTimestamp:long?;CreationTime:long?;FileSize:long?;AlbumMainPerformer:string?;TrackMainPerformer:string?;AlbumTitle:string?;Title:string?;UserVisiblePath:string?;ClumpingPath:string?;MediaNumber:int?;TrackNumber:int?;MediaNumberFromFilename:int?;TrackNumberFromFilename:int?;IsPodcast:bool?;IsRadioBan:bool?;IsAudioBook:bool?;EffectiveComputeVersion:int?;EffectiveComputeHash:System.Byte[]?;ComputedPerformanceId:System.Sooid?;MungedPartName:string?;MungedSectionName:string?;DuplicateOf:System.Sooid?;TagExtractVersion:int?;MetadataTrackId:System.Sooid?;MetadataLookupStatus:string?;MetadataLookupClumpId:System.Guid?;MetadataLookupStatusTimestamp:long?;MetadataUpdateTimestamp:long?;MetadataLookupAttemptCount:int?;IsCorrupt:bool?;AlbumServiceId:System.Sooid?;ServiceId:System.Sooid?;AlbumMainPerformerServiceId:System.Sooid?;AnalysisVersion:int?;NoiseStartMs:int?;NoiseEndMs:int?;Gain:double?;Peak:double?;IsDts:bool?;MQASampleRate:int?;AnalysisUsedAnalysisService:bool?;StreamAnalysisFrameCount:long?;Format:string?;SampleRate:int?;BitsPerSample:int?;Channels:int?;ChannelLayout:string?;FrameCount:long?;BitRate:int?;OrganizedStorageHash:System.Byte[]?;OrganizedStorageVersion:int?;TrackSettingsSeq:int?;ClumpingSettingsSeq:int?;ComputeSettingsSeq:int?;Waveform:System.Byte[]?;AlbumId:System.Sooid:fk";
    /// <summary>
    /// Name=value pairs; the single entry matches the ColumnDefault attribute on IsDeleted and the
    /// "false" default in its FieldDef, so all three must change together.
    /// </summary>
    public const string PromotedDefaults = "IsDeleted=false";
    /// <summary>
    /// Must agree with the CoversEveryField = true set in the Schema initializer.
    /// </summary>
    public const bool PromotedCoversEveryField = true;
    /// <summary>
    /// Name=Type pairs for the members stored as nested structs rather than columns, in the same
    /// order as the StructDef array in Schema; Date and ImportDate share the DateTimeValue type.
    /// </summary>
    public const string PromotedStructs = "LocalMetadata=Sqlite.Declaration.Model.LocalTrackMetadataValue?;Date=Sqlite.Declaration.Model.DateTimeValue?;TidalTrackCopyright=Sqlite.Declaration.Model.TidalTrackCopyrightValue?;ImportDate=Sqlite.Declaration.Model.DateTimeValue?;R128Data=Sqlite.Declaration.Model.R128Value?";
    /// <summary>
    /// Name=ElementType pairs for list members; the @ prefix on SyncData corresponds to its
    /// ListElement.OfValue entry in Schema, while the other three are ListElement.Scalar.
    /// </summary>
    public const string PromotedLists = "ImageIds=long;TrackPerformers=string;TrackComposers=string;SyncData=@Sqlite.Declaration.Model.TrackSyncRow";

    /// <summary>
    /// The constants are copied into any code that uses them at compile time, while these static
    /// properties are read when they run, so callers using the properties see a changed value
    /// without being recompiled.
    /// </summary>
    public static string MessageType => PromotedMessageType;
    public static byte RecordType => PromotedRecordType;
    public static bool CoversEveryField => PromotedCoversEveryField;

    /// <summary>
    /// The identity field: declared with FieldClass.Id in Schema and listed first in the manifest
    /// and in PromotedFieldNames.
    /// </summary>
    public Sooid TrackId { get; init; }
    public long ModificationTime { get; init; }
    public Sooid FileKey { get; init; }
    public Guid StorageBackendId { get; init; }
    public int ClumpingVersion { get; init; }
    /// <summary>
    /// Stored as a foreign key to LocalAlbum rather than as a base field, which is why it is absent
    /// from the FieldDef list and placed last in the manifest.
    /// </summary>
    public Sooid AlbumId { get; init; }
    public int LengthMs { get; init; }
    /// <summary>
    /// The same false default is also declared in PromotedDefaults and in the FieldDef for
    /// IsDeleted.
    /// </summary>
    [ColumnDefault(false)]
    public bool? IsDeleted { get; init; }
    /// <summary>
    /// Backs the localtrack_signature index, which covers only rows where this column is not null.
    /// </summary>
    public byte[] Signature { get; init; }
    public long? Timestamp { get; init; }
    public long? InternalCreateTimestamp { get; init; }
    public long? CreationTime { get; init; }
    public long? FileSize { get; init; }
    public string AlbumMainPerformer { get; init; }
    public string TrackMainPerformer { get; init; }
    public string AlbumTitle { get; init; }
    public string Title { get; init; }
    public string UserVisiblePath { get; init; }
    public string ClumpingPath { get; init; }
    public int? MediaNumber { get; init; }
    public int? TrackNumber { get; init; }
    public int? MediaNumberFromFilename { get; init; }
    public int? TrackNumberFromFilename { get; init; }
    public bool? IsPodcast { get; init; }
    public bool? IsRadioBan { get; init; }
    public bool? IsAudioBook { get; init; }
    public int? EffectiveComputeVersion { get; init; }
    public byte[] EffectiveComputeHash { get; init; }
    public Sooid? ComputedPerformanceId { get; init; }
    public string MungedPartName { get; init; }
    public string MungedSectionName { get; init; }
    public Sooid? DuplicateOf { get; init; }
    public int? TagExtractVersion { get; init; }
    public Sooid? MetadataTrackId { get; init; }
    public string MetadataLookupStatus { get; init; }
    public Guid? MetadataLookupClumpId { get; init; }
    public long? MetadataLookupStatusTimestamp { get; init; }
    public long? MetadataUpdateTimestamp { get; init; }
    public int? MetadataLookupAttemptCount { get; init; }
    public bool? IsCorrupt { get; init; }
    public Sooid? AlbumServiceId { get; init; }
    public Sooid? ServiceId { get; init; }
    public Sooid? AlbumMainPerformerServiceId { get; init; }
    public int? AnalysisVersion { get; init; }
    public int? NoiseStartMs { get; init; }
    public int? NoiseEndMs { get; init; }
    public double? Gain { get; init; }
    public double? Peak { get; init; }
    public bool? IsDts { get; init; }
    public int? MQASampleRate { get; init; }
    public bool? AnalysisUsedAnalysisService { get; init; }
    public long? StreamAnalysisFrameCount { get; init; }
    public string Format { get; init; }
    public int? SampleRate { get; init; }
    public int? BitsPerSample { get; init; }
    public int? Channels { get; init; }
    public string ChannelLayout { get; init; }
    public long? FrameCount { get; init; }
    public int? BitRate { get; init; }
    public byte[] OrganizedStorageHash { get; init; }
    public int? OrganizedStorageVersion { get; init; }
    public int? TrackSettingsSeq { get; init; }
    public int? ClumpingSettingsSeq { get; init; }
    public int? ComputeSettingsSeq { get; init; }
    /// <summary>
    /// Struct-valued members like this one and Date, TidalTrackCopyright, ImportDate and R128Data
    /// have no FieldDef; they are described by the StructDef entries in the RowsLayout instead.
    /// </summary>
    public LocalTrackMetadataValue LocalMetadata { get; init; }
    /// <summary>
    /// List members default to an empty array, so a track built without setting them exposes an
    /// empty list rather than null.
    /// </summary>
    public IReadOnlyList<long> ImageIds { get; init; } = Array.Empty<long>();
    public DateTimeValue Date { get; init; }
    public IReadOnlyList<string> TrackPerformers { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> TrackComposers { get; init; } = Array.Empty<string>();
    public TidalTrackCopyrightValue TidalTrackCopyright { get; init; }
    public DateTimeValue ImportDate { get; init; }
    public R128Value R128Data { get; init; }
    /// <summary>
    /// Unlike the scalar lists, each element here is a TrackSyncRow with its own schema, passed to
    /// ListElement.OfValue.
    /// </summary>
    public IReadOnlyList<TrackSyncRow> SyncData { get; init; } = Array.Empty<TrackSyncRow>();
    public byte[] Waveform { get; init; }

    /// <summary>
    /// Expression-bodied, so it runs Ref on each access and stores nothing; it is neither a column
    /// nor part of the manifest.
    /// </summary>
    public LocalAlbum Album => this.Ref<LocalAlbum>(AlbumId);

    /// <summary>
    /// Arguments in order: the type name, the lowercase name that also prefixes both index names,
    /// the id field, the base fields, the foreign keys, and the promotion mapping built from the
    /// two promoted constants with PromotionKind.Message. Adding a scalar property means adding its
    /// FieldDef here in the same position as its manifest entry.
    /// </summary>
    public static readonly NodeSchema Schema = new NodeSchema(
        "LocalTrack",
        "localtrack",
        new FieldDef("TrackId", "System.Sooid", FieldClass.Id, null),
        new FieldDef[]
        {
            new FieldDef("ModificationTime", "long", FieldClass.Base, null),
            new FieldDef("FileKey", "System.Sooid", FieldClass.Base, null),
            new FieldDef("StorageBackendId", "System.Guid", FieldClass.Base, null),
            new FieldDef("ClumpingVersion", "int", FieldClass.Base, null),
            new FieldDef("LengthMs", "int", FieldClass.Base, null),
            new FieldDef("IsDeleted", "bool?", FieldClass.Base, "false"),
            new FieldDef("Signature", "System.Byte[]?", FieldClass.Base, null),
            new FieldDef("Timestamp", "long?", FieldClass.Base, null),
            new FieldDef("InternalCreateTimestamp", "long?", FieldClass.Base, null),
            new FieldDef("CreationTime", "long?", FieldClass.Base, null),
            new FieldDef("FileSize", "long?", FieldClass.Base, null),
            new FieldDef("AlbumMainPerformer", "string?", FieldClass.Base, null),
            new FieldDef("TrackMainPerformer", "string?", FieldClass.Base, null),
            new FieldDef("AlbumTitle", "string?", FieldClass.Base, null),
            new FieldDef("Title", "string?", FieldClass.Base, null),
            new FieldDef("UserVisiblePath", "string?", FieldClass.Base, null),
            new FieldDef("ClumpingPath", "string?", FieldClass.Base, null),
            new FieldDef("MediaNumber", "int?", FieldClass.Base, null),
            new FieldDef("TrackNumber", "int?", FieldClass.Base, null),
            new FieldDef("MediaNumberFromFilename", "int?", FieldClass.Base, null),
            new FieldDef("TrackNumberFromFilename", "int?", FieldClass.Base, null),
            new FieldDef("IsPodcast", "bool?", FieldClass.Base, null),
            new FieldDef("IsRadioBan", "bool?", FieldClass.Base, null),
            new FieldDef("IsAudioBook", "bool?", FieldClass.Base, null),
            new FieldDef("EffectiveComputeVersion", "int?", FieldClass.Base, null),
            new FieldDef("EffectiveComputeHash", "System.Byte[]?", FieldClass.Base, null),
            new FieldDef("ComputedPerformanceId", "System.Sooid?", FieldClass.Base, null),
            new FieldDef("MungedPartName", "string?", FieldClass.Base, null),
            new FieldDef("MungedSectionName", "string?", FieldClass.Base, null),
            new FieldDef("DuplicateOf", "System.Sooid?", FieldClass.Base, null),
            new FieldDef("TagExtractVersion", "int?", FieldClass.Base, null),
            new FieldDef("MetadataTrackId", "System.Sooid?", FieldClass.Base, null),
            new FieldDef("MetadataLookupStatus", "string?", FieldClass.Base, null),
            new FieldDef("MetadataLookupClumpId", "System.Guid?", FieldClass.Base, null),
            new FieldDef("MetadataLookupStatusTimestamp", "long?", FieldClass.Base, null),
            new FieldDef("MetadataUpdateTimestamp", "long?", FieldClass.Base, null),
            new FieldDef("MetadataLookupAttemptCount", "int?", FieldClass.Base, null),
            new FieldDef("IsCorrupt", "bool?", FieldClass.Base, null),
            new FieldDef("AlbumServiceId", "System.Sooid?", FieldClass.Base, null),
            new FieldDef("ServiceId", "System.Sooid?", FieldClass.Base, null),
            new FieldDef("AlbumMainPerformerServiceId", "System.Sooid?", FieldClass.Base, null),
            new FieldDef("AnalysisVersion", "int?", FieldClass.Base, null),
            new FieldDef("NoiseStartMs", "int?", FieldClass.Base, null),
            new FieldDef("NoiseEndMs", "int?", FieldClass.Base, null),
            new FieldDef("Gain", "double?", FieldClass.Base, null),
            new FieldDef("Peak", "double?", FieldClass.Base, null),
            new FieldDef("IsDts", "bool?", FieldClass.Base, null),
            new FieldDef("MQASampleRate", "int?", FieldClass.Base, null),
            new FieldDef("AnalysisUsedAnalysisService", "bool?", FieldClass.Base, null),
            new FieldDef("StreamAnalysisFrameCount", "long?", FieldClass.Base, null),
            new FieldDef("Format", "string?", FieldClass.Base, null),
            new FieldDef("SampleRate", "int?", FieldClass.Base, null),
            new FieldDef("BitsPerSample", "int?", FieldClass.Base, null),
            new FieldDef("Channels", "int?", FieldClass.Base, null),
            new FieldDef("ChannelLayout", "string?", FieldClass.Base, null),
            new FieldDef("FrameCount", "long?", FieldClass.Base, null),
            new FieldDef("BitRate", "int?", FieldClass.Base, null),
            new FieldDef("OrganizedStorageHash", "System.Byte[]?", FieldClass.Base, null),
            new FieldDef("OrganizedStorageVersion", "int?", FieldClass.Base, null),
            new FieldDef("TrackSettingsSeq", "int?", FieldClass.Base, null),
            new FieldDef("ClumpingSettingsSeq", "int?", FieldClass.Base, null),
            new FieldDef("ComputeSettingsSeq", "int?", FieldClass.Base, null),
            new FieldDef("Waveform", "System.Byte[]?", FieldClass.Base, null),
        },
        new ForeignKeyDef[]
        {
            new ForeignKeyDef("AlbumId", "LocalAlbum", "System.Sooid"),
        },
        new PromotionMapping(PromotedMessageType, PromotedRecordType, PromotionKind.Message))
    {
        // Repeats the two [Index] attributes on the record, so names, columns and filters must
        // match them. In SQL, IsDeleted = 0 is not true for a NULL IsDeleted, so the album index
        // holds only rows whose IsDeleted is stored as 0.
        Indexes = new IndexDef[]
        {
            new IndexDef("localtrack_signature", new string[] { "Signature" }, false, "Signature IS NOT NULL"),
            new IndexDef("localtrack_album", new string[] { "AlbumId" }, false, "IsDeleted = 0"),
        },
        CoversEveryField = true,
        Rows = new RowsLayout(
            new StructDef[]
            {
                new StructDef("LocalMetadata", LocalTrackMetadataValue.Schema, true),
                new StructDef("Date", DateTimeValue.Schema, true),
                new StructDef("TidalTrackCopyright", TidalTrackCopyrightValue.Schema, true),
                new StructDef("ImportDate", DateTimeValue.Schema, true),
                new StructDef("R128Data", R128Value.Schema, true),
            },
            new ListDef[]
            {
                new ListDef("ImageIds", new ListElement.Scalar("long")),
                new ListDef("TrackPerformers", new ListElement.Scalar("string")),
                new ListDef("TrackComposers", new ListElement.Scalar("string")),
                new ListDef("SyncData", new ListElement.OfValue(TrackSyncRow.Schema)),
            },
            true),
    };

    /// <summary>
    /// The manifest's field names in the same order with their types removed, ending with AlbumId;
    /// an added or reordered field has to be changed here as well.
    /// </summary>
    public static readonly string[] PromotedFieldNames = new string[]
    {
        "TrackId", "ModificationTime", "FileKey", "StorageBackendId", "ClumpingVersion", "LengthMs", "IsDeleted",
        "Signature", "Timestamp", "InternalCreateTimestamp", "CreationTime", "FileSize", "AlbumMainPerformer",
        "TrackMainPerformer", "AlbumTitle", "Title", "UserVisiblePath", "ClumpingPath", "MediaNumber", "TrackNumber",
        "MediaNumberFromFilename", "TrackNumberFromFilename", "IsPodcast", "IsRadioBan", "IsAudioBook",
        "EffectiveComputeVersion", "EffectiveComputeHash", "ComputedPerformanceId", "MungedPartName",
        "MungedSectionName", "DuplicateOf", "TagExtractVersion", "MetadataTrackId", "MetadataLookupStatus",
        "MetadataLookupClumpId", "MetadataLookupStatusTimestamp", "MetadataUpdateTimestamp",
        "MetadataLookupAttemptCount", "IsCorrupt", "AlbumServiceId", "ServiceId", "AlbumMainPerformerServiceId",
        "AnalysisVersion", "NoiseStartMs", "NoiseEndMs", "Gain", "Peak", "IsDts", "MQASampleRate",
        "AnalysisUsedAnalysisService", "StreamAnalysisFrameCount", "Format", "SampleRate", "BitsPerSample",
        "Channels", "ChannelLayout", "FrameCount", "BitRate", "OrganizedStorageHash", "OrganizedStorageVersion",
        "TrackSettingsSeq", "ClumpingSettingsSeq", "ComputeSettingsSeq", "Waveform", "AlbumId",
    };
}
