/*
 * Declares a sync record made of a Guid and two longs as a Value record with no structs or lists.
 * For that reason ValueStructs and ValueLists are empty strings and Schema's Structs and Lists
 * arrays are empty.
 */
using System;

using Sqlite.Declaration.Schema;

namespace Sqlite.Declaration.Model;

/// <summary>
/// Track sync data declaration value. BrokerId is a System.Guid; TrackId and
/// Timestamp are scalar longs.
/// </summary>
public sealed record TrackSyncRow : Value
{
    public const string ValueMessageType = "MusicDb.TrackSyncData";

    public const string ValueManifest = "BrokerId:System.Guid;TrackId:long;Timestamp:long";

    public const string ValueStructs = "";

    public const string ValueLists = "";

    /// <summary>
    /// The field order in Schema matches ValueManifest: BrokerId, then TrackId, then Timestamp.
    /// </summary>
    public static readonly ValueSchema Schema = new("TrackSyncRow", "MusicDb.TrackSyncData", new FieldDef[] { new("BrokerId", "System.Guid", FieldClass.Base), new("TrackId", "long", FieldClass.Base), new("Timestamp", "long", FieldClass.Base) })
    {
        Structs = new StructDef[] { },
        Lists = new ListDef[] { }
    };

    public static string MessageType => ValueMessageType;

    public Guid BrokerId { get; init; }

    public long TrackId { get; init; }

    public long Timestamp { get; init; }
}
