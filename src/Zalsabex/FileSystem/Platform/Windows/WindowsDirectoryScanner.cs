using System;
using System.Collections.Generic;
using System.IO;
using Eldelin.IO;

namespace Zalsabex.FileSystem.Platform.Windows
{
	public sealed class WindowsDirectoryScanner : IDirectoryScanner
	{
		/// <summary>
		/// Lists files and directories under path, with both times as UTC ticks. A directory the
		/// predicate skips is left out with its subtree; a subdirectory that cannot be read is
		/// left out, while an unreadable path throws.
		/// </summary>
		public IList<DirectoryEntry> Scan(string path, bool recurse, Predicate<string> cb_shouldskipdir)
		{
			var ret = new List<DirectoryEntry>();
			Add(ret, new DirectoryInfo(path), recurse, cb_shouldskipdir);
			return ret;
		}

		static void Add(List<DirectoryEntry> ret, DirectoryInfo dir, bool recurse, Predicate<string> cb_shouldskipdir)
		{
			foreach (var info in dir.EnumerateFileSystemInfos())
			{
				bool isfile = (info.Attributes & FileAttributes.Directory) == 0;
				if (!isfile && cb_shouldskipdir != null && cb_shouldskipdir(info.FullName))
					continue;

				ret.Add(new DirectoryEntry(info.FullName, info.CreationTimeUtc.Ticks, info.LastWriteTimeUtc.Ticks, isfile));

				if (!isfile && recurse && info.LinkTarget == null)
				{
					try
					{
						Add(ret, (DirectoryInfo)info, recurse, cb_shouldskipdir);
					}
					catch (Exception e) when (e is IOException or UnauthorizedAccessException)
					{
					}
				}
			}
		}
	}
}
