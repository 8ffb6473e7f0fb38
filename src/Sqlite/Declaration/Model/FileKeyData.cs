using Sqlite.Declaration.Schema;

namespace Sqlite.Declaration.Model;

/// <summary>
/// The <c>filekeydata</c> node-declaration row of the broker store. KeyTail is the
/// byte id; ObjectId, IsDeleted, ModificationTime and CreationTime are base values.
/// The row is promoted from the stored record type 101.
/// </summary>
public sealed record FileKeyData : Node
{
    /// <summary>
    /// KeyTail is the id field, the one FieldDef passed with FieldClass.Id; it appears in the
    /// manifest but not in the base field list.
    /// </summary>
    [SchemaId]
    public byte[] KeyTail { get; init; }

    public long ObjectId { get; init; }

    public bool IsDeleted { get; init; }

    public long ModificationTime { get; init; }

    /// <summary>
    /// Nullable, so the manifest and FieldDef declare it as long? while the other times are plain
    /// long.
    /// </summary>
    public long? CreationTime { get; init; }

    public static readonly NodeSchema Schema = new("FileKeyData", "filekeydata", new FieldDef("KeyTail", "System.Byte[]", FieldClass.Id), new FieldDef[] { new("ObjectId", "long", FieldClass.Base), new("IsDeleted", "bool", FieldClass.Base), new("ModificationTime", "long", FieldClass.Base), new("CreationTime", "long?", FieldClass.Base) }, new ForeignKeyDef[] {  }, new PromotionMapping("Zalsabex.Broker.Music.FileKeyData", 101, PromotionKind.Stored));

    /// <summary>
    /// Lists all five promoted fields, id first, in the same order as PromotedManifest; adding a
    /// field means adding it to Schema, this array and the manifest.
    /// </summary>
    public static readonly string[] PromotedFieldNames = new string[] { "KeyTail", "ObjectId", "IsDeleted", "ModificationTime", "CreationTime" };

    public const string PromotedStoredType = "Zalsabex.Broker.Music.FileKeyData";

    /// <summary>
    /// Must equal the record type given to the PromotionMapping in Schema; 101 appears in both
    /// places.
    /// </summary>
    public const byte PromotedRecordType = 101;

    public const string PromotedManifest = "KeyTail:System.Byte[];ObjectId:long;IsDeleted:bool;ModificationTime:long;CreationTime:long?";

    public static string StoredType => PromotedStoredType;

    public static byte RecordType => PromotedRecordType;
}
