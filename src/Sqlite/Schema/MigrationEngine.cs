using Microsoft.Data.Sqlite;

namespace Sqlite.Schema;

/// <summary>
/// Executes migrations to evolve a SQLite database schema over time.
/// </summary>
public class MigrationEngine
{
    /// <summary>
    /// Special version number representing the latest available version.
    /// Use this as the targetVersion parameter in MigrateTo() to migrate to the highest registered version.
    /// </summary>
    public const int Latest = -1;
    
    string _connectionString;

    /// <summary>
    /// The same connection string with foreign key enforcement disabled. Migrations run on
    /// this one, because SQLite ignores a foreign_keys change made inside a transaction and
    /// recreating a table cannot otherwise be performed.
    /// </summary>
    string _migrationConnectionString;
    List<Migration> _migrations;

    public MigrationEngine(string connectionString)
    {
        _connectionString = connectionString;
        // Built once in the constructor, so every migration connection shares the caller's other
        // settings.
        _migrationConnectionString = WithForeignKeysDisabled(connectionString);
        _migrations = [];
    }

    /// <summary>
    /// Takes the caller's own connection string and returns it with foreign_keys=OFF, even
    /// when the caller wrote foreign_keys=ON into it.
    /// </summary>
    static string WithForeignKeysDisabled(string connectionString) =>
        new SqliteConnectionStringBuilder(connectionString) { ForeignKeys = false }.ToString();
    
    /// <summary>
    /// Registers a migration step that will be applied when migrating to a newer version.
    /// </summary>
    /// <param name="migration">The migration to register. Must migrate from the current latest version to a higher version.</param>
    public void RegisterMigration(Migration migration)
    {
        // No order or validity is enforced at registration. ValidateMigrations checks the whole
        // set each time MigrateTo or DumpMigration runs.
        _migrations.Add(migration);
    }
    
    /// <summary>
    /// Gets the current schema version of the database.
    /// </summary>
    /// <returns>The current schema version number, or 0 if no migrations have been applied.</returns>
    public int GetCurrentVersion()
    {
        using var conn = new SqliteConnection(_connectionString);
        conn.Open();
        
        // Reading the version creates the version table as a side effect, so even this query
        // writes to a new database.
        EnsureVersionTable(conn);
        
        return ReadVersion(conn);
    }
    
    /// <summary>
    /// Gets the current schema definition as it exists in the database.
    /// </summary>
    public SchemaDefinition GetCurrentSchema()
    {
        using var conn = new SqliteConnection(_connectionString);
        conn.Open();
        return GetCurrentSchema(conn);
    }

    /// <summary>
    /// The schema currently in the database. Tables that the migrations list as foreign
    /// have only their indices read.
    /// </summary>
    SchemaDefinition GetCurrentSchema(SqliteConnection connection)
    {
        var version = ReadVersion(connection);

        var schema = new SchemaDefinition(version);
        // The foreign tables come from the migration with the highest FromVersion at or below the
        // database's version. When no migration qualifies, the foreign tables of every migration
        // are unioned instead. Their column shape is never read, so it is never compared against a
        // declaration.
        var foreignTables = _migrations
            .Where(m => m.FromVersion <= version)
            .OrderByDescending(m => m.FromVersion)
            .FirstOrDefault()?.TargetSchema.ForeignTables
            ?? _migrations.SelectMany(m => m.TargetSchema.ForeignTables);
        // Case-insensitive, because SQLite matches table names without regard to case, and the
        // names here come from two sources that may spell them differently.
        var nonRowIdTables = new HashSet<string>(foreignTables, StringComparer.OrdinalIgnoreCase);
        
        using var command = connection.CreateCommand();
        
        // Get all tables
        command.CommandText = @"
                    SELECT name, sql FROM sqlite_master
                    WHERE type='table'
                    AND name NOT LIKE 'sqlite_%'
                    AND name != '_schema_version'
                    ORDER BY name";
        
        // Materialise first: the reader holds the connection, and IntrospectTable
        // opens further commands while this one would still be walked.
        var tables = new List<(string Name, string Sql)>();
        using (var tableReader = command.ExecuteReader())
        {
            while (tableReader.Read())
            {
                // sqlite_master returns NULL for the sql of internal tables such as sqlite_sequence
                tables.Add((tableReader.GetString(0), tableReader.IsDBNull(1) ? "" : tableReader.GetString(1)));
            }
        }

        foreach (var (tableName, ddl) in tables)
        {
            // A table in the foreign set gets an empty column list. Only its indices are recorded.
            var table = IntrospectTable(connection, tableName, shapeIsOurs: !nonRowIdTables.Contains(tableName));

            // A table can be WITHOUT ROWID; the flag is in the stored DDL only, and an
            // introspected table could otherwise never state it.
            if (TableDefinition.DdlDeclaresWithoutRowId(ddl))
            {
                table.NoRowId();
            }

            schema.AddIntrospectedTable(table);
        }

        ReadNonTableObjects(connection, schema);

        return schema;
    }
    
