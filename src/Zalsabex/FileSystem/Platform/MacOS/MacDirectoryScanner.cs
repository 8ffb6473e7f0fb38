using System.IO;
using Zalsabex.FileSystem.Platform.Shared;

namespace Zalsabex.FileSystem.Platform.MacOS
{
	public sealed class MacDirectoryScanner : FtsDirectoryScannerBase
	{
		protected override unsafe void ReadTimes(string fullpath, FTSENT* ent, out long ctime, out long mtime)
		{
			// The FTS API doesn't provide this, and in Core's usage, we only ever needed times for
			// `FTS_F`s, so this is currently implemented in managed code.
			// We also use UTC everywhere for performance reasons: the below operations
			// are expensive
			var fi = new FileInfo(fullpath);
			// Both times are returned as UTC ticks.
			ctime = fi.CreationTimeUtc.Ticks;
			mtime = fi.LastWriteTimeUtc.Ticks;
		}
	}
}
