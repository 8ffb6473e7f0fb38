namespace Sqlite.Kv;

/// <summary>
/// A parent row and the child rows carrying its key, removed together; each dependent is a
/// (table, key column) pair.
/// </summary>
sealed class RowsDelete
{
    internal byte[] Key = null!;
    internal List<(string Table, string Column)> Dependents = [];

    // Validated on the caller's stack; the Key clone is the batch's, so a caller mutating
    // its array before the commit cannot rewrite what was recorded.
    internal static RowsDelete For(byte[] key, IReadOnlyList<(string Table, string Column)> dependents)
    {
        if (dependents is null) throw new ArgumentNullException(nameof(dependents));
        // The key is cloned, and an empty dependents list deletes only the parent row.
        var op = new RowsDelete { Key = (byte[])key.Clone() };
        foreach (var (table, column) in dependents)
        {
            // Each pair is checked before it is recorded, so a bad name throws before any pair
            // enters the batch.
            TypedInsert.ValidateDelete(table, column);
            op.Dependents.Add((table, column));
        }
        return op;
    }
}
