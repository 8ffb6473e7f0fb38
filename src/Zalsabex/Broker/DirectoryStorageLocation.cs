/*
 * Manages a watched folder or CIFS share as a storage location, attaching a DirectoryStorage
 * backend only while both the drive and the directory are available. Volume and watcher events are
 * posted to the MiscThread and flow through ev_drive_availability_changed,
 * ev_directory_availability_changed and ev_subdirectory. Those handlers create or dispose the
 * watcher and file-system handle and attach or detach the backend. An empty directory detaches the
 * backend and starts a periodic check that re-attaches once entries appear. For CIFS shares with a
 * RescanDelay, each attach scans and starts a periodic rescan timer that can defer to the
 * background-work window, and the counters _seq and _empty_seq let stale timer callbacks see that
 * they were superseded.
 */
using System.Collections.Generic;
using System;
using Base;
using Args = System.EventArgs;
using Eldelin;
using Zalsabex.FileSystem;

using Zalsabex.Analytics;
using Zalsabex.Concurrency;
using Zalsabex.Storage;
using Zalsabex.Broker.Api;

using System.Threading;
using System.Diagnostics;
using DriveType = Zalsabex.Broker.Api.DriveType;
using Event = Zalsabex.Analytics.Event;
using Location = Eldelin.Broker.Location;

namespace Zalsabex.Broker
{
	public class DirectoryStorageLocation : MutableStorageLocation<DirectoryStorageLocation>
	{
		private readonly StorageLocationConfig _config;
        private readonly State _state;

        /// <summary>
        /// Holds the trigger handed to the next backend created. It starts from the factory
        /// argument, becomes LocationDirectoryNowAvailable after every attach, and becomes
        /// LocationBackendNowAvailable when an empty directory fills up.
        /// </summary>
        private StorageScanTrigger _attachTrigger;
        private bool _hasAttachedBackend;
		private bool _driveisavailable;

		private DirectoryWatcher _dirwatcher;
		private string _dir_path;
		private IFileSystemService _fs;
		/// <summary>
		/// Generation counter for empty-directory retry timers. Each empty event, attach and detach
		/// bumps it, so a timer whose captured value no longer matches stops itself.
		/// </summary>
		private int _empty_seq;

        /// <summary>
        /// Generation counter for the CIFS periodic rescan. It is bumped on each CIFS attach that
        /// starts a timer and on each CIFS detach, so callbacks already posted from an old timer do
        /// nothing.
        /// </summary>
        private long _seq;
		private Timer _rescan_timer;
		/// <summary>
		/// Set when a periodic rescan fell outside the background-work window; cleared when a
		/// schedule or window notification runs that scan.
		/// </summary>
		private bool _rescan_pending;

        /// <summary>
        /// Seconds between checks of an empty directory; 300 means one look every five minutes.
        /// </summary>
        private int _empty_dir_rescan_secs = 300;

        private static EldelinRegistry GetRegistry(Guid locationid)
		{
			return EldelinRegistry.Get("Storage",
									   "loc_" + locationid.ToString("n"));
		}

		public static Location CreateFolder(StorageLocationConfig config, State state, StorageScanTrigger attachTrigger = StorageScanTrigger.StorageStateChanged)
		{
			return new DirectoryStorageLocation(LocationType.Folder, config.LocationId, config, state, attachTrigger);
		}

        public static Location CreateCIFS(StorageLocationConfig config, State state, StorageScanTrigger attachTrigger = StorageScanTrigger.StorageStateChanged)
		{
			return new DirectoryStorageLocation(LocationType.CIFSShare, config.LocationId, config, state, attachTrigger);
		}

		private DirectoryStorageLocation(LocationType type, Guid locationid, StorageLocationConfig config, State state, StorageScanTrigger attachTrigger) : base(locationid, type, null)
		{
			_config = config;
            _state = state;
			_attachTrigger = attachTrigger;

			((FileBrowser.Drive)_config.Location.Drive).Volume.AvailabilityChanged += () => SharedState<MiscThread>.Post(() => ev_drive_availability_changed(false, true, false));

			// Init runs before the first availability check so that IsEnabled already reflects the
			// saved Disabled flag when that check decides whether to attach.
			Init(!config.Disabled);

			// Might be done asynchronously
			ev_drive_availability_changed(true, false, true);

            Log.WriteInfo("[broker/locations] created {0} location, {1}", IsEnabled ? "enabled" : "disabled", config.Location);
        }

