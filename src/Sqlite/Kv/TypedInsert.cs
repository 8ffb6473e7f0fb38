using System.Text;

namespace Sqlite.Kv;

/// <summary>
/// Insert, upsert and delete statements built from caller-named columns. Table and column
/// names are interpolated into the statement text, so each is checked as a plain SQL
/// identifier first; values are bound as parameters.
/// </summary>
static class TypedInsert
{
    // Table and key is all a delete names.
    internal static void ValidateDelete(string table, string keyColumn)
    {
        _CheckIdentifier(table, "table");
        _CheckIdentifier(keyColumn, "column");
    }

    // A keyed put's key bytes, read from its key column once the row is validated.
    internal static byte[] ValidatePut(string table, string keyColumn, KeyValuePair<string, object>[] columns)
    {
        Validate(table, columns);
        _CheckIdentifier(keyColumn, "column");
        foreach (var kv in columns)
            if (kv.Key == keyColumn)
                return (byte[])(kv.Value is byte[] b ? b : throw new ArgumentException($"key column '{keyColumn}' must hold a byte[] key", nameof(columns)));
        throw new ArgumentException($"key column '{keyColumn}' is not in the row", nameof(keyColumn));
    }

    // An identifier is interpolated into the statement text, so only plain names are
    // accepted: a letter or underscore first, then letters, digits and underscores.
    internal static void Validate(string table, KeyValuePair<string, object>[] columns)
    {
        _CheckIdentifier(table, "table");
        if (columns == null || columns.Length == 0)
            throw new ArgumentException("a typed insert needs at least one column", nameof(columns));
        foreach (var kv in columns)
            _CheckIdentifier(kv.Key, "column");
        // A column named twice in one row, in any casing, is refused.
        for (var a = 0; a < columns.Length; a++)
            for (var b = a + 1; b < columns.Length; b++)
                if (string.Equals(columns[a].Key, columns[b].Key, StringComparison.OrdinalIgnoreCase))
                    throw new ArgumentException(
                        $"column '{columns[a].Key}' appears twice in one row", nameof(columns));
    }

    static void _CheckIdentifier(string name, string what)
    {
        // A null or empty name is refused here, before name[0] is read.
        if (string.IsNullOrEmpty(name)) throw new ArgumentException(what + " must be non-empty", what);
        // char.IsLetter accepts any Unicode letter, not only ASCII.
        if (!char.IsLetter(name[0]) && name[0] != '_')
            throw new ArgumentException($"{what} '{name}' must start with a letter or underscore", what);
        foreach (var c in name)
            if (!char.IsLetterOrDigit(c) && c != '_')
                throw new ArgumentException($"{what} '{name}' is not a plain SQL identifier", what);
    }

    // Joinable only when both put the same table in the same column order: only then are
    // their statement texts identical, so the run can share one prepared statement.
    internal static bool SameShape(string table, string[]? columns, WriteBatch.Op op)
    {
        // Names are compared with case intact here. "Id" and "id" give different statement texts
        // and do not share a statement.
        if (columns is null || table != op.Table || columns.Length != op.Columns.Count) return false;
        for (var i = 0; i < columns.Length; i++)
            if (columns[i] != op.Columns[i].Key) return false;
        return true;
    }

    internal static string SqlDelete(string table, string keyColumn)
        => $"DELETE FROM \"{table}\" WHERE \"{keyColumn}\" = @pk";

    // INSERT ... ON CONFLICT(key) DO UPDATE: one statement. `excluded` carries the new row's
    // columns, so the rewrite is exact rather than a delete-then-insert. A key-only row has
    // nothing to update and says so.
    internal static string SqlUpsert(string table, string keyColumn, List<KeyValuePair<string, object>> columns)
    {
        // The upsert is the plain insert with a conflict clause appended, so its parameters keep
        // their @p0.. order.
        var sb = new StringBuilder(Sql(table, columns));
        sb.Append(" ON CONFLICT(\"").Append(keyColumn).Append("\") DO ");
        var any = false;
        foreach (var kv in columns)
        {
            // The key column is never rewritten on conflict. It is what matched.
            if (kv.Key == keyColumn) continue;
            sb.Append(any ? ", " : "UPDATE SET ");
            sb.Append('"').Append(kv.Key).Append("\"=excluded.\"").Append(kv.Key).Append('"');
            any = true;
        }
        // A row holding only the key makes the statement "ON CONFLICT(...) DO NOTHING".
        if (!any) sb.Append("NOTHING");
        return sb.ToString();
    }

    internal static string Sql(string table, List<KeyValuePair<string, object>> columns)
    {
        var sb = new StringBuilder("INSERT INTO \"").Append(table).Append("\"(");
        for (var i = 0; i < columns.Count; i++)
        {
            if (i > 0) sb.Append(',');
            sb.Append('"').Append(columns[i].Key).Append('"');
        }
        sb.Append(") VALUES(");
        for (var i = 0; i < columns.Count; i++)
        {
            if (i > 0) sb.Append(',');
            // Parameters are numbered by position. Three columns give VALUES(@p0,@p1,@p2).
            sb.Append("@p").Append(i);
        }
        return sb.Append(')').ToString();
    }

    // A rough byte size of a row for the batch's size accounting: names and blobs by length.
    internal static int Size(string table, KeyValuePair<string, object>[] columns)
    {
        // For table "t" with a 16-byte blob in column "id" and an integer in "n": 1 + 2 + 16 + 1 +
        // 8 = 28.
        var size = table.Length;
        foreach (var kv in columns)
        {
            size += kv.Key.Length;
            // Any other non-null value counts 8, a string included.
            size += kv.Value is byte[] b ? b.Length : kv.Value is null ? 0 : 8;
        }
        return size;
    }
}
