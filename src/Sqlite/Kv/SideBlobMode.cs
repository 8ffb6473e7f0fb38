namespace Sqlite.Kv;

/// <summary>
/// What a commit does with the optional side blob: keep it, set it, or delete it.
/// </summary>
public enum SideBlobMode
{
    /// <summary>
    /// Keep is 0, so a default value leaves the side blob unchanged.
    /// </summary>
    Keep = 0,
    Set = 1,
    Delete = 2,
}
