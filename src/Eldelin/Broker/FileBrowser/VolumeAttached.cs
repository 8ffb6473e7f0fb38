using Base;
using Meltelio;
using Zalsabex;
using PribeNia;
using Zalsabex.FileSystem;
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.FileBrowser;
using Drive = Zalsabex.Broker.FileBrowser.Drive;
using Drives = Zalsabex.Broker.FileBrowser.Drives;
using Zalsabex.JSONExtensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Eldelin.Broker.FileBrowser
{
    /// <summary>
    /// One object stands for one volume ID across mount and unmount cycles. Lookups by ID or mount
    /// dir reuse an existing instance rather than creating a second one, so drives restored from
    /// saved state and later mounts share the same object.
    /// </summary>
    public class VolumeAttached : IVolume
    {
        /// <summary>
        /// Takes an exact mount path. Only /boot, /boot/efi and anything under
        /// /zalsabex/data/.mounts/ are rejected, so "/boot/x" is still accepted.
        /// </summary>
        public static bool ShouldIgnoreLinuxMount(string mountdir)
        {
            // These mounted volumes may contain zalsabex data,
            // but are explicitly NOT user data and generally
            // only part of the build/packaging process.
            if (mountdir == "/boot") return true;
            if (mountdir == "/boot/efi") return true;

            // Do NOT share this directory either!
            // These mounts happen when you do `zalsabex --developer enroot`:
            //   /usr/diskimages/release-pkg-2.3.67-maraschino/root /zalsabex/data/.mounts/release-pkg-2.3.67-maraschino/root none rw,relatime,lowerdir=/usr/diskimages/release-pkg-2.3.67-maraschino/drive/change/upper:/zalsabex/data/.overlays/.../upper,upperdir=/zalsabex/data/.overlays/.../upper,workdir=/zalsabex/data/.overlays/.../work 0 0
            if (mountdir.StartsWith("/zalsabex/data/.mounts/", StringComparison.Ordinal)) return true;

            return false;
        }

        // This class represents a attached volume,
        // which can be either local or networked,
        // but always needs an initial process to mount it.

        // Open the file system that holds the volume's data.
        // This may kick off a volume mount process first.
        public IFileSystemProvider FSP
        {
            get { return _fsp; }
        }

        public Drive Drive { get; set; }

        // Unique identifier for the volume.
        public string VolumeId
        {
            get { return _id; }
        }

        public string LegacyVolumeId
        {
            get { return _legacyid; }
        }

        // Human-readable title for this volume.
        public string Title
        {
            // With no _title this returns only the prefix; with a null prefix and title "Music" it
            // returns " Music", with a leading space.
            get { return _titleprefix + (_title != null ? " " + _title : ""); }
        }

        // Human-readable subtitle for this volume.
        public string Subtitle
        {
            get { return _subtitle; }
        }

        // Local path to the directory the volume is mounted to.
        public string MountDir {
            get { return _mountdir; }
        }
        private string _id;
        private string _legacyid;
        private string _titleprefix;
        private string _title;
        private string _subtitle;
        private string _mountdir;
        private string _fstype;

        // Can the volume be mounted and de-mounted?
        // Removable volumes can provide media content usually.
        public bool IsRemovable
        {
            get { return false; }
        }

        // Broker can currently and may make reasonable attempts to mount the volume.
        public bool IsAvailable
        {
            // Availability and readiness both follow only _mountdir: set when mounted, cleared to
            // null on removal or when restored from JSON.
            get { return _mountdir != null; }
        }

        // The volume has been mounted, meaning its IFileSystemProvider.IsReady was true at least once.
        // The checks require working local drive access or a network a network browsing service lookup.
        public bool IsReadyForUse
        {
            get { return _mountdir != null; }
        }

        // Occurs when IsAvailable changes.
        public event Action AvailabilityChanged;

        // Occurs when IsRemovable changes.
        public event Action RemovableChanged { add { } remove { } }

        // Try connecting automatically until successful.
        public Task<bool> TryConnect()
        {
            return Task.FromResult(true);
        }

        // Indicate that the drive should be kept fully attached whenever possible.
        public void KeepConnected()
        {
            // We attach when needed.
        }

        // Occurs when an attached volume becomes available.
        public static event Action<VolumeAttached> VolumeAttachedAdded;

        // Occurs when an attached volume is removed.
        public static event Action<VolumeAttached> VolumeAttachedRemoved;

        /// <summary>
        /// Registry of every instance ever created, including unmounted ones restored from JSON,
        /// and used for identity lookups.
        /// </summary>
        private static WeakList<VolumeAttached> __all_refs = new WeakList<VolumeAttached>();
        /// <summary>
        /// Strong set of currently mounted volumes, kept in step only by OnAdded and OnRemoved;
        /// GetAllVolumes reads from here.
        /// </summary>
        private static HashSet<VolumeAttached> __all_mounts = new HashSet<VolumeAttached>();

        // Initialize volume management; either watch for newly attached volumes or create the one NAS volume.
        public static async Task InitOnce()
        {
            string id;
            string title;
            string subtitle;
            string mountdir;
            // On a storage appliance this yields the single share volume. An existing entry with
            // the same ID is updated in place so earlier holders of the object see the new mount
            // dir.
            if (NasUtils.InitMounts(out id, out title, out subtitle, out mountdir))
            {
                var vol = new VolumeAttached();
                vol._id = id;
                vol._title = title;
                vol._subtitle = subtitle;
                vol._mountdir = mountdir;

                Log.WriteDebug("[broker/filebrowser/nas] init mounts, id: {0}, title: {1}, subtitle: {2}, mountdir: {3}", id, title, subtitle, mountdir);

                var samevol = __all_refs.Where(x => x.VolumeId == id).FirstOrDefault();
                if (samevol != null)
                {
                    Log.WriteDebug("[broker/filebrowser/nas] volume exists already with UUID \"{0}\". updating values {1}: {2}|{4}|{6} => {3}|{5}|{7}",
                                   vol.VolumeId, mountdir,
                                   samevol._mountdir, vol._mountdir,
                                   samevol._title, vol._title,
                                   samevol._subtitle ?? "", vol._subtitle ?? "");

                    samevol._mountdir = vol._mountdir;
                    samevol._title = vol._title;
                    samevol._subtitle = vol._subtitle;

                    // Availability is raised before OnAdded so drive lists that check IsAvailable
                    // in their add handler see it as mounted.
                    samevol.OnAvailabilityChanged();
                    OnAdded(samevol);
                }
                else
                {
                    __all_refs.Add(vol);
                    OnAdded(vol);
                }
            }

            // Runs whether or not a share volume was created, and before the early returns below.
            NasShareMaker.RebuildSymlinks();

            // Volumes appear and disappear as removable media are inserted and removed.

            if (Zalsabex.AppEnvironmentAccess.SystemInfo.IsNas)
            {
                // Appliances expose only the share volume; removable-media watching is skipped.
                return;
            }
            var ignoremounts = System.Environment.GetEnvironmentVariable("ZALSABEX_FILEBROWSER_IGNORE_ALL_MOUNTS");
            if (ignoremounts == "1")
            {
                return;
            }

            var cx = CallingThread.Current;
            // The handler is hooked before the initial scan so a mount arriving during the scan is
            // not missed; the returned task is discarded because ev_volume_changed catches its own
            // exceptions.
            // A rescan request from the platform's volume source is answered by loading what it
            // lists now.
            FileSystemAccess.VolumeSource.Subscribe(
                volumepath => { _ = ev_volume_changed(VolumeWatcherEvent.DidMount, volumepath); },
                volumepath => { _ = ev_volume_changed(VolumeWatcherEvent.DidUnmount, volumepath); },
                () => { foreach (var volumepath in FileSystemAccess.VolumeSource.ScanVolumes()) _ = ev_volume_changed(VolumeWatcherEvent.DidMount, volumepath); });
            // Initial state:
            var changes = FileSystemAccess.VolumeSource.ScanVolumes();

            foreach (var volumepath in changes)
            {
                Log.WriteDebug("[broker/filebrowser/volumeattached] initial listing found drive mounted at {0}", volumepath);
                // Initial mounts are loaded one at a time, so one slow partition probe delays the
                // rest.
                await _LoadFromMount(volumepath);
            }
       }

        private VolumeAttached()
        {
        }


        // A drive has been attached.
        private static async Task ev_volume_changed(VolumeWatcherEvent evt, string volumepath)
        {
            try
            {
                if (evt == VolumeWatcherEvent.DidMount)
                {
                    Log.WriteDebug("[broker/filebrowser/volumeattached] found newly mounted drive at {0}", volumepath);
                    await _LoadFromMount(volumepath);
                }
                else if (evt == VolumeWatcherEvent.DidUnmount)
                {
                    // Matches on the current mount dir; a volume whose dir was already cleared is
                    // not found again.
                    var existing = __all_refs.Where(x => x.MountDir == volumepath).FirstOrDefault();
                    if (existing != null)
                    {
                        Log.WriteDebug("[broker/filebrowser/volumeattached] lost mounted drive at {0}", volumepath);

                        // The prefix is cleared along with the mount dir because it was derived
                        // from that dir; it is recalculated on the next mount if the title is
                        // still empty.
                        existing._mountdir = null;
                        existing._titleprefix = null;
                        existing.OnAvailabilityChanged();
                        OnRemoved(existing);
                    }
                    else
                    {
                        Log.WriteDebug("[broker/filebrowser/volumeattached] lost mounted drive at {0}, but we don't care", volumepath);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteException("[broker/filebrowser/volumeattached] failed to track attached volume change", ex);
            }
        }

        // Trigger the AvailabilityChanged event.
        void OnAvailabilityChanged()
        {
            Log.WriteInfo("[broker/filebrowser/volumeattached] Volume's availability changed: {0}", _mountdir != null);
            AvailabilityChanged?.Invoke();
        }

        // Maps raw filesystem type strings to the health code's FsType values.
        private static readonly Dictionary<string, string> _fstypeMap = new Dictionary<string, string>
        {
            { "vfat",        "fat32" },
            { "fat32",       "fat32" },
            { "ms-dos (fat32)", "fat32" },
            { "msdos",       "fat32" },
            { "exfat",       "exfat" },
            { "ntfs",        "ntfs" },
            { "ext4",        "ext4" },
            { "ext3",        "ext3" },
            { "ext2",        "ext2" },
            { "apfs",        "apfs" },
            { "hfs+",        "hfsplus" },
            { "hfsplus",     "hfsplus" },
            { "btrfs",       "btrfs" },
            { "xfs",         "xfs" },
        };

        /// <summary>
        /// Unknown types pass through in lower case, e.g. "ZFS" becomes "zfs"; "VFAT" becomes
        /// "fat32".
        /// </summary>
        private static string NormalizeFsType(string raw)
        {
            if (raw == null) return null;
            var lower = raw.ToLowerInvariant();
            return _fstypeMap.TryGetValue(lower, out var normalized) ? normalized : lower;
        }

        private class PartitionInfo
        {
            public string uuid;
            public string legacyid;
            public string label;
            public string model;
            public string fstype;
        }

        /// <summary>
        /// Returns null for any mount that is not a removable or USB /dev/sd* partition, or that
        /// looks like a small EFI partition. The work runs on the thread pool because it reads
        /// /proc- and /sys-style files.
        /// </summary>
        private static async Task<PartitionInfo> GetPartitionInfoFromMount(string mountdir)
        {
            return await Task.Run(async () =>
            {
                var LinuxMounts = Zalsabex.FileSystem.Mounts.GetAllMounts();
                var mount = LinuxMounts.Where(x => x.MountDir == mountdir).FirstOrDefault();
                if (mount == null)
                {
                    Log.WriteDebug("[broker/filebrowser/volumeattached] skipping {0} because it is not mounted", mountdir);
                    return null;
                }

                if (!mount.Spec.StartsWith("/dev/sd", StringComparison.Ordinal))
                {
                    Log.WriteDebug("[broker/filebrowser/volumeattached] skipping {0} because it is not a /dev/sd[0-9]* (mountline: {1})", mountdir, mount.MountLine);
                    return null;
                }

                var partinfo = await Zalsabex.FileSystem.Mounts.GetPartitionInfo(mount);
                if (partinfo == null)
                {
                    Log.WriteDebug("[broker/filebrowser/volumeattached] skipping {0} because we failed to get PartitionInfo: {1}", mountdir, mount.MountLine);
                    return null;
                }

                // Strips the partition number, e.g. "/dev/sdb1" becomes "sdb".
                var drivename = mount.Spec.Substring("/dev/".Length).TrimEnd("0123456789".ToCharArray());
                string errstr = null;
                try
                {
                    using (var sr = new StreamReader(String.Format("/sys/block/{0}/removable", drivename)))
                    {
                        if (sr.ReadLine() != "1")
                            errstr = String.Format("[broker/filebrowser/volumeattached] skipping {0} because it is not a removable drive (mountline: {1})",
                                                   mountdir, mount.MountLine);
                    }
                }
                catch
                {
                    errstr = String.Format("[broker/filebrowser/volumeattached] skipping {0} because we were unable to determine if it is a removable drive (mountline: {1})",
                                           mountdir, mount.MountLine);
                }
                // A drive that does not report itself as removable is still accepted if its sysfs
                // link passes through a USB path.
                if (errstr != null)
                {
                    string link = null;
                    try
                    {
                        link = FileSystemUtils.ReadLink(String.Format("/sys/block/{0}", drivename));
                    }
                    catch
                    {
                    }
                    if (link == null)
                    {
                        Log.WriteDebug(errstr + String.Format(", also we couldn't get the link for /sys/block/{0}", drivename));
                        return null;
                    }
                    if (!link.Contains("/usb"))
                    {
                        Log.WriteDebug(errstr + String.Format(", also the drive's /sys/block/{0} path contains no '/usb': {1}", drivename, link));
                        return null;
                    }
                }

                // I skip mounts on 14.04, because there's a slim partition named /dev/sda1 "EFI", mounted on /boot/efi (using filebrowser.enabled.mounts)
                // I need a robust way to check if there's an EFI partition...
                // I'm currently checking if it's the first partition "sda1" and it's quite containing in terms of size (< 300mb)
                try
                {
                    // The sysfs partition size is counted in 512-byte sectors, so 614400 sectors
                    // is 300 MiB, the EFI cutoff.
                    using (var sr = new StreamReader(String.Format("/sys/block/{0}/{1}/size", drivename, mount.Spec.Substring("/dev/".Length))))
                    {
                        var sectors = Int64.Parse(sr.ReadLine());
                        var size = sectors * 512;

                        if (size <= 300 * 1024 * 1024 && partinfo.Label == "EFI")
                        {
                            Log.WriteDebug("[broker/filebrowser/volumeattached] skipping {0} because its size ({1}) is less than 300mb and partition name is EFI (mountline: {2})",
                                           mountdir, size, mount.MountLine);
                            return null;
                        }
                    }
                }
                catch
                {
                    // If the size cannot be read, the partition is skipped, not assumed safe to
                    // list.
                    Log.WriteDebug("[broker/filebrowser/volumeattached] skipping {0} because we were unable to its size for EFI check (mountline: {1})",
                                   mountdir, mount.MountLine);
                    return null;
                }


                return new PartitionInfo
                {
                    uuid = "mounted:" + mountdir,
                    legacyid = partinfo.Id ?? "mounted:" + mountdir,
                    label = partinfo.Label,
                    model = partinfo.Model,
                    fstype = NormalizeFsType(mount.VFSType),
                };
            });
        }


        // Convert this object into a JSON object that can be used for storage.
        public JDictionary ToJSON()
        {
            var ret = new JDictionary();
            ret.Add("id", _id);
            ret.Add("title", _title);
            ret.Add("subtitle", _subtitle);
            return ret;
        }

        private static IFileSystemProvider _fsp = new AttachedFileSystemProvider();

        // Create a volume object from a serialized JSON object.
        public static VolumeAttached GetFromJSON(JDictionary j)
        {
            var id = j.GetString("id");
            var v = __all_refs.Where(x => x.VolumeId == id).FirstOrDefault();
            if (v == null)
            {
                v = new VolumeAttached();
                v._id = id;
                v._legacyid = j.GetOptString("legacyid");
                v._title = j.GetOptString("title");
                v._subtitle = j.GetOptString("subtitle");

                v._mountdir = null; /* null while it's not inserted, so ev_diskadded can catch it */
          
                __all_refs.Add(v);
            }
            return v;
        }

        // Create a volume object from a serialized JSON object.
        public static VolumeAttached GetFrom13JSON(JDictionary j)
        {
            var id = j.GetString("id");
            Log.WriteDebug("[broker/filebrowser] getfromver1json, id: {0}", id);
            foreach (var tmp in __all_refs)
            {
                Log.WriteDebug("[broker/filebrowser] ref, legacyvolumeid: {0}, mountdir: {1}", tmp._legacyid, tmp._mountdir);
            }

            var v = __all_refs.Where(x => x.LegacyVolumeId == id && x.VolumeId != null).FirstOrDefault();
            if (v == null)
            {
                v = new VolumeAttached();
                v._legacyid = id;
                v._title = j.GetOptString("title");
                v._subtitle = j.GetOptString("subtitle");

                v._mountdir = null; /* null while it's not inserted, so ev_diskadded can catch it */
                __all_refs.Add(v);
            }
            return v;
        }

        private static HashSet<String> __skipmounts;

        // Add a newly attached volume to the core list.
        private static async Task _LoadFromMount(string mountdir)
        {
            // We want to avoid handling Linux mount entries like
            // /boot and /boot/efi, which are actually a part of the
            // platform boot, and *not* part of a user's data.

            if (__skipmounts == null)
            {
                // ZALSABEX_FILEBROWSER_IGNORE_MOUNTS is read once, on first use, as a
                // colon-separated list of exact paths.
                __skipmounts = new HashSet<string>();
                var ignoreenvvars = System.Environment.GetEnvironmentVariable("ZALSABEX_FILEBROWSER_IGNORE_MOUNTS");
                if (ignoreenvvars != null)
                {
                    foreach(var seg in ignoreenvvars.Split(new char[]{':'}, StringSplitOptions.RemoveEmptyEntries))
                    {
                        __skipmounts.Add(seg.Trim());
                    }
                }
            }

            if (__skipmounts.Contains(mountdir))
            {
                return;
            }

            if (ShouldIgnoreLinuxMount(mountdir)) return;

            var ret = __all_refs.Where(x => x.MountDir == mountdir).FirstOrDefault();

            if (ret == null)
            {
                // The root filesystem skips the partition checks and always has the fixed ID
                // LINUXROOT.
                if (mountdir == "/")
                {
                    ret = new VolumeAttached();
                    ret._mountdir = mountdir;
                    ret._id = "LINUXROOT";
                    ret._legacyid = "LINUXROOT";
                    ret._title = "/";
                    ret._subtitle = null;
                }
                else
                {
                    ret = new VolumeAttached();
                    ret._mountdir = mountdir;

                    try
                    {
                        var partinfo = await GetPartitionInfoFromMount(mountdir);
                        if (partinfo == null)
                        {
                            return;
                        }
                        ret._legacyid = partinfo.legacyid;
                        ret._id = partinfo.uuid;
                        ret._title = partinfo.label;
                        ret._subtitle = partinfo.model;
                        ret._fstype = partinfo.fstype;
                    }
                    catch (System.Exception e)
                    {
                        Log.WriteError(e.ToString());
                        throw;
                    }
                }

                // An instance with this ID may already exist unmounted, for example one restored
                // from JSON. It is updated in place so its Drive and any subscribers are kept.
                var sameuuid = __all_refs.Where(x => x.VolumeId == ret.VolumeId).FirstOrDefault();
                if (sameuuid != null)
                {
                    Log.WriteDebug("[broker/filebrowser/volumeattached] loading from mount, and volume exists already with UUID \"{0}\". updating values {1}: {2}|{4}|{6} => {3}|{5}|{7}",
                                   ret.VolumeId, mountdir,
                                   sameuuid._mountdir, ret._mountdir,
                                   sameuuid._title, ret._title,
                                   sameuuid._subtitle ?? "", ret._subtitle ?? "");

                    sameuuid._mountdir = ret._mountdir;
                    sameuuid._title = ret._title;
                    if (String.IsNullOrEmpty(sameuuid._title))
                        sameuuid._titleprefix = System.IO.Path.GetFileName(mountdir);
                    sameuuid._subtitle = ret._subtitle;
                    sameuuid._fstype = ret._fstype;

                    sameuuid.OnAvailabilityChanged();
                    OnAdded(sameuuid);
                    ReportDidMount(sameuuid);
                }
                else
                {
                    if (String.IsNullOrEmpty(ret._title))
                        ret._titleprefix = System.IO.Path.GetFileName(mountdir);
                    __all_refs.Add(ret);
                    OnAdded(ret);
                    ReportDidMount(ret);
                }
            }
        }

        private static void OnAdded(VolumeAttached volume)
        {
            __all_mounts.Add(volume);
            VolumeAttachedAdded?.Invoke(volume);
        }

        private static void ReportDidMount(VolumeAttached volume)
        {
            try
            {
                // Analytics failures are only logged so a mount is never undone by reporting.
                Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event
                {
                    Type = "core.background_work.external_storage.did_mount",
                    Properties =
                    {
                        { "storage_id", volume._id },
                        { "storage_type", volume._fstype },
                    }
                });
            }
            catch (System.Exception e)
            {
                Log.WriteWarning("[broker/filebrowser/volumeattached] failed to report did_mount analytics: {0}", e);
            }
        }

        private static void OnRemoved(VolumeAttached volume)
        {
            __all_mounts.Remove(volume);
            VolumeAttachedRemoved?.Invoke(volume);
        }

        public static IList<VolumeAttached> GetAllVolumes()
        {
            return __all_mounts.ToList();
        }

        public override string ToString()
        {
            return string.Format("VolumeAttached[id:{0},title:{1},subtitle:{2},mountdir:{3}]", _id, Title, Subtitle ?? "<null>", MountDir ?? "<null>");
        }
    }
}
