using System.Text;
using System.Text.RegularExpressions;

namespace Sqlite.Schema;

/// <summary>
/// Represents a database table definition.
/// </summary>
public class TableDefinition
{
    private readonly List<ColumnDefinition> _columns = new List<ColumnDefinition>();
    private readonly List<IndexDefinition> _indices = new List<IndexDefinition>();
    private readonly List<string> _primaryKey = new List<string>();
    private bool _autoIncrement;

    /// <param name="sql">A CREATE TABLE statement as SQLite stores it.</param>
    /// <returns>True if the statement declares WITHOUT ROWID, false otherwise.</returns>
    /// <remarks>
    /// Only the text after the last closing parenthesis is searched, so a
    /// column DEFAULT carrying the same words does not count, and any run of
    /// whitespace between the two words is accepted.
    /// </remarks>
    public static bool DdlDeclaresWithoutRowId(string sql)
    {
        if (string.IsNullOrEmpty(sql)) return false;
        // The last ')' ends the column list, so only table options such as WITHOUT ROWID come
        // after it.
        var last_close_paren = sql.LastIndexOf(')');
        if (last_close_paren < 0) return false;
        // Whitespace runs are collapsed first, so "WITHOUT\n  ROWID" matches the same as a single
        // space.
        var tail = Regex.Replace(sql.Substring(last_close_paren + 1), "\\s+", " ");
        return tail.IndexOf("WITHOUT ROWID", StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Renaming through this setter does not update TableName on indexes already added.
    /// </summary>
    public string Name { get; set; }
    public IReadOnlyList<ColumnDefinition> Columns => _columns;
    public IReadOnlyList<IndexDefinition> Indices => _indices;
    public IReadOnlyList<string> PrimaryKey => _primaryKey;
    public bool AutoIncrement => _autoIncrement;
    public bool WithoutRowId { get; set; }

    public TableDefinition(string name)
    {
        Name = name;
    }

    public ColumnDefinition AddColumn(string name, ColumnType type)
    {
        // Only column names are checked for duplicates; the index names this table declares are
        // checked by SchemaDefinition.
        if (_columns.Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)))
        {
            throw new InvalidOperationException(
                $"Sqlite.Schema: table '{Name}' already declares a column named '{name}' " +
                $"(SQLite compares column names case-insensitively).");
        }

        var column = new ColumnDefinition(name, type);
        _columns.Add(column);
        return column;
    }

    public IndexDefinition AddIndex(string name)
    {
        // The index keeps the table name as it is now, so renaming the table later leaves the
        // index pointing at the old name.
        var index = new IndexDefinition(name, Name);
        _indices.Add(index);
        return index;
    }

    /// <summary>Declare a table-level PRIMARY KEY: exactly one key per
    /// table. Every column must already be declared, so a typo fails here
    /// rather than as a DDL error far from the line that caused it.</summary>
    /// <param name="columns">Columns forming the key, in order.</param>
    public TableDefinition SetPrimaryKey(params string[] columns)
        => SetPrimaryKey(autoIncrement: false, columns);

    /// <param name="autoIncrement">Declare AUTOINCREMENT, so a deleted rowid
    /// is never reissued. SQLite allows it only on a single-column INTEGER
    /// key, so anything else is refused.</param>
    /// <param name="columns">Columns forming the key, in order.</param>
    public TableDefinition SetPrimaryKey(bool autoIncrement, params string[] columns)
    {
        if (columns == null || columns.Length == 0)
        {
            throw new ArgumentException("Sqlite.Schema: table '" + Name + "' primary key needs at least one column.", nameof(columns));
        }
        // A second call throws even when the columns match, so a key cannot be replaced or
        // extended.
        if (_primaryKey.Count > 0)
        {
            throw new InvalidOperationException(
                $"Sqlite.Schema: table '{Name}' already declares a primary key " +
                $"({String.Join(", ", _primaryKey)}). A table has one.");
        }
        foreach (var column in columns)
        {
            // Every column is checked before AUTOINCREMENT is checked, so an undeclared column is
            // reported first.
            if (!_columns.Any(c => String.Equals(c.Name, column, StringComparison.OrdinalIgnoreCase)))
            {
                throw new InvalidOperationException(
                    $"Sqlite.Schema: table '{Name}' primary key names column '{column}', which the " +
                    $"table does not declare. Declare the column first.");
            }
        }
        if (autoIncrement)
        {
            if (columns.Length != 1)
            {
                throw new InvalidOperationException(
                    $"Sqlite.Schema: table '{Name}' asks for AUTOINCREMENT on a {columns.Length}-column " +
                    $"primary key; SQLite allows it only on a single-column INTEGER key.");
            }
            // First cannot fail here because the loop above has already confirmed this column
            // exists.
            var key_column = _columns.First(c => string.Equals(c.Name, columns[0], StringComparison.OrdinalIgnoreCase));
            if (key_column.Type != ColumnType.Integer)
            {
                throw new InvalidOperationException(
                    $"Sqlite.Schema: table '{Name}' asks for AUTOINCREMENT on key column " +
                    $"'{key_column.Name}', which is {key_column.Type}; SQLite allows it only on INTEGER.");
            }
        }

        // The columns are stored as the caller wrote them, not as the column declared them, so
        // "ID" stays "ID" even for a column "Id".
        _primaryKey.AddRange(columns);
        _autoIncrement = autoIncrement;
        return this;
    }

