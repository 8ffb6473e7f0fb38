using System.Runtime.InteropServices;
using Base;
using static System.OperatingSystem;

namespace Sqlite.KvMigration;

internal static partial class StoreMigration
{
	// Below MAX_PATH, the Win32 limit of 260 characters including the terminator.
	internal const int MaxWindowsSqlitePath = 251;

	[DllImport("kernel32.dll", EntryPoint = "GetDiskFreeSpaceEx", CharSet = CharSet.Unicode, SetLastError = true)]
	private static extern bool GetDiskFreeSpaceEx(string directory, out ulong freebytesavailable, out ulong totalbytes, out ulong totalfreebytes);

	[DllImport("libc", EntryPoint = "realpath", CharSet = CharSet.Ansi, SetLastError = true)]
	private static extern nint _realpath([MarshalAs(UnmanagedType.LPUTF8Str)] string path, nint resolved);

	[DllImport("libc", EntryPoint = "free")]
	private static extern void _free(nint p);

	// The free space available to this process at a path, in bytes, or -1 when it cannot be
	// determined. Elsewhere than Windows the path is resolved and matched to the mount that
	// holds it.
	internal static long _AvailableBytes(string path)
	{
		var full = Path.GetFullPath(path);
		if (IsWindows())
		{
			if (!GetDiskFreeSpaceEx(full, out var available, out _, out _))
				return -1;
			// Clamped because the native count is unsigned and a value above long.MaxValue would
			// turn negative.
			return (long)Math.Min(available, (ulong)long.MaxValue);
		}

		// Resolving symlinks first matches the path to the mount that really holds it, not to
		// where a link sits.
		var resolved = _RealPath(full);
		if (resolved == null)
			return -1;

		var drives = new Dictionary<string, DriveInfo>(StringComparer.Ordinal);
		DriveInfo[] all;
		try
		{
			all = DriveInfo.GetDrives();
		}
		catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
		{
			return -1;
		}

		foreach (var drive in all)
		{
			try
			{
				drives[drive.RootDirectory.FullName] = drive;
			}
			catch
			{
				// A drive that cannot be described is skipped.
			}
		}

		var mount = _MountFor(resolved, drives.Keys);
		if (mount == null)
			return -1;

		try
		{
			return drives[mount].AvailableFreeSpace;
		}
		catch
		{
			return -1;
		}
	}

	// The longest mount root that holds the resolved path, or null.
	internal static string _MountFor(string resolved, IEnumerable<string> roots)
	{
		string best = null;
		var bestLength = -1;
		foreach (var root in roots)
		{
			var trimmed = root.TrimEnd('/');
			// The trailing-slash test stops "/mnt/a" from matching "/mnt/ab"; the longest match
			// wins, so "/" holds only what no deeper mount does.
			if ((resolved == trimmed || resolved.StartsWith(trimmed + "/", StringComparison.Ordinal)) && trimmed.Length > bestLength)
			{
				best = root;
				bestLength = trimmed.Length;
			}
		}
		return best;
	}

	private static string _RealPath(string path)
	{
		var resolved = _realpath(path, IntPtr.Zero);
		if (resolved == IntPtr.Zero)
			return null;

		try
		{
			return Marshal.PtrToStringUTF8(resolved);
		}
		finally
		{
			// realpath with a null buffer allocates the result, which is released here after the
			// copy.
			_free(resolved);
		}
	}

	// The total size of the files under a directory, or -1 when it cannot be measured.
	private static long _DirectorySize(string dir)
	{
		long total = 0;
		try
		{
			foreach (var file in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories))
			{
				try
				{
					// A file removed between enumeration and sizing is skipped rather than failing
					// the measurement.
					total += new FileInfo(file).Length;
				}
				catch (FileNotFoundException)
				{
				}
			}
		}
		catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
		{
			Log.WriteWarning("[sqlitemigration] could not measure {0}: {1}", dir, e.Message);
			return -1;
		}
		return total;
	}
}
