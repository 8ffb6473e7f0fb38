using Sqlite.Declaration.Model;
using Sqlite.Schema;
using Zalsabex.DbSchema.Codegen;
using Sqlite.Declaration.Schema;

namespace Sqlite.Declaration.Emit;

/// <summary>
/// Emits the typed-row DDL for the node catalog as a <see cref="SchemaDefinition"/>, and the chain of
/// schemas every stored version is opened with.
/// </summary>
public static class DdlEmitter
{
    // --- Shared emission policy ------------------------------------------------------------------------
    // Every column name below is stated once and consulted by every table shape this emitter writes.

    public const string OrdColumn   = "ord";
    public const string ValueColumn = "value";

    /// <summary>
    /// The name of a dictionary table's id column. The column is the table's <b>primary key</b>, its name
    /// is this constant and its type is <see cref="ColumnType.Integer"/>.
    /// </summary>
    public const string DictionaryIdColumn = "id";

    /// <summary>The name of a dictionary table's string column. See <see cref="DictionaryIdColumn"/>.</summary>
    public const string DictionaryNameColumn = "name";

    /// <summary>
    /// The column a node's blob of type <see cref="ColumnType.Blob"/> lives in, both in the node's own
    /// table and in its blob table.
    /// </summary>
    public const string BlobColumn = "Blob";
    public const ColumnType BlobColumnType = ColumnType.Blob;

    /// <summary>The blob column name the version-2 schema of the chain uses.</summary>
    private const string ChainV2BlobColumn = "remainder";

    public const int TypedTablesVersion = 18;

    public static SchemaDefinition BuildSchema(int version) => AppendTypedTables(new SchemaDefinition(version));

    /// <summary>
    /// The same, over an explicit model, so a model that the catalog never declares can run through the
    /// same emission.
    /// </summary>
    public static SchemaDefinition BuildSchema(int version, IEnumerable<NodeSchema> model) =>
        AppendTypedTables(new SchemaDefinition(version), model);

    public static SchemaDefinition AppendTypedTables(SchemaDefinition schema)
    {
        // A model that does not validate must not reach the emitter. Every error is reported at once.
        var modelErrors = ModelCatalog.Validate();
        if (modelErrors.Count > 0)
            throw new InvalidOperationException(
                "Sqlite.Declaration: the node catalog is not valid, so no schema can be built from it. " +
                string.Join(" ", modelErrors));
        return AppendTypedTables(schema, EmittedModel());
    }

    private static IEnumerable<NodeSchema> EmittedModel() =>
        EmittedTypes.Select(t => ModelCatalog.ByName[t]);