    /// <summary>
    /// Views and triggers as sqlite_master lists them, recorded by name (and a trigger's table).
    /// </summary>
    static void ReadNonTableObjects(SqliteConnection connection, SchemaDefinition schema)
    {
        using var command = connection.CreateCommand();
        command.CommandText = "SELECT type, name, tbl_name FROM sqlite_master WHERE type IN ('view','trigger') AND name NOT LIKE 'sqlite_%' ORDER BY name";
        using var reader = command.ExecuteReader();
        while (reader.Read())
        {
            var kind = reader.GetString(0);
            var name = reader.GetString(1);

            if (kind == "view")
            {
                schema.AddView(name);
            }
            else
            {
                // tbl_name is the table a trigger is attached to. It is not read for views.
                schema.AddTrigger(name, reader.GetString(2));
            }
        }
    }
    
    /// <summary>
    /// Resolves the requested target version.
    /// </summary>
    /// <param name="targetVersion">Target version to migrate to, or Latest (-1) to migrate to the highest registered version.</param>
    /// <remarks>
    /// Pass MigrationEngine.Latest (or -1) to migrate to the highest registered migration version.
    /// If no migrations are registered, Latest resolves to version 0.
    /// </remarks>
    int ResolveTarget(int targetVersion)
    {
        // -1 refers to the latest registered version (Latest)
        if (targetVersion == Latest)
        {
            if (!_migrations.Any())
            {
                return 0;
            }
            // The result is the highest ToVersion among registered migrations, whether or not they
            // form a chain. ValidateMigrations runs before this in both public entry points.
            return _migrations.Max(m => m.ToVersion);
        }
        return targetVersion;
    }
    
    /// <summary>
    /// Reads the highest version recorded in the _schema_version table, or 0 when there is none.
    /// </summary>
    static int ReadVersion(SqliteConnection connection)
    {
        // A brand-new database has no _schema_version table; treat it as version 0.
        using (var checkCommand = connection.CreateCommand())
        {
            checkCommand.CommandText = "SELECT 1 FROM sqlite_master WHERE type='table' AND name='_schema_version'";
            // A missing row gives null from ExecuteScalar. A table that exists but is empty is
            // handled at the second query.
            if (checkCommand.ExecuteScalar() == null)
            {
                return 0;
            }
        }

        using var command = connection.CreateCommand();
        // The highest recorded version counts as current. Each applied migration inserts a new row
        // rather than updating one.
        command.CommandText = "SELECT version FROM _schema_version ORDER BY version DESC LIMIT 1";
        var result = command.ExecuteScalar();
        return result != null ? Convert.ToInt32(result) : 0;
    }
    
    /// <summary>
    /// Reads a table's foreign keys through PRAGMA foreign_key_list and attaches each to
    /// its column. Without this an introspected constraint is invisible to the comparison
    /// against the declared schema.
    /// </summary>
    static void ReadForeignKeys(SqliteConnection connection, TableDefinition table)
    {
        var rows = new List<(int Id, int Seq, string Table, string From, string? To, string OnUpdate, string OnDelete)>();

        using (var command = connection.CreateCommand())
        {
            command.CommandText = "PRAGMA foreign_key_list(" + Sql.Quote(table.Name) + ")";
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                // table, from, and the action strings are NOT NULL columns in the pragma;
                // only the target column can be null, and only on the legacy implicit form.
                rows.Add((
                    reader.GetInt32(0), reader.GetInt32(1), reader.GetString(2), reader.GetString(3),
                    reader.IsDBNull(4) ? null : reader.GetString(4), reader.GetString(5), reader.GetString(6)));
            }
        }

