/*
 * A file-system service for a share volume that holds a reference on that volume while it lives:
 * the constructor calls Ref and Dispose calls Unref.
 */
using Zalsabex.FileSystem;
using Zalsabex.Http;
using Base;

namespace Zalsabex.Broker.FileBrowser
{
    public class ShareFileSystem : AttachedFileSystem
    {
        private VolumeShare _volume;
        public ShareFileSystem(VolumeShare volume)
        {
            (_volume = volume).Ref();
        }

        protected override void Dispose(bool disposing)
        {
            Base.Log.WriteDebug("[broker/filebrowser/volumeshare] Use dispose, id: {0}", _volume.VolumeId);
            _volume.Unref();
        }
    }
}