        public override StorageConfig Config
        {
            get { return _config; }
        }

        internal static string DriveOfflineReason(FileBrowser.IVolume volume)
        {
            var share = volume as FileBrowser.VolumeShare;
            // The share's own reason is passed through only when it is the refused-credentials
            // message; every other offline case is reported as DriveNotReady.
            if (share?.ReasonForNotAvailable == "The server refused the username or password. To avoid the server blocking this device, Zalsabex no longer retries it every few seconds. Add the share again with the right username and password to try now, or fix the account on the server and restart Zalsabex Server.")
                return share.ReasonForNotAvailable;
            return "DriveNotReady";
        }

        private void ev_drive_availability_changed(bool firstrun, bool liveobject, bool force)
		{
			// The drive counts as available only when the volume is both available and ready for
			// use.
			bool isavailable = ((FileBrowser.Drive)_config.Location.Drive).Volume.IsAvailable && ((FileBrowser.Drive)_config.Location.Drive).Volume.IsReadyForUse;

			if (firstrun)
			{
				Log.WriteInfo("[broker/locations/directorystoragelocation] initializing {0}, drive availability is: {1}", _config.Location, isavailable);
			}
			else if (force || isavailable != _driveisavailable)
			{
				Log.WriteInfo("[broker/locations/directorystoragelocation] drive availabilitychanged: {0}, {1} (it was {2})", isavailable, _config.Location, _driveisavailable);
			}

			// With no change and no force, the method at most refreshes the detach reason. An
			// enabled location whose drive is still offline is detached again only when the reason
			// text differs, for example when DriveNotReady turns into the credentials message.
			if (_driveisavailable == isavailable && !force)
			{
				if (!_driveisavailable && IsEnabled)
				{
					var offline_reason = DriveOfflineReason(((FileBrowser.Drive)_config.Location.Drive).Volume);
					if (offline_reason != OfflineReason)
						_DetachBackend(true, offline_reason);
				}

				return;
			}

			_driveisavailable = isavailable;

			// The new drive state is recorded even while disabled, so enabling later compares
			// against the current state; _Enable forces a rerun anyway.
			if (!IsEnabled)
			{
				return;
			}

			// When the drive is gone, this releases the watcher and file-system handle, detaches
			// with the offline reason and asks the volume to stay connected.
			if (!_driveisavailable)
			{
				Log.WriteInfo("[broker/locations/directorystoragelocation] drive is not available so disposing resources (if they exist): {0}", _config.Location);

				if (_dirwatcher != null)
				{
					_dirwatcher.Dispose();
					_dirwatcher = null;
				}

				if (_fs != null)
				{
					_fs.Dispose();
					_fs = null;
				}

				_DetachBackend(true, DriveOfflineReason(((FileBrowser.Drive)_config.Location.Drive).Volume));

				Log.WriteInfo("[broker/locations/directorystoragelocation] we'd like to keep this volume mounted: {0}", ((FileBrowser.Drive)_config.Location.Drive).Volume.VolumeId);

				((FileBrowser.Drive)_config.Location.Drive).Volume.KeepConnected();

				return;
			}

			Log.WriteInfo("[broker/locations/directorystoragelocation] drive is available checking to referencing fs provider and setting up dirwatcher: {0}", _config.Location);

            Stopwatch sw = new Stopwatch();
            sw.Start();

			// Resolves the location to a file-system provider and the attached directory whose
			// Path becomes the watched path.
			Tuple<IFileSystemProvider, IFileSystemDir, string> fsentry = ((IHackAttachedFSEntry)_config.Location).GetAttachedFSPath();
			_dir_path = ((AttachedFileSystemDir)fsentry.Item2).Path;
			var oldfs = _fs;
			// The new handle is taken before the old one is disposed; oldfs is null on the first
			// pass.
			_fs = fsentry.Item1.Use("broker/locations/dirstorage");
			oldfs?.Dispose();

            Log.WriteDebug("[broker/locations/directorystoragelocation] drive path lookup took {0}ms: {1}", sw.ElapsedMilliseconds, _config.Location);
            sw.Restart();

			// The existing watcher is kept only if it watches the same path. A changed path gets a
			// fresh watcher with new event subscriptions.
			if (_dirwatcher != null && _dirwatcher.Path != _dir_path)
			{
				_dirwatcher.Dispose();
				_dirwatcher = null;
			}

			if (_dirwatcher == null)
			{
				_dirwatcher = new DirectoryWatcher(_dir_path, true);

                Log.WriteDebug("[broker/locations/directorystoragelocation] dirwatcher init took {0}ms: {1}", sw.ElapsedMilliseconds, _config.Location);

				// Both handlers post to the MiscThread, so the reactions run there rather than on
				// the watcher's thread.
				_dirwatcher.AvailabilityChanged += () => SharedState<MiscThread>.Post(() => ev_directory_availability_changed(true));
				_dirwatcher.DirectoryChanged += path => SharedState<MiscThread>.Post(() => ev_subdirectory(path));
			}

			ev_directory_availability_changed(liveobject);
		}