    // One schema per stored version, 1 through TypedTablesVersion, each built on a fresh blob store.
    // Versions 5, 7, 9 and 16 also carry the statements that move existing rows into their new shape.
    public static SchemaDefinition[] StorageChain(Func<SchemaDefinition> blobStore)
    {
        // Version 1 is the blob store exactly as the factory returns it, so the factory must
        // produce a fresh version-1 schema on every call; each later version mutates its own
        // instance.
        var v1 = blobStore();
        if (v1.Version != 1)
            throw new ArgumentException($"the blob store must be schema version 1, not {v1.Version}", nameof(blobStore));
        // This call's result is discarded; it rebuilds the current catalog once so an invalid
        // model throws before any chain schema is handed out.
        _ = AppendTypedTables(blobStore());
        // v2: the v4 model with its blob in the chain's version-2 blob column.
        var v2 = AppendTypedTables(blobStore(), FrozenModels.V4, ChainV2BlobColumn);
        v2.Version = 2;
        // v3: the blob store with every v4 model table retired.
        var v3 = blobStore();
        foreach (var n in FrozenModels.V4)
            v3.RetireTable(n.Table);
        v3.Version = 3;
        // v4: the v4 model.
        var v4 = AppendTypedTables(blobStore(), FrozenModels.V4, BlobColumn);
        v4.Version = 4;
        // v5: the v6 model keeping the rows blob, whose blobs are copied into the blob tables.
        var v5 = AppendTypedTables(blobStore(), FrozenModels.V6, BlobColumn, keepRowsBlob: true);
        // Only nodes that cover every field get this copy, because keepRowsBlob is what keeps
        // their blob column in the rows table for this version, and the INSERT reads it from
        // there.
        foreach (var n in FrozenModels.V6.Where(n => n.CoversEveryField))
            v5.AddAfterStep(
                $"INSERT INTO {Q(BlobTable(n))} ({Q(n.Id.Name)}, {Q(DdlEmitter.BlobColumn)}) " +
                $"SELECT {Q(n.Id.Name)}, {Q(DdlEmitter.BlobColumn)} FROM {Q(n.Table)}");
        v5.Version = 5;
        // v6: the v6 model.
        var v6 = AppendTypedTables(blobStore(), FrozenModels.V6, BlobColumn);
        v6.Version = 6;
        // v7: the v7 model; each list count is derived by counting the child rows.
        var v7 = AppendTypedTables(blobStore(), FrozenModels.V7, BlobColumn);
        // Child rows are counted per parent key; the WHERE skips rows whose stored count already
        // matches, so rerunning the step rewrites nothing.
        foreach (var n in from n in FrozenModels.V7 where n.Rows?.ListCounts == true select n)
            foreach (var list in n.Rows!.Lists)
            {
                var count = $"(SELECT count(*) FROM {Q(RowsNames.ChildTable(n.Table, list.Name))} c " +
                            $"WHERE c.{Q(n.Id.Name)} = {Q(n.Table)}.{Q(n.Id.Name)})";
                v7.AddAfterStep(
                    $"UPDATE {Q(n.Table)} SET {Q(DdlEmitter.CountColumn(list))} = {count} " +
                    $"WHERE {Q(DdlEmitter.CountColumn(list))} <> {count}");
            }
        v7.Version = 7;
        // v8: the v8 model.
        var v8 = AppendTypedTables(blobStore(), FrozenModels.V8, BlobColumn);
        v8.Version = 8;

        // v9: the v9 model, keeping `LocalTrack`'s blob in its own table; side blobs are copied into
        // their blob tables.
        var v9 = AppendTypedTables(blobStore(), FrozenModels.V9, BlobColumn, keepSideBlobOf: "LocalTrack");
        // Side-blob nodes keep their blob in their own table only here because keepSideBlobOf
        // names LocalTrack; any other side-blob node in this copy must also still carry the column
        // in this version for the SELECT to read it.
        foreach (var n in from n in FrozenModels.V9 where !n.CoversEveryField && n.Blob == BlobPlacement.Side select n)
            v9.AddAfterStep(
                $"INSERT INTO {Q(BlobTable(n))} ({Q(n.Id.Name)}, {Q(BlobColumn)}) " +
                $"SELECT {Q(n.Id.Name)}, {Q(BlobColumn)} FROM {Q(n.Table)}");
        v9.Version = 9;
        // v10: the v9 model without the copy.
        var v10 = AppendTypedTables(blobStore(), FrozenModels.V9, BlobColumn);
        v10.Version = 10;
        var v11 = AppendTypedTables(blobStore(), FrozenModels.V11, BlobColumn);
        v11.Version = 11;
        var v12 = AppendTypedTables(blobStore(), FrozenModels.V12, BlobColumn);
        v12.Version = 12;
        var v13 = AppendTypedTables(blobStore(), FrozenModels.V13, BlobColumn);
        v13.Version = 13;
        var v14 = AppendTypedTables(blobStore(), FrozenModels.V14, BlobColumn);
        v14.Version = 14;
        var v15 = AppendTypedTables(blobStore(), FrozenModels.V15, BlobColumn);
        v15.Version = 15;

        // v16: the v16 model, keeping `MetadataTrack`'s blob in its own table and copying it into its
        // blob table.
        var v16 = AppendTypedTables(blobStore(), FrozenModels.V16, BlobColumn, keepSideBlobOf: "MetadataTrack");
        // The filter selects at most the one node named by keepSideBlobOf, the only side-blob node
        // whose rows table still holds the column this INSERT reads.
        foreach (var n in from n in FrozenModels.V16 where n.Name == "MetadataTrack" select n)
            v16.AddAfterStep(
                $"INSERT INTO {Q(BlobTable(n))} ({Q(n.Id.Name)}, {Q(BlobColumn)}) " +
                $"SELECT {Q(n.Id.Name)}, {Q(BlobColumn)} FROM {Q(n.Table)}");
        v16.Version = 16;
        var v17 = AppendTypedTables(blobStore(), FrozenModels.V17, BlobColumn);
        v17.Version = 17;
        // v18: the current catalog.
        var v18 = AppendTypedTables(blobStore());
        // The last schema always takes the current version constant, so raising TypedTablesVersion
        // without adding a step would leave a gap in the 1-through-N numbering.
        v18.Version = TypedTablesVersion;
        // Order matters: index i holds version i + 1, and a store is migrated by walking the array
        // in sequence.
        return [v1, v2, v3, v4, v5, v6, v7, v8, v9, v10, v11, v12, v13, v14, v15, v16, v17, v18];
    }

