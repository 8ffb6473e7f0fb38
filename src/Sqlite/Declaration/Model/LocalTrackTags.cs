using System;
using System.Collections.Generic;

using Sqlite.Declaration.Schema;

namespace Sqlite.Declaration.Model;

/// <summary>
/// The <c>localtracktags</c> node-declaration row of the broker store. KeyTail is the
/// byte id; Tags is a stored list of TagPairValue elements. The row is promoted from
/// the stored record type 25.
/// </summary>
public sealed record LocalTrackTags : Node
{
    [SchemaId]
    public byte[] KeyTail { get; init; }

    public IReadOnlyList<TagPairValue> Tags { get; init; } = Array.Empty<TagPairValue>();

    /// <summary>
    /// The base field list is empty; the only promoted field is the id, and Tags travels as a
    /// stored list instead.
    /// </summary>
    public static readonly NodeSchema Schema = new("LocalTrackTags", "localtracktags", new FieldDef("KeyTail", "System.Byte[]", FieldClass.Id), new FieldDef[] {  }, new ForeignKeyDef[] {  }, new PromotionMapping("Zalsabex.Broker.Music.TrackTags", 25, PromotionKind.Stored))
    {
        StoredLists = new ListDef[] { new("Tags", new ListElement.OfValue(TagPairValue.Schema)) }
    };

    /// <summary>
    /// Only KeyTail is promoted; Tags is absent here and from PromotedManifest because it is
    /// declared in PromotedLists.
    /// </summary>
    public static readonly string[] PromotedFieldNames = new string[] { "KeyTail" };

    public const string PromotedStoredType = "Zalsabex.Broker.Music.TrackTags";

    public const byte PromotedRecordType = 25;

    public const string PromotedManifest = "KeyTail:System.Byte[]";

    /// <summary>
    /// The @ prefix marks the element as a value record, TagPairValue, matching ListElement.OfValue
    /// in Schema.
    /// </summary>
    public const string PromotedLists = "Tags=@Sqlite.Declaration.Model.TagPairValue";

    public static string StoredType => PromotedStoredType;

    public static byte RecordType => PromotedRecordType;
}