		private void ev_directory_availability_changed(bool liveobject)
		{
			// Attaches whenever the watcher sees the directory. After any earlier attach, the next
			// backend's initial scan trigger becomes LocationDirectoryNowAvailable.
			if (_dirwatcher != null && _dirwatcher.IsAvailable)
			{
				Log.WriteInfo("[broker/locations/directorystoragelocation] attaching backend: {0}", _config.Location);

				if (_hasAttachedBackend)
				{
					_attachTrigger = StorageScanTrigger.LocationDirectoryNowAvailable;
				}

				_AttachBackend(liveobject);
			}
			else
			{
				// When the drive itself is offline, the backend was already detached with the
				// drive's reason, so that reason is not overwritten with DirectoryNotReady.
				if (_driveisavailable)
				{
					_DetachBackend(liveobject, "DirectoryNotReady");
				}
			}
		}

		private void ev_empty_directory()
		{
			if (_driveisavailable)
			{
				_DetachBackend(true, "DirectoryEmpty");

				// cur_seq is read after _DetachBackend, so the new timer carries the latest
				// generation and any earlier retry timer stops at its next tick.
				int cur_seq = ++_empty_seq;

				// calling thread goes away if the backend goes away; which
				// is all that matters here so we don't need to care about
				// disabling/enabling (tho we must be sure to check below)
				CallingThread.Current.AddPeriodicTimer(TimeSpan.FromSeconds(_empty_dir_rescan_secs), () =>
				{
					// Returning true ends the periodic timer. That happens when this retry has
					// been superseded (the sequence moved on), when resources are gone, or when a
					// backend is already attached. Returning false after posting a check keeps it
					// running, so the directory is checked again until it has entries.
					if (cur_seq != _empty_seq || _dirwatcher == null || _fs == null || _backend != null)
					{
						return true;
					}

					SharedState<MiscThread>.Post(() => ev_subdirectory(_dir_path));
					return false;
				});
			}
		}

		private void ev_subdirectory(string path)
		{
			// Only changes to the watched root matter; events for subfolders are ignored.
			if (path != _dir_path)
				return;

            Log.WriteDebug("[broker/locations/directorystoragelocation] ev_subdirectory, path: {0}", path);

			// Checks only while no backend is attached, so a directory with a live backend is not
			// scanned here.
			if (_dirwatcher != null && _dirwatcher.IsAvailable &&
			    _backend == null)
			{
				IList<global::Eldelin.IO.DirectoryEntry> entries = null;
				try
				{
					entries = global::Eldelin.IO.FastDirectoryScanner.Scan(path);
				}
				catch (Exception ex)
				{
					// A failed scan leaves entries null, so the backend stays detached until the
					// next check.
					Log.WriteWarning($"Cannot iterate dir: '{path}'", ex);
				}

				// Example: a share that was empty gets its first file, and the next check finds
				// one entry and re-attaches with trigger LocationBackendNowAvailable.
				if (entries != null && entries.Count > 0)
				{
					Log.WriteInfo("[broker/locations/directorystoragelocation] re-attaching empty dir backend: {0}", _config.Location);
					_attachTrigger = StorageScanTrigger.LocationBackendNowAvailable;
					_AttachBackend(true);
				}
			}
		}

