using System.Collections.Generic;
using Sqlite.Declaration.Model;

namespace Sqlite.Declaration.Schema;

/// <summary>
/// One protocol message reduced to its Sqlite schema — the single value the build stage of the
/// reducer produces and every Emit stage consumes.
/// </summary>
public sealed record NodeSchema(
    string Name,
    string Table,
    FieldDef Id,
    IReadOnlyList<FieldDef> Fields,
    IReadOnlyList<ForeignKeyDef> ForeignKeys,
    PromotionMapping? Promotion = null)
{
    /// <summary>
    /// Null when the node declares no rows layout.
    /// </summary>
    public RowsLayout? Rows { get; init; }

    /// <summary>
    /// Defaults to empty, so readers can enumerate it without a null check.
    /// </summary>
    public IReadOnlyList<IndexDef> Indexes { get; init; } = [];

    /// <summary>
    /// Where this node's packed representation lives; <see langword="null"/> for a node with none.
    /// </summary>
    public BlobPlacement? Blob { get; init; }

    /// The repeated fields declared stored as child tables, in model order. Empty for any other node.
    public IReadOnlyList<ListDef> StoredLists { get; init; } = [];

    /// <summary>
    /// Whether the node has a side blob table: never for a stored node; otherwise when it covers every
    /// field or its blob is placed on the side.
    /// </summary>
    public bool HasBlobTable {
        get {
            // This check comes first, so a stored node never reports a blob table even when it
            // covers every field.
            if (Promotion?.Kind is PromotionKind.Stored) return false;
            // A node that covers every field always gets a side blob table, whatever its blob
            // placement.
            if (CoversEveryField) return true;
            // A null placement compares unequal to Side, so a node with no blob reports false
            // here.
            return Blob == BlobPlacement.Side;
        }
    }

    /// <summary>
    /// Whether the promoted set stores every field of the node.
    /// </summary>
    public bool CoversEveryField { get; init; }
}
