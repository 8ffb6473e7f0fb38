/*
 * A static front over DirectoryScanner.Scan. Scan lists one directory with no recursion and a null
 * predicate. RecursiveScan descends and passes the caller's cb_shouldskipdir straight through.
 */
using System;
using System.Collections.Generic;
using static Zalsabex.FileSystem.FileSystemAccess;

namespace Eldelin.IO
{
	public static class FastDirectoryScanner
	{
		public static IList<DirectoryEntry> Scan(string path)
		{
			return Scan(path, false, null);
		}
		public static IList<DirectoryEntry> RecursiveScan(string path, Predicate<string> cb_shouldskipdir)
		{
			return Scan(path, true, cb_shouldskipdir);
		}

		static IList<DirectoryEntry> Scan(string path, bool recurse, Predicate<string> cb_shouldskipdir)
		{
			return DirectoryScanner.Scan(path, recurse, cb_shouldskipdir);
		}
	}
}
