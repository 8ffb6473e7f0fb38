using System;
using System.IO;

namespace Zalsabex.FileSystem.Platform.Windows
{
	/// <summary>
	/// Reads the sizes of the volume that holds path through DriveInfo.
	/// </summary>
	public sealed class WindowsDiskSpace : IDiskSpace
	{
		public bool Get(string path, out ulong total, out ulong free)
		{
			try
			{
				var drive = new DriveInfo(Path.GetFullPath(path));
				total = (ulong)drive.TotalSize;
				free = (ulong)drive.AvailableFreeSpace;
				return true;
			}
			catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException)
			{
				total = 0;
				free = 0;
				return false;
			}
		}
	}
}
