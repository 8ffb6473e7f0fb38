namespace Sqlite.Kv;

/// <summary>
/// How a SQLite failure classifies for machine branching. Anything not yet mapped is
/// <see cref="Other"/>; add a case only when a caller branches on it.
/// </summary>
public enum SqliteFailure
{
    /// <summary>
    /// First member, value 0, so an unset value reads as Other.
    /// </summary>
    Other,
    /// <summary>The database file/directory can't be opened, or a connection is locked (busy/locked).</summary>
    StorageUnavailable,
    /// <summary>Disk full or I/O error.</summary>
    CheckTheDisk,
}
