namespace LevelDb.Platform.Shared;
using System.IO;

/// <summary>
/// Abstract base class for LevelDB Storage Checker logic, which used Drive info methods.
/// </summary>
/// <seealso cref="LevelDb.ILevelDbStorageCheck" />
public abstract class DriveInfoLevelDbStorageCheckBase : ILevelDbStorageCheck
{
    /// <summary>
    /// Gets a value indicating whether DB checks disk on I/O error.
    /// </summary>
    /// <value>
    ///   <c>true</c> if I/O error should force disk checks for LevelDB operations; otherwise, <c>false</c>.
    /// </value>
    public bool ChecksDiskOnIOError => false;

    /// <summary>
    /// Gets the available free space at the disk with provided parameter
    /// </summary>
    /// <param name="dir"></param>
    /// <returns></returns>
    public long? AvailableFreeSpace(string dir)
    {
        // DriveInfo throws ArgumentException when no drive can be found from the path, so null
        // means the free space is unknown rather than zero.
        try
        {
            // The figure reflects per-user quotas, so it can be lower than the drive's total free
            // space.
            return new DriveInfo(dir).AvailableFreeSpace;
        }
        catch (System.ArgumentException)
        {
            //Cant determine drive letter from the string
            return null;
        }
    }
}
