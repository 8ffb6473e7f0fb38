/*
 * Represents a folder or a CIFS network share as a storage location whose backend follows the
 * availability of both the volume and the directory on it. Volume events go to
 * ev_drive_availability_changed. When the volume is lost, it disposes the watcher and file-system
 * handle and detaches the backend. When the volume is gained, it resolves the directory path,
 * takes a file-system handle, creates a watcher if needed and attaches the backend once the
 * directory is visible. When the backend reports an empty directory, the location detaches and
 * polls on a five-minute period until entries appear. For CIFS locations with a nonzero
 * RescanDelay, attaching also forces a rescan, subscribes to background-work schedule events and
 * starts a periodic timer; _seq discards timers left over from earlier attachments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Base;
using Zalsabex.FileSystem;
using Eldelin.Broker.Api;
using Eldelin.Broker.FileBrowser;
using Eldelin.Concurrency;
using Eldelin.IO;
using Eldelin.Storage;

namespace Eldelin.Broker
{
	public class DirectoryStorageLocation : MutableStorageLocation<DirectoryStorageLocation>
	{
		/// <summary>
		/// Registry key is "loc_" plus the location id in 32-hex-digit "n" format.
		/// </summary>
		static private EldelinRegistry GetRegistry(Guid locationid)
		{
			return EldelinRegistry.Get("Storage", "loc_" + locationid.ToString("n"));
		}

		/// <summary>
		/// The two factories differ only in LocationType; only CIFS turns on the rescan timer and
		/// analytics paths below.
		/// </summary>
		public static Location CreateFolder(StorageLocationConfig config, State state)
		{
			return new DirectoryStorageLocation(LocationType.Folder, config.LocationId, config, state);
		}

		public static Location CreateCIFS(StorageLocationConfig config, State state)
		{
			return new DirectoryStorageLocation(LocationType.CIFS, config.LocationId, config, state);
		}

		private readonly StorageLocationConfig _config;
		private readonly State _state;
		/// <summary>
		/// Last seen volume state, true only when the volume is both available and ready for use;
		/// new events are compared against it.
		/// </summary>
		private bool _driveisavailable;

		private Zalsabex.DirectoryWatcher _dirwatcher;

		private int _empty_dir_rescan_secs = 300; // 5 min

		private string _dir_path;
		private IFileSystemService _fs;

		/// <summary>
		/// Bumped on every backend attach and detach and at the start of each empty-directory poll;
		/// a poll acts only while the value it captured is still current.
		/// </summary>
		private int _empty_seq;
		/// <summary>
		/// Generation of the CIFS rescan timer, bumped on attach and detach so callbacks from an
		/// older timer return without scanning.
		/// </summary>
		private long _seq;

		private DirectoryStorageLocation(LocationType type, Guid locationid, StorageLocationConfig config, State state)
			: base(locationid, type, null)
		{
			_config = config;
			_state = state;
			// Live volume events pass force false, so they act only when the combined
			// available-and-ready state really changes.
			_config.Location.Drive.Volume.AvailabilityChanged += () => ev_drive_availability_changed(false, true, false);
			Init(!_config.Disabled);
			// First evaluation passes force true: _driveisavailable starts false, so an
			// unavailable volume would otherwise match it and return early, and no detach or
			// KeepConnected would happen.
			ev_drive_availability_changed(true, false, true);
			Log.WriteInfo("[broker/locations] created {0} location, {1}", IsEnabled ? "enabled" : "disabled", _config.Location);
		}

		public override StorageConfig Config { get { return _config; } }

		// Our volume availability (i.e., the drive/volume the folder is on) has changed
		private void ev_drive_availability_changed(bool firstrun, bool liveobject, bool force)
		{
			bool newstate = _config.Location.Drive.Volume.IsAvailable && _config.Location.Drive.Volume.IsReadyForUse;

			if (firstrun)
			{
				Log.WriteInfo("[broker/locations/directorystoragelocation] initializing {0}, drive availability is: {1}", _config.Location, newstate);
			}
			else if (force || newstate != _driveisavailable)
			{
				Log.WriteInfo("[broker/locations/directorystoragelocation] drive availabilitychanged: {0}, {1} (it was {2})", newstate, _config.Location, _driveisavailable);
			}
			// Without force, an unchanged state is ignored. For example, two "available" events in
			// a row act only on the first.
			if (_driveisavailable == newstate && !force)
				return;
			_driveisavailable = newstate;

			// N.B. this will cover cases where we cascade from detach path back up into here and come up disabled
			if (!IsEnabled)
				return;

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

				// The watcher and file system are released before the detach, with reason
				// DriveNotReady; the volume is then asked to stay connected.
				_DetachBackend(true, "DriveNotReady");

				Log.WriteInfo("[broker/locations/directorystoragelocation] we'd like to keep this volume mounted: {0}", _config.Location.Drive.Volume.VolumeId);
				_config.Location.Drive.Volume.KeepConnected();
			}
			else
			{
				Log.WriteInfo("[broker/locations/directorystoragelocation] drive is available checking to referencing fs provider and setting up dirwatcher: {0}", _config.Location);

				var sw = new Stopwatch();
				sw.Start();

				// Resolve _config.Location.Drive.Volume via FS
				var child_result2 = ((IHackAttachedFSEntry)_config.Location).GetAttachedFSPath();
				// The attached entry is cast to a directory to get its path. The new file-system
				// handle is taken before the old one is disposed, so one handle is held
				// throughout.
				_dir_path = ((AttachedFileSystemDir)child_result2.Item2).Path;
				var oldfs = _fs;
				_fs = child_result2.Item1.Use("broker/locations/dirstorage");
				oldfs?.Dispose();

				Log.WriteDebug("[broker/locations/directorystoragelocation] drive path lookup took {0}ms: {1}", sw.ElapsedMilliseconds, _config.Location);
				sw.Restart();

				// A watcher on a different path is replaced; one on the same path is kept across
				// repeated availability events.
				if (_dirwatcher != null && _dirwatcher.Path != _dir_path)
				{
					_dirwatcher.Dispose();
					_dirwatcher = null;
				}

				if (_dirwatcher == null)
				{
					_dirwatcher = new Zalsabex.DirectoryWatcher(_dir_path, true);

					Log.WriteDebug("[broker/locations/directorystoragelocation] dirwatcher init took {0}ms: {1}", sw.ElapsedMilliseconds, _config.Location);

					// Watcher events are posted to MiscThread rather than run on the raising
					// thread, and directory-availability events always pass liveobject true.
					_dirwatcher.AvailabilityChanged += () => MiscThread.Post(() => ev_directory_availability_changed(true));
					_dirwatcher.DirectoryChanged += (path) => MiscThread.Post(() => ev_subdirectory(path));
				}

				// Attaches or detaches according to whether the watcher currently sees the
				// directory.
				ev_directory_availability_changed(liveobject);
			}
		}

		/// <summary>
		/// Detaches only while the drive is up; with the drive down, the drive handler has already
		/// detached with DriveNotReady, and that reason is kept.
		/// </summary>
		private void ev_directory_availability_changed(Boolean liveobject)
		{
			if (_dirwatcher != null && _dirwatcher.IsAvailable)
			{
				Log.WriteInfo("[broker/locations/directorystoragelocation] attaching backend: {0}", _config.Location);
				_AttachBackend(liveobject);
			}
			else if (_driveisavailable)
			{
				_DetachBackend(liveobject, "DirectoryNotReady");
			}
		}

		private void ev_empty_directory()
		{
			if (_driveisavailable)
			{
				// The directory exists but is empty. Enter a holding pattern. Occasionally
				// rescan within the directory itself just in case something shows up.
				_DetachBackend(true, "DirectoryEmpty");
				// Starting a poll bumps the counter, so any earlier poll loop sees a mismatch and
				// stops acting.
				int cur_seq = ++_empty_seq;
				CallingThread.Current.AddPeriodicTimer(TimeSpan.FromSeconds(_empty_dir_rescan_secs), () =>
				{
					// A stale poll (a newer poll, or an attach or detach since), a released
					// watcher or file system, or an attached backend returns true without
					// scanning. Otherwise a rescan of the root is posted and false is returned to
					// the timer.
					if (cur_seq != _empty_seq || _dirwatcher == null || _fs == null || _backend != null)
						return true;

					MiscThread.Post(() => ev_subdirectory(_dir_path));
					return false;
				});
			}
		}

		private void ev_subdirectory(string path)
		{
			// Only events for the location's root directory matter; events for other paths are
			// dropped.
			if (path != _dir_path)
				return;

			Log.WriteDebug("[broker/locations/directorystoragelocation] ev_subdirectory, path: {0}", path);

			// Acts only while detached, for example after DirectoryEmpty, and only while the
			// watcher still sees the directory.
			if (
			  _dirwatcher != null
			  && _dirwatcher.IsAvailable
			  && _backend == null
			  )
			{
				IList<DirectoryEntry> entries = null;
				try
				{
					// A scan failure is logged and treated like an empty directory, so the
					// location stays detached until a later event or poll.
					entries = FastDirectoryScanner.Scan(path);
				}
				catch (Exception e)
				{
					Log.WriteWarning(string.Format("Cannot iterate dir: '{0}'", path), e);
				}

				// Example: a root holding one file gives Count 1, so the backend is re-attached;
				// OnAttachBackend then bumps _empty_seq, which ends the poll loop.
				if (entries != null && entries.Count != 0)
				{
					// If our new watcher is no longer available don't try to attach a backend. Will wait
					// for this ev_subdirectory to trigger when the watcher becomes available again.
					Log.WriteInfo("[broker/locations/directorystoragelocation] re-attaching empty dir backend: {0}", _config.Location);
					_AttachBackend(true);
				}
			}
		}

		protected override void _Enable(bool liveobject)
		{
			// Re-enabling forces the full drive check, so the watcher and file system are rebuilt
			// even if the drive state has not changed.
			ev_drive_availability_changed(false, liveobject, true);
		}

		public override void Disable()
		{
			Log.WriteDebug("[broker/locations/directorystoragelocation] Disable()");

			// Only the watcher is released here; _fs stays held until the drive goes away or
			// Shutdown runs.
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
			reasonfornotavailable = null;
			// Reads _dirwatcher.Path, so a watcher must exist when this is called; the drive
			// handler creates it before any attach.
			return new Eldelin.Storage.DirectoryStorage(new DirectoryStorageConfig
			                                            	{
			                                            		UniqueId = LocationId,
			                                            		LocationOnDisk = _dirwatcher.Path,
			                                            		DisplayName = _config.Location.DisplayPath,
			                                            		IgnorePatterns = _config.IgnorePatterns,
			                                            		IgnoreContains = _config.IgnoreContains,
			                                            		IgnoreItunes = _config.IgnoreItunes,
			                                            		IgnorePlaylists = _config.IgnorePlaylists,
			                                            	},
			                                            _config.StorageState, jd =>
			                                            	{
			                                            		_config.StorageState = jd;
			                                            		WriteConfig();
			                                            	}, _dirwatcher, () => MiscThread.Post(ev_empty_directory));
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

		// Rescan support
		private System.Threading.Timer _rescan_timer;
		private bool _rescan_pending;

		protected override void OnAttachBackend(IStorageBackend backend)
		{
			base.OnAttachBackend(backend);

			// RescanDelay is in hours; 0 turns off both the startup rescan and the timer.
			if (Type == LocationType.CIFS && _config.RescanDelay != 0)
			{
				// Always perform an initial rescan at startup (regardless of schedule)
				// This ensures every scanned directory is processed immediately when the system starts up
				var mySeq = ++_seq;
				Log.WriteInfo("[broker/locations] startup: performing rescan on backend attachment for " + (_config.Location?.DisplayPath ?? LocationId.ToString()));
				try
				{
					ForceScan();
				}
				catch (Exception ex)
				{
					Log.WriteException("[broker/locations] error during startup rescan", ex);
				}

				// Wire up schedule notifications if scheduling is enabled
				if (_config.RespectBgWorkSchedule && _state != null)
				{
					_state.BackgroundWork.ScheduledWorkTime += _OnScheduledWorkTime;
					_state.BackgroundWork.WindowOpened += _OnWindowOpened;
				}

				// Calculate when next rescan is due
				var timerDelay = TimeSpan.FromHours(_config.RescanDelay);
				// Example: with RescanDelay 24 and a last scan 20 hours ago, the first tick comes
				// after 4 hours and later ticks every 24 hours. With no recorded scan, or one 30
				// hours ago, the first tick waits the full 24 hours.
				var lastScan = LastScanTime;
				if (lastScan.HasValue)
				{
					var timeSinceLastScan = RealTime.UtcNow - lastScan.Value;
					var rescanInterval = TimeSpan.FromHours(_config.RescanDelay);
					if (timeSinceLastScan < rescanInterval)
					{
						timerDelay = rescanInterval - timeSinceLastScan;
						Log.WriteInfo($"[broker/locations] next periodic rescan scheduled in {timerDelay} for " + (_config.Location?.DisplayPath ?? LocationId.ToString()));
					}
				}

				// Set up periodic rescan with calculated delay
				_rescan_timer = new System.Threading.Timer(_ =>
				{
					MiscThread.Post(() =>
					{
						if (mySeq != _seq)
							return;  // Backend was detached/reattached, stale timer

						_CheckAndPerformRescan(mySeq);
					});
				}, null, timerDelay, TimeSpan.FromHours(_config.RescanDelay));
			}

			// Any attach ends a pending empty-directory poll, because its captured sequence no
			// longer matches.
			++_empty_seq;				// Cancel any empty dir rescan loop.
		}

		/// <summary>
		/// Runs only when _CheckAndPerformRescan deferred a rescan. The flag is cleared before
		/// scanning, so a failing scan is not retried on every notification; _OnWindowOpened
		/// follows the same rule.
		/// </summary>
		private void _OnScheduledWorkTime()
		{
			if (_rescan_pending && _config.RespectBgWorkSchedule)
			{
				Log.WriteInfo("[broker/locations] scheduler notification: performing pending rescan for " + (_config.Location?.DisplayPath ?? LocationId.ToString()));
				_rescan_pending = false;
				try
				{
					ForceScan();
				}
				catch (Exception ex)
				{
					Log.WriteException("[broker/locations] error during scheduled rescan", ex);
				}
			}
		}

		private void _OnWindowOpened()
		{
			if (_rescan_pending && _config.RespectBgWorkSchedule)
			{
				Log.WriteInfo("[broker/locations] window opened: performing pending rescan for " + (_config.Location?.DisplayPath ?? LocationId.ToString()));
				_rescan_pending = false;
				try
				{
					ForceScan();
				}
				catch (Exception ex)
				{
					Log.WriteException("[broker/locations] error during scheduled rescan", ex);
				}
			}
		}

		public override void ForceScan()
		{
			if (Type == LocationType.CIFS)
			{
				try
				{
					var mode = "unscheduled";
					if (_config.RespectBgWorkSchedule && _state != null && _state.BackgroundWork.BackgroundWorkSchedulingEnabled && _state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow)
					{
						mode = "scheduled";
					}
					string storageType = null;
					if (_config.Location is TidalEntry || _config.Location is QobuzEntry || _config.Location is KKBOXEntry)
					{
						storageType = "service";
					}
					else if (_config.Location?.Drive?.Type == DriveType.Smb)
					{
						var locationPath = _config.Location?.DisplayPath ?? "";
						if (locationPath.StartsWith("\\\\") || locationPath.StartsWith("smb://"))
							storageType = "smb";
						else if (locationPath.StartsWith("nfs://"))
							storageType = "nfs";
					}
					Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event
					{
						Type = "core.background_work.network_storage_rescan.started",
						Properties =
						{
							{"mode", mode},
							{"storage_id", LocationId.ToString()},
							{"storage_type", storageType},
							{"only_rescan_during_scheduled_background_work", _config.RespectBgWorkSchedule},
						},
					});
				}
				catch (Exception e)
				{
					Log.WriteWarning($"[broker/locations] failed to report rescan started analytics: {e}");
				}
			}
			base.ForceScan();
		}

		private void _CheckAndPerformRescan(long seq)
		{
			if (seq != _seq)
			{
				// Backend was detached/reattached, this is a stale timer
				return;
			}

			// Outside a schedule, or with scheduling switched off, a due rescan runs at once.
			// Inside a schedule, it runs only within the window; otherwise it is marked pending
			// for the next window-opened or scheduled-work event.
			if (_config.RespectBgWorkSchedule && _state != null && _state.BackgroundWork.BackgroundWorkSchedulingEnabled)
			{
				// Only rescan if we're within the scheduled window
				if (_state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow)
				{
					Log.WriteInfo("[broker/locations] rescan due and in window: performing rescan for " + (_config.Location?.DisplayPath ?? LocationId.ToString()));
					
					try
					{
						ForceScan();
					}
					catch (Exception ex)
					{
						Log.WriteException("[broker/locations] error during scheduled rescan", ex);
					}
				}
				else
				{
					Log.WriteInfo("[broker/locations] rescan due but outside window: marking as pending for " + (_config.Location?.DisplayPath ?? LocationId.ToString()));
					_rescan_pending = true;
				}
			}
			else
			{
				// Not respecting schedule, always rescan
				try
				{
					ForceScan();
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

			if (Type == LocationType.CIFS)
			{
				// Callbacks already posted from the old timer see the new value and return.
				++_seq;						// invalidate outstanding rescan timers
				
				// Unsubscribe from schedule events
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

			++_empty_seq;				// Cancel any empty dir rescan loop.
		}

		/// <summary>
		/// Releases the watcher, file-system handle, schedule subscriptions and rescan timer before
		/// base shutdown; each field is nulled, so no resource is disposed twice.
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