    /// <summary>Declare WITHOUT ROWID: the key itself is the table's
    /// storage rather than a second path to a separate rowid.</summary>
    public TableDefinition NoRowId()
    {
        WithoutRowId = true;
        return this;
    }

    /// <summary>
    /// A copy of this table under another name, with the same columns, key
    /// and rowid setting. Indices are not copied.
    /// </summary>
    public TableDefinition WithNameForCreateTable(string newName)
    {
        var copy = new TableDefinition(newName);
        // The copy shares the same ColumnDefinition objects; setting Name or Type on one changes
        // both tables.
        copy._columns.AddRange(_columns);
        copy._primaryKey.AddRange(_primaryKey);
        copy._autoIncrement = _autoIncrement;
        copy.WithoutRowId = WithoutRowId;
        return copy;
    }

    public string ToCreateTableSql()
    {
        // SQLite refuses a CREATE TABLE with no columns, so this fails here with the table's name.
        if (_columns.Count == 0)
        {
            throw new InvalidOperationException($"Table {Name} has no columns defined");
        }

        var sql = new StringBuilder();
        sql.Append("CREATE TABLE ");
        sql.Append(Sql.Quote(Name));
        sql.AppendLine(" (");

        var columnDefinitions = new List<string>();
        foreach (var column in _columns)
        {
            columnDefinitions.Add("  " + column.ToSql());
        }

        if (_primaryKey.Count > 0)
        {
            var key = String.Join(", ", _primaryKey.Select(Sql.Quote));
            // Gives "PRIMARY KEY ("id" AUTOINCREMENT)" for a single-column key; SetPrimaryKey
            // refuses AUTOINCREMENT on any other key.
            columnDefinitions.Add("  PRIMARY KEY (" + key + (_autoIncrement ? " AUTOINCREMENT" : "") + ")");
        }

        // One FOREIGN KEY clause is written per referencing column, after the key and in column
        // order.
        foreach (var column in _columns)
        {
            if (column.ForeignKey != null)
            {
                var fk = column.ForeignKey;
                var constraint = new StringBuilder();
                constraint.Append("  FOREIGN KEY (");
                constraint.Append(Sql.Quote(column.Name));
                constraint.Append(") REFERENCES ");
                constraint.Append(Sql.Quote(fk.Table));
                constraint.Append(" (");
                constraint.Append(Sql.Quote(fk.Column));
                constraint.Append(")");
                // NO ACTION is SQLite's default, so it is left out and the emitted text is the
                // same either way.
                if (fk.OnDelete != ForeignKeyAction.NoAction)
                {
                    constraint.Append(" ON DELETE ");
                    constraint.Append(ForeignKeyActionToSql(fk.OnDelete));
                }
                if (fk.OnUpdate != ForeignKeyAction.NoAction)
                {
                    constraint.Append(" ON UPDATE ");
                    constraint.Append(ForeignKeyActionToSql(fk.OnUpdate));
                }
                columnDefinitions.Add(constraint.ToString());
            }
        }

        // Joins lines with a bare "\n" while AppendLine uses the platform's newline, so on Windows
        // the text mixes line endings.
        sql.AppendLine(string.Join(",\n", columnDefinitions));
        sql.Append(")");
        if (WithoutRowId) sql.Append(" WITHOUT ROWID");

        return sql.ToString();
    }

    public List<string> ToCreateIndexSql()
    {
        return Indices.Select(idx => idx.ToSql()).ToList();
    }

    private string ForeignKeyActionToSql(ForeignKeyAction action)
    {
        return action switch
        {
            ForeignKeyAction.NoAction => "NO ACTION",
            ForeignKeyAction.Restrict => "RESTRICT",
            ForeignKeyAction.SetNull => "SET NULL",
            ForeignKeyAction.SetDefault => "SET DEFAULT",
            _ => throw new ArgumentException($"Unknown foreign key action: {action}")
        };
    }
}
