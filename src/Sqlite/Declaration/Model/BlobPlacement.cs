namespace Sqlite.Declaration.Model;

/// <summary>
/// Where to write a blob value.
/// </summary>
public enum BlobPlacement
{
    /// <summary>
    /// Zero is the default, so an unset placement stores the blob inside the database.
    /// </summary>
    Inline = 0,
    Side = 1
}
