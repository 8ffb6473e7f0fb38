namespace Sqlite.Kv;

/// <summary>
/// The kind of one pending typed operation.
/// </summary>
public enum PendingTypedKind
{
    /// <summary>
    /// Explicit values keep each kind's number fixed if members are reordered.
    /// </summary>
    Upsert = 0,
    Delete = 1,
}
