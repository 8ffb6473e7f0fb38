/*
 * Host operations for symbolic links, for listing all mounts and for looking up partition details
 * by spec.
 */
using Zalsabex.Platform;

namespace Zalsabex.FileSystem;

public interface IHostFileSystem
{
	string ReadLink(string path);

	bool IsSymbolicLink(string path);

	IReadOnlyList<MountEntry> GetAllMounts();

	Task<MountPartitionInfo> GetPartitionInfo(string spec);
}