		protected override void _Enable(bool liveobject)
		{
			// Forces a full availability pass so that enabling rebuilds the file-system handle and
			// watcher even when the drive state has not changed.
			ev_drive_availability_changed(false, liveobject, true);
		}

		public override void Disable()
		{
			Log.WriteDebug("[broker/locations/directorystoragelocation] Disable()");

			// Only the watcher is disposed here; the file-system handle is kept until the drive
			// goes offline or Shutdown runs.
			if (_dirwatcher != null)
			{
				Log.WriteDebug("[broker/locations/directorystoragelocation] disposing directory watcher");
				_dirwatcher.Dispose();
				_dirwatcher = null;
			}

			base.Disable();
		}

		protected override IStorageBackend CreateBackend(out string reasonfornotavailable)
		{
			// Requires _dirwatcher to be set, which ev_drive_availability_changed does before
			// attaching. The empty-directory callback posts ev_empty_directory to the MiscThread.
			var backend = new DirectoryStorage(new DirectoryStorageConfig
                {
                    UniqueId = LocationId,
                    LocationOnDisk = _dirwatcher.Path,
                    DisplayName = _config.Location.DisplayPath,
                    IgnorePatterns = _config.IgnorePatterns,
                    IgnoreContains = _config.IgnoreContains,
                    IgnoreItunes = _config.IgnoreItunes,
                    IgnorePlaylists = _config.IgnorePlaylists,
                    InitialScanTrigger = _attachTrigger
                },
				_config.StorageState,
				jd =>
				{
					// Backend state updates are stored in the config and persisted immediately,
					// together with the current enabled flag.
					_config.StorageState = jd;
					WriteConfig();
				},
				_dirwatcher,
				() => SharedState<MiscThread>.Post(() => ev_empty_directory()));

             reasonfornotavailable = null;
             return backend;
		}

		public override bool SupportsRemove { get { return true; } }
		public override bool SupportsLocationEdit { get { return true; } }
		public override bool SupportsOptionsEdit { get { return true; } }

		public override void DeleteConfig()
		{
			GetRegistry(LocationId).Delete();
		}

		public override void WriteConfig()
		{
			_config.Disabled = !IsEnabled;
			GetRegistry(LocationId).String = _config.Pack();
		}

		protected override DirectoryStorageLocation Copy()
		{
			return (DirectoryStorageLocation)MemberwiseClone();
		}