        foreach (var group in rows.GroupBy(r => r.Id))
        {
            // One constraint can cover several columns; this model records one target for
            // one column, so such a constraint is refused rather than partly recorded.
            var columns = group.OrderBy(r => r.Seq).ToList();
            // For example, FOREIGN KEY(a,b) REFERENCES p(x,y) gives two rows with the same id, seq
            // 0 and 1. It is rejected here.
            if (columns.Count > 1)
            {
                throw new InvalidOperationException(
                    $"Sqlite.Schema: table '{table.Name}' has a foreign key over {columns.Count} columns " +
                    $"({string.Join(", ", columns.Select(p => p.From))}), which this " + "schema model cannot " +
                    "describe -- a column's References() names one column. The migration diff would compare it " +
                    "against a single-column declaration and plan a recreation on every migration.");
            }

            var row = columns[0];

            var column = table.Columns.FirstOrDefault(c => string.Equals(c.Name, row.From, StringComparison.OrdinalIgnoreCase));

            // The pragma is reporting the same database we just read table_info from; a
            // missing column means something else wrote in between.
            if (column is null)
            {
                throw new InvalidOperationException(
                    $"Sqlite.Schema: table '{table.Name}' has a foreign key on column '{row.From}', " +
                    "which PRAGMA table_info did not report. The database's schema changed while it was being read.");
            }

            // A NULL `to` means the legacy form naming no target column: the constraint
            // references the parent's PRIMARY KEY implicitly. This library always emits an
            // explicit target, so such a constraint is refused rather than reproduced.
            var target = row.To ?? throw new InvalidOperationException(
                $"Sqlite.Schema: table '{table.Name}' column '{row.From}' has a foreign key that " +
                $"names no target column, so it references '{row.Table}''s primary key " +
                "implicitly. This library always emits an explicit target column, so this " +
                "constraint was written by something else.");

            column.References(row.Table, target,
                ParseForeignKeyAction(table.Name, row.From, "ON DELETE", row.OnDelete),
                ParseForeignKeyAction(table.Name, row.From, "ON UPDATE", row.OnUpdate));
        }
    }
    
    /// <summary>
    /// Maps a foreign key action as PRAGMA foreign_key_list reports it.
    ///
    /// CASCADE is deliberately excluded: it removes rows the mutator never saw, and change
    /// detection depends on seeing them.
    /// </summary>
    static ForeignKeyAction ParseForeignKeyAction(string tableName, string columnName, string clause, string action) =>
        action switch
        {
            "NO ACTION" => ForeignKeyAction.NoAction,
            "RESTRICT" => ForeignKeyAction.Restrict,
            "SET NULL" => ForeignKeyAction.SetNull,
            "SET DEFAULT" => ForeignKeyAction.SetDefault,
            _ => throw new InvalidOperationException(
                $"Sqlite.Schema: table '{tableName}' column '{columnName}' has {clause} {action}, " +
                "which this schema model does not describe. CASCADE is excluded on purpose: it removes " +
                "rows the mutator never saw, and change detection depends on seeing them. Declare the " +
                "deletes explicitly instead."),
        };
    
    /// <summary>
    /// Introspects a table's structure from the database.
    /// </summary>
    /// <param name="connection">Database connection</param>
    /// <param name="tableName">Name of table to introspect</param>
    /// <param name="shapeIsOurs">
    /// Whether the table's columns, primary key and foreign keys are read. False for a table
    /// the migrations list as foreign; its indices are read either way.
    /// </param>
    TableDefinition IntrospectTable(SqliteConnection connection, string tableName, bool shapeIsOurs = true)
    {
        var table = new TableDefinition(tableName);
        
        if (shapeIsOurs)
        {
            ReadColumnsAndPrimaryKey(connection, tableName, table);
            ReadForeignKeys(connection, table);
        }
        
        ReadIndices(connection, tableName, table);
        
        return table;
    }
    
    /// <summary>
    /// Columns from table_info, with the primary key assembled in key order from the
    /// pragma's pk positions.
    /// </summary>
    void ReadColumnsAndPrimaryKey(SqliteConnection connection, string tableName, TableDefinition table)
    {
        using var command = connection.CreateCommand();
        command.CommandText = "PRAGMA table_info(" + Sql.Quote(tableName) + ")";
        using var reader = command.ExecuteReader();
        var keyOrdinals = new List<(int Position, string Name)>();
        while (reader.Read())
        {
            var name = reader.GetString(1);
            var sqlType = reader.GetString(2);
            var notNull = reader.GetInt32(3) == 1;
            var defaultValue = reader.IsDBNull(4) ? null : reader.GetValue(4);
            var pk = reader.GetInt32(5);

            var column = table.AddColumn(name, SqlTypeToColumnType(sqlType));
            if (!notNull)
            {
                column.Nullable();
            }
            if (defaultValue != null)
            {
                column.Default(defaultValue);
            }
            // pk is 0 for a non-key column, and otherwise the 1-based position within the primary
            // key.
            if (pk > 0)
            {
                keyOrdinals.Add((pk, name));
            }
        }

        // The pk positions give the key's column order, composite keys included.
        if (keyOrdinals.Count > 0)
        {
            // For example, PRIMARY KEY(b, a) reports b with pk=1 and a with pk=2, which gives the
            // order [b, a] whatever the order of the column declarations.
            var key = keyOrdinals.OrderBy(k => k.Position).Select(k => k.Name).ToArray();
            table.SetPrimaryKey(HasAutoIncrement(connection, tableName, table, key), key);
        }
    }
    
    /// <summary>
    /// Indices from index_list/index_info, including a partial index's WHERE predicate.
    /// Indices SQLite creates for PRIMARY KEY and UNIQUE constraints are skipped.
    /// </summary>
    void ReadIndices(SqliteConnection connection, string tableName, TableDefinition table)
    {
        using var indexCommand = connection.CreateCommand();
        indexCommand.CommandText = "PRAGMA index_list(" + Sql.Quote(tableName) + ")";
        using var indexReader = indexCommand.ExecuteReader();
        while (indexReader.Read())
        {
            var indexName = indexReader.GetString(1);
            var unique = indexReader.GetInt32(2) == 1;
            var origin = indexReader.GetString(3);
            var partial = indexReader.GetInt32(4) == 1; // partial-index flag
            
            // Skip primary key and unique constraint indices
            if (origin == "pk" || origin == "u")
            {
                continue;
            }
            
            var index = table.AddIndex(indexName);
            if (unique)
            {
                index.Unique();
            }

            if (partial)
            {
                index.WhereClause = ReadIndexPredicate(connection, indexName);
            }

            using var columnCommand = connection.CreateCommand();
            columnCommand.CommandText = "PRAGMA index_info(" + Sql.Quote(indexName) + ")";
            using var columnReader = columnCommand.ExecuteReader();
            var columns = new List<string>();
            while (columnReader.Read())
            {
                // Column 2 of index_info is the column name. It is NULL for an expression column
                // or rowid entry, which has no name to record and is skipped.
                if (columnReader.IsDBNull(2))
                {
                    continue;
                }
                columns.Add(columnReader.GetString(2)); // Column name
            }
            index.OnColumns(columns.ToArray());
        }
    }
    
    /// <summary>
    /// Whether the table declares AUTOINCREMENT. The keyword lives only in the table's own
    /// DDL text -- PRAGMA does not report it.
    /// </summary>
    static bool HasAutoIncrement(SqliteConnection connection, string tableName, TableDefinition table, string[] keyColumns)
    {
        // AUTOINCREMENT is only allowed on a single INTEGER PRIMARY KEY column.
        if (keyColumns.Length != 1)
        {
            // A composite key can never be AUTOINCREMENT, so the DDL is not read at all.
            return false;
        }

        var column = table.Columns.FirstOrDefault(c => string.Equals(c.Name, keyColumns[0], StringComparison.OrdinalIgnoreCase));
        if (column is null || column.Type != ColumnType.Integer)
        {
            return false;
        }

        string? ddl;
        using (var sqlCommand = connection.CreateCommand())
        {
            sqlCommand.CommandText = "SELECT sql FROM sqlite_master WHERE type='table' AND name=$name";
            sqlCommand.Parameters.AddWithValue("$name", tableName);
            ddl = sqlCommand.ExecuteScalar() as string;
        }

        if (string.IsNullOrEmpty(ddl))
        {
            return false;
        }

        // A quoted identifier that merely spells the keyword is not the keyword.
        return System.Text.RegularExpressions.Regex.IsMatch(
            ddl,
            @"(?<![""'`\[])\bAUTOINCREMENT\b",
            System.Text.RegularExpressions.RegexOptions.IgnoreCase);
    }

    /// <summary>
    /// The WHERE predicate of a partial index, read from the index's own DDL text. PRAGMA
    /// index_list flags a partial index but does not report the predicate.
    /// </summary>
    static string? ReadIndexPredicate(SqliteConnection connection, string indexName)
    {
        string? ddl;
        using (var command = connection.CreateCommand())
        {
            command.CommandText = "SELECT sql FROM sqlite_master WHERE type='index' AND name=$name";
            command.Parameters.AddWithValue("$name", indexName);
            ddl = command.ExecuteScalar() as string;
        }

        if (string.IsNullOrEmpty(ddl))
        {
            return null;
        }

        // The predicate follows the last WHERE in the index's DDL.
        var whereIndex = ddl.LastIndexOf(" WHERE ", StringComparison.OrdinalIgnoreCase);

        return whereIndex < 0 ? null : ddl[(whereIndex + " WHERE ".Length)..].Trim();
    }
    
    /// <summary>
    /// Maps SQLite type declarations to ColumnType
    /// </summary>
    ColumnType SqlTypeToColumnType(string sqlType)
    {
        sqlType = sqlType.ToUpperInvariant();
        
        // INT is tested first, as in SQLite's own affinity rules, so a type such as "FLOATING
        // POINT" (which contains "INT") maps to Integer.
        if (sqlType.Contains("INT"))
        {
            return ColumnType.Integer;
        }
        
        if (sqlType.Contains("REAL") || sqlType.Contains("FLOA") || sqlType.Contains("DOUB"))
        {
            return ColumnType.Real;
        }
        
        if (sqlType.Contains("BLOB"))
        {
            return ColumnType.Blob;
        }
        
        // Default to TEXT for TEXT, VARCHAR, CHAR, etc.
        return ColumnType.Text;
    }
    
    /// <summary>
    /// Migrates the database to the specified version
    /// </summary>
    /// <param name="targetVersion">Target version to migrate to, or Latest (-1) to migrate to the highest registered version</param>
    public void MigrateTo(int targetVersion = Latest)
    {
        // Validate that we have a complete migration path
        ValidateMigrations();
        
        var currentVersion = GetCurrentVersion();
        var actualTarget = ResolveTarget(targetVersion);
        
        // This check comes before RefuseAnUnplannableRequest, so a database already at the target
        // returns silently even when nothing is registered. That includes Latest resolving to 0 on
        // a fresh database.
        if (currentVersion == actualTarget)
        {
            // No migration needed
            return;
        }

        RefuseAnUnplannableRequest(currentVersion, actualTarget);

        // Find and execute migrations in order
        var migrationsToRun = SelectMigrationPath(currentVersion, actualTarget);

        foreach (var migration in migrationsToRun)
        {
            ExecuteMigration(migration);
        }
    }

    /// <summary>
    /// A request the engine can only refuse should be refused by name, before any path is
    /// consulted -- so the message always means what it says.
    /// </summary>
    void RefuseAnUnplannableRequest(int currentVersion, int actualTarget)
    {
        // With no migrations, Latest resolves to 0. Any database above version 0 reaches this
        // point and is refused here, rather than with a path error.
        if (_migrations.Count == 0)
        {
            throw new InvalidOperationException(
                $"This engine has no registered migrations, and the database is at version {currentVersion}. " +
                $"Call RegisterMigration for each step before migrating; " + "AutoMigrate on an empty registry " +
                "cannot tell an unmigrated database from a database it has never been told about.");
        }

        // A target below the current version is refused by name before path selection, which would
        // otherwise report it as a missing path.
        if (currentVersion > actualTarget)
        {
            throw new InvalidOperationException($"Cannot migrate backwards from version {currentVersion} to {actualTarget}. " + "Rollback is not supported.");
        }
    }

    /// <summary>
    /// Migrates the database to the highest registered version.
    /// </summary>
    public void AutoMigrate() => MigrateTo(Latest);
    
    /// <summary>
    /// Dumps the migration SQL that would be executed to migrate to the specified version, mirroring MigrateTo semantics.
    /// </summary>
    /// <param name="targetVersion">Target version to migrate to, or Latest (-1) to use the highest registered version.</param>
    /// <returns>The SQL script as a string.</returns>
    public string DumpMigration(int targetVersion = Latest)
    {
        // Validate the set we're going to migrate
        ValidateMigrations();

        var currentVersion = GetCurrentVersion();
        var actualTarget = ResolveTarget(targetVersion);

        var sb = new System.Text.StringBuilder();
        sb.AppendLine($"-- Migration from version {currentVersion} to {actualTarget}");
        // The timestamp makes two dumps of the same plan differ textually.
        sb.AppendLine($"-- Generated at {DateTime.UtcNow:yyyy-MM-dd HH:mm:ss} UTC");
        sb.AppendLine();

        // This mirrors MigrateTo: the same-version case returns before any refusal, so the dump
        // never throws there where MigrateTo would not.
        if (currentVersion == actualTarget)
        {
            sb.AppendLine("-- Already at target version, no migration needed");
            return sb.ToString();
        }

        RefuseAnUnplannableRequest(currentVersion, actualTarget);
        
        var migrationsToRun = SelectMigrationPath(currentVersion, actualTarget);

        // ExecuteMigration creates the version table on the connection it executes
        // against; a dump that does not do the same is not the script that gets run.
        sb.AppendLine("-- The engine creates this on the execution path; the script must too.");
        sb.AppendLine("CREATE TABLE IF NOT EXISTS _schema_version (");
        sb.AppendLine("    version INTEGER PRIMARY KEY,");
        sb.AppendLine("    applied_at INTEGER NOT NULL");
        sb.AppendLine(");");
        sb.AppendLine();

        // The pragma only takes effect OUTSIDE a transaction, so it has to come before the
        // BEGIN below.
        sb.AppendLine("-- Foreign keys must be OFF for a table recreation: SQLite's procedure drops");
        sb.AppendLine("-- the original table while children still reference it. This pragma is IGNORED");
        sb.AppendLine("-- inside a transaction, so it has to come before BEGIN.");
        sb.AppendLine("PRAGMA foreign_keys=OFF;");
        sb.AppendLine();
        
        // The schema each migration's steps are generated against: starts as the database's
        // observed schema and is carried forward to each migration's target.
        var current = GetCurrentSchema();

        foreach (var migration in migrationsToRun)
        {
            sb.AppendLine($"-- Migration: {migration.FromVersion} -> {migration.ToVersion}");
            sb.AppendLine("BEGIN TRANSACTION;");
            sb.AppendLine();

            var steps = migration.GenerateSteps(current);
            // The next migration must be planned against this one's target, since the database is
            // not touched while dumping. WithNonDeclarableFrom carries forward from the previous
            // schema what a declaration cannot state. Planning every step against the starting
            // schema would repeat or miss steps.
            current = migration.TargetSchema.WithNonDeclarableFrom(current);

            foreach (var step in steps)
            {
                sb.AppendLine($"-- {step.Description}");
                sb.AppendLine(step.Sql);
                sb.AppendLine(";");
                sb.AppendLine();
            }

            if (migration.CustomSqlStatements.Count > 0)
            {
                sb.AppendLine("-- Custom SQL");
                foreach (var sql in migration.CustomSqlStatements)
                {
                    sb.AppendLine(sql);
                    sb.AppendLine(";");
                    sb.AppendLine();
                }
            }

            sb.AppendLine($"-- Update schema version to {migration.ToVersion}");
            // The applied_at value is fixed when the script is generated, not when it is run.
            sb.AppendLine($"INSERT INTO _schema_version (version, applied_at) VALUES ({migration.ToVersion}, {DateTimeOffset.UtcNow.ToUnixTimeSeconds()});");
            sb.AppendLine($"PRAGMA user_version = {migration.ToVersion};");
            sb.AppendLine();

            // Foreign keys are OFF while this script runs (see above); foreign_key_check
            // reports violations before the transaction commits.
            sb.AppendLine("-- Foreign keys were disabled above, so this is what enforces them. The");
            sb.AppendLine("-- engine ABORTS the migration on any row this returns. A script cannot,");
            sb.AppendLine("-- so read the output before letting the COMMIT below stand.");
            // The check runs after the version insert, so it also covers rows written by custom
            // SQL.
            sb.AppendLine("PRAGMA foreign_key_check;");
            sb.AppendLine();

            sb.AppendLine("COMMIT;");
            sb.AppendLine();
        }
        
        return sb.ToString();
    }
    
    /// <summary>
    /// Executes a single migration step
    /// </summary>
    void ExecuteMigration(Migration migration)
    {
        // Foreign keys are off: the table recreation below has to put children aside, and
        // SQLite ignores a foreign_keys change made inside a transaction. The integrity check
        // later in this method is what enforces the constraints.
        using var connection = new SqliteConnection(_migrationConnectionString);
        connection.Open();

        EnsureVersionTable(connection);
        
        // The version table is created before the transaction begins, so that statement runs
        // outside it.
        using var transaction = connection.BeginTransaction();
        
        // Steps are generated against the schema this connection observes.
        var current = GetCurrentSchema(connection);
        var steps = migration.GenerateSteps(current);
        
        // Execute each step
        foreach (var step in steps)
        {
            using var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = step.Sql;
            cmd.ExecuteNonQuery();
        }
        
        // Execute custom SQL
        foreach (var sql in migration.CustomSqlStatements)
        {
            using var cmd = connection.CreateCommand();
            cmd.Transaction = transaction;
            cmd.CommandText = sql;
            cmd.ExecuteNonQuery();
        }
        
        // Update version
        SetVersion(connection, migration.ToVersion);
        
        // The constraints are off, so this is what enforces them -- attributing any
        // violation to THIS migration. Run before Commit, so a failure rolls back when the
        // transaction is disposed.
        CheckForeignKeys(connection, transaction, migration);

        // If anything above throws, Commit is never reached. Disposing the transaction then rolls
        // back every step together.
        transaction.Commit();
    }
    
    /// <summary>
    /// Makes sure the _schema_version table exists, creating it on first use.
    /// </summary>
    void EnsureVersionTable(SqliteConnection connection)
    {
        using var command = connection.CreateCommand();
        command.CommandText = @"
                    CREATE TABLE IF NOT EXISTS _schema_version (
                        version INTEGER PRIMARY KEY,
                        applied_at INTEGER NOT NULL
                    )";
        command.ExecuteNonQuery();
    }
    
    /// <summary>
    /// Records that the database has reached `version`, in both the version table and
    /// PRAGMA user_version.
    /// </summary>
    void SetVersion(SqliteConnection connection, int version)
    {
        using (var command = connection.CreateCommand())
        {
            command.CommandText = "INSERT INTO _schema_version (version, applied_at) VALUES (@version, @applied_at)";
            command.Parameters.AddWithValue("@version", version);
            command.Parameters.AddWithValue("@applied_at", DateTimeOffset.UtcNow.ToUnixTimeSeconds());
            command.ExecuteNonQuery();
        }
        
        using var pragmaCommand = connection.CreateCommand();
        pragmaCommand.CommandText = $"PRAGMA user_version = {version}";
        pragmaCommand.ExecuteNonQuery();
    }

    /// <summary>
    /// Runs inside the migration's own transaction, so a violation rolls back WITH the
    /// migration.
    /// </summary>
    /// <exception cref="InvalidOperationException">
    /// The migration has left foreign-key violations behind; the caller's transaction is rolled
    /// back, so the database stays on its previous version.
    /// </exception>
    static void CheckForeignKeys(SqliteConnection connection, SqliteTransaction transaction, Migration migration)
    {
        const int SampleLimit = 10;

        var violations = new List<string>();
        var hasMore = false;

        using var command = connection.CreateCommand();
        command.Transaction = transaction;
        command.CommandText = "PRAGMA foreign_key_check";

        try
        {
            using var reader = command.ExecuteReader();
            while (reader.Read())
            {
                // The loop stops reading at the eleventh row. The count in the message is then
                // "10+" rather than the full total, which keeps the report bounded on a large
                // table.
                if (violations.Count == SampleLimit)
                {
                    hasMore = true;
                    break;
                }

                // Column 0 is the child table and column 2 the parent. GetValue().ToString() is
                // used so a value of an unexpected type still prints.
                var from = reader.IsDBNull(0) ? "?" : reader.GetValue(0).ToString();
                var to = reader.IsDBNull(2) ? "?" : reader.GetValue(2).ToString();
                violations.Add($"{from} -> {to}");
            }
        }
        catch (Microsoft.Data.Sqlite.SqliteException e)
        {
            // A malformed constraint can abort the check itself. The check is the only
            // constraint enforcement these migrations get (they run with foreign keys off),
            // so its own failure must not be treated as "no violations".
            throw new InvalidOperationException(
                $"Migration {migration.FromVersion} -> {migration.ToVersion}: the integrity " +
                "check itself failed, so the migration is rolled back rather than committed " +
                "unverified. SQLite reports this most often for a malformed constraint, one " +
                "whose parent column is neither a primary key nor a UNIQUE index. Foreign " +
                "keys are disabled while a migration runs, because SQLite's table-recreation " +
                "procedure requires it, so this check is the only thing enforcing them.", e);
        }

        if (violations.Count > 0)
        {
            throw new InvalidOperationException(
                $"Migration {migration.FromVersion} -> {migration.ToVersion} would leave " +
                $"{violations.Count}{(hasMore ? "+" : "")} foreign-key violation(s): " +
                string.Join(", ", violations) +
                ". Rolled back. Foreign keys are disabled while a migration runs, because " +
                "SQLite's table-recreation procedure requires it, so this check is what " +
                "enforces them.");
        }
    }
    
    /// <summary>
    /// Selects migrations that cover the range from current version to target version
    /// </summary>
    List<Migration> SelectMigrationPath(int currentVersion, int actualTarget)
    {
        // Find all migrations that fall within our migration range
        var applicableMigrations = _migrations
            .Where(m => m.FromVersion >= currentVersion && m.ToVersion <= actualTarget)
            .OrderBy(m => m.FromVersion)
            .ToList();
        
        // Since currentVersion < actualTarget was checked earlier, an empty set here means no
        // registered step lies inside the range.
        if (applicableMigrations.Count == 0)
        {
            throw new InvalidOperationException($"No migration path found from version {currentVersion} to {actualTarget}");
        }
        
        // Verify the path starts at the current version: a chain that begins later would
        // run only its own steps while recording the target version -- V3->V4 skipping V2->V3
        // would stamp the database at V4 with V3's data passes never having run.
        if (applicableMigrations[0].FromVersion != currentVersion)
        {
            throw new InvalidOperationException(
                $"No migration path found from version {currentVersion} to {actualTarget}: the " +
                $"earliest applicable migration starts at version {applicableMigrations[0].FromVersion}, " +
                $"so versions {currentVersion}-{applicableMigrations[0].FromVersion - 1} would be skipped " +
                "and their data passes would never run, while the version row would claim they had.");
        }
        
        // Verify the path ends at the target version
        if (applicableMigrations[^1].ToVersion != actualTarget)
        {
            throw new InvalidOperationException(
                $"No migration path found from version {currentVersion} to {actualTarget}: the " +
                $"registered migrations reach version {applicableMigrations[^1].ToVersion} and stop. " +
                $"Register the {applicableMigrations[^1].ToVersion} -> {actualTarget} step, or ask for " +
                $"version {applicableMigrations[^1].ToVersion}.");
        }
        
        return applicableMigrations;
    }
    
    /// <summary>
    /// Validates that the registered migrations form one unbroken chain of single-version steps
    /// </summary>
    void ValidateMigrations()
    {
        if (_migrations.Count == 0)
        {
            return; // No migrations, nothing to validate
        }
        
        // Migrations may be registered in any order. Sorting by FromVersion lets adjacent entries
        // be compared.
        var sortedMigrations = _migrations.OrderBy(m => m.FromVersion).ToList();
        
        // Check each migration connects properly
        for (int i = 0; i < sortedMigrations.Count; i++)
        {
            var current = sortedMigrations[i];
            
            // Each migration should advance by exactly 1 version
            if (current.ToVersion != current.FromVersion + 1)
            {
                throw new InvalidOperationException($"Migration from version {current.FromVersion} must go to version {current.FromVersion + 1}, " +
                    $"but goes to {current.ToVersion}");
            }
            
            // Check if there's a next migration and they connect properly
            if (i < sortedMigrations.Count - 1)
            {
                var next = sortedMigrations[i + 1];
                if (next.FromVersion != current.ToVersion)
                {
                    throw new InvalidOperationException($"Migration chain is broken: migration ends at version {current.ToVersion}, " +
                        $"but next migration starts at version {next.FromVersion}");
                }
            }
        }
    }
}