    public static SchemaDefinition AppendTypedTables(
        SchemaDefinition schema,
        IEnumerable<NodeSchema> model) =>
        AppendTypedTables(schema, model, BlobColumn);

    /// <summary>
    /// Defines every node's table, its child tables and its blob table. <paramref name="keepRowsBlob"/>
    /// keeps the blob column on nodes that cover every field; <paramref name="keepSideBlobOf"/> keeps it on
    /// the named side-blob node.
    /// </summary>
    private static SchemaDefinition AppendTypedTables(
        SchemaDefinition schema,
        IEnumerable<NodeSchema> model,
        string blobColumn,
        bool keepRowsBlob = false,
        string? keepSideBlobOf = null)
    {
        // Checked before any table is defined, so a misnamed keep target fails with the schema
        // untouched rather than silently keeping no blob.
        if (keepSideBlobOf is not null && !model.Any(n => n.Name == keepSideBlobOf))
            throw new InvalidOperationException(
                $"keepSideBlobOf names no node of the model: {keepSideBlobOf}");
        // The dictionary tables already defined, so each is defined once.
        var dictionaries = new HashSet<string>(StringComparer.Ordinal);
        foreach (var node in model)
        {
            var typeName = node.Name;
            var tableName = node.Table;

            // Checked per node before its table is defined, so no partial table exists for a node
            // rejected here.
            if (node.CoversEveryField && node.Blob is not null)
                throw new InvalidOperationException(
                    $"Sqlite.Declaration: {typeName} covers every field and declares a blob placement. " +
                    "Such a node keeps its blob in its side table already, so BlobPlacement is for a node " +
                    "that does not cover every field.");

            schema.DefineTable(tableName, t =>
            {
                var (keyType, keyNullable) = MapType(node, node.Id);
                if (keyNullable)
                    throw new InvalidOperationException(
                        $"Sqlite.Declaration: {typeName}.{node.Id.Name} is the primary key and cannot be nullable.");
                // The key is compared to the catalog's key type by declared name, not by mapped
                // column type, since two declared types can map to the same column type.
                if (!string.Equals(node.Id.Type, ModelCatalog.KeyTypeOf(node), StringComparison.Ordinal))
                    throw new InvalidOperationException(
                        $"Sqlite.Declaration: {typeName}.{node.Id.Name} is the primary key, is declared " +
                        $"'{node.Id.Type}' and maps to {keyType}, but a promoted key column holds the " +
                        "`kv` key tail (D-60 #15, stated below) and must be declared " +
                        $"'{ModelCatalog.KeyTypeOf(node)}'. An Integer key emits INTEGER PRIMARY KEY, a rowid " +
                        "alias, and ORDER BY over it no longer reproduces the `kv` prefix scan; a Guid key maps " +
                        "to Blob but stores 16 bare bytes with no ArrayLength prefix, so it breaks the same " +
                        $"ordering equivalence while type-checking. Declare the key as '{ModelCatalog.KeyTypeOf(node)}'.");
                t.AddColumn(node.Id.Name, keyType);
                t.SetPrimaryKey(node.Id.Name);

                // The typed columns.
                foreach (var field in node.Fields)
                {
                    var (columnType, nullable) = MapType(node, field);
                    var column = t.AddColumn(field.Name, columnType);
                    if (nullable)
                        column.Nullable();
                }

                // Model-declared foreign keys, after the typed columns, in declaration order, nullable
                // exactly where their mapped type is.
                foreach (var fk in node.ForeignKeys)
                {
                    var fkField = new FieldDef(fk.Name, fk.IdType, FieldClass.Base);
                    var (columnType, nullable) = MapType(node, fkField);
                    var column = t.AddColumn(fk.Name, columnType);
                    if (nullable)
                        column.Nullable();
                }

                // The node's declared indexes. Column names must match a declared column with case.
                foreach (var index in node.Indexes)
                {
                    // This sequence is lazy and rebuilt on each Contains call; it holds field,
                    // foreign key and id names, compared ordinally.
                    var validColumns = node.Fields.Select(f => f.Name)
                        .Concat(node.ForeignKeys.Select(fk => fk.Name))
                        .Append(node.Id.Name);
                    foreach (var column in index.Columns)
                    {
                        if (!validColumns.Contains(column, StringComparer.Ordinal))
                        {
                            // Only used to word the error: a case-insensitive match points at a
                            // casing mistake rather than an undeclared column.
                            var nameMatch = validColumns.FirstOrDefault(
                                c => string.Equals(c, column, StringComparison.OrdinalIgnoreCase));
                            throw new InvalidOperationException(
                                $"Sqlite.Declaration: index {index.Name} on {typeName} names column '{column}', " +
                                (nameMatch is null
                                    ? "which the node does not declare."
                                    : $"which the node declares as '{nameMatch}'. Index columns match with case."));
                        }
                    }
                    var def = t.AddIndex(index.Name).OnColumns(index.Columns.ToArray());
                    if (index.Unique) def.Unique();
                    if (index.Where is not null) def.Where(index.Where);
                }

                // A stored-type node keeps no blob of its own and has no rows layout.
                if (node.Promotion is { Kind: PromotionKind.Stored })
                {
                    // A stored-type node leaves here after its key, fields, foreign keys and
                    // indexes, so it never gets struct, count or blob columns.
                    if (node.CoversEveryField || node.Rows is not null || node.Blob == BlobPlacement.Side)
                        throw new InvalidOperationException(
                            $"Sqlite.Declaration: {typeName} is a stored-type node, which has no blob of any kind, " +
                            "so it cannot declare a rows layout or a side blob.");
                    // A stored-type table is created WITHOUT ROWID; its primary key alone
                    // identifies a row.
                    t.NoRowId();
                    return;
                }

                // 1. One column per typed struct leaf, nullable where the struct column is.
                foreach (var column in StructColumns(node))
                {
                    // Struct leaves reuse MapType only for the column type; nullability comes from
                    // the flattened column, which also folds in enclosing nullable structs.
                    var column_type = MapType(node, column.Member).AddAs;
                    var c = t.AddColumn(column.Name, column_type);
                    if (column.Nullable)
                        c.Nullable();
                }

                // 2. Per-list count column, NonNull Integer with default 0, one per `ListCounts` list.
                if (node.Rows is { ListCounts: true } layout)
                {
                    // Default 0 lets existing rows gain the column with a valid count; the v7 step
                    // then fills in counts from the child rows.
                    foreach (var counted in CountColumns(node))
                        t.AddColumn(counted, ColumnType.Integer).Default(0L);
                }

                // 3. The blob column, unless the node's blob is not kept in this table.
                if (node.CoversEveryField ? !keepRowsBlob
                                        : node.Blob == BlobPlacement.Side && node.Name != keepSideBlobOf)
                    return;
                // A declared member with the blob column's name would be a duplicate column.
                if (node.Fields.Any(f => string.Equals(f.Name, blobColumn, StringComparison.OrdinalIgnoreCase)) ||
                    node.ForeignKeys.Any(fk => string.Equals(fk.Name, blobColumn, StringComparison.OrdinalIgnoreCase)) ||
                    string.Equals(node.Id.Name, blobColumn, StringComparison.OrdinalIgnoreCase))
                    throw new InvalidOperationException(
                        $"Sqlite.Declaration: {typeName} declares a member named '{blobColumn}', which " +
                        "collides with the emitted PELRAVIA blob column (D-60 #16). Rename the declared member " +
                        "-- the blob column is not optional, so this cannot be resolved by dropping it.");
                // Added last, so the blob is always the final column of the rows table.
                t.AddColumn(blobColumn, ColumnType.Blob);
            });

            // The key type is mapped again outside the table callback so the child and blob tables
            // reference the parent key with the same column type.
            var keyType = MapType(node, node.Id).AddAs;

            // A stored-type node has exactly one child table, for its single stored list.
            if (node.Promotion is { Kind: PromotionKind.Stored })
            {
                // More than one stored list would make StoredChildTable's Single() throw, so it is
                // rejected here with a clearer message.
                if (node.StoredLists.Count > 1)
                    throw new InvalidOperationException(
                        $"Sqlite.Declaration: {typeName} is a stored-type node with {node.StoredLists.Count} lists, " +
                        "but it has one child table, so it can declare one.");
                foreach (var list in node.StoredLists)
                    DefineChildTable(schema, node, new ChildTableDef(StoredChildTable(node), list, null), keyType, dictionaries);
                // A stored-type node skips the regular child tables and the blob table.
                continue;
            }
            if (node.StoredLists.Count > 0)
                throw new InvalidOperationException(
                    $"Sqlite.Declaration: {typeName} is not a stored-type node, so it cannot declare a stored list.");

            // Pass 2: one child table per emitted list path, after the parent table.
            foreach (var child in ChildTables(node))
                DefineChildTable(schema, node, child, keyType, dictionaries);

            // The blob table the node's bytes leave the rows table for.
            if (node.HasBlobTable)
                schema.DefineTable(BlobTable(node), t =>
                {
                    // The blob table shares the node's key as both primary key and reference to
                    // the rows table, so each node row has at most one blob row.
                    t.AddColumn(node.Id.Name, keyType)
                        .References(tableName, node.Id.Name);
                    t.SetPrimaryKey(node.Id.Name);
                    t.AddColumn(blobColumn, ColumnType.Blob);
                });
        }

        return schema;
    }

