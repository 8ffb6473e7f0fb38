/*
 * Turns one column's settings into its clause inside a CREATE TABLE statement. ToSql quotes the
 * name, maps the ColumnType to its SQLite keyword through TypeToSql, then appends constraint
 * keywords in a fixed order. ForeignKey is not written here: TableDefinition emits it as a
 * separate table constraint.
 */
namespace Sqlite.Schema;

/// <summary>
/// Represents a database column definition.
/// </summary>
public class ColumnDefinition
{
    public string Name { get; set; } = null!;
    public ColumnType Type { get; set; }
    public bool Nullable { get; init; }
    public bool PrimaryKey { get; init; }
    public bool Unique { get; init; }
    public string? DefaultValue { get; init; }
    public ForeignKeyRef? ForeignKey { get; init; }

    public ColumnDefinition(string name, ColumnType type)
    {
        Name = name;
        Type = type;
    }

    public string ToSql()
    {
        var sb = new System.Text.StringBuilder();
        sb.Append(Sql.Quote(Name));
        sb.Append(" ");
        sb.Append(TypeToSql(Type));

        if (PrimaryKey) sb.Append(" PRIMARY KEY");
        // Nullable defaults to false, so a column gets NOT NULL unless Nullable is set.
        if (!Nullable) sb.Append(" NOT NULL");
        // Example: with PrimaryKey and Unique both true, the clause ends "PRIMARY KEY NOT NULL"
        // with no UNIQUE.
        if (Unique && !PrimaryKey) sb.Append(" UNIQUE");
        // DefaultValue is appended as raw SQL, unquoted, so a text default must carry its own
        // quotes, e.g. "'x'" gives DEFAULT 'x'.
        if (DefaultValue != null) sb.Append(" DEFAULT ").Append(DefaultValue);

        return sb.ToString();
    }

    private string TypeToSql(ColumnType type)
    {
        return type switch
        {
            ColumnType.Integer => "INTEGER",
            ColumnType.Real => "REAL",
            ColumnType.Text => "TEXT",
            ColumnType.Blob => "BLOB",
            _ => throw new ArgumentException($"Unknown column type: {type}")
        };
    }
}

/// <summary>
/// Basic column types supported by Sqlite.Schema.
/// </summary>
public enum ColumnType
{
    Integer,
    Real,
    Text,
    Blob
}
