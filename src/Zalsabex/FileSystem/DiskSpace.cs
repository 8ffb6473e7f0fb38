/*
 * Static entry point forwarding total and free space queries for a path to
 * FileSystemAccess.DiskSpace.
 */
using Zalsabex.Platform;

namespace Zalsabex.FileSystem;

public sealed class DiskSpace
{
	public static bool Get(string path, out ulong total, out ulong free) => FileSystemAccess.DiskSpace.Get(path, out total, out free);
}
