/*
 * Creates a watcher for a path that includes subdirectories unless told otherwise.
 */
namespace Zalsabex.FileSystem;

public interface IDirectoryWatcherFactory
{
	IDirectoryWatcher Create(string path, bool includesubs = true);
}
