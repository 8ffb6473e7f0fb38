/*
 * Builds the table, column and index names for generated schema code from fixed column names,
 * member names and type strings; each helper is a pure string function.
 */
namespace Zalsabex.DbSchema.Codegen;

internal static class RowsNames {
    internal const string Ord = "ord";
    internal const string Value = "value";
    internal const string ParentOrd = "parent_ord";
    internal const string DictionaryId = "id";
    internal const string DictionaryName = "name";

    internal static string StructColumn(string member, string valueMember) => $"{member}_{valueMember}";

    /// <summary>
    /// True for a type string ending in "?" or exactly "double": "int?" gives true, "int" gives
    /// false.
    /// </summary>
    internal static bool ColumnCanBeNull(string type) =>
        type.EndsWith("?", StringComparison.Ordinal) || type == "double";

    /// <summary>
    /// With no scalar types, All returns true, so a nullable argument alone gives true.
    /// </summary>
    internal static bool HasPresenceColumn(bool nullable, IEnumerable<string> scalarTypes) =>
        nullable && scalarTypes.All(ColumnCanBeNull);

    internal static string ChildTable(string table, string list) => $"{table}_{list.ToLowerInvariant()}";
    internal static string DictionaryNameIndex(string dictionary) => $"{dictionary}_name";
    internal static string InternedColumn(string member) => $"{member}_id";

    /// <summary>
    /// A member equal, ignoring case, to the key, "ord" or "parent_ord" gets an "item_" prefix:
    /// "Ord" becomes "item_Ord".
    /// </summary>
    internal static string ItemColumn(string member, string key) =>
        string.Equals(member, key, StringComparison.OrdinalIgnoreCase)
        || string.Equals(member, Ord, StringComparison.OrdinalIgnoreCase)
        || string.Equals(member, ParentOrd, StringComparison.OrdinalIgnoreCase)
            ? $"item_{member}"
            : member;

    internal static string BlobTable(string table) => $"{table}_blob";
    internal static string CountColumn(string list) => $"{list}_count";
}
