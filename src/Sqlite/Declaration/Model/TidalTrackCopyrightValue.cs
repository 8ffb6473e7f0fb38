/*
 * Declares a streaming-permission record with one scalar bool and two optional date structs. It is
 * described both by Schema and by the delimited constant strings, and the two forms list the same
 * fields.
 */
using Sqlite.Declaration.Schema;

namespace Sqlite.Declaration.Model;

/// <summary>
/// Tidal track copyright/streaming-window declaration value. AllowStreaming is a scalar
/// bool; StreamingStartDate and StreamingEndDate are nullable DateTimeValue structs.
/// </summary>
public sealed record TidalTrackCopyrightValue : Value
{
    public const string ValueMessageType = "Eldelin.Msg.Metadata.TidalTrackCopyright";

    public const string ValueManifest = "AllowStreaming:bool";

    /// <summary>
    /// Struct fields are written as name=type, with a trailing ? for the nullable ones. This
    /// matches Nullable: true on the StructDef entries in Schema.
    /// </summary>
    public const string ValueStructs = "StreamingStartDate=Sqlite.Declaration.Model.DateTimeValue?;StreamingEndDate=Sqlite.Declaration.Model.DateTimeValue?";

    public const string ValueLists = "";

    public static readonly ValueSchema Schema = new("TidalTrackCopyrightValue", "Eldelin.Msg.Metadata.TidalTrackCopyright", new FieldDef[] { new("AllowStreaming", "bool", FieldClass.Base) })
    {
        Structs = new StructDef[] { new("StreamingStartDate", DateTimeValue.Schema, Nullable: true), new("StreamingEndDate", DateTimeValue.Schema, Nullable: true) },
        Lists = new ListDef[] { }
    };

    public static string MessageType => ValueMessageType;

    public bool AllowStreaming { get; init; }

    /// <summary>
    /// Null when no start date is present; each bound of the window may be absent independently.
    /// </summary>
    public DateTimeValue? StreamingStartDate { get; init; }

    public DateTimeValue? StreamingEndDate { get; init; }
}
