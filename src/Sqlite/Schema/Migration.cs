using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Sqlite.Schema;

/// <summary>
/// One schema change, from <c>FromVersion</c> to <c>ToVersion</c>.
/// </summary>
public class Migration
{
    /// <summary>
    /// Quoted in every refusal that concerns a column SQLite cannot backfill — the ALTER form
    /// and the recreation form. One wording, so the advice never disagrees with itself depending
    /// on which path refused.
    /// </summary>
    private const string UnfillableColumnAdvice =
        "nothing declares what the existing rows should hold. Either give the column a DEFAULT with .Default(value), or promote it over three schema versions: add it .Nullable(), backfill it with a data pass, then declare it NOT NULL -- the tightening step routes through the table recreation and keeps every row.";

    public int FromVersion { get; set; }
    public int ToVersion { get; set; }
    public SchemaDefinition TargetSchema { get; set; }
    public List<string> CustomSqlStatements { get; private set; }

    public Migration(int fromVersion, int toVersion, SchemaDefinition targetSchema, params string[] customSql)
    {
        FromVersion = fromVersion;
        ToVersion = toVersion;
        TargetSchema = targetSchema;
        // A null customSql array becomes an empty list.
        CustomSqlStatements = new List<string>(customSql ?? Array.Empty<string>());
    }

    public List<MigrationStep> GenerateSteps(SchemaDefinition currentSchema)
    {
        var steps = new List<MigrationStep>();
        // The tables this plan rebuilds. It is filled while the table steps are generated and read
        // by GenerateIndexSteps, which treats every index of a rebuilt table as gone so the index
        // is created again on the new table.
        var recreated = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // Rejected before anything is generated: a foreign key to a missing table is not
        // reported by the commit-time foreign_key_check.
        RefuseDanglingForeignKeys(currentSchema);

        // ToDictionary throws if two tables differ only in letter case, since names are compared
        // ignoring case.
        var currentTables = currentSchema.Tables.ToDictionary(t => t.Name, StringComparer.OrdinalIgnoreCase);
        var targetTables = TargetSchema.Tables.ToDictionary(t => t.Name, StringComparer.OrdinalIgnoreCase);

        // Add new tables first. Secondary indexes are deliberately NOT created here: SQLite keeps
        // index names in a global namespace across tables, so creating one before a recreated or
        // dropped table has released the same name would fail. They are emitted once their table
        // exists -- see GenerateIndexSteps.
        foreach (var table in TargetSchema.Tables)
        {
            if (!currentTables.ContainsKey(table.Name))
            {
                // New tables are created before any existing table is altered, so a foreign key
                // that a rebuilt table declares can name a table this same plan adds.
                steps.Add(new MigrationStep(
                    MigrationStepType.CreateTable,
                    $"Create table {table.Name}",
                    table.ToCreateTableSql()));
            }
        }

        foreach (var existing in currentSchema.Tables)
        {
            // A table another component declares is that component's to migrate.
            if (TargetSchema.IsOwnedElsewhere(existing.Name))
            {
                continue;
            }

            // Retiring a table must be stated in the declaration. A table the declaration simply
            // omits has been dropped, renamed or mistyped by accident, and dropping it would
            // destroy its rows.
            if (!targetTables.ContainsKey(existing.Name))
            {
                if (!TargetSchema.IsRetired(existing.Name))
                {
                    throw new InvalidOperationException(
                        $"Migration {FromVersion} -> {ToVersion}: the database contains table " +
                        $"'{existing.Name}', which schema version {ToVersion} does not define. " +
                        $"Refusing to drop it. Say which of three things it is: this version retires it, with " +
                        $"SchemaDefinition.RetireTable(\"{existing.Name}\"); another component owns it, with " +
                        $"SchemaDefinition.TableOwnedElsewhere(\"{existing.Name}\"); or it belongs in this " +
                        $"declaration and is missing from it.");
                }
                // This point is reached only for a table explicitly retired. SQLite drops its
                // indexes with it, and GoneWithTheirTable keeps them out of the index
                // reconciliation.
                steps.Add(MigrationStep.DropTable(existing.Name, $"Drop table {existing.Name}", $"DROP TABLE {Sql.Quote(existing.Name)}"));
                continue;
            }

            var targetTable = targetTables[existing.Name];
            steps.AddRange(GenerateTableModificationSteps(currentSchema, existing, targetTable, recreated));
        }

        // Index steps come after every table step, so an index is created only once its table
        // exists and once any recreated or dropped table has released the same index name. The
        // pre-flight runs last, over the finished plan in execution order.
        steps.AddRange(GenerateIndexSteps(currentSchema, recreated));
        PreflightPlan(currentSchema, steps);
        return steps;
    }

