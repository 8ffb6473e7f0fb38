/*
 * Builds a CREATE INDEX statement for one table. Columns are collected through chained AddColumn
 * calls, and their call order becomes the index's column order. ToSql then quotes the index, table
 * and column names.
 */
namespace Sqlite.Schema;

/// <summary>
/// Represents a database index definition.
/// </summary>
public class IndexDefinition
{
    public string Name { get; init; } = null!;
    public string TableName { get; init; } = null!;
    public bool Unique { get; init; }

    private readonly List<string> _columns;
    public IReadOnlyList<string> Columns => _columns;

    public IndexDefinition(string name, string tableName)
    {
        Name = name;
        TableName = tableName;
        _columns = new List<string>();
    }

    public IndexDefinition AddColumn(string column)
    {
        _columns.Add(column);
        return this;
    }

    public string ToSql()
    {
        var sql = new System.Text.StringBuilder();
        sql.Append("CREATE ");
        if (Unique) sql.Append("UNIQUE ");
        sql.Append("INDEX ");
        sql.Append(Sql.Quote(Name));
        sql.Append(" ON ");
        sql.Append(Sql.Quote(TableName));
        sql.Append(" (");
        // Example: index ix on table t with columns a then b gives CREATE INDEX "ix" ON "t" ("a",
        // "b").
        sql.Append(string.Join(", ", Columns.Select(Sql.Quote)));
        sql.Append(")");
        return sql.ToString();
    }
}
