namespace Sqlite.Schema;

/// <summary>
/// A foreign key reference: this column points at another table's column.
/// </summary>
public sealed class ForeignKeyRef
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ForeignKeyRef"/> class.
    /// </summary>
    /// <param name="table">The referenced table.</param>
    /// <param name="column">The referenced column in <paramref name="table"/>.</param>
    /// <param name="onDelete">The action when the referenced row is deleted.</param>
    /// <param name="onUpdate">The action when the referenced row is updated.</param>
    public ForeignKeyRef(string table, string column, ForeignKeyAction onDelete, ForeignKeyAction onUpdate)
    {
        // All members are get-only, so a reference cannot change after construction;
        // ColumnDefinition.References replaces the whole object instead of editing it.
        Table = table;
        // No check here; ColumnDefinition.References substitutes "id" for null before calling, but
        // direct callers can pass null.
        Column = column;
        OnDelete = onDelete;
        OnUpdate = onUpdate;
    }

    /// <summary>
    /// Gets the referenced table.
    /// </summary>
    public string Table { get; }

    /// <summary>
    /// Gets the referenced column.
    /// </summary>
    public string Column { get; }

    /// <summary>
    /// Gets the action when the referenced row is deleted.
    /// </summary>
    public ForeignKeyAction OnDelete { get; }

    /// <summary>
    /// Gets the action when the referenced row is updated.
    /// </summary>
    public ForeignKeyAction OnUpdate { get; }
}

/// <summary>
/// Referential actions for a foreign key.
/// </summary>
public enum ForeignKeyAction
{
    NoAction = 0,
    Restrict = 1,
    SetNull = 2,
    SetDefault = 3
}
