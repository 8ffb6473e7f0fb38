using System;
using System.Collections.Generic;
using System.Linq;

namespace Sqlite.Schema;

/// <summary>
/// Represents the definition of an index on a database table.
/// </summary>
public class IndexDefinition
{
    /// <summary>
    /// Kept private so columns are added only through OnColumns; Columns exposes a read-only view
    /// of this list.
    /// </summary>
    private readonly List<string> _columns = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="IndexDefinition"/> class.
    /// </summary>
    /// <param name="name">The name of the index.</param>
    /// <param name="tableName">The table to create the index on.</param>
    public IndexDefinition(string name, string tableName)
    {
        Name = name;
        TableName = tableName;
        IsUnique = false;
        WhereClause = null;
    }

    /// <summary>
    /// Gets or sets the name of the index.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Gets or sets the name of the table to create the index on.
    /// </summary>
    public string TableName { get; set; }

    /// <summary>
    /// Gets the columns to include in the index.
    /// </summary>
    public IReadOnlyList<string> Columns => _columns;

    /// <summary>
    /// Gets or sets a value indicating whether the index is unique.
    /// </summary>
    public bool IsUnique { get; set; }

    /// <summary>
    /// Gets or sets the WHERE clause for a partial index.
    /// </summary>
    public string WhereClause { get; set; }

    /// <summary>
    /// Specifies the columns to include in the index.
    /// </summary>
    /// <param name="columns">The columns to include in the index.</param>
    /// <returns>The current <see cref="IndexDefinition"/> instance for chaining.</returns>
    public IndexDefinition OnColumns(params string[] columns)
    {
        // Columns are appended, not replaced: calling OnColumns twice yields the union in call
        // order, and duplicates are kept.
        _columns.AddRange(columns);
        return this;
    }

    /// <summary>
    /// Converts the index definition to a SQL CREATE INDEX statement.
    /// </summary>
    /// <returns>The CREATE INDEX statement.</returns>
    /// <exception cref="InvalidOperationException">Thrown if no columns are defined for the index.</exception>
    public string ToSql()
    {
        // An index with no columns is not valid SQL, so this fails early instead of emitting empty
        // parentheses.
        if (Columns.Count == 0)
        {
            throw new InvalidOperationException($"Index {Name} has no columns defined");
        }

        var parts = new List<string>();
        parts.Add("CREATE");
        if (IsUnique)
        {
            parts.Add("UNIQUE");
        }

        parts.Add("INDEX");
        parts.Add(Sql.Quote(Name));
        parts.Add("ON");
        parts.Add(Sql.Quote(TableName));

        // Each column name is quoted separately, and list order sets the index key order.
        var cols = Columns.Select(Sql.Quote);
        parts.Add("(" + string.Join(", ", cols) + ")");

        // Null and empty clauses are both treated as "no partial index".
        if (!string.IsNullOrEmpty(WhereClause))
        {
            parts.Add("WHERE");
            // The predicate is inserted verbatim with no quoting, so it must already be a complete
            // SQL expression.
            parts.Add(WhereClause);
        }

        return string.Join(" ", parts);
    }

    /// <summary>
    /// Marks the index as unique, ensuring no duplicate values for indexed columns.
    /// </summary>
    /// <returns>The current <see cref="IndexDefinition"/> instance.</returns>
    public IndexDefinition Unique()
    {
        IsUnique = true;
        return this;
    }

    /// <summary>
    /// Specifies a WHERE clause for a partial index, limiting index entries to rows that satisfy a condition.
    /// </summary>
    /// <param name="whereClause">SQL expression defining the index predicate.</param>
    /// <returns>The current <see cref="IndexDefinition"/> instance for chaining.</returns>
    public IndexDefinition Where(string whereClause)
    {
        WhereClause = whereClause;
        return this;
    }
}
