/*
 * Holds one filesystem entry: its name, full path, creation and last-write times as raw long
 * values, and whether it is a file. Anything that is not a file counts as a directory.
 */
using System.IO;

namespace Eldelin.IO
{
	public struct DirectoryEntry
	{
		public string Name { get; private set; }
		public string FullPath { get; set; }
		public long CreationTimeUtc { get; private set; }
		public long LastWriteTimeUtc { get; private set; }
		public bool IsFile { get; private set; }
		public bool IsDirectory { get { return !IsFile; } }

		public DirectoryEntry(string parentdir, string name, long ctime, long mtime, bool isfile)
			: this()
		{
			Name = name;
			FullPath = Path.Combine(parentdir, name);
			CreationTimeUtc = ctime;
			LastWriteTimeUtc = mtime;
			IsFile = isfile;
		}

		public DirectoryEntry(string fullpath, long ctime, long mtime, bool isfile)
			: this()
		{
			// Name is everything after the last platform separator. If there is no separator,
			// LastIndexOf returns -1, so the whole string is kept. For example, "a/b.txt" gives
			// "b.txt" on Unix.
			Name = fullpath.Substring(fullpath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
			FullPath = fullpath;
			CreationTimeUtc = ctime;
			LastWriteTimeUtc = mtime;
			IsFile = isfile;
		}

		public override string ToString()
		{
			return string.Format("Entry[{0}:Path={1},CreationTimeUtc={2},LastWriteTimeUtc={3}]", IsDirectory ? "d" : "f", FullPath, CreationTimeUtc, LastWriteTimeUtc);
		}
	}
}