    /// <summary>
    /// Builds the index reconciliation. Stale indexes are dropped first, then missing or changed
    /// ones are created; both come after the table steps, so an index displaced by a table
    /// recreation is created on the recreated table.
    /// </summary>
    private List<MigrationStep> GenerateIndexSteps(SchemaDefinition currentSchema, ISet<string> recreated)
    {
        var steps = new List<MigrationStep>();

        // An index whose table this migration drops is not reconciled separately. SQLite removes
        // such an index itself when its table is dropped, and a plan that dropped it anyway would
        // fail with "no such index". Indexes of recreated tables went with the old table as well,
        // and indexes of tables owned elsewhere are not this migration's to touch.
        var goneWithTheirTable = GoneWithTheirTable(currentSchema);

        // An index is left out of the current set in three cases: its table is recreated, its
        // table is dropped, or its table is owned elsewhere. An index left out is never dropped
        // here, and if the target declares it, it is created in phase 2. That is how an index of a
        // recreated table comes back.
        var currentIndex = AllIndexes(currentSchema)
            .Where(x => !recreated.Contains(x.Table.Name) && !goneWithTheirTable.Contains(x.Index.Name))
            .Where(x => !TargetSchema.IsOwnedElsewhere(x.Table.Name))
            .ToDictionary(x => x.Index.Name, StringComparer.OrdinalIgnoreCase);
        var targetIndex = AllIndexes(TargetSchema)
            .ToDictionary(x => x.Index.Name, StringComparer.OrdinalIgnoreCase);

        // Phase 1: drop every index that is not in the target, moved to another table, or changed.
        foreach (var name in currentIndex.Keys)
        {
            // An index is kept only if the target has the same name, on the same table (ignoring
            // case), with an equal definition. A name that moves to another table is dropped and
            // then created again.
            if (targetIndex.TryGetValue(name, out var now)
                && string.Equals(now.Table.Name, currentIndex[name].Table.Name, StringComparison.OrdinalIgnoreCase)
                && IndexesAreEqual(currentIndex[name].Index, now.Index))
            {
                continue;
            }
            steps.Add(MigrationStep.DropIndex(name, $"Drop index {name}", $"DROP INDEX {Sql.Quote(name)}"));
        }

        // Phase 2: create indexes that either do not exist yet, were changed, or were displaced
        // by a recreation.
        foreach (var name in targetIndex.Keys)
        {
            // This is the mirror of phase 1. Any index that phase 1 dropped, or that was left out
            // above, has no matching current entry and is created here.
            if (!currentIndex.TryGetValue(name, out var was)
                || !string.Equals(was.Table.Name, targetIndex[name].Table.Name, StringComparison.OrdinalIgnoreCase)
                || !IndexesAreEqual(was.Index, targetIndex[name].Index))
            {
                steps.Add(MigrationStep.CreateIndex(name, $"Create index {name}", targetIndex[name].Index.ToSql()));
            }
        }

        return steps;
    }

