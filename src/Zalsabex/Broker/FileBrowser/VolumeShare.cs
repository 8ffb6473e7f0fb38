using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Base;
using Zalsabex;
using Zalsabex.FileSystem;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker.FileBrowser
{
	public class VolumeShare : IVolume
	{
		public FileSystem.IFileSystemProvider FSP
		{
			get
			{
				return _fsp;
			}
		}

		public Drive Drive { get; set; }

		public string VolumeId
		{
			get
			{
				return _config.NetworkLocation;
			}
		}

		public string Title
		{
			get
			{
				// NetworkLocation is expected to look like \\server\path. Searching from index 3
				// skips the leading backslashes, so "\\nas\music\rock" gives "\\nas". If there is
				// no further backslash, IndexOf returns -1 and Substring throws.
				return _config.NetworkLocation.Substring(0, _config.NetworkLocation.IndexOf('\\', 3));
			}
		}

		public string Subtitle
		{
			get
			{
				// For "\\nas\music\rock" this gives "music\rock".
				return _config.NetworkLocation.Substring(_config.NetworkLocation.IndexOf('\\', 3) + 1);
			}
		}

		public string MountDir
		{
			get
			{
				if (_mount == null)
				{
					return null;
				}
				return _mountdir;
			}
		}

		public CIFSMountConfig Config
		{
			get
			{
				return _config;
			}
		}
		public bool IsRemovable
		{
			get
			{
				//if the real mount directory isn't mounted/reachable right now, we want to leave track and eventually retry
				//if the 'extra ref' is 0, that means we have no tracks or browse positions currently using this share
				return _mount == null || _extraref == 0;
			}
		}

		public bool IsAvailable
		{
			get
			{
				//if not mounted then we say true. for the 'commands' api, if the share is not mounted we will try a quick mount.
				//        if the mount succeeds, it will become the real mount directory. if the mount fails, it will say not available because of the availability change from the mount succeeding or failing.
				return _mount == null || _mountisavailable;
			}
		}

		public bool IsReadyForUse
		{
			get
			{
				return _mount != null && _mountisavailable;
			}
		}

		public string ReasonForNotAvailable
		{
			get
			{
				if (_mount == null)
				{
					return null;
				}
				return _reasonfornotavailable;
			}
		}

		public event Action AvailabilityChanged;

		public event Action RemovableChanged;

		public event Action ConfigChanged;

		public async Task<bool> TryConnect()
		{
			if (_mount != null)
			{
				return true;
			}
			Log.WriteDebug("[broker/filebrowser/volumeshare] TryConnect: share volume was not available, so attempting to connect: {0} {1}", new object[]
				{Title, Subtitle ?? ""}
			);
			if ((await CIFSMounts.Instance.TryMount(_config)).IsSuccess)
			{
				return true;
			}
			return false;
		}

		public void KeepConnected()
		{
			CIFSMounts.Instance.MountPersistent(_config);
		}

		/// <summary>
		/// Weak references, so shares that no caller holds any more can drop out of the registry.
		/// </summary>
		private static WeakList<VolumeShare> __all = new WeakList<VolumeShare>();
		public static event Action<VolumeShare> VolumeShareAdded;

		public static void InitOnce()
		{
			// Call once only. Each call adds another pair of handlers.
			CIFSMounts.Instance.MountAdded += ((CIFSMount mount, CIFSMountData mountdata) => { _ev_mounted(mount, mountdata); });
			CIFSMounts.Instance.MountRemoved += ((CIFSMount mount) => { _ev_unmounted(mount); });

			//track already mounted cifs mounts
			foreach (CIFSMount mount in CIFSMounts.Instance.Mounts)
			{
				Log.WriteDebug("[broker/filebrowser/volumeshare/init] creating volumeshare ({0}) from already mounted cifs mounts", new object[] { mount.Config.NetworkLocation });
				// Builds a share for mounts that existed before the subscription, since no
				// MountAdded event arrives for them.
				GetFromConfig(mount.Config);
			}
		}

		private VolumeShare()
		{
			_fsp = new ShareFileSystemProvider(this);
		}

		private void UpdateFromCIFSData(CIFSMount mount, CIFSMountData data)
		{
			_mount = mount;
			_mountdir = data?.MountDir;
			_reasonfornotavailable = data?.ReasonForNotAvailable;
			_mountisavailable = data?.IsAvailable ?? false;
		}
		/// <summary>
		/// Handles both new mounts and remounts of a known location. It returns null if tracking
		/// throws.
		/// </summary>
		internal static VolumeShare _ev_mounted(CIFSMount mount, CIFSMountData data)
		{
			try
			{
				// At most one VolumeShare exists per NetworkLocation. An existing record is reused
				// and rebound to the new mount, so callers holding a reference keep a live object.
				VolumeShare share = __all.Where((x) => x._config.NetworkLocation == mount.Config.NetworkLocation).FirstOrDefault();
				if (share != null)
				{
					// Same mount reported again: only the config is refreshed and no events are
					// raised.
					if (share._mount == mount)
					{
						share._config = mount.Config;

						return share;
					}
					if (share._mount != null)
					{
						//clean up the cifs event subscription, etc
						Log.WriteError("[broker/filebrowser/volumeshare] new share tracked ({0} on {1}), but we already had a mount for this volume at {2}",
							new object[] { mount.Config.NetworkLocation, data.MountDir ?? "<<NULL>>", share._mountdir }
						);
						// Detach from the old mount before rebinding, otherwise both mounts would
						// drive this share's availability.
						share._mount.AvailabilityChanged -= share.OnMountAvailabilityChanged;
					}
					Log.WriteDebug("[broker/filebrowser/volumeshare] new share tracked on existing volume: {0} on {1}", new object[] { mount.Config.NetworkLocation, data.MountDir ?? "<<NULL>>" });
					share._config = mount.Config;
					share.UpdateFromCIFSData(mount, data);
					share._mount.AvailabilityChanged += share.OnMountAvailabilityChanged;
					// Pushes a fresh copy through the handler so credentials, ConfigChanged and
					// AvailabilityChanged reflect the new mount at once. The data passed in may be
					// older than the mount's current state.
					share.OnMountAvailabilityChanged(mount.GetDataCopy());
				}
				else
				{
					Log.WriteDebug("[broker/filebrowser/volumeshare] creating new volumeshare for newly tracked share: {0} on {1}", new object[] { mount.Config.NetworkLocation, data.MountDir ?? "<<NULL>>" });
					share = new VolumeShare();

					share._config = mount.Config;
					share._mount = mount;
					share._mount.AvailabilityChanged += share.OnMountAvailabilityChanged;
					share.UpdateFromCIFSData(mount, mount.GetDataCopy());

					__all.Add(share);
					VolumeShareAdded?.Invoke(share);
				}
				return share;
			}
			catch (Exception ex)
			{
				Log.WriteError("[broker/filebrowser/volumeshare] failed to track share volume mount", new object[] { ex });
			}
			return null;
		}

		private CIFSMountConfig _config;
		private CIFSMount _mount;
		private string _mountdir;
		private string _reasonfornotavailable;
		private FileSystem.IFileSystemProvider _fsp;
		private bool _mountisavailable;
		private bool _lastisavailable;
		private int _extraref;
		/// <summary>
		/// Counts tracks and browse positions that use this share. RemovableChanged fires only on
		/// the 0→1 transition.
		/// </summary>
		public void Ref() {
			_extraref++;
			if (_extraref == 1)
			{
				OnRemovableChanged();
			}
		}
		/// <summary>
		/// Must pair with Ref. RemovableChanged fires only on the 1→0 transition. An extra Unref
		/// makes the count negative, and IsRemovable then stays false while mounted.
		/// </summary>
		public void Unref()
		{
			_extraref--;
			if (_extraref == 0)
			{
				OnRemovableChanged();
			}
		}

		private static void _ev_unmounted(CIFSMount mount)
		{
			try
			{
				VolumeShare share = __all.Where((x) => x._mount == mount).FirstOrDefault();
				if (share != null)
				{
					//clean up the cifs event subscription, etc
					if (share._mount != null)
					{
						// Unsubscribe before nulling _mount, since the handler reads _mount.
						share._mount.AvailabilityChanged -= share.OnMountAvailabilityChanged;
						share._mount = null;
					}
					share.OnMountAvailabilityChanged(null);
				}
			}
			catch (Exception ex)
			{
				Log.WriteException("[broker/filebrowser/volumeshare] failed to track share volume unmount", ex);
			}
		}

		private void OnRemovableChanged()
		{
			Log.WriteInfo("[broker/filebrowser/volumeshare] Volume's removable changed: {0}", new object[] { IsRemovable });
			RemovableChanged?.Invoke();
		}

		private void OnMountAvailabilityChanged(CIFSMountData data)
		{
			// Runs with _mount == null after an unmount. In that case the data is null, the state
			// clears to not-available, and the config is kept.
			UpdateFromCIFSData(_mount, data);
			CIFSMountConfig config = _mount?.Config;
			// Only a username, password or workgroup change counts as a config change. A change to
			// other fields is not adopted here and does not raise ConfigChanged.
			if (config != null && !SameCredentials(_config, config))
			{
				_config = config;
				ConfigChanged?.Invoke();
			}
			// Logs only on a real transition, yet AvailabilityChanged is raised on every
			// notification. _lastisavailable must be updated after the event so the next call
			// compares against it.
			if (_lastisavailable != IsAvailable)
			{
				Log.WriteInfo("[broker/filebrowser/volumeshare] Volume's CIFSMount's availability changed: {0}", new object[] { _mount == null ? "False(not-mounted)" : _mountisavailable.ToString() });
			}
			AvailabilityChanged?.Invoke();
			_lastisavailable = IsAvailable;
		}

		private static bool SameCredentials(CIFSMountConfig a, CIFSMountConfig b)
		{
			return a.Username == b.Username && a.Password == b.Password && a.Workgroup == b.Workgroup;
		}
		public JDictionary ToJSON()
		{
			var j = new JDictionary();
			// The password is stored encrypted. GetFromJSON must decrypt it with the matching
			// helper.
			j.Add("cifsconfig", _config.ToJSON(EncryptedAccountHelper.EncryptString));
			return j;
		}

		public static VolumeShare GetFromJSON(JDictionary j, string reason)
		{
			CIFSMountConfig config = CIFSMountConfig.FromJSON(j.GetObject("cifsconfig").ToJDictionary(), EncryptedAccountHelper.DecryptString);
			Log.WriteDebug("[broker/filebrowser/volumeshare] getting volumeshare ({0}) from json due to {1}", new object[] { config.NetworkLocation, reason });
			return GetFromConfig(config);
		}

		public static VolumeShare GetFromConfig(CIFSMountConfig config)
		{
			//we want a single VolumeShare instance per cifs network location/mountdir
			//callers keep a ref on these, and we don't want them to become distinct objects for the same networklocation over time
			VolumeShare share = __all.Where(x => x.VolumeId == config.NetworkLocation).FirstOrDefault();
			bool added = false;
			if (share == null)
			{
				Log.WriteDebug("[broker/filebrowser/volumeshare] new volumeshare created from json for {0}", new object[] { config.NetworkLocation });
				//new instance
				share = new VolumeShare();
				share._config = config;
				__all.Add(share);
				added = true;
			}
			// A share created from JSON or config stays unmounted (_mount null) until TryConnect
			// or KeepConnected mounts it. This is lazy mounting.
			if (share._mount == null)
			{
				//haven't already tracked the instance, try to track it now
				(CIFSMount mount, CIFSMountData data) = CIFSMounts.Instance.GetIfAlreadyMounted(config);
				share.UpdateFromCIFSData(mount, data);
				if (share._mount != null)
				{
					share._mount.AvailabilityChanged += share.OnMountAvailabilityChanged;
					// Re-read after subscribing, so an availability change that lands between the
					// first read and the subscription is not lost. The second UpdateFromCIFSData
					// overwrites the state read before subscribing.
					data = share._mount.GetDataCopy(); //race with availability changed event
					share.UpdateFromCIFSData(mount, data);

					if (share._mountdir == null)
					{
						Log.WriteDebug("[broker/filebrowser/volumeshare] json volumeshare cifsmount already exists ({0}), but it is it not mounted yet", new object[] { share.VolumeId });
					}
					else
					{
						Log.WriteDebug("[broker/filebrowser/volumeshare] json volumeshare cifsmount already exists ({0}), and is mounted at {1}", new object[] { share.VolumeId, share._mountdir });
					}
					// Availability is raised only when the mount is already usable. A share that
					// is not yet available waits for the mount's own event.
					if (share._mountisavailable)
					{
						share.OnMountAvailabilityChanged(data);
					}
				}
				else
				{
					Log.WriteDebug("[broker/filebrowser/volumeshare] json volumeshare cifsmount does not exist ({0}), but we will not mount it now because we lazy mount shares based on need", new object[] { share.VolumeId });
					//instead track the json state and wait for something else to ask us to mount it (eg browsepositions, play request)
				}
			}
			// Fired last, so subscribers see a share whose mount state is already filled in.
			if (added)
			{
				VolumeShareAdded?.Invoke(share);
			}
			return share;
		}

		public static async Task<Result<VolumeShare>> AddShare(CIFSMountConfig config)
		{
			var r = await CIFSMounts.Instance.TryMount(config);
			if (r.IsSuccess)
			{
				(var mount, var data) = r.Value;
				// This may return null if tracking fails, and the result is then wrapped as the
				// share value.
				var share = _ev_mounted(mount, data);
				return share;
			}
			else
			{
				return new Result<VolumeShare>(r);
			}
		}

		public static bool RemoveShare(VolumeShare share)
		{
			// Refused while mounted and in use (_extraref != 0).
			if (!share.IsRemovable)
			{
				return false;
			}
			if (share._mount != null)
			{
				//causes mountremoved to be triggered, which "cleans up" the volumeshare
				CIFSMounts.Instance.Unmount(share._mount);
			}
			//if mount was null, then it is not mounted so there's just nothing to unmount
			return true;
		}

		public static IList<VolumeShare> GetAllVolumes()
		{
			return __all.ToList();
		}
		public override string ToString()
		{
			return string.Format("VolumeShare[networkpath:{0},mountdir:{1}]", _config.NetworkLocation, MountDir ?? "<null>");
		}
	}
}