        protected override void OnAttachBackend(IStorageBackend backend)
        {
            // Ordering here is important, so don't get clever
            base.OnAttachBackend(backend);

            // Periodic rescans apply only to CIFS shares with a non-zero RescanDelay, counted in
            // hours.
            if (Type == LocationType.CIFSShare && _config.RescanDelay != 0)
            {
                // Captured so that a tick from this timer is ignored once a later attach or a
                // detach has advanced _seq.
                var seq = ++_seq;

                Log.WriteInfo($"[broker/locations] backend attached: performing rescan trigger={_attachTrigger} for {_config.Location?.DisplayPath ?? LocationId.ToString()}");

                try
                {
                    // Every such attach scans at once with the pending trigger. An exception is
                    // logged and does not stop the timer setup.
                    ForceScan(_attachTrigger);
                }
                catch (Exception ex)
                {
                    Log.WriteException("[broker/locations] error during backend attachment rescan", ex);
                }

                // The handlers are added on each such attach and removed in OnDetachBackend and
                // Shutdown.
                if (_config.RespectBgWorkSchedule && _state != null)
                {
                    _state.BackgroundWork.ScheduledWorkTime += _OnScheduledWorkTime;
                    _state.BackgroundWork.WindowOpened += _OnWindowOpened;
                }

                var start = TimeSpan.FromHours(_config.RescanDelay);

                // The first tick is shortened by the age of the last scan. Example: RescanDelay 24
                // with a scan 10 hours ago gives a first rescan in 14 hours, then every 24. A scan
                // 30 hours ago, or none at all, keeps the full 24.
                var last = LastScanTime;
                if (last.HasValue)
                {
                    var age = RealTime.UtcNow - last.Value;
                    var rescan = TimeSpan.FromHours(_config.RescanDelay);
                    if (age < rescan)
                    {
                        start = rescan - age;
                        Log.WriteInfo($"[broker/locations] next periodic rescan scheduled in {start} for {_config.Location?.DisplayPath ?? LocationId.ToString()}");
                    }
                }

                _rescan_timer = new Timer(
                    _ => SharedState<MiscThread>.Post(() =>
                    {
                        // The timer fires on a pool thread; the work is posted to the MiscThread
                        // and dropped there if the generation has moved on.
                        if (seq != _seq)
                            return;

                        _CheckAndPerformRescan(seq);
                    }),
                    null, start, TimeSpan.FromHours(_config.RescanDelay));
            }

            // After any attach, the next one counts as the directory returning. Bumping _empty_seq
            // stops any empty-directory retry timer.
            _hasAttachedBackend = true;
            _attachTrigger = StorageScanTrigger.LocationDirectoryNowAvailable;
            _empty_seq++;
        }

        private void _OnScheduledWorkTime()
        {
            // NOTE: Assumes Post
            if (_rescan_pending && _config.RespectBgWorkSchedule)
            {
                Log.WriteInfo($"[broker/locations] scheduler notification: performing pending rescan for {_config.Location?.DisplayPath ?? LocationId.ToString()}");

                // The flag is cleared before scanning so that a scan that throws is not retried by
                // every later notification.
                _rescan_pending = false;
                try
                {
                    ForceScan(StorageScanTrigger.NotificationThatNowInOpenWindow);
                }
                catch (Exception ex)
                {
                    Log.WriteException("[broker/locations] error during scheduled rescan", ex);
                }
            }
        }

        private void _OnWindowOpened()
        {
            // NOTE: Assumes Post
            if (_rescan_pending && _config.RespectBgWorkSchedule)
            {
                Log.WriteInfo($"[broker/locations] window opened: performing pending rescan for {_config.Location?.DisplayPath ?? LocationId.ToString()}");

                _rescan_pending = false;
                try
                {
                    ForceScan(StorageScanTrigger.NotificationThatWindowOpenedAfterMissingRescan);
                }
                catch (Exception ex)
                {
                    Log.WriteException("[broker/locations] error during scheduled rescan", ex);
                }
            }
        }

        public override void ForceScan()
        {
            ForceScan(StorageScanTrigger.ExternalRequest);
        }

        protected override void ForceScan(StorageScanTrigger trigger)
        {
            // Analytics are reported only for CIFS shares. A failure to report is logged, and the
            // scan still runs through base.ForceScan.
            if (Type == LocationType.CIFSShare)
            {
                // only needed for CIFS
                try
                {
                    // mode is scheduled only when the location respects the schedule, scheduling
                    // is on, and the current time is inside the user's window.
                    var mode = "unscheduled";
                    if (_config.RespectBgWorkSchedule && _state != null &&
                        _state.BackgroundWork.BackgroundWorkSchedulingEnabled &&
                        _state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow)
                    {
                        mode = "scheduled";
                    }

                    string storageType = null;
                    if (_config.Location?.Drive?.Type == DriveType.Share)
                    {
                        string path = _config.Location?.DisplayPath ?? "";
                        if (path.StartsWith(@"\\", StringComparison.Ordinal) ||
                            path.StartsWith("smb://", StringComparison.OrdinalIgnoreCase))
                        {
                            storageType = "smb";
                        }
                        else if (path.StartsWith("nfs://", StringComparison.OrdinalIgnoreCase))
                        {
                            storageType = "nfs";
                        }
                    }

                    EventManager.Instance.Report(new Event
                    {
                        Type = "core.background_work.network_storage_rescan.started",
                        Properties =
                        {
                            { "mode", mode },
                            { "trigger", trigger.ToString() },
                            { "storage_id", LocationId.ToString() },
                            { "storage_type", storageType },
                            { "only_rescan_during_scheduled_background_work", _config.RespectBgWorkSchedule }
                        }
                    });
                }
                catch (Exception ex)
                {
                    Log.WriteWarning($"[broker/locations] failed to report rescan started analytics: {ex}");
                }
            }
            base.ForceScan(trigger);
        }

