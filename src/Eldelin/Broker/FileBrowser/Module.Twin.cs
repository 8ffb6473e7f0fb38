/*
 * Exposes only the attached-drive file browser through the Api.FileBrowser interface, and rejects
 * Dropbox, share and CIFS drives with an exception. The constructor builds one DriveListAttached
 * from the shared State, and drive listing, path lookup and JSON decoding all delegate to it.
 * GetDrives does its work through Post and returns the filled Drives through the caller's context.
 * The entry decoders choose a path from the drive's "type" field.
 */
using System;

using Base;
using Broker.Messages.Core;
using Zalsabex.JSONExtensions;
using MusicDb;
using Eldelin.JSONExtensions;

namespace Eldelin.Broker.FileBrowser
{
    public class Module : SharedRequestProcessor<Module,MiscThread>, Api.FileBrowser
    {
        internal readonly State _state;
        public Module(State state)
        {
            _state = state;
            // Built once here and used by every method below. Copy keeps this same instance
            // because MemberwiseClone copies the reference.
            _dl_attached = new DriveListAttached(_state);
        }

        public override void Init()
        {
            VolumeAttached.InitOnce().Forget();
        }

        public DriveListAttached                AttachedDrives { get { return _dl_attached; } }
        private DriveListAttached               _dl_attached;

        Api.CIFSWatcher        Api.FileBrowser.CIFSWatcher       { get => throw new NotImplementedException("mini broker does not support cifs watcher"); }
        
        public void GetDrives(Api.GetDrivesOptions options,ResultCallback<Api.Drives> cb_result)
        {
            Post(clientcx =>
            {
                Drives d = new Drives();
                if (options.EnableAttached)
                {
                    // Subscribing happens before the unsupported-option checks. A request with
                    // EnableAttached plus Dropbox or Shares therefore subscribes d, then throws,
                    // and never reaches cb_result.
                    _dl_attached.Subscribe(d);
                }
                if(options.EnableDropbox)
                {
                    throw new NotImplementedException("mini broker does not support dropbox filebrowser");
                }
                if(options.EnableShares)
                {
                    throw new NotImplementedException("mini broker does not support share filebrowser");
                }

                // The callback is posted back to the requesting context rather than called from
                // inside this posted work.
                clientcx.Post(() => cb_result(d));
            });
        }
                
        public void AddShareDrive(Api.CIFSConfig config, ResultCallback<Api.Drive> cb_result) 
        {
            throw new NotImplementedException("mini broker does not support adding a share filebrowser drive");
        }

        public void RemoveShareDrive(Api.Drive drive)
        {
            throw new NotImplementedException("mini broker does not support removing a share filebrowser drive");
        }

        /// <summary>
        /// Expects j to hold a "drive" object whose "type" string selects the decoder. Only
        /// "Attached" is handled, and the exception message includes j on one line.
        /// </summary>
        public Entry EntryFromJSON(JDictionary j)
        {
            var drive = j.GetObject("drive").ToJDictionary();
            var type = drive.GetString("type");
            if(type == "Attached")
            {
                return _dl_attached.EntryFromJSON(j);
            }
            else
            {
                throw new Exception($"unsupported filesystem entry({type}): {j.ToOneLine()}");
            }
        }
        public Entry EntryFromAttachedPath(string path)
        {
            return _dl_attached.EntryFromPath(path);
        }
        public Entry EntryFromCIFS(string path, string username, string password, string workgroup)
        {
            throw new Exception($"unsupported Entry type (CIFS ) in in minibroker");
        }
        public Entry EntryFrom13JSON(Base.JDictionary j)
        {
            var drive = j.GetObject("drive").ToJDictionary();
            var type = drive.GetString("type");
            if (type == "Attached")
            {
                return _dl_attached.EntryFrom13JSON(j);
            }
            else
            {
                // Any non-Attached type falls through to EntryFromJSON, which throws the
                // unsupported-entry error naming that type.
                return EntryFromJSON(j);
            }
        }

        protected override Module Copy() { return (Module)MemberwiseClone(); }
    }
}
