/*
 * Static helpers that forward symbolic-link checks and link resolution for a path to
 * FileSystemAccess.HostFileSystem.
 */
using Zalsabex.Platform;

namespace Zalsabex.FileSystem;

public sealed class FileSystemUtils
{
	public static string ReadLink(string path)
	{
		return FileSystemAccess.HostFileSystem.ReadLink(path);
	}

	public static bool IsSymbolicLink(string path) => FileSystemAccess.HostFileSystem.IsSymbolicLink(path);
}
