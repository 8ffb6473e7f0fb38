/*
 * Turns CIFS mounts into volumes for the file browser, reusing an existing VolumeShare for a
 * network location before creating a new one. VolumeShares come from three paths. InitOnce
 * subscribes to CIFSMounts events and wraps mounts that already exist. GetFromJSON and
 * GetFromConfig restore saved shares without mounting them, and AddShare mounts a new
 * configuration. Mount and unmount events then attach or detach the CIFSMount and push its
 * availability into the volume. Mount events reach volumes only after InitOnce has subscribed.
 * Open file systems hold references through Ref and Unref, which decide whether the volume can be
 * removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex;
using Zalsabex.FileSystem;
using Zalsabex.JSONExtensions;
using DalriVik;
using Eldelin.JSONExtensions;
using Base;

namespace Eldelin.Broker.FileBrowser
{
    /**
        This IVolume represents a CIFSMount, which is what we use for SMB shares.
     */
    public class VolumeShare : IVolume
    {
        public IFileSystemProvider FSP { get { return _fsp; } }
        public Drive Drive { get; set; }
        /// <summary>
        /// The network location doubles as the volume id, and the lookups by location in the static
        /// list match on it.
        /// </summary>
        public string VolumeId { get { return _config.NetworkLocation; } }
        /// <summary>
        /// For \\server\share\dir the search for a backslash starts at index 3, past the leading
        /// pair, and finds the one at index 8, so Title is \\server and Subtitle is share\dir.
        /// </summary>
        public string Title { get { return _config.NetworkLocation.Substring( 0, _config.NetworkLocation.IndexOf( '\\', 3 ) ); } }
        public string Subtitle { get { return _config.NetworkLocation.Substring( _config.NetworkLocation.IndexOf( '\\', 3 ) + 1 ); } }
        public string MountDir { get { return _mount != null ? _mountdir : null; } }
        public CIFSMountConfig Config { get { return _config; } }

        /// <summary>
        /// A volume that is not mounted, or that is mounted with no open file system referencing
        /// it, can be removed.
        /// </summary>
        public bool IsRemovable { get { return _mount == null || _extraref == 0; } }
        /// <summary>
        /// An unmounted volume counts as available while not ready for use; once mounted, both
        /// follow the mount's own availability flag.
        /// </summary>
        public bool IsAvailable { get { return _mount == null || _mountisavailable; } }
        public bool IsReadyForUse { get { return _mount != null && _mountisavailable; } }
        public event Action AvailabilityChanged;
        public event Action RemovableChanged;

        static public event Action<VolumeShare> VolumeShareAdded;
        private IFileSystemProvider _fsp;
        /// <summary>
        /// Every VolumeShare the lookups can return; entries are added when a volume is created,
        /// and this class's code never removes them.
        /// </summary>
        private static WeakList<VolumeShare> __all = new WeakList<VolumeShare>();

        private CIFSMountConfig _config;
        private CIFSMount _mount;
        private string _mountdir;
        private string _reasonfornotavailable;
        private bool _mountisavailable;

        // This tracks whether our volume state changed, it is mostly used for logging
        private bool _lastisavailable;

        public async Task<bool> TryConnect()
        {
            // An existing mount counts as connected even if it currently reports itself
            // unavailable.
            if (_mount != null)
                return true;

            Log.WriteDebug("[broker/filebrowser/volumeshare] TryConnect: share volume was not available, so attempting to connect: {0} {1}", Title, Subtitle ?? "");

            var result = await CIFSMounts.Instance.TryMount(_config);
            if (result.IsSuccess)
                return true;              // mount event callback will be fired which triggers Changed to be fired

            return false;
        }

        public void KeepConnected()
        {
            CIFSMounts.Instance.MountPersistent(_config);
        }

        private int _extraref;
        /// <summary>
        /// Only the step from 0 to 1 can flip IsRemovable, so only that step fires
        /// RemovableChanged.
        /// </summary>
        public void Ref()
        {
            ++_extraref;
            if (_extraref == 1)
                OnRemovableChanged();
        }
        /// <summary>
        /// Each Unref must pair with an earlier Ref; the step from 1 to 0 fires RemovableChanged.
        /// </summary>
        public void Unref()
        {
            --_extraref;
            if (_extraref == 0)
                OnRemovableChanged();
        }

        /// <summary>
        /// Every instance gets its own provider, so FSP returns the one bound to this volume.
        /// </summary>
        private VolumeShare() { _fsp = new ShareFileSystemProvider(this); }

        public static void InitOnce()
        {
            // Handlers are added each time this runs, so calling it twice would deliver every
            // mount event twice.
            CIFSMounts.Instance.MountAdded += (mount,mountdata) => { _ev_mounted( mount, mountdata ); };
            CIFSMounts.Instance.MountRemoved += mount => { _ev_unmounted( mount ); };

            // Get the initial mounts if any are already mounted
            var mounts = CIFSMounts.Instance.Mounts;
            foreach (var mount in mounts)
            {
                Log.WriteDebug("[broker/filebrowser/volumeshare/init] creating volumeshare ({0}) from already mounted cifs mounts", mount.Config.NetworkLocation);
                // GetFromConfig reuses any volume already created for the location, so a mount
                // also reported by an event is not wrapped twice.
                GetFromConfig(mount.Config);
            }
        }

        /// <summary>
        /// Null data leaves the mount directory and reason empty and the mount unavailable; the
        /// mount reference is stored even when it is null.
        /// </summary>
        private void UpdateFromCIFSData(CIFSMount mount, CIFSMountData data)
        {
            _mount = mount;
            _mountdir = data?.MountDir;
            _reasonfornotavailable = data?.ReasonForNotAvailable;
            _mountisavailable = false;
            if (data!=null)
                _mountisavailable = data.IsAvailable;
        }

        private static VolumeShare _ev_mounted( CIFSMount mount, CIFSMountData data )
        {
            try
            {
                // get any volumeshare that matches the config, regardless of whether it is mounted or not
                var volumeshare = __all.Where(x => x._config.NetworkLocation == mount.Config.NetworkLocation).FirstOrDefault();
                // Matching by location rather than by mount object lets a volume restored from
                // JSON adopt a mount that appears later.
                if (volumeshare != null)
                {
                    if (volumeshare._mount == mount)               // We are already tracking this mount
                        return volumeshare;
                    if (volumeshare._mount != null)                // We were tracking a different CIFS mount object already?!?
                    {
                        // unsubscribe from events on the previous CIFSMount, then subscribe below to the new one
                        Log.WriteError("[broker/filebrowser/volumeshare] new share tracked ({0} on {1}), but we already had a mount for this volume at {2}", mount.Config.NetworkLocation, data.MountDir ?? "<<NULL>>", volumeshare._mountdir);
                        volumeshare._mount.AvailabilityChanged -= volumeshare.OnMountAvailabilityChanged;
                    }
                    Log.WriteDebug("[broker/filebrowser/volumeshare] new share tracked on existing volume: {0} on {1}", mount.Config.NetworkLocation, data.MountDir ?? "<<NULL>>");
                    // The config is taken from the mount, replacing the one the volume was created
                    // with.
                    volumeshare._config = mount.Config;
                    volumeshare.UpdateFromCIFSData(mount, data);
                    volumeshare._mount.AvailabilityChanged += volumeshare.OnMountAvailabilityChanged;
                    // Pushes the new state out at once, because no availability event has arrived
                    // from the newly attached mount yet.
                    volumeshare.OnMountAvailabilityChanged( data );
                }
                else
                {
                    // create a new volume share
                    Log.WriteDebug("[broker/filebrowser/volumeshare] creating new volumeshare for newly tracked share: {0} on {1}", mount.Config.NetworkLocation, data.MountDir ?? "<<NULL>>");
                    volumeshare = new VolumeShare();
                    volumeshare._config = mount.Config;
                    volumeshare.UpdateFromCIFSData(mount, data);
                    // A new volume has no listeners yet, so VolumeShareAdded announces it instead
                    // of AvailabilityChanged.
                    volumeshare._mount.AvailabilityChanged += volumeshare.OnMountAvailabilityChanged;
                    __all.Add(volumeshare);
                    VolumeShareAdded?.Invoke(volumeshare);
                }
                return volumeshare;
            }
            catch (Exception ex)
            {
                // Any exception is logged and the caller gets null.
                Log.WriteError("[broker/filebrowser/volumeshare] failed to track share volume mount", ex);
            }
            return null;
        }

        private static void _ev_unmounted( CIFSMount mount )
        {
            try
            {
                // Unmounts are matched by mount object, not by location, so only the volume
                // holding that exact mount is touched.
                var volumeshare = __all.Where(x=>x._mount == mount).FirstOrDefault();
                if (volumeshare != null)
                {
                    // There is no point in keeping the reference to the unmounted CIFSMount around, instead we
                    // unsubscribe from events immediately.
                    if (volumeshare._mount != null)
                    {
                        volumeshare._mount.AvailabilityChanged -= volumeshare.OnMountAvailabilityChanged;
                        volumeshare._mount = null;
                    }
                    // With _mount now null, IsAvailable reports true and IsReadyForUse reports
                    // false, and _lastisavailable records that.
                    volumeshare.OnMountAvailabilityChanged(null);      // no mount data, so the state is set to unavailable
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("[broker/filebrowser/volumeshare] failed to track share volume unmount", ex);
            }
        }

        private void OnRemovableChanged()
        {
            Log.WriteInfo("[broker/filebrowser/volumeshare] Volume's removable changed: {0}", IsRemovable);
            RemovableChanged?.Invoke();
        }

        private void OnMountAvailabilityChanged( CIFSMountData data )
        {
            UpdateFromCIFSData(_mount, data);
            // _lastisavailable only limits the log line to real changes; AvailabilityChanged fires
            // on every call.
            if (_lastisavailable != IsAvailable)
                Log.WriteInfo("[broker/filebrowser/volumeshare] Volume's CIFSMount's availability changed: {0}", _mount == null?"False(not-mounted)":_mountisavailable.ToString());
            AvailabilityChanged?.Invoke();
            _lastisavailable = IsAvailable;
        }

        public JDictionary ToJSON()
        {
            JDictionary result = new JDictionary();
            // The config serialises with EncryptString as its encoder, matched by DecryptString in
            // GetFromJSON.
            result.Add("cifsconfig", _config.ToJSON( EncryptedAccountHelper.EncryptString ) );
            return result;
        }

        public static VolumeShare GetFromJSON(JDictionary j, string reason)
        {
            var config = CIFSMountConfig.FromJSON( j.GetObject( "cifsconfig" ).ToJDictionary(), EncryptedAccountHelper.DecryptString );

            Log.WriteDebug("[broker/filebrowser/volumeshare] getting volumeshare ({0}) from json due to {1}", config.NetworkLocation, reason);

            return GetFromConfig(config);
        }

        public static VolumeShare GetFromConfig( CIFSMountConfig config )
        {
            // Looks the volume up by location first, so restoring the same config twice returns
            // one volume and announces it once.
            var volumeshare = __all.Where(x => x.VolumeId == config.NetworkLocation).FirstOrDefault();
            bool wasnewshare = false;
            if (volumeshare == null)
            {
                Log.WriteDebug("[broker/filebrowser/volumeshare] new volumeshare created from json for {0}", config.NetworkLocation);
                volumeshare = new VolumeShare();
                volumeshare._config = config;
                __all.Add( volumeshare );
                wasnewshare = true;
            }

            // A volume already tracking a mount is returned as is.
            if( volumeshare._mount == null )
            {
                // A null mount in the tuple leaves the volume unmounted, and the else branch below
                // then only logs.
                var data_tuple = CIFSMounts.Instance.GetIfAlreadyMounted( config );
                var mount = data_tuple.Item1;
                var data = data_tuple.Item2;
                volumeshare.UpdateFromCIFSData(mount, data);
                if (volumeshare._mount != null)
                {
                    if (volumeshare._mountdir == null)
                        Log.WriteDebug("[broker/filebrowser/volumeshare] json volumeshare cifsmount already exists ({0}), but it is it not mounted yet", volumeshare.VolumeId);
                    else
                        Log.WriteDebug("[broker/filebrowser/volumeshare] json volumeshare cifsmount already exists ({0}), and is mounted at {1}", volumeshare.VolumeId, volumeshare._mountdir);
                    volumeshare._mount.AvailabilityChanged += volumeshare.OnMountAvailabilityChanged;
                    // Listeners are told only when the existing mount is already available;
                    // otherwise the subscription above delivers the later change.
                    if( volumeshare._mountisavailable )
                        volumeshare.OnMountAvailabilityChanged(data);
                }
                else
                {
                    Log.WriteDebug("[broker/filebrowser/volumeshare] json volumeshare cifsmount does not exist ({0}), but we will not mount it now because we lazy mount shares based on need", volumeshare.VolumeId);
                }
            }

            if (wasnewshare)
                VolumeShareAdded?.Invoke(volumeshare);

            return volumeshare;
        }

        public static async Task<Result<VolumeShare>> AddShare( CIFSMountConfig config )
        {
            var volumeshare = __all.Where(x => x.VolumeId == config.NetworkLocation).FirstOrDefault();
            // Don't allow duplicate shares by network location
            if (volumeshare != null && volumeshare.IsReadyForUse)
                return new Result<VolumeShare>(volumeshare);

            // A known but not ready volume, or an unknown location, is mounted; _ev_mounted then
            // attaches the mount to the existing volume or creates one.
            var result = await CIFSMounts.Instance.TryMount( config );
            if (result.IsSuccess)
                return _ev_mounted(result.Value.Item1, result.Value.Item2);
            else
                return new Result<VolumeShare>(result);
        }

        public static bool RemoveShare( VolumeShare share )
        {
            // Volumes with open file systems are refused, and an unmounted volume is accepted
            // without doing anything.
            if( !share.IsRemovable ) return false;

            // The volume stays in the list; it is detached from the mount only if CIFSMounts
            // raises MountRemoved.
            if( share._mount != null ) CIFSMounts.Instance.Unmount( share._mount );
            return true;
        }

        /// <summary>
        /// Returns a copy, so callers can iterate it while volumes are added.
        /// </summary>
        public static IList<VolumeShare> GetAllVolumes() { return __all.ToList(); }

        public override string ToString()
        {
            return string.Format("VolumeShare[networkpath:{0},mountdir:{1}]", _config.NetworkLocation, MountDir ?? "<null>");
        }
    }

    /// <summary>
    /// Each file system handed out by the provider holds one reference on its volume from
    /// construction until Dispose, which keeps a mounted volume from being removed.
    /// </summary>
    public class ShareFileSystem : AttachedFileSystem
    {
        protected override void Dispose(bool disposing)
        {
            Log.WriteDebug("[broker/filebrowser/volumeshare] Use dispose, id: {0}", _volume.VolumeId);
            _volume.Unref();            // dispose of external reference...careful not to add dispose methods to IVolume
        }

        private VolumeShare _volume;

        public ShareFileSystem(VolumeShare volume)
        {
            _volume = volume;
            _volume.Ref();              // add external reference...careful not to add dispose methods to IVolume  
        }
    }

    public class ShareFileSystemProvider : IFileSystemProvider
    {
        private VolumeShare _volume;

        public ShareFileSystemProvider(VolumeShare volume)
        {
            _volume = volume;
        }

        /// <summary>
        /// Every call creates a new ShareFileSystem and so takes a new reference; the caller must
        /// dispose it to release the volume.
        /// </summary>
        public IFileSystemService Use(string user)
        {
            Log.WriteDebug("[broker/filebrowser/volumeshare] Use volume, user: {0}, id: {1}", user, _volume.VolumeId);
            return new ShareFileSystem(_volume);
        }
    }
}