    /// <summary>
    /// One child table: the <c>(key, ord)</c> columns, the owner's <c>parent_ord</c> for an owner-relative
    /// list, and the element's value column or member columns. Interned members also get their dictionary
    /// table.
    /// </summary>
    private static void DefineChildTable(
        SchemaDefinition schema, NodeSchema node, ChildTableDef child, ColumnType keyType,
        HashSet<string> dictionaries)
    {
        var table = child.Table;
        var list = child.List;
        var stored = node.Promotion is { Kind: PromotionKind.Stored };
        // A stored-type node's list must hold a value.
        if (stored && list.Element is not ListElement.OfValue)
            throw new InvalidOperationException(
                $"Sqlite.Declaration: {node.Name}.{list.Name} is a list of scalars on a stored-type node, " +
                "whose list must hold a value.");
        // Dictionary tables: every interned member column names its dictionary table, with an integer
        // primary key and a unique index on the name.
        if (list.Element is ListElement.OfValue v)
            foreach (var member in v.Value.Fields.Where(f => f.Interned is not null))
            {
                if (!stored)
                    throw new InvalidOperationException(
                        $"Sqlite.Declaration: {node.Name}.{list.Name}.{member.Name} is interned, but " +
                        "only a stored-type node's list can intern.");
                if (member.Type != "string")
                    throw new InvalidOperationException(
                        $"Sqlite.Declaration: {node.Name}.{list.Name}.{member.Name} is interned and " +
                        $"declared '{member.Type}', but an interned member is a non-nullable string.");
                // HashSet.Add returns false for a dictionary already defined in this schema, so
                // two members interning into one dictionary define its table once.
                if (!dictionaries.Add(member.Interned!))
                    continue;
                schema.DefineTable(member.Interned!, t =>
                {
                    t.AddColumn(DictionaryIdColumn, ColumnType.Integer);
                    t.SetPrimaryKey(DictionaryIdColumn);
                    t.AddColumn(DictionaryNameColumn, ColumnType.Text);
                    t.AddIndex(RowsNames.DictionaryNameIndex(member.Interned!))
                        .OnColumns(DictionaryNameColumn)
                        .Unique();
                });
            }

        schema.DefineTable(table, t =>
        {
            // The parent key plus ord form the primary key below, so ordinals must be unique per
            // parent.
            t.AddColumn(node.Id.Name, keyType).References(node.Table, node.Id.Name);
            t.AddColumn(OrdColumn, ColumnType.Integer);
            // An owner-relative child carries its owner's ordinal.
            if (child.OwnerTable is not null)
                t.AddColumn("parent_ord", ColumnType.Integer);

            // Value-list rows carry their element beside the order columns.
            switch (list.Element)
            {
                case ListElement.Scalar scalar:
                {
                    var (scalarType, nullable) = MapType(node,
                        new FieldDef(ValueColumn, scalar.Type, FieldClass.Base));
                    var column = t.AddColumn(ValueColumn, scalarType);
                    if (nullable) column.Nullable();
                    break;
                }
                case ListElement.OfValue sv:
                {
                    foreach (var member in sv.Value.Fields)
                    {
                        if (member.Interned is not null)
                        {
                            // An interned member stores the dictionary id, not the string; the
                            // column references the dictionary's integer primary key.
                            t.AddColumn(DdlEmitter.InternedColumn(member), ColumnType.Integer)
                                .References(member.Interned, DictionaryIdColumn);
                            continue;
                        }
                        var (memberType, nullable) = MapType(node, member);
                        var memberColumn = t.AddColumn(
                            RowsNames.ItemColumn(member.Name, node.Id.Name), memberType);
                        if (nullable) memberColumn.Nullable();
                    }
                    break;
                }
                default:
                    throw new NotSupportedException(
                        $"Sqlite.Declaration: {node.Name}.{list.Name} has an unknown list element shape.");
            }
            t.SetPrimaryKey(node.Id.Name, OrdColumn);
            if (stored)
                t.NoRowId();
        });
    }