    /// <summary>
    /// Rejects every foreign key that references a table the target declaration neither declares
    /// nor reports as belonging elsewhere, and every foreign key whose parent column is not a
    /// usable parent key, BEFORE anything is generated.
    /// <para>
    /// <c>PRAGMA foreign_key_check</c> does not report such a reference while the child table is
    /// empty or its values are NULL, so the migration would commit and later writes would fail.
    /// </para>
    /// </summary>
    private void RefuseDanglingForeignKeys(SchemaDefinition currentSchema)
    {
        var targetByName = TargetSchema.Tables.ToDictionary(t => t.Name, StringComparer.OrdinalIgnoreCase);

        foreach (var table in TargetSchema.Tables)
        {
            foreach (var column in table.Columns)
            {
                var fk = column.ForeignKey;
                if (fk == null)
                {
                    continue;
                }

                // A parent owned elsewhere is looked up in the current database, not in the
                // target. The target never lists it.
                if (TargetSchema.IsOwnedElsewhere(fk.Table))
                {
                    // The parent is another component's table. It must already be in the
                    // database: installing this declaration does not create it.
                    var parent = currentSchema.Tables
                        .FirstOrDefault(t => string.Equals(t.Name, fk.Table, StringComparison.OrdinalIgnoreCase));
                    if (parent == null)
                    {
                        throw new InvalidOperationException(
                            $"Migration {FromVersion} -> {ToVersion}: '{table.Name}.{column.Name}' " +
                            $"references table '{fk.Table}', which another component is declared to " +
                            $"own and which is not in this database. Nothing in this migration will " +
                            $"create it, and PRAGMA foreign_key_check does not report a missing parent " +
                            $"table -- so the migration would commit and every later write to " +
                            $"'{table.Name}' would fail with \"no such table\". " +
                            $"Let the owning component create it before this migration runs, correct " +
                            $"the name, or drop the reference.");
                    }
                    continue;
                }
                // Here the parent must be declared in the target version. Having it in the current
                // database is not enough, because a table the target omits is either refused or
                // dropped.
                if (!targetByName.TryGetValue(fk.Table, out var parentDefinition))
                {
                    throw new InvalidOperationException(
                        $"Migration {FromVersion} -> {ToVersion}: '{table.Name}.{column.Name}' " +
                        $"references table '{fk.Table}', which schema version {ToVersion} does not " +
                        $"define. The foreign key would dangle, and PRAGMA foreign_key_check cannot " +
                        $"see that while the table is empty or its values are NULL -- so the migration " +
                        $"would commit and every later write to " +
                        $"'{table.Name}' would fail with \"no such table\". Declare '{fk.Table}', " +
                        $"drop the reference, or say another component owns it with " +
                        $"SchemaDefinition.TableOwnedElsewhere(\"{fk.Table}\").");
                }

                // SQLite's parent-key rule: the referenced column must be covered by a UNIQUE
                // index over exactly that column, and a composite primary key is one index over
                // all its columns together. A partial unique index is not a full-table constraint
                // and does not qualify either.
                var parentKeyCoversIt = parentDefinition.PrimaryKey.Count == 1
                    && string.Equals(parentDefinition.PrimaryKey[0], fk.Column, StringComparison.OrdinalIgnoreCase);
                // Only a full-table UNIQUE index over exactly this one column counts. A unique
                // index over (a, b) does not cover a reference to a.
                var unique = parentDefinition.Indices.Any(i =>
                    i.IsUnique && string.IsNullOrEmpty(i.WhereClause)
                               && i.Columns.Count == 1
                               && string.Equals(i.Columns[0], fk.Column, StringComparison.OrdinalIgnoreCase));
                if (!parentKeyCoversIt && !unique)
                {
                    throw new InvalidOperationException(
                        $"Migration {FromVersion} -> {ToVersion}: '{table.Name}.{column.Name}' " +
                        $"references '{fk.Table}.{fk.Column}', which is neither that table's " +
                        $"primary key nor a single-column UNIQUE index. SQLite requires the parent " +
                        $"key to be covered by a UNIQUE index over exactly the referenced column, " +
                        $"and a composite primary key is an index over all its columns together -- " +
                        $"'{fk.Table}' declares " +
                        (parentDefinition.PrimaryKey.Count > 1
                            ? $"a {parentDefinition.PrimaryKey.Count}-column primary key " +
                              $"({string.Join(", ", parentDefinition.PrimaryKey)}), so one column of it " +
                              $"does not qualify. "
                            : "")
                        + "It reports \"foreign key mismatch\" when rows exist, and nothing at all " +
                        "when they do not, so this would pass the commit-time check and fail on " +
                        "the first write.");
                }
            }
        }
    }

