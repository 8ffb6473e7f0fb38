namespace Sqlite.Schema;

/// <summary>
/// A column's reference to a column of another table, with the actions
/// taken when the referenced row is deleted or updated.
/// </summary>
public record ForeignKeyRef
{
    public string Table { get; init; } = null!;
    public string Column { get; init; } = null!;
    /// <summary>
    /// Left unset, both actions are NoAction (0), which the generated DDL leaves out.
    /// </summary>
    public ForeignKeyAction OnDelete { get; init; }
    public ForeignKeyAction OnUpdate { get; init; }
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
