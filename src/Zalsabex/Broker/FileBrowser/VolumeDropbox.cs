/*
 * Presents Dropbox as one fixed volume with id "dropbox", mounted at "/", always available, ready
 * and not removable. Its availability events keep no handlers, and TryConnect completes at once
 * with true. File access goes through the provider passed in.
 */
using System;
using System.Threading.Tasks;
using Zalsabex.FileSystem;
using Base;

namespace Zalsabex.Broker.FileBrowser
{
	public class VolumeDropbox : IVolume
	{
		private DropboxFileSystemProvider		_fsp;

		public VolumeDropbox(Dropbox.Module db, FileSystem.DropboxFileSystemProvider fsp)
		{
			_fsp = fsp;
		}

		public FileSystem.IFileSystemProvider	FSP { get { return _fsp; } }
		public Drive	Drive	{ get; set; }

		public string	VolumeId { get { return "dropbox"; } }
		public string	Title { get { return "Dropbox"; } }
		public string	Subtitle { get { return null; } }
		public bool		IsAvailable { get { return true; } }
		public bool		IsReadyForUse { get { return true; } }
		public bool		IsRemovable { get { return false; } }
		public string	MountDir { get { return "/"; } }

		public event Action	AvailabilityChanged { add { } remove { } }
		public event Action	RemovableChanged { add { } remove { } }

		public Task<bool>	TryConnect()
		{
			return Task.FromResult(true);
		}

		public void	KeepConnected()
		{ }

		public Base.JDictionary	ToJSON()
		{
			// Serialises to an empty dictionary, so no volume details are written out.
			return new Base.JDictionary();
		}

	}
}
