/*
 * Declares the track metadata node: the schema that maps it to the metadatatrack table and a set
 * of string constants that restate the same mapping in text form. Schema lists the scalar columns,
 * the AlbumId foreign key to MetadataAlbum, the message promotion, the side blob placement, and
 * the struct and list rows. The constants, PromotedFieldNames and Schema are written out
 * separately, so a change to one column must be repeated in each of them. The init-only properties
 * hold a track's values, and Album follows AlbumId to the owning album.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sqlite.Declaration.Schema;

namespace Sqlite.Declaration.Model;

/// <summary>
/// Track metadata. Owned by MetadataAlbum; pk TrackId. Promoted from Eldelin.Msg.Metadata.Track.
/// Lists are stored as child rows; PerformanceDates, TidalData and TrackFormat as struct rows.
/// </summary>
public sealed record MetadataTrack : Node
{
    /// <summary>
    /// The same literal is passed to PromotionMapping in Schema, but Schema does not use this
    /// constant, so both must change together.
    /// </summary>
    public const string PromotedMessageType = "Eldelin.Msg.Metadata.Track";
    /// <summary>
    /// Matches the record type argument 1 given to PromotionMapping in Schema.
    /// </summary>
    public const byte PromotedRecordType = 1;
    /// <summary>
    /// Semicolon-separated name:type pairs in the same order as PromotedFieldNames: the Id first,
    /// then the 34 entries of Schema.Fields in order, then AlbumId tagged ":fk". That makes 36
    /// pairs, one per entry of PromotedFieldNames.
    /// </summary>
    public const string PromotedManifest = "TrackId:System.Sooid;ZalsabexTrackId:System.Sooid?;ZalsabexRecordingId:System.Sooid?;TrackNumber:int?;MediaNumber:int?;MediaCount:int?;Title:string?;Version:string?;LengthSeconds:int?;WorkName:string?;PartName:string?;SectionName:string?;LyricsId:System.Sooid?;HasLyrics:bool?;HasLRC:bool?;IsPick:bool?;IsPerformerPick:bool?;Rating:int?;IsLive:bool?;IsBonusTrack:bool?;IsRemix:bool?;IsMultimedia:bool?;ContainsExplicitContent:bool?;PerformanceId:System.Sooid?;PerformanceLocation:string?;WorkSequenceNumber:int?;IsStreamable:bool?;TrackGain:double?;TrackPeak:double?;ContentHash:long?;Timestamp:long?;Popularity:double?;Weight:double?;Isrc:string?;MediaTitle:string?;AlbumId:System.Sooid:fk";
    /// <summary>
    /// False because the manifest omits the three struct properties and the four list properties,
    /// which are laid out in Schema.Rows instead of columns.
    /// </summary>
    public const bool PromotedCoversEveryField = false;
    /// <summary>
    /// Text form of BlobPlacement.Side, the value set in Schema and returned by Blob.
    /// </summary>
    public const string PromotedBlob = "Side";
    /// <summary>
    /// Name=type pairs in the same order as Schema.Rows.Structs. Every struct property is declared
    /// nullable below, and each type here carries a trailing "?" to match.
    /// </summary>
    public const string PromotedStructs = "PerformanceDates=Sqlite.Declaration.Model.PerformanceDatesValue?;TidalData=Sqlite.Declaration.Model.TidalTrackDataValue?;TrackFormat=Sqlite.Declaration.Model.TrackFormatValue?";
    /// <summary>
    /// An "@" prefix marks an element that is a value with its own schema, and a bare type marks a
    /// scalar. For example, Credits=@...CreditRow pairs with ListElement.OfValue(CreditRow.Schema),
    /// and SourceTrackIds=System.Sooid pairs with ListElement.Scalar("System.Sooid").
    /// </summary>
    public const string PromotedLists = "SourceTrackIds=System.Sooid;Credits=@Sqlite.Declaration.Model.CreditRow;PartIds=System.Sooid;LocalizedTitle=@Sqlite.Declaration.Model.LocalizedTextValue";

    // Identity, table, columns and the promotion mapping.
    public static readonly NodeSchema Schema = new(
        Name: "MetadataTrack",
        Table: "metadatatrack",
        Id: new FieldDef("TrackId", "System.Sooid", FieldClass.Id),
        Fields:
        [
            new FieldDef("ZalsabexTrackId",             "System.Sooid?"),
            new FieldDef("ZalsabexRecordingId",         "System.Sooid?"),
            new FieldDef("TrackNumber",             "int?"),
            new FieldDef("MediaNumber",             "int?"),
            new FieldDef("MediaCount",              "int?"),
            new FieldDef("Title",                   "string?"),
            new FieldDef("Version",                 "string?"),
            new FieldDef("LengthSeconds",           "int?"),
            new FieldDef("WorkName",                "string?"),
            new FieldDef("PartName",                "string?"),
            new FieldDef("SectionName",             "string?"),
            new FieldDef("LyricsId",                "System.Sooid?"),
            new FieldDef("HasLyrics",               "bool?"),
            new FieldDef("HasLRC",                  "bool?"),
            new FieldDef("IsPick",                  "bool?"),
            new FieldDef("IsPerformerPick",         "bool?"),
            new FieldDef("Rating",                  "int?"),
            new FieldDef("IsLive",                  "bool?"),
            new FieldDef("IsBonusTrack",            "bool?"),
            new FieldDef("IsRemix",                 "bool?"),
            new FieldDef("IsMultimedia",            "bool?"),
            new FieldDef("ContainsExplicitContent", "bool?"),
            new FieldDef("PerformanceId",           "System.Sooid?"),
            new FieldDef("PerformanceLocation",     "string?"),
            new FieldDef("WorkSequenceNumber",      "int?"),
            new FieldDef("IsStreamable",            "bool?"),
            new FieldDef("TrackGain",              "double?"),
            new FieldDef("TrackPeak",              "double?"),
            new FieldDef("ContentHash",            "long?"),
            new FieldDef("Timestamp",              "long?"),
            new FieldDef("Popularity",             "double?"),
            new FieldDef("Weight",                 "double?"),
            new FieldDef("Isrc",                   "string?"),
            new FieldDef("MediaTitle",             "string?")
        ],
        ForeignKeys:
        [
            new ForeignKeyDef("AlbumId", "MetadataAlbum", "System.Sooid")
        ],
        Promotion: new PromotionMapping("Eldelin.Msg.Metadata.Track", 1, PromotionKind.Message))
    {
        // Blob and Rows are set in the object initializer, so they are assigned after the
        // positional constructor has built the identity, columns, foreign key and promotion.
        Blob = BlobPlacement.Side,
        Rows = new RowsLayout(
            Structs:
            [
                new StructDef("PerformanceDates", PerformanceDatesValue.Schema, true),
                new StructDef("TidalData",        TidalTrackDataValue.Schema, true),
                new StructDef("TrackFormat",      TrackFormatValue.Schema, true)
            ],
            Lists:
            [
                new ListDef("SourceTrackIds", new ListElement.Scalar("System.Sooid")),
                new ListDef("Credits",        new ListElement.OfValue(CreditRow.Schema)),
                new ListDef("PartIds",        new ListElement.Scalar("System.Sooid")),
                new ListDef("LocalizedTitle", new ListElement.OfValue(LocalizedTextValue.Schema))
            ],
            true)
    };
    /// <summary>Names of the promoted columns, in column order, foreign key last.</summary>
    public static readonly string[] PromotedFieldNames =
    [
        "TrackId", "ZalsabexTrackId", "ZalsabexRecordingId", "TrackNumber", "MediaNumber", "MediaCount", 
        "Title", "Version", "LengthSeconds", "WorkName", "PartName", "SectionName", 
        "LyricsId", "HasLyrics", "HasLRC", "IsPick", "IsPerformerPick", "Rating", 
        "IsLive", "IsBonusTrack", "IsRemix", "IsMultimedia", "ContainsExplicitContent", 
        "PerformanceId", "PerformanceLocation", "WorkSequenceNumber", "IsStreamable", 
        "TrackGain", "TrackPeak", "ContentHash", "Timestamp", "Popularity", "Weight", 
        "Isrc", "MediaTitle", "AlbumId"
    ];

    /// <summary>
    /// Static accessors that repeat the constants. Blob returns the enum value directly instead of
    /// reading Schema.Blob.
    /// </summary>
    public static string MessageType => PromotedMessageType;
    public static byte RecordType => PromotedRecordType;
    public static BlobPlacement Blob => BlobPlacement.Side;

    /// <summary>
    /// The Id field of Schema. It is non-nullable, unlike every scalar column in Fields.
    /// </summary>
    public Sooid TrackId { get; init; }
    public Sooid? ZalsabexTrackId { get; init; }
    /// <summary>
    /// The list properties default to empty arrays, so a track created without them exposes an
    /// empty list rather than null.
    /// </summary>
    public IReadOnlyList<Sooid> SourceTrackIds { get; init; } = Array.Empty<Sooid>();
    public Sooid? ZalsabexRecordingId { get; init; }
    /// <summary>
    /// Non-nullable because it is the declared foreign key. It sits in ForeignKeys rather than
    /// Fields, which is why it comes last in the promoted column order.
    /// </summary>
    public Sooid AlbumId { get; init; }
    public int? TrackNumber { get; init; }
    public int? MediaNumber { get; init; }
    public int? MediaCount { get; init; }
    public string? Title { get; init; }
    public string? Version { get; init; }
    public int? LengthSeconds { get; init; }
    public string? WorkName { get; init; }
    public string? PartName { get; init; }
    public string? SectionName { get; init; }
    public IReadOnlyList<CreditRow> Credits { get; init; } = Array.Empty<CreditRow>();
    public Sooid? LyricsId { get; init; }
    public bool? HasLyrics { get; init; }
    public bool? HasLRC { get; init; }
    public bool? IsPick { get; init; }
    public bool? IsPerformerPick { get; init; }
    public int? Rating { get; init; }
    public bool? IsLive { get; init; }
    public bool? IsBonusTrack { get; init; }
    public bool? IsRemix { get; init; }
    public bool? IsMultimedia { get; init; }
    public bool? ContainsExplicitContent { get; init; }
    public Sooid? PerformanceId { get; init; }
    public string? PerformanceLocation { get; init; }
    /// <summary>
    /// Stored as a struct row, not a column. Null means the track has no performance dates.
    /// </summary>
    public PerformanceDatesValue? PerformanceDates { get; init; }
    public int? WorkSequenceNumber { get; init; }
    /// <summary>
    /// Scalar list stored as child rows, declared in Schema.Rows.Lists after Credits.
    /// </summary>
    public IReadOnlyList<Sooid> PartIds { get; init; } = Array.Empty<Sooid>();
    public bool? IsStreamable { get; init; }
    /// <summary>
    /// Like PerformanceDates and TrackFormat, this is a nullable struct row described by its value
    /// type's own Schema.
    /// </summary>
    public TidalTrackDataValue? TidalData { get; init; }
    public TrackFormatValue? TrackFormat { get; init; }
    public double? TrackGain { get; init; }
    public double? TrackPeak { get; init; }
    public long? ContentHash { get; init; }
    public long? Timestamp { get; init; }
    public double? Popularity { get; init; }
    public double? Weight { get; init; }
    public string? Isrc { get; init; }
    public string? MediaTitle { get; init; }
    /// <summary>
    /// Each element is a LocalizedTextValue row, the OfValue list entry in Schema.
    /// </summary>
    public IReadOnlyList<LocalizedTextValue> LocalizedTitle { get; init; } = Array.Empty<LocalizedTextValue>();

    /// <summary>
    /// Expression-bodied, so each access calls Ref again with the current AlbumId; the result is
    /// not stored on the record.
    /// </summary>
    public MetadataAlbum Album => this.Ref<MetadataAlbum>(AlbumId);
}
