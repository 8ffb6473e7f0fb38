namespace LevelDb;

/// <summary>
/// The platform answer the storage fault path needs: whether an IO error is checked against the
/// disk at all, and the free space on the volume a directory sits on, or null when that is unknown.
/// </summary>
public interface ILevelDbStorageCheck
{
    /// <summary>
    /// False leaves an unrecognised IO error to stand as corruption, with no disk check.
    /// </summary>
    bool ChecksDiskOnIOError { get; }
    /// <summary>
    /// Bytes free on the directory's volume, or null when that is unknown.
    /// </summary>
    long? AvailableFreeSpace(string dir);
}
