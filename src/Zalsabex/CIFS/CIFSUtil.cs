using Zalsabex.FileSystem;

namespace Zalsabex.CIFS
{
	public static class CIFSUtil
	{
		/// <summary>
		/// Writes a share path the Windows way: "//nas/music" and "\\nas/music" both give
		/// "\\nas\music".
		/// </summary>
		public static string WindowsizePath(string path)
		{
			return path?.Replace('/', '\\');
		}

		/// <summary>
		/// The directory the host mounts shares under (null where shares are reached by their
		/// network path).
		/// </summary>
		public static string MountDirectory => FileSystemAccess.CIFSHost.MountDirectory;
	}
}