        /// <summary>
        /// With schedule respect and scheduling both on, a due rescan outside the user's window is
        /// only marked pending for the next ScheduledWorkTime or WindowOpened notification;
        /// otherwise it runs at once.
        /// </summary>
        private void _CheckAndPerformRescan(long seq)
        {
            if (seq != _seq)
                return;

            // NOTE: Assumes Post
            if (_config.RespectBgWorkSchedule && _state != null && _state.BackgroundWork.BackgroundWorkSchedulingEnabled)
            {
                if (_state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow)
                {
                    Log.WriteInfo($"[broker/locations] rescan due and in window: performing rescan for {_config.Location?.DisplayPath ?? LocationId.ToString()}");
                    try
                    {
                        ForceScan(StorageScanTrigger.PeriodicRescanRequest);
                    }
                    catch (Exception ex)
                    {
                        Log.WriteException("[broker/locations] error during scheduled rescan", ex);
                    }
                }
                else
                {
                    Log.WriteInfo($"[broker/locations] rescan due but outside window: marking as pending for {_config.Location?.DisplayPath ?? LocationId.ToString()}");
                    _rescan_pending = true;
                    return;
                }
            }
            else
            {
                try
                {
                    ForceScan(StorageScanTrigger.PeriodicRescanRequest);
                }
                catch (Exception ex)
                {
                    Log.WriteException("[broker/locations] error during rescan", ex);
                }
            }
        }

        protected override void OnDetachBackend(IStorageBackend backend)
        {
            base.OnDetachBackend(backend);
            // For CIFS, advancing _seq makes already-posted rescan callbacks do nothing, and then
            // the schedule handlers and the timer are removed.
            if (Type == LocationType.CIFSShare)
            {
                // only needed for CIFS
                _seq++;

                if (_config.RespectBgWorkSchedule && _state != null)
                {
                    _state.BackgroundWork.ScheduledWorkTime -= _OnScheduledWorkTime;
                    _state.BackgroundWork.WindowOpened -= _OnWindowOpened;
                }

                if (_rescan_timer != null)
                {
                    _rescan_timer.Dispose();
                    _rescan_timer = null;
                }
            }

            // Bumped for every location type, so an empty-directory retry started before this
            // detach stops; ev_empty_directory takes its own value after detaching.
            _empty_seq++;
        }

        /// <summary>
        /// Releases the watcher, file-system handle, schedule subscriptions and rescan timer
        /// whether or not a backend is attached, then lets the base shut down.
        /// </summary>
        public override void Shutdown()
        {
            if (_dirwatcher != null)
            {
                _dirwatcher.Dispose();
                _dirwatcher = null;
            }

            if (_fs != null)
            {
                _fs.Dispose();
                _fs = null;
            }

            if (_config.RespectBgWorkSchedule && _state != null)
            {
                _state.BackgroundWork.ScheduledWorkTime -= _OnScheduledWorkTime;
                _state.BackgroundWork.WindowOpened -= _OnWindowOpened;
            }

            if (_rescan_timer != null)
            {
                _rescan_timer.Dispose();
                _rescan_timer = null;
            }

            base.Shutdown();
        }
	}
}
