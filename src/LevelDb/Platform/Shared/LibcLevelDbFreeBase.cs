namespace LevelDb.Platform.Shared;

using System.Runtime.InteropServices;

/// <summary>
/// Abstract base for libc free implementation for LevelDB.
/// </summary>
/// <seealso cref="LevelDb.ILevelDbFree" />
public abstract class LibcLevelDbFreeBase: ILevelDbFree
{
    /// <summary>
    /// Memory from leveldb_get and error strings comes from the C allocator, so it must be released
    /// with libc free and not a .NET allocator.
    /// </summary>
    [DllImport("libc")]
    private static extern void free(nint val);

    /// <summary>
    /// Frees the memory
    /// </summary>
    /// <param name="ptr">The PTR.</param>
    public void Free(nint ptr) =>
        free(ptr);
}
