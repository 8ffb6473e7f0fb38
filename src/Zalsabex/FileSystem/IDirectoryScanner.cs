/*
 * Lists entries under a path, optionally recursing, and consults a callback to decide which
 * directories to skip.
 */
using Eldelin.IO;

namespace Zalsabex.FileSystem;

public interface IDirectoryScanner
{
	IList<DirectoryEntry> Scan(string path, bool recurse, Predicate<string> cb_shouldskipdir);
}