    /// <summary>
    /// Wraps the name in double quotes without escaping embedded quotes, so identifiers passed here
    /// must not contain one.
    /// </summary>
    private static string Q(string identifier) => "\"" + identifier + "\"";

    /// <summary>The column a dictionary-interned member becomes.</summary>
    public static string InternedColumn(FieldDef member) => RowsNames.InternedColumn(member.Name);

    /// <summary>The child table a stored-type node's list lands in.</summary>
    public static string StoredChildTable(NodeSchema node) =>
        RowsNames.ChildTable(node.Table, node.StoredLists.Single().Name);

    /// <summary>Every struct column this node's table carries, in creation order.</summary>
    public static IReadOnlyList<StructColumnDef> StructColumns(NodeSchema node) => Flatten(node).Structs;

    /// <summary>
    /// Emitted child tables for <paramref name="node"/> in creation order (owners before dependents on
    /// nested lists).
    /// </summary>
    public static IReadOnlyList<ChildTableDef> ChildTables(NodeSchema node) => Flatten(node).Children;

    /// <summary>Count-column names per list path, in creation order (see also <c>CountColumn</c>).</summary>
    public static IReadOnlyList<string> CountColumns(NodeSchema node) => Flatten(node).Counts;

    private static (List<StructColumnDef> Structs, List<ChildTableDef> Children, List<string> Counts) Flatten(
        NodeSchema node)
    {
        var columns = new List<StructColumnDef>();
        var tables = new List<ChildTableDef>();
        var counts = new List<string>();
        void AddList(string path, ListDef list)
        {
            // A nested list's child table name is derived from its owner's child table, and the
            // owner is added first, keeping owners before dependents.
            var table = RowsNames.ChildTable(node.Table, path);
            tables.Add(new(table, list, null));
            counts.Add(RowsNames.CountColumn(path));
            // A list of value-structs pairs each member list with its own child table and counts column.
            if (list.Element is ListElement.OfValue sv)
                foreach (var sub in sv.Value.Lists)
                {
                    tables.Add(new(RowsNames.ChildTable(table, sub.Name), sub, table));
                    // The count name for a sub-list uses the struct-column path, e.g. path "tags"
                    // and sub-list "names" are joined by RowsNames.StructColumn.
                    counts.Add(RowsNames.CountColumn(RowsNames.StructColumn(path, sub.Name)));
                }
        }
        void Walk(StructDef s, string path, bool outerNullable)
        {
            // Nullability cascades from an enclosing nullable struct.
            var nullable = outerNullable || s.Nullable;
            // The presence column is always nullable bool and comes before the struct's leaf
            // columns.
            if (RowsNames.HasPresenceColumn(s.Nullable, s.Value.Fields.Select(f => f.Type)))
                columns.Add(new StructColumnDef(path, s.Value, new(s.Name, "bool?", FieldClass.Base), true, IsPresence: true));
            foreach (var field in s.Value.Fields)
                columns.Add(new StructColumnDef(RowsNames.StructColumn(path, field.Name), s.Value, field,
                    nullable || MapType(node, field).Nullable));
            foreach (var list in s.Value.Lists)
                AddList(RowsNames.StructColumn(path, list.Name), list);
            foreach (var sub in s.Value.Structs)
                Walk(sub, RowsNames.StructColumn(path, sub.Name), nullable);
        }
        // A node with no rows layout yields three empty lists, so no struct, child or count
        // columns are emitted.
        foreach (var list in node.Rows?.Lists ?? [])
            AddList(list.Name, list);
        foreach (var s in node.Rows?.Structs ?? [])
            Walk(s, s.Name, false);
        return (columns, tables, counts);
    }

