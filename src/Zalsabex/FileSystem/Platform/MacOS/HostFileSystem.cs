/*
 * Declares two sealed macOS classes, each inheriting a shared Unix base and adding no members.
 */
using Zalsabex.FileSystem.Platform.Shared;

namespace Zalsabex.FileSystem.Platform.MacOS
{
	public sealed class UnixDirectoryWatcherFactory : UnixDirectoryWatcherFactoryBase
	{
	}

	public sealed class UnixHostFileSystem : UnixHostFileSystemBase
	{
	}
}
