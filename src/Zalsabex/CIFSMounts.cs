/*
 * Keeps one process-wide list of network shares mounted through the host's CIFS interface, with at
 * most one entry per network location (compared case-insensitively). TryMount mounts on demand and
 * reuses an entry that is already available. MountPersistent registers an entry at once and mounts
 * it on a thread-pool task. A one-minute timer remounts every persistent entry that is not
 * available. The host reports lost mounts through ICIFSMountLossSink; this marks the entry
 * unavailable so that the timer picks it up. Each CIFSMount guards its state with its own lock,
 * and the registry lock guards only the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Base;
using Zalsabex.FileSystem;

namespace Zalsabex
{
	/// <summary>
	/// One network share known to <see cref="CIFSMounts"/>: its config, the directory the host
	/// mounted it on and whether it can be used now.
	/// </summary>
	public class CIFSMount
	{
		readonly object _lock = new object();
		/// <summary>
		/// Changed only under _lock; callers only ever get copies from GetDataCopy, so no caller
		/// can alter it.
		/// </summary>
		readonly CIFSMountData _data = new CIFSMountData();

		internal CIFSMount(CIFSMountConfig config, bool persistent)
		{
			Config = config;
			IsPersistent = persistent;
		}

		public CIFSMountConfig Config { get; internal set; }

		internal bool IsPersistent { get; set; }

		public event Action<CIFSMountData> AvailabilityChanged;

		/// <summary>
		/// Takes the snapshot under the lock, so availability, reason and directory always belong
		/// to the same moment.
		/// </summary>
		public CIFSMountData GetDataCopy()
		{
			lock (_lock)
			{
				return new CIFSMountData { IsAvailable = _data.IsAvailable, ReasonForNotAvailable = _data.ReasonForNotAvailable, MountDir = _data.MountDir };
			}
		}

		internal void SetMounted(string mountdir)
		{
			lock (_lock)
			{
				_data.IsAvailable = true;
				_data.ReasonForNotAvailable = null;
				_data.MountDir = mountdir;
			}
			// Raised after the lock is released, so handlers never run while holding it. The copy
			// is taken again, so a concurrent change may already show in it.
			AvailabilityChanged?.Invoke(GetDataCopy());
		}

		/// <summary>
		/// MountDir is kept, so Unmount can still detach the last directory after the share became
		/// unavailable.
		/// </summary>
		internal void SetNotAvailable(string reason)
		{
			lock (_lock)
			{
				_data.IsAvailable = false;
				_data.ReasonForNotAvailable = reason;
			}
			AvailabilityChanged?.Invoke(GetDataCopy());
		}
	}

	/// <summary>
	/// The network shares this program has mounted through the host (<see cref="ICIFSHost"/>), one
	/// mount per network location. A persistent mount that is lost or fails is tried again every
	/// minute until it is unmounted.
	/// </summary>
	public class CIFSMounts : ICIFSMountLossSink
	{
		static readonly Lazy<CIFSMounts> _instance = new Lazy<CIFSMounts>(() => new CIFSMounts());
		public static CIFSMounts Instance => _instance.Value;

		static readonly TimeSpan RetryInterval = TimeSpan.FromMinutes(1);

		readonly object _lock = new object();
		readonly List<CIFSMount> _mounts = new List<CIFSMount>();
		readonly Timer _retry;
		bool _subscribed;

		CIFSMounts()
		{
			// First fires one minute after the singleton is created, then every minute, on a
			// thread-pool thread.
			_retry = new Timer(_ => _RetryPersistent(), null, RetryInterval, RetryInterval);
		}

		public event Action<CIFSMount, CIFSMountData> MountAdded;
		public event Action<CIFSMount> MountRemoved;

		public IList<CIFSMount> Mounts
		{
			// Returns a copy, so callers can iterate over it while mounts are added or removed.
			get { lock (_lock) return _mounts.ToList(); }
		}

		IReadOnlyList<CIFSMountRef> ICIFSMountLossSink.Mounts
		{
			get
			{
				lock (_lock)
				{
					// Only available mounts are reported, each with its current directory. Each
					// mount's lock is taken inside the registry lock.
					return _mounts.Select(m => (m, m.GetDataCopy()))
					              .Where(x => x.Item2.IsAvailable)
					              .Select(x => new CIFSMountRef(x.m.Config.NetworkLocation, x.Item2.MountDir))
					              .ToList();
				}
			}
		}

		void ICIFSMountLossSink.ReportLost(CIFSMountRef mountref)
		{
			// Unknown paths are ignored. The entry stays in the list: a persistent one is retried
			// by the timer, and any other stays unavailable until TryMount mounts it again.
			CIFSMount mount = _Find(mountref.NetworkPath);
			if (mount != null)
			{
				Log.WriteInfo("[zalsabex/cifs] mount lost: {0}", mountref.NetworkPath);
				mount.SetNotAvailable("The network share is no longer reachable.");
			}
		}

		public (CIFSMount, CIFSMountData) GetIfAlreadyMounted(CIFSMountConfig config)
		{
			CIFSMount mount = _Find(config.NetworkLocation);
			// Gives (null, null) when nothing is registered for the location; the entry returned
			// may be unavailable.
			return mount == null ? (null, null) : (mount, mount.GetDataCopy());
		}

		/// <summary>
		/// Mounts the share (or reuses the mount of its network location) and hands back the mount
		/// and its state; a failed mount adds nothing and gives the host's failure.
		/// </summary>
		public Task<Result<(CIFSMount, CIFSMountData)>> TryMount(CIFSMountConfig config)
		{
			return Task.Run(() =>
			{
				CIFSMount mount = _Find(config.NetworkLocation);
				// An available entry is returned without calling the host at all.
				if (mount != null && mount.GetDataCopy().IsAvailable)
					return new Result<(CIFSMount, CIFSMountData)>((mount, mount.GetDataCopy()));

				Result r = _HostMount(config, out string mountdir);
				if (r.IsFailure)
					return new Result<(CIFSMount, CIFSMountData)>(r);

				// An unavailable entry is reused. Its config is replaced, so later retries use the
				// new credentials, and its persistence flag is kept.
				if (mount != null)
				{
					mount.Config = config;
					mount.SetMounted(mountdir);
					return new Result<(CIFSMount, CIFSMountData)>((mount, mount.GetDataCopy()));
				}
				// Entries created here are not persistent, so the timer never retries them.
				mount = new CIFSMount(config, false);
				mount.SetMounted(mountdir);
				return new Result<(CIFSMount, CIFSMountData)>((_Add(mount), mount.GetDataCopy()));
			});
		}

		/// <summary>
		/// Keeps the share mounted: it is added at once (not yet available) and mounted in the
		/// background, and tried again while it fails.
		/// </summary>
		public void MountPersistent(CIFSMountConfig config)
		{
			// An entry first created by TryMount becomes persistent here; if it is already
			// available, nothing else happens.
			CIFSMount mount = _Find(config.NetworkLocation);
			if (mount != null)
			{
				mount.IsPersistent = true;
				if (mount.GetDataCopy().IsAvailable)
					return;
			}
			else
			{
				// The new entry has no directory and is not available, and MountAdded fires with
				// that state before any mount attempt.
				mount = _Add(new CIFSMount(config, true));
			}
			Task.Run(() => _Remount(mount));
		}

		public void Unmount(CIFSMount mount)
		{
			// Only entries still in the list are handled, so a second call returns at once. Once
			// removed, the timer no longer sees the entry.
			lock (_lock)
			{
				if (!_mounts.Remove(mount))
					return;
			}
			CIFSMountData data = mount.GetDataCopy();
			// The host is asked to detach only if a directory was ever set; a detach failure is
			// only logged.
			if (data.MountDir != null)
			{
				string error = FileSystemAccess.CIFSHost.Detach(mount.Config.NetworkLocation, data.MountDir);
				if (error != null)
					Log.WriteWarning("[zalsabex/cifs] detaching {0} failed: {1}", mount.Config.NetworkLocation, error);
			}
			mount.SetNotAvailable(null);
			MountRemoved?.Invoke(mount);
		}

		CIFSMount _Find(string networklocation)
		{
			lock (_lock)
				return _mounts.FirstOrDefault(m => string.Equals(m.Config.NetworkLocation, networklocation, StringComparison.OrdinalIgnoreCase));
		}

		CIFSMount _Add(CIFSMount mount)
		{
			lock (_lock)
			{
				// For a duplicate location, the registered entry is returned, the passed one is
				// dropped and MountAdded is not raised.
				CIFSMount existing = _mounts.FirstOrDefault(m => string.Equals(m.Config.NetworkLocation, mount.Config.NetworkLocation, StringComparison.OrdinalIgnoreCase));
				if (existing != null)
					return existing;
				_mounts.Add(mount);
				// The host loss subscription is made on the first add only.
				if (!_subscribed)
				{
					_subscribed = true;
					FileSystemAccess.CIFSHost.SubscribeMountLoss(this);
				}
			}
			MountAdded?.Invoke(mount, mount.GetDataCopy());
			return mount;
		}

		Result _HostMount(CIFSMountConfig config, out string mountdir)
		{
			ICIFSHost host = FileSystemAccess.CIFSHost;
			// A null or empty user name is replaced by the host's anonymous user name.
			string username = string.IsNullOrEmpty(config.Username) ? host.AnonymousUsername : config.Username;
			Result r = host.Mount(config.NetworkLocation, username, config.Password, config.Workgroup, out mountdir);
			if (r.IsFailure)
				Log.WriteInfo("[zalsabex/cifs] mounting {0} failed: {1}", config.NetworkLocation, r);
			return r;
		}

		/// <summary>
		/// Never throws. An exception becomes an unavailable state with its message, and a failed
		/// Result gives its ErrorText or, if that is null, its Status name.
		/// </summary>
		void _Remount(CIFSMount mount)
		{
			try
			{
				Result r = _HostMount(mount.Config, out string mountdir);
				if (r.IsSuccess)
					mount.SetMounted(mountdir);
				else
					mount.SetNotAvailable(r.ErrorText ?? r.Status.ToString());
			}
			catch (Exception e)
			{
				Log.WriteException("[zalsabex/cifs] mounting " + mount.Config.NetworkLocation, e);
				mount.SetNotAvailable(e.Message);
			}
		}

		void _RetryPersistent()
		{
			// Works on a copy of the list and remounts the entries one after another on the timer
			// thread.
			foreach (CIFSMount mount in Mounts)
			{
				if (mount.IsPersistent && !mount.GetDataCopy().IsAvailable)
					_Remount(mount);
			}
		}
	}
}
