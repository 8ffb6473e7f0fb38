/*
 * Exposes Dropbox as a volume with fixed values: always available, ready and non-removable,
 * mounted at the root, with a constant volume id. Because none of these values change, the
 * availability and removable events keep no handlers, TryConnect completes with true at once, and
 * ToJSON returns an empty dictionary. Only the file-system provider comes from the constructor.
 */
using System;
using System.Threading.Tasks;

using Base;
using Base;

using Zalsabex.FileSystem;

namespace Eldelin.Broker.FileBrowser
{
    public class VolumeDropbox : IVolume
    {
        public IFileSystemProvider FSP { get { return _fsp; } }
        public Drive Drive { get; set; }

        public string VolumeId { get { return "dropbox"; } }
        public string Title { get { return "Dropbox"; } }
        public string Subtitle { get { return null; } }

        public bool IsAvailable { get { return true; } }
        public bool IsReadyForUse { get { return true; } }
        public bool IsRemovable { get { return false; } }

        public string MountDir { get { return "/"; } }

        public event Action AvailabilityChanged { add { } remove { } }
        public event Action RemovableChanged { add { } remove { } }

        private DropboxFileSystemProvider _fsp;
        public VolumeDropbox( Dropbox.Module db, DropboxFileSystemProvider fsp )
        {
            _fsp = fsp;
        }

        public Task<bool> TryConnect()
        {
            return Task.FromResult(true);
        }

        public void KeepConnected() {}
        public JDictionary ToJSON() { return new JDictionary(); }
    }
}
