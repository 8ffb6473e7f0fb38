/*
 * Serves the file browser API for a broker that handles only attached drives; share and Dropbox
 * requests throw. GetDrives does its work through Post on the module's thread and hands the filled
 * Drives object back through the caller's context. The JSON and path conversions read the entry's
 * drive "type" and pass "Attached" entries to the DriveListAttached that the constructor builds
 * from the shared State.
 */
namespace Zalsabex.Broker.FileBrowser
{
    using System;
    using Base;
    using Zalsabex.Broker.Api;
    using Zalsabex.Concurrency;
    using Zalsabex.JSONExtensions;

    using Eldelin;

    public class Module : SharedRequestProcessor<Module, MiscThread>, Zalsabex.Broker.Api.FileBrowser
    {
        #region private

        internal readonly State _state;

        private DriveListAttached _dl_attached;

        #endregion private

        #region public

        public DriveListAttached AttachedDrives { get { return _dl_attached; } }

        public Module(State state)
        {
            _state = state;

            // The single attached-drive list serves GetDrives and every Entry conversion below, so
            // all of them see the same drive objects.
            _dl_attached = new DriveListAttached(_state);
        }

        public override void Init()
        {
            // Starts VolumeAttached's one-time setup and drops the returned task with Forget, so
            // Init returns before that setup finishes.
            VolumeAttached.InitOnce().Forget();
        }

        public void GetDrives(GetDrivesOptions options,
                              ResultCallback<Drives> cb_result)
        {
            // The lambda runs on the module's thread; clientcx is the caller's context and is used
            // below to deliver the result.
            Post(clientcx => {
                var d = new Drives();
                if (options.EnableAttached)
                {
                     // Only the attached list feeds d; with EnableAttached false and the other
                     // options false, the caller gets an empty Drives.
                     _dl_attached.Subscribe(d);
                }
                if (options.EnableDropbox)
                {
                    // These throw inside the posted work after any attached subscription is made,
                    // and cb_result is then never called.
                    throw new NotImplementedException("mini broker does not support dropbox filebrowser");
                }
                if (options.EnableShares)
                {
                    throw new NotImplementedException("mini broker does not support share filebrowser");
                }

                // Posting back to clientcx runs the callback in the caller's context instead of on
                // the module thread.
                clientcx.Post(() => {
                    cb_result(d);
                });
            });
        }

        public void AddShareDrive(CIFSConfig config,
                                  ResultCallback<Drive> cb_result)
        {
            throw new NotImplementedException("mini broker does not support adding a share filebrowser drive");
        }

        public void RemoveShareDrive(Drive drive)
        {
            throw new NotImplementedException("mini broker does not support removing a share filebrowser drive");
        }

        public Entry EntryFromJSON(JDictionary j)
        {
            string type = j.GetObject("drive").ToJDictionary().GetString("type");

            // "Attached" is the only accepted type; any other type throws with the type name and
            // the whole JSON on one line.
            if (type == "Attached") return _dl_attached.EntryFromJSON(j);

            throw new Exception(String.Format("unsupported filesystem entry({0}): {1}", type, j.ToOneLine()));
        }

        public Entry EntryFromAttachedPath(string path)
        {
            return _dl_attached.EntryFromPath(path);
        }

        public Entry EntryFromCIFS(string path, string username, string password, string workgroup)
        {
            throw new Exception(String.Format("unsupported Entry type (CIFS ) in in minibroker"));
        }

        public Entry EntryFrom13JSON(JDictionary j)
        {
            string type = j.GetObject("drive").ToJDictionary().GetString("type");
            if (type == "Attached") return _dl_attached.EntryFrom13JSON(j);
            // This call is reached only when the type is not "Attached", so EntryFromJSON always
            // throws here.
            return this.EntryFromJSON(j);
        }

        protected override Module Copy()
        {
            // MemberwiseClone makes a shallow copy, so the clone shares _state and _dl_attached
            // with this instance.
            return (Module)(object) MemberwiseClone();
        }

        #endregion public
    }
}
