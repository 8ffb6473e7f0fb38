using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.DbSchema.Codegen;

/// <summary>The spine's own shape: the physical names the materializers and materializer-input
/// reprojection base tables share (physical-db.schema.md). Cross-family names are a contract, not
/// a convention — these are the single source both sides derive from.</summary>
internal static class RowsNames
{
    internal const string Ord = "ord";

    internal const string Value = "value";

    internal const string ParentOrd = "parent_ord";

    internal const string DictionaryId = "id";

    internal const string DictionaryName = "name";

    internal static string StructColumn(string member, string valueMember) => member + "_" + valueMember;

    /// <summary>
    /// "double" counts as nullable even without "?".
    /// </summary>
    internal static bool ColumnCanBeNull(string type) =>
        type.EndsWith("?", System.StringComparison.Ordinal) || type == "double";

    /// <summary>
    /// A presence column is needed only when every scalar column can already hold null; otherwise a
    /// non-null column distinguishes present from absent.
    /// </summary>
    internal static bool HasPresenceColumn(bool nullable, IEnumerable<string> scalarTypes) =>
        nullable && scalarTypes.All(ColumnCanBeNull);

    /// <summary>
    /// Only the list name is lowercased: ("Orders", "Lines") gives "Orders_lines".
    /// </summary>
    internal static string ChildTable(string table, string list) => table + "_" + list.ToLowerInvariant();

    internal static string DictionaryNameIndex(string dictionary) => dictionary + "_name";

    internal static string InternedColumn(string member) => member + "_id";

    /// <summary>
    /// A member named like the key, "ord" or "parent_ord" (any case) is prefixed, e.g. "ord"
    /// becomes "item_ord", so it cannot collide with those columns.
    /// </summary>
    internal static string ItemColumn(string member, string key) =>
        string.Equals(member, key, System.StringComparison.OrdinalIgnoreCase)
        || string.Equals(member, Ord, System.StringComparison.OrdinalIgnoreCase)
        || string.Equals(member, ParentOrd, System.StringComparison.OrdinalIgnoreCase)
            ? "item_" + member
            : member;

    internal static string BlobTable(string table) => table + "_blob";

    internal static string CountColumn(string list) => list + "_count";
}