    /// <summary>The count column for a <c>ListCounts</c> list.</summary>
    public static string CountColumn(ListDef list) => RowsNames.CountColumn(list.Name);

    /// <summary>The blob table a node's bytes move to.</summary>
    public static string BlobTable(NodeSchema node) => RowsNames.BlobTable(node.Table);

    /// <summary>
    /// The DDL type and nullability a declared field gets. <c>long</c>, <c>int</c> and <c>bool</c> →
    /// <c>INTEGER</c>, <c>string</c> → <c>TEXT</c>, <c>double</c> → <c>REAL</c>, <c>System.Guid</c>,
    /// <c>System.Sooid</c> and <c>System.Byte[]</c> → <c>BLOB</c>. A type with no scalar column mapping is a
    /// <c>NotSupportedException</c> in <em>both</em> nullabilities.
    /// </summary>
    public static (ColumnType AddAs, bool Nullable) MapType(NodeSchema node, FieldDef field)
    {
        var t = field.Type;
        // Nullability is decided by RowsNames from the full type string, before the trailing '?'
        // is stripped for the lookup below.
        var nullable = RowsNames.ColumnCanBeNull(t);
        // Only one trailing '?' is removed; "long?" looks up "long".
        var nonNull = t.EndsWith("?", StringComparison.Ordinal) ? t[..^1] : t;
        ColumnType? type = nonNull switch
        {
            "long" => ColumnType.Integer,
            "int" => ColumnType.Integer,
            "string" => ColumnType.Text,
            "double" => ColumnType.Real,
            "bool" => ColumnType.Integer, // SQLite has no Boolean storage class
            "System.Guid" => ColumnType.Blob,
            "System.Sooid" => ColumnType.Blob,
            "System.Byte[]" => ColumnType.Blob,
            _ => null,
        };
        // Unmapped types throw whether or not they were declared nullable, because the lookup runs
        // on the stripped name.
        if (type is not { } column)
            throw new NotSupportedException(
                $"Sqlite.Declaration DDL emission: {node.Name}.{field.Name} has type '{t}', which has " +
                "no scalar-column mapping. Add an explicit case to DdlEmitter.MapType before promoting a field " +
                "of this type to DDL -- an unmapped type must fail generation, not silently drop the column.");
        return (column, nullable);
    }