    private List<MigrationStep> GenerateTableModificationSteps(
        SchemaDefinition currentSchema,
        TableDefinition currentTable,
        TableDefinition targetTable,
        ISet<string> recreated)
    {
        var steps = new List<MigrationStep>();
        var currentColumns = currentTable.Columns.ToDictionary(c => c.Name, StringComparer.OrdinalIgnoreCase);
        var targetColumns = targetTable.Columns.ToDictionary(c => c.Name, StringComparer.OrdinalIgnoreCase);

        bool needsRecreation = NeedsTableRecreation(currentTable, targetTable);
        
        if (needsRecreation)
        {
            // The table is recorded before its steps are built. If the recreation is then refused,
            // the exception aborts the whole plan, so the set is never used.
            recreated.Add(currentTable.Name);
            steps.AddRange(GenerateTableRecreationSteps(currentSchema, currentTable, targetTable));
        }
        else
        {
            // Add new columns
            foreach (var column in targetTable.Columns)
            {
                // New columns are appended in declaration order. A NOT NULL column without a
                // DEFAULT gets through here and is stopped by the pre-flight.
                if (!currentColumns.ContainsKey(column.Name))
                {
                    steps.Add(MigrationStep.AddColumn(
                        targetTable.Name,
                        column.Name,
                        $"Add column {targetTable.Name}.{column.Name}",
                        $"ALTER TABLE {Sql.Quote(targetTable.Name)} ADD COLUMN {column.ToSql()}"));
                }
            }

            // Drop removed columns
            foreach (var column in currentTable.Columns)
            {
                // A column named by an index never reaches this point, because it forces a
                // recreation. Dependent views and triggers are checked in the pre-flight.
                if (!targetColumns.ContainsKey(column.Name))
                {
                    steps.Add(MigrationStep.DropColumn(
                        targetTable.Name,
                        column.Name,
                        $"Drop column {targetTable.Name}.{column.Name}",
                        $"ALTER TABLE {Sql.Quote(targetTable.Name)} DROP COLUMN {Sql.Quote(column.Name)}"));
                }
            }
        }

        return steps;
    }

    private bool NeedsTableRecreation(TableDefinition currentTable, TableDefinition targetTable)
    {
        // Check for primary key changes
        if (!currentTable.PrimaryKey.SequenceEqual(targetTable.PrimaryKey, StringComparer.OrdinalIgnoreCase))
        {
            return true;
        }

        // Check for AUTOINCREMENT changes
        if (currentTable.AutoIncrement != targetTable.AutoIncrement)
        {
            return true;
        }

        // WITHOUT ROWID is fixed when the table is created and cannot be altered, so a change
        // to it needs the table recreated.
        if (currentTable.WithoutRowId != targetTable.WithoutRowId)
        {
            return true;
        }

        var currentColumns = currentTable.Columns.ToDictionary(c => c.Name, StringComparer.OrdinalIgnoreCase);
        var targetColumns = targetTable.Columns.ToDictionary(c => c.Name, StringComparer.OrdinalIgnoreCase);

        // Check for column modifications
        foreach (var targetColumn in targetTable.Columns)
        {
            if (currentColumns.TryGetValue(targetColumn.Name, out var currentColumn))
            {
                // Any difference in what ColumnCore captures for a column kept by name forces a
                // recreation, because ALTER TABLE cannot modify an existing column.
                if (!ColumnCore.Of(currentColumn).Equals(ColumnCore.Of(targetColumn)))
                {
                    return true;
                }
            }
        }

        // Check for new foreign keys (SQLite doesn't support adding foreign keys via ALTER TABLE)
        foreach (var targetColumn in targetTable.Columns)
        {
            // A new column that carries a foreign key cannot be added with ALTER ADD COLUMN here.
            // The whole table is rebuilt instead.
            if (!currentColumns.ContainsKey(targetColumn.Name) && targetColumn.ForeignKey != null)
            {
                return true;
            }
        }

        // A column that an index names, in its key list or in its WHERE clause, cannot be
        // removed with ALTER TABLE ... DROP COLUMN; the table is recreated instead.
        foreach (var currentColumn in currentTable.Columns)
        {
            // A removed column with no index naming it is left to ALTER DROP COLUMN. The
            // pre-flight then checks that statement against views and triggers.
            if (!targetColumns.ContainsKey(currentColumn.Name) && IsNamedByAnIndex(currentTable, currentColumn.Name))
            {
                return true;
            }
        }
        
        return false;
    }

