/*
 * Each Use call creates a new ShareFileSystem, so every service takes and later releases its own
 * reference on the volume; the user label is only logged.
 */
using Zalsabex.FileSystem;
using Base;

namespace Zalsabex.Broker.FileBrowser
{
	public class ShareFileSystemProvider : IFileSystemProvider
	{
		private VolumeShare		_volume;

		public ShareFileSystemProvider(VolumeShare volume)
		{
			_volume = volume;
		}

		public IFileSystemService	Use(string user)
		{
            Base.Log.WriteDebug("[broker/filebrowser/volumeshare] Use volume, user: {0}, id: {1}", user, _volume.VolumeId);
			return new ShareFileSystem(_volume);
		}
	}
}