    /// <summary>The catalog nodes the current schema emits, in emission order.</summary>
    public static readonly IReadOnlyList<string> EmittedTypes =
    [
        "LocalTrack", "MetadataTrack", "TrackOverlay", "FileKeyData", "LocalTrackTags",
    ];

    /// <param name="Name">The column's name.</param>
    /// <param name="Value">The value schema the leaf belongs to.</param>
    /// <param name="Member">The leaf field within <paramref name="Value"/>.</param>
    /// <param name="Nullable">Whether the column is nullable.</param>
    /// <param name="IsPresence">Whether the column is a nullable struct's presence column.</param>
    public sealed record StructColumnDef(
        string Name,
        ValueSchema Value,
        FieldDef Member,
        bool Nullable,
        bool IsPresence = false);

    /// <param name="Table">The table's own name.</param>
    /// <param name="List">The list whose elements it holds.</param>
    /// <param name="OwnerTable">
    /// The table owning <paramref name="List"/>, for an element list of an owner-relative list;
    /// <c>null</c> otherwise.
    /// </param>
    public sealed record ChildTableDef(string Table, ListDef List, string? OwnerTable)
    {
        /// <summary>
        /// Lets callers deconstruct into table and list, leaving OwnerTable out.
        /// </summary>
        public void Deconstruct(out string table, out ListDef list)
        {
            table = Table;
            list = List;
        }
    }
}
