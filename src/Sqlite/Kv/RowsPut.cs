namespace Sqlite.Kv;

/// <summary>
/// A parent row, its child rows and one side blob, put together. Every child row is given
/// the parent's key and its ordinal here, so a caller restates neither.
/// </summary>
sealed class RowsPut
{
    internal byte[] Key = null!;
    internal SideBlob Side = null!;
    internal int Size;
    internal List<ChildRows> Children = [];

    // Validated at build, on the caller's stack: one malformed shape is refused before the
    // batch holds any of it.
    internal static RowsPut For(string table, byte[] key, IReadOnlyList<ChildRows> children, SideBlob side)
    {
        if (children is null) throw new ArgumentNullException(nameof(children));
        if (side is null) throw new ArgumentNullException(nameof(side));
        // The key is cloned so that a caller changing its array after the call cannot change the
        // batch.
        var op = new RowsPut
        {
            Key = (byte[])key.Clone(),
            Side = side,
        };
        // The parent, the side table and every child name distinct tables: a table named
        // twice would be written twice in one batch and leave the outcome to statement order.
        var shapes = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { table, side.Table };
        // The set above has already swallowed this duplicate, so it is checked separately to give
        // its own message.
        if (string.Equals(table, side.Table, StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException($"side table '{side.Table}' is the parent table", nameof(side));
        foreach (var child in children)
        {
            // Tables are compared case-insensitively, as SQLite treats identifiers. For example,
            // "Items" and "items" clash.
            if (!shapes.Add(child.Table))
                throw new ArgumentException($"child table '{child.Table}' is the parent, the side table or another child of this op", nameof(children));
            // Every row validated, not just the first.
            for (var r = 0; r < child.Rows.Count; r++)
            {
                // The ordinal is the row's index in the list, so list order fixes stored order.
                // Row 0 gets ordinal 0.
                var cells = ChildColumns(child, key, r);
                TypedInsert.Validate(child.Table, cells.ToArray());
                op.Size += TypedInsert.Size(child.Table, cells.ToArray());
            }
            // No rows clears the child table for the key, so its delete is validated instead.
            if (child.Rows.Count == 0) TypedInsert.ValidateDelete(child.Table, child.KeyColumn);
            // Each row array is cloned shallowly. A byte[] value inside a row is still shared with
            // the caller.
            var rows = new List<KeyValuePair<string, object>[]>(child.Rows.Count);
            foreach (var row in child.Rows) rows.Add((KeyValuePair<string, object>[])row.Clone());
            op.Children.Add(child with { Rows = rows });
        }
        TypedInsert.ValidateDelete(side.Table, side.KeyColumn);
        TypedInsert.ValidateDelete(side.Table, side.BlobColumn);
        if (string.Equals(side.KeyColumn, side.BlobColumn, StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException($"side table '{side.Table}' names one column as both key and blob", nameof(side));
        // Keep and Delete carry no blob and add nothing to the size.
        if (side.Blob is not null) op.Size += side.Blob.Length;
        return op;
    }

    // A child row's own columns: the key, the row's ordinal, then its columns as the caller
    // set them. The composite key to read these rows back is (key, ordinal).
    internal static List<KeyValuePair<string, object>> ChildColumns(ChildRows child, byte[] key, int ord)
        => ChildColumns(child.Table, child.KeyColumn, child.OrdColumn, child.Rows[ord], key, ord);

    // The shared fold for put assembly: the key, the ordinal, then the row.
    internal static List<KeyValuePair<string, object>> ChildColumns(
        string table, string keyColumn, string ordColumn, KeyValuePair<string, object>[] row, byte[] key, int ord)
    {
        // With a row of 3 columns, this gives 5 cells: the key, the ordinal, then the three
        // columns.
        var cells = new List<KeyValuePair<string, object>>(row.Length + 2)
        {
            new(keyColumn, key),
            new(ordColumn, ord),
        };
        cells.AddRange(row);
        return cells;
    }
}

/// <summary>
/// The same put as <see cref="RowsPut"/> for a caller that holds its rows already packed to
/// storage words, with interned columns named by <see cref="StoredChildRows"/>. What stays
/// enforced: each child's table, key, ordinal and column set, and that every interned column
/// holds its member's text.
/// </summary>
sealed class StoredRowsPut
{
    internal byte[] Key = null!;
    internal int Size;
    internal List<StoredChildRows> Children = [];

    // Validated at the caller's boundary, so a refusal reaches the caller's own call stack.
    internal static StoredRowsPut For(string table, byte[] key, IReadOnlyList<StoredChildRows> children)
    {
        if (children is null) throw new ArgumentNullException(nameof(children));
        var op = new StoredRowsPut { Key = (byte[])key.Clone() };
        // There is no side table here, so only the parent and its children must be distinct.
        var tables = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { table };
        foreach (var child in children)
        {
            if (!tables.Add(child.Table))
                throw new ArgumentException($"child table '{child.Table}' is the parent or another child of this op", nameof(children));
            // Interned names are compared without regard to case, so "Tag" and "tag" count as the
            // same column.
            var interned = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (var member in child.Interned)
            {
                // The named table goes into statement text, so it must be a plain identifier.
                TypedInsert.ValidateDelete(member.DictionaryTable, member.IdColumn);
                if (!interned.Add(member.IdColumn))
                    throw new ArgumentException($"interned column '{member.IdColumn}' is named twice", nameof(children));
                // The key and ordinal are filled in by the fold, so an interned column may not
                // take either name.
                if (string.Equals(member.IdColumn, child.KeyColumn, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(member.IdColumn, child.OrdColumn, StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException($"interned column '{member.IdColumn}' is the key or order column", nameof(children));
            }

            var rows = new List<KeyValuePair<string, object>[]>(child.Rows.Count);
            for (var r = 0; r < child.Rows.Count; r++)
            {
                // The row is cloned before it is checked, so what gets validated is what gets
                // stored.
                var @stored = (KeyValuePair<string, object>[])child.Rows[r].Clone();
                foreach (var member in child.Interned)
                {
                    var seen = false;
                    // Every matching cell is checked. A duplicate name in the row is refused below
                    // by Validate.
                    foreach (var kv in @stored)
                        if (kv.Key == member.IdColumn)
                        {
                            seen = true;
                            if (kv.Value is not string)
                                throw new ArgumentException(
                                    $"interned column '{member.IdColumn}' needs its member's text", nameof(children));
                        }
                    if (!seen)
                        throw new ArgumentException($"a row has no interned column '{member.IdColumn}'", nameof(children));
                }
                // The ordinal is the row's index, as in RowsPut.
                var cells = RowsPut.ChildColumns(child.Table, child.KeyColumn, child.OrdColumn, @stored, key, r);
                TypedInsert.Validate(child.Table, cells.ToArray());
                op.Size += TypedInsert.Size(child.Table, cells.ToArray());
                rows.Add(@stored);
            }
            if (child.Rows.Count == 0) TypedInsert.ValidateDelete(child.Table, child.KeyColumn);
            // The interned list is copied as well, so the caller cannot add members after
            // validation.
            op.Children.Add(child with { Rows = rows, Interned = new List<InternedColumn>(child.Interned) });
        }
        return op;
    }
}
