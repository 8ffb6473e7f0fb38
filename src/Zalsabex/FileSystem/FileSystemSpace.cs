/*
 * Byte counts for total and available space on one file system.
 */
namespace Zalsabex.FileSystem;

public sealed class FileSystemSpace
{
    public ulong TotalBytes { get; set; }
    public ulong AvailableBytes { get; set; }
}
