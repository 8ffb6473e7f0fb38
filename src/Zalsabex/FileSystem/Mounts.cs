/*
 * Static mount helpers forwarding to FileSystemAccess.HostFileSystem; the partition lookup passes
 * only the mount's Spec.
 */
namespace Zalsabex.FileSystem;

public static class Mounts
{
	public static IReadOnlyList<MountEntry> GetAllMounts() => FileSystemAccess.HostFileSystem.GetAllMounts();

	public static Task<MountPartitionInfo> GetPartitionInfo(MountEntry mount) => FileSystemAccess.HostFileSystem.GetPartitionInfo(mount.Spec);
}