    private static bool IsNamedByAnIndex(TableDefinition table, string columnName)
    {
        foreach (var index in table.Indices)
        {
            if (index.Columns.Any(c => string.Equals(c, columnName, StringComparison.OrdinalIgnoreCase)))
            {
                return true;
            }

            // The match is case-insensitive and on word boundaries. Column "status" matches
            // "Status = 1" but not "status_code", because "_" counts as a word character.
            if (!string.IsNullOrEmpty(index.WhereClause)
                && Regex.IsMatch(
                    index.WhereClause,
                    @"\b" + Regex.Escape(columnName) + @"\b",
                    RegexOptions.IgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    private List<MigrationStep> GenerateTableRecreationSteps(
        SchemaDefinition currentSchema,
        TableDefinition currentTable,
        TableDefinition targetTable)
    {
        var steps = new List<MigrationStep>();

        // The create-copy-drop-rename recreation is refused outright while anything in the
        // database depends on the table being recreated: SQLite reparses every schema object at
        // the rename, so a view or trigger that reads this table would fail the final RENAME --
        // after the original was already dropped -- and the migration would stop half-applied.
        RefuseRecreationIfSomethingDependsOnIt(currentSchema, currentTable.Name);

        // For example, table "Orders" is rebuilt as "Orders_new" and renamed back at the end.
        var tempTableName = $"{targetTable.Name}_new";

        // The recreation CREATEs the temporary table and then RENAMEs it, so a table that already
        // holds this name -- in the database or in this declaration -- is a collision.
        var databaseHasIt = currentSchema.Tables.Any(
            t => string.Equals(t.Name, tempTableName, StringComparison.OrdinalIgnoreCase));
        var declarationHasIt = TargetSchema.Tables.Any(
            t => string.Equals(t.Name, tempTableName, StringComparison.OrdinalIgnoreCase));
        if (databaseHasIt || declarationHasIt)
        {
            throw new InvalidOperationException(
                $"Migration {FromVersion} -> {ToVersion}: recreating table '{targetTable.Name}' " +
                $"needs the temporary name '{tempTableName}', which is already " +
                $"{(databaseHasIt ? "a table in this database" : $"a table schema version {ToVersion} declares")}. " +
                $"Rename that table, or rename the one being recreated.");
        }

        // Create the temporary table from a derived copy, so targetTable keeps its own name.
        var tempTable = targetTable.WithNameForCreateTable(tempTableName);
        var createTempSql = tempTable.ToCreateTableSql();
        steps.Add(new MigrationStep(
            MigrationStepType.CreateTable,
            $"Create temporary table {tempTableName}",
            createTempSql));

        // Copy data from old table to new table
        var commonColumns = currentTable.Columns
            .Where(c => targetTable.Columns.Any(tc => string.Equals(tc.Name, c.Name, StringComparison.OrdinalIgnoreCase)))
            .Select(c => Sql.Quote(c.Name))
            .ToList();

        // With no shared columns the copy would carry nothing over and every row would be lost.
        if (commonColumns.Count == 0)
        {
            throw new InvalidOperationException(
                $"Migration {FromVersion} -> {ToVersion}: recreating table '{targetTable.Name}' would copy " +
                $"no columns, because the old and new versions share none. Every row would be lost. " +
                $"If the table really is being replaced wholesale, retire it and declare the new one.");
        }

        // The copy names only the columns both versions have, so every other column of the new
        // definition takes its DEFAULT. A new NOT NULL column without one has no value to take
        // and would fail the copy on any table that holds rows.
        var unfillableColumns = targetTable.Columns
            .Where(c => !currentTable.Columns.Any(cc => string.Equals(cc.Name, c.Name, StringComparison.OrdinalIgnoreCase))
                     && NeedsAValueNothingCanSupply(c))
            .Select(c => c.Name)
            .ToList();
        if (unfillableColumns.Count > 0)
        {
            throw new InvalidOperationException(
                $"Migration {FromVersion} -> {ToVersion}: recreating table '{targetTable.Name}' " +
                $"cannot fill new NOT NULL column(s) {string.Join(", ", unfillableColumns)}. The copy lists " +
                $"only the columns both versions share, so a new column takes its DEFAULT -- and " +
                $"{UnfillableColumnAdvice}");
        }

        // The same ordered list appears on both sides of INSERT ... SELECT, so each value lands in
        // the column of the same name whatever order the two definitions declare.
        var copyList = string.Join(", ", commonColumns);
        var copyDataSql = $"INSERT INTO {Sql.Quote(tempTableName)} ({copyList}) " +
                         $"SELECT {copyList} FROM {Sql.Quote(currentTable.Name)}";

        steps.Add(new MigrationStep(
            MigrationStepType.CustomSql,
            $"Copy data from {currentTable.Name} to {tempTableName}",
            copyDataSql));

        // Drop the old table
        steps.Add(MigrationStep.DropTable(
            currentTable.Name,
            $"Drop old table {currentTable.Name}",
            $"DROP TABLE {Sql.Quote(currentTable.Name)}"));

        // Rename the new table
        steps.Add(new MigrationStep(
            MigrationStepType.CustomSql,
            $"Rename {tempTableName} to {targetTable.Name}",
            $"ALTER TABLE {Sql.Quote(tempTableName)} RENAME TO {Sql.Quote(targetTable.Name)}"));

        return steps;
    }

    private void RefuseRecreationIfSomethingDependsOnIt(SchemaDefinition currentSchema, string tableName)
    {
        var dependent = WhatDependsOn(currentSchema, tableName);
        if (dependent == null)
        {
            return;
        }

        throw new InvalidOperationException(
            $"Migration {FromVersion} -> {ToVersion}: table '{tableName}' needs the " +
            $"create-copy-drop-rename recreation, but {dependent}. SQLite reparses every schema object " +
            $"at the final RENAME, so the rename would fail and the migration would stop half-applied. " +
            $"Drop the dependent objects before migrating and recreate them after; this engine does " +
            $"not manage views or triggers.");
    }

    private static bool NeedsAValueNothingCanSupply(ColumnDefinition column)
    {
        // A nullable column, or one with a DEFAULT, can always be filled for existing rows.
        return !column.IsNullable && column.DefaultValue == null;
    }

    /// <summary>
    /// Describes what in the database depends on the table, or returns null when nothing does.
    /// Any view counts, because a view does not record which tables it reads.
    /// </summary>
    private static string WhatDependsOn(SchemaDefinition currentSchema, string tableName)
    {
        // Item1 is the trigger name and Item2 the table it is defined on. Triggers are checked
        // before views, so a trigger is what gets reported when both exist.
        var triggers = currentSchema.Triggers
            .Where(t => string.Equals(t.Item2, tableName, StringComparison.OrdinalIgnoreCase))
            .Select(t => t.Item1)
            .ToList();
        if (triggers.Count > 0)
        {
            return $"trigger(s) {string.Join(", ", triggers)} are defined on it";
        }

        // Any view at all blocks the operation, even one that reads other tables.
        if (currentSchema.Views.Count > 0)
        {
            return $"the database defines view(s) {string.Join(", ", currentSchema.Views)}, " +
                   $"and this library cannot tell which tables a view reads";
        }

        return null;
    }

    /// <summary>
    /// Stops a plan that SQLite would reject before a single statement runs.
    /// <para>An index name the plan drops is excluded from the duplicate-name check, because
    /// dropping an index -- directly or with its table -- frees its name for reuse. Index names
    /// are unique across the whole database, so only a name still held once every earlier drop
    /// has run is a collision.</para>
    /// </summary>
    private void PreflightPlan(SchemaDefinition currentSchema, List<MigrationStep> steps)
    {
        // This set holds the index names of every current table, including tables owned elsewhere,
        // because SQLite index names share one namespace across the whole database.
        var existingIndices = currentSchema.Tables.SelectMany(t => t.Indices.Select(i => i.Name))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var freedByDrop = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var step in steps)
        {
            switch (step.Type)
            {
                case MigrationStepType.DropIndex:
                    freedByDrop.Add(SubjectOf<StepSubject.Index>(step).Name);
                    break;
                case MigrationStepType.DropTable:
                {
                    // SQLite removes a dropped table's indexes with it, so their names are free
                    // after the drop.
                    var droppedTable = SubjectOf<StepSubject.Table>(step).Name;
                    // A dropped table missing from the current schema frees nothing.
                    var table = currentSchema.Tables.FirstOrDefault(
                        t => string.Equals(t.Name, droppedTable, StringComparison.OrdinalIgnoreCase));
                    if (table != null)
                    {
                        foreach (var index in table.Indices)
                        {
                            freedByDrop.Add(index.Name);
                        }
                    }
                    break;
                }
                case MigrationStepType.CreateIndex:
                {
                    var index = SubjectOf<StepSubject.Index>(step).Name;
                    // The check runs in plan order. Suppose "ix_a" exists and the plan drops table
                    // T, which holds it, before a later step creates "ix_a". The drop puts "ix_a"
                    // into freedByDrop, so the create passes. If the create came first, the plan
                    // would be refused.
                    if (existingIndices.Contains(index) && !freedByDrop.Contains(index))
                    {
                        throw new InvalidOperationException(
                            $"Migration {FromVersion} -> {ToVersion}: the plan creates index '{index}', " +
                            $"which already exists in the database and is not dropped first. Index names " +
                            $"are global to the database, so this statement fails with \"index already exists\".");
                    }
                    break;
                }
                // An ALTER ADD COLUMN for NOT NULL with no DEFAULT succeeds only on an empty
                // table. It is refused here so that the outcome never depends on the rows present.
                case MigrationStepType.AddColumn:
                {
                    var added = SubjectOf<StepSubject.Column>(step);
                    var target = TargetSchema.Tables.FirstOrDefault(
                        t => string.Equals(t.Name, added.TableName, StringComparison.OrdinalIgnoreCase));
                    var column = target?.Columns.FirstOrDefault(
                        c => string.Equals(c.Name, added.Name, StringComparison.OrdinalIgnoreCase));
                    if (column != null && NeedsAValueNothingCanSupply(column))
                    {
                        throw new InvalidOperationException(
                            $"Migration {FromVersion} -> {ToVersion}: the plan adds column " +
                            $"'{added.TableName}.{added.Name}' as NOT NULL with no DEFAULT. SQLite rejects " +
                            $"that ALTER TABLE on any table that holds rows -- and accepts it on an empty " +
                            $"one, so leaving it to fail would make the migration's success depend on the " +
                            $"user's data. {UnfillableColumnAdvice}");
                    }
                    break;
                }
                case MigrationStepType.DropColumn:
                {
                    // SQLite refuses DROP COLUMN for a column an index names, and reparses every
                    // view and trigger at that statement; both are decided by the current database.
                    var dropped = SubjectOf<StepSubject.Column>(step);
                    // Whether an index names the column, and what depends on the table, are both
                    // decided against the current schema, not the target.
                    var table = dropped.TableName;
                    var column = dropped.Name;
                    var definition = currentSchema.Tables.FirstOrDefault(
                        t => string.Equals(t.Name, table, StringComparison.OrdinalIgnoreCase));
                    if (definition != null && IsNamedByAnIndex(definition, column))
                    {
                        throw new InvalidOperationException(
                            $"Migration {FromVersion} -> {ToVersion}: the plan drops column " +
                            $"'{table}.{column}' with ALTER TABLE, but an index names it. SQLite " +
                            $"refuses DROP COLUMN for an indexed, UNIQUE or partial-index-predicate " +
                            $"column, so this statement cannot run; the change belongs on the table " +
                            $"recreation path.");
                    }
                    var dependent = WhatDependsOn(currentSchema, table);
                    if (dependent != null)
                    {
                        throw new InvalidOperationException(
                            $"Migration {FromVersion} -> {ToVersion}: the plan drops column " +
                            $"'{table}.{column}' with ALTER TABLE, but {dependent}. SQLite " +
                            $"reparses every view and trigger at a DROP COLUMN, so one that names the " +
                            $"column fails the statement and the migration stops half-applied. Drop the " +
                            $"dependent objects before migrating and recreate them after; this engine " +
                            $"does not manage views or triggers.");
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Reads a step's structured subject, refusing a step that carries none or the wrong one.
    /// </summary>
    private static T SubjectOf<T>(MigrationStep step) where T : StepSubject
    {
        // Every DropIndex, DropTable, CreateIndex, AddColumn and DropColumn step must be built
        // with the factory that sets its subject. A CreateTable or CustomSql step is never
        // inspected.
        if (step.Subject is not T subject)
        {
            throw new InvalidOperationException(
                $"Sqlite.Schema: a {step.Type} step ('{step.Description}') carries " +
                $"{(step.Subject == null ? "no subject" : "a " + step.Subject.GetType().Name + " subject")}, " +
                $"but the pre-flight needs a {typeof(T).Name}. Build it with the matching " +
                $"{nameof(MigrationStep)} factory.");
        }
        return subject;
    }

    /// <summary>
    /// The indexes that leave with their table rather than being reconciled one by one:
    /// every index of a current table this declaration no longer reports at all, because
    /// SQLite drops an index with the table that owns it. A table owned elsewhere is never
    /// among them.
    /// </summary>
    private HashSet<string> GoneWithTheirTable(SchemaDefinition currentSchema)
    {
        // A table owned elsewhere that the target does not list is excluded below, so its indexes
        // are never counted as gone.
        var surviving = TargetSchema.Tables
            .Select(t => t.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);

        return currentSchema.Tables
            .Where(t => !surviving.Contains(t.Name) && !TargetSchema.IsOwnedElsewhere(t.Name))
            .SelectMany(t => t.Indices.Select(i => i.Name))
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
    }
    
    private bool IndexesAreEqual(IndexDefinition a, IndexDefinition b)
    {
        // WhereClause is compared as exact text. A change in spacing or letter case alone counts
        // as a change, and the index is dropped and created again.
        return a.IsUnique == b.IsUnique
            && a.WhereClause == b.WhereClause
            && a.Columns.SequenceEqual(b.Columns, StringComparer.OrdinalIgnoreCase);
    }

    // Every index of the schema, paired with the table it belongs to.
    internal static IEnumerable<(TableDefinition Table, IndexDefinition Index)> AllIndexes(SchemaDefinition schema) =>
        schema.Tables.SelectMany(t => t.Indices.Select(i => (t, i)));
}
