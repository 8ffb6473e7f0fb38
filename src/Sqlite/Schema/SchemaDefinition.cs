using System.Text;

namespace Sqlite.Schema;

/// <summary>
/// Defines a database schema at a specific version.
/// This is the core data structure for schema management.
/// </summary>
public class SchemaDefinition
{
    /// <summary>
    /// Kept in declaration order; ToSql and DumpSchema emit tables in this order, so a referenced
    /// table declared first is also created first.
    /// </summary>
    private readonly List<TableDefinition> _tables = new List<TableDefinition>();
    // Names only; a retired table is not part of what this version declares.
    private readonly List<string> _retiredTables = new List<string>();
    // Names only; a table one of these owns is left alone (see TableOwnedElsewhere).
    private readonly List<string> _foreignTables = new List<string>();
    // Views and triggers recorded by name, with the table a trigger belongs to.
    private readonly List<string> _views = new List<string>();
    private readonly List<(string name, string table)> _triggers = new List<(string name, string table)>();
    /// <summary>
    /// Filled only by DefineTable after its checks pass; tables added through AddIntrospectedTable
    /// never reserve their index names here.
    /// </summary>
    private readonly Dictionary<string, string> _indexNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); // name -> owning table

    /// <summary>
    /// The setter is public, so a version number given to the constructor can still be changed
    /// later.
    /// </summary>
    public int Version { get; set; }

    public IReadOnlyList<TableDefinition> Tables => _tables;
    public IReadOnlyList<string> RetiredTables => _retiredTables;
    public IReadOnlyList<string> ForeignTables => _foreignTables;
    public IReadOnlyList<string> Views => _views;
    public IReadOnlyList<(string name, string table)> Triggers => _triggers;

    /// <summary>
    /// Any int is accepted as the version; nothing here checks its sign or its order relative to
    /// other versions.
    /// </summary>
    public SchemaDefinition(int version)
    {
        Version = version;
    }

    // Statements to run after a migration reaches this version, for changes
    // that are not DDL, such as a data fix.
    private readonly List<string> _afterSteps = new List<string>();
    public IReadOnlyList<string> AfterSteps => _afterSteps;
    /// <summary>
    /// Steps keep the order they were added in and are never deduplicated, so adding the same
    /// statement twice runs it twice.
    /// </summary>
    public SchemaDefinition AddAfterStep(string sql)
    {
        // Whitespace-only text is refused as well as null and empty, since it would run as a no-op
        // statement.
        if (String.IsNullOrWhiteSpace(sql)) throw new ArgumentException("an after-step needs a statement", nameof(sql));
        _afterSteps.Add(sql);
        return this;
    }

    // Adds a table as it is, without the builder's checks.
    internal void AddIntrospectedTable(TableDefinition table)
    {
        // Bypasses Claim and the index-name check, so a duplicate or contradictory name can get in
        // this way and is not refused.
        _tables.Add(table);
    }

    internal void AddView(string name)
    {
        _views.Add(name);
    }

    internal void AddTrigger(string name, string table)
    {
        _triggers.Add((name, table));
    }

    /// <summary>A copy of this schema extended with what of
    /// <paramref name="live"/> it cannot declare: the live schema's views,
    /// triggers and foreign table names, plus each live table that is owned
    /// elsewhere and not already in the copy.</summary>
    internal SchemaDefinition WithNonDeclarableFrom(SchemaDefinition live)
    {
        // The copy gets fresh lists but shares the same TableDefinition objects, so changing a
        // table through one schema shows in the other.
        var copy = new SchemaDefinition(Version);
        copy._tables.AddRange(_tables);
        copy._retiredTables.AddRange(_retiredTables);
        copy._foreignTables.AddRange(_foreignTables);
        copy._views.AddRange(_views);
        copy._triggers.AddRange(_triggers);
        // Views and triggers are appended without a duplicate check; a name present in both
        // schemas appears twice.
        copy._views.AddRange(live.Views);
        copy._triggers.AddRange(live.Triggers);
        foreach (var f in live.ForeignTables)
        {
            // Checked case-insensitively so that "Log" and "log" from the two sides become one
            // entry, as SQLite would treat them.
            if (!copy._foreignTables.Contains(f, StringComparer.OrdinalIgnoreCase))
                copy._foreignTables.Add(f);
        }
        foreach (var live_table in live.Tables)
        {
            // Runs after the foreign names are merged, so a table only the live schema marks as
            // foreign is still carried over.
            if (copy.IsOwnedElsewhere(live_table.Name) && !copy._tables.Any(t => String.Equals(t.Name, live_table.Name, StringComparison.OrdinalIgnoreCase)))
                copy._tables.Add(live_table);
        }
        return copy;
    }

    /// <summary>
    /// Define a new table in this schema version.
    /// </summary>
    /// <param name="name">Table name</param>
    /// <param name="configure">Optional configuration action for the table</param>
    /// <returns>The new table definition</returns>
    public TableDefinition DefineTable(string name, Action<TableDefinition>? configure = null)
    {
        if (Tables.Any(t => String.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase)))
        {
            throw new InvalidOperationException(
                $"Sqlite.Schema: schema version {Version} already defines a table named '{name}' " +
                $"(SQLite compares table names case-insensitively). A table's shape belongs in one place " +
                $"-- a second declaration of the same name, woven or hand-written, is the drift this refuses to allow.");
        }

        // Runs after the duplicate check above, so a second definition gets that clearer message
        // instead of Claim's.
        Claim(name, "defined by this version");

        var table = new TableDefinition(name);
        // The callback may add columns and indexes; the index names it declares are checked only
        // once it returns.
        configure?.Invoke(table);
        // Index names are checked before _tables changes, so a throw leaves no trace.
        var reserved_here = RefuseADuplicateIndexName(table);
        _tables.Add(table);
        // Committed only after _tables.Add succeeds, so a refused table reserves no names for
        // later tables.
        foreach (var pair in reserved_here) _indexNames.Add(pair.Key, pair.Value);

        return table;
    }

    /// <summary>Index names are one namespace for the whole database, not
    /// per table, and SQLite compares them case-insensitively. A second index
    /// under a name another table holds would fail only when its CREATE INDEX
    /// runs, so it is caught here instead.</summary>
    private Dictionary<string, string> RefuseADuplicateIndexName(TableDefinition table)
    {
        // Checked against the version's whole set before any of it is
        // reserved, so a second duplicate inside one table cannot slip past
        // the first one's reservation. Returns what it reserved; the caller
        // commits it.
        var reserved_here = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var index in table.Indices)
        {
            // Checking reserved_here too catches two indexes of the same name on this one table,
            // e.g. "ix_a" and "IX_A".
            if (_indexNames.TryGetValue(index.Name, out var owner) || reserved_here.TryGetValue(index.Name, out owner))
            {
                // When the earlier holder is this same table, the message says so instead of
                // naming the table against itself.
                var version_birth = String.Equals(owner, table.Name, StringComparison.OrdinalIgnoreCase)
                    ? "that table already declares another index of the same name"
                    : $"table '{owner}' already declares one of that name";
                throw new InvalidOperationException(
                    $"Sqlite.Schema: schema version {Version} declares index '{index.Name}' on table " +
                    $"'{table.Name}', and {version_birth}. Index names are global to the database and " +
                    $"SQLite compares them case-insensitively, so the second CREATE INDEX would fail with " +
                    $"\"index already exists\". Rename one of them.");
            }
            reserved_here.Add(index.Name, table.Name);
        }
        return reserved_here;
    }

    /// <summary>
    /// Mark a table as retired for this schema version.
    /// Retired tables will be dropped if they exist in the database.
    /// </summary>
    /// <param name="name">Table name to retire</param>
    /// <returns>This schema (for method chaining)</returns>
    public SchemaDefinition RetireTable(string name)
    {
        // A name already retired may be retired again; Claim allows the same answer and the list
        // then holds it twice.
        Claim(name, "retired");
        _retiredTables.Add(name);
        return this;
    }

    /// <summary>
    /// Mark a table as owned by another component, for this schema version.
    /// It exists in the database, so without this the migration diff would
    /// call it an orphan and drop it. Nothing is dropped, and nothing is built.
    /// </summary>
    /// <param name="name">Table name to leave to its owner</param>
    /// <returns>This schema (for method chaining)</returns>
    public SchemaDefinition TableOwnedElsewhere(string name)
    {
        Claim(name, "owned by another component");
        _foreignTables.Add(name);
        return this;
    }

    /// <summary>Each name gets exactly one answer per version: defined,
    /// retired, or owned by another component. A name already holding one
    /// answer cannot hold another.</summary>
    private void Claim(string name, string asWhat)
    {
        var already = Tables.Any(t => String.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase))
            ? "defined by this version"
            : IsRetired(name) ? "retired"
            : IsOwnedElsewhere(name) ? "owned by another component"
            : null;
        // Repeating the same answer is allowed; only a different answer for the same name throws.
        if (already is null || already == asWhat) return;

        throw new InvalidOperationException(
            $"Sqlite.Schema: schema version {Version} already says table '{name}' is {already}, " +
            $"and now says it is {asWhat}. One table, one answer -- the migration diff reads these " +
            $"to decide whether to drop it, so a contradiction here is a coin toss about data.");
    }

    /// <summary>
    /// Check if a table is marked as retired in this schema version.
    /// </summary>
    /// <param name="name">Table name to check</param>
    /// <returns>True if table is retired, false otherwise</returns>
    public bool IsRetired(string name)
    {
        return RetiredTables.Any(t => String.Equals(t, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Check if a table is marked as owned by another component in this
    /// schema version.
    /// </summary>
    /// <param name="name">Table name to check</param>
    /// <returns>True if another component owns the table, false otherwise</returns>
    public bool IsOwnedElsewhere(string name)
    {
        return ForeignTables.Any(t => String.Equals(t, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Generate all SQL for creating tables defined in this schema.
    /// </summary>
    public List<string> ToSql()
    {
        var sql = new List<string>();
        // All CREATE TABLE statements come before any CREATE INDEX, so every index finds its table
        // already created.
        foreach (var table in Tables)
        {
            sql.Add(table.ToCreateTableSql());
        }
        foreach (var table in Tables)
        {
            sql.AddRange(table.ToCreateIndexSql());
        }
        return sql;
    }

    /// <summary>
    /// Generate a human-readable dump of this schema.
    /// </summary>
    public string DumpSchema()
    {
        var sb = new StringBuilder();
        sb.AppendLine($"-- Schema Version {Version}");
        // The timestamp makes two dumps of the same schema differ in text, so they cannot be
        // compared byte for byte.
        sb.AppendLine($"-- Generated at {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC");
        sb.AppendLine();

        foreach (var table in Tables)
        {
            sb.AppendLine($"-- Table: {table.Name}");
            sb.AppendLine(table.ToCreateTableSql());
            // The terminator is on its own line because ToCreateTableSql returns the statement
            // without a semicolon.
            sb.AppendLine(";");
            sb.AppendLine();
        }

        if (Tables.Any(t => t.Indices.Count > 0))
        {
            sb.AppendLine("-- Indices");
            sb.AppendLine();

            foreach (var table in Tables)
            {
                foreach (var index in table.Indices)
                {
                    sb.AppendLine($"-- Index: {index.Name} on {table.Name}");
                    sb.AppendLine(index.ToSql());
                    sb.AppendLine(";");
                    sb.AppendLine();
                }
            }
        }

        return sb.ToString();
    }
}
