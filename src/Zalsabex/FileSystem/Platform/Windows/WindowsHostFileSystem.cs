using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Zalsabex.FileSystem.Platform.Windows
{
	public sealed class WindowsHostFileSystem : IHostFileSystem
	{
		public string ReadLink(string path)
		{
			return new FileInfo(path).LinkTarget;
		}

		public bool IsSymbolicLink(string path)
		{
			return new FileInfo(path).LinkTarget != null;
		}

		/// <summary>
		/// One entry per volume DriveInfo lists, with the volume name as spec.
		/// </summary>
		public IReadOnlyList<MountEntry> GetAllMounts()
		{
			var ret = new List<MountEntry>();
			foreach (var drive in DriveInfo.GetDrives())
			{
				string format;
				try
				{
					format = drive.DriveFormat;
				}
				catch (Exception e) when (e is IOException or UnauthorizedAccessException)
				{
					format = "";
				}
				ret.Add(new MountEntry(drive.Name, drive.RootDirectory.FullName, format, Enumerable.Empty<string>(), drive.Name));
			}
			return ret;
		}

		/// <summary>
		/// The volume label is the only detail DriveInfo knows; a volume that cannot be read gives
		/// an empty info.
		/// </summary>
		public Task<MountPartitionInfo> GetPartitionInfo(string spec)
		{
			var info = new MountPartitionInfo();
			try
			{
				info.Label = new DriveInfo(spec).VolumeLabel;
			}
			catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException)
			{
			}
			return Task.FromResult(info);
		}
	}
}
