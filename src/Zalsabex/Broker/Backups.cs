/*
 * Manages backup destinations, the restore pipeline and the daily backup schedule for the broker,
 * with work posted to the object's MiscThread and results sent back through each caller's
 * ClientContext. Destination configs and statuses are persisted as two parallel JSON lists in
 * durable registry keys. The constructor loads them, hooks drive arrival to upgrade legacy
 * configs, rebases schedules after a system timezone change, arms the timer and reports analytics,
 * in that order. A restore downloads into a temporary directory, expands and verifies SQLite
 * snapshots, converts stores, then moves the result into place for the next launch. SaveState
 * rewrites both keys and rearms the timer after every change to the destination list.
 */
using Base;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.FileBrowser;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;
using Eldelin;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Sqlite.KvMigration;

namespace Zalsabex.Broker
{
	public partial class Backups : SharedObject<Backups, MiscThread>, Zalsabex.Broker.Api.Backups
	{
		/// <summary>
		/// Runs when a drive is attached. Each pending legacy config is re-resolved, and any whose
		/// location now has a volume id is upgraded and becomes a live destination.
		/// </summary>
		private void ev_volumechanged (Zalsabex.Broker.FileBrowser.Drive a)
		{
			Post((ClientContext __) =>
			{
				// Iterate over a copy, since matched configs are removed from _legacy_configs.
				foreach (var cfg in _legacy_configs.ToList())
				{
					// The stored location is in the old form; EntryFrom13JSON turns it into an
					// entry so that its drive can be checked.
					var dict = cfg.Item1.GetObject ("location").ToJDictionary();
					var entry = _state.FileBrowser.EntryFrom13JSON(dict);
					// Still no volume id, so the config stays pending and is written back
					// unchanged by SaveState.
					if (entry.Drive.VolumeId == null)
						continue;
					// Rewriting the location in the current form before FromJSON means the
					// destination is built, and later saved, from the new form.
					cfg.Item1 ["location"] = entry.ToJSON ();
					_destinations.Add (AutomaticBackupDestination.FromJSON (_state, cfg.Item1, cfg.Item2));
					_legacy_configs.Remove (cfg);
					// Saved once per upgraded config, so the keys never hold a config both as
					// legacy and as live.
					SaveState ();
				}
			});
		}

		/// <summary>
		/// Shared broker state, used to build entries and destinations and to read the machine
		/// name.
		/// </summary>
		private readonly State _state;
		/// <summary>
		/// The live destinations; its order is the order written to both registry keys and the
		/// order used to rebuild the timer's list.
		/// </summary>
		private readonly SharedList<Zalsabex.Broker.Api.AutomaticBackupDestination, MiscThread> _destinations;

		/// <summary>
		/// The single ad-hoc backup target, pointed at a new location by each
		/// StartImmediateBackupNow.
		/// </summary>
		private ImmediateBackupDestination _immediate;
		/// <summary>
		/// Status of the most recent restore request; null until one starts or after
		/// ClearRestoreProgress.
		/// </summary>
		private RestoreStatus _restore_progress;
		/// <summary>
		/// One-shot timer for the earliest due backup; replaced on each SetupTimer call.
		/// </summary>
		private System.Threading.Timer _backup_timer;
		/// <summary>
		/// Holds the destination configs as a JSON document with a "destinations" list.
		/// </summary>
		private readonly DurableRegistryKey _reg_config;
		/// <summary>
		/// Holds the per-destination statuses, list-aligned by index with the configs in
		/// _reg_config.
		/// </summary>
		private readonly DurableRegistryKey _reg_status;
		/// <summary>
		/// Configs older than AutomaticBackupDestination.JsonVersion, each paired with its status,
		/// kept aside until their volume appears.
		/// </summary>
		private List<System.Tuple<Base.JDictionary, Base.JDictionary>> _legacy_configs;

		public Backups (State state)
		{
			_state = state;
			_destinations = new SharedList<Zalsabex.Broker.Api.AutomaticBackupDestination, MiscThread> ();
			_immediate = new ImmediateBackupDestination (state);
			_legacy_configs = new List<System.Tuple<Base.JDictionary, Base.JDictionary>> ();
			_reg_config = new DurableRegistryKey ("Core", "backups_config", "[broker/backups] could not save the backup destinations; changes to them are lost on restart", Log.WriteWarning);
			_reg_status = new DurableRegistryKey ("Core", "backups_status", "[broker/backups] could not save the backup status; the last backup times are lost on restart", Log.WriteWarning);

			// Loading must come first: the timezone migration needs its success flag and the
			// legacy count it fills in.
			bool load_ok = _LoadState ();
			// Subscribed only after loading, so the handler sees the legacy configs _LoadState
			// collected.
			_state.FileBrowser.AttachedDrives.DriveAdded += ev_volumechanged;
			// May rebase schedules and call SaveState, which itself arms the timer; the SetupTimer
			// below then replaces that timer.
			MigrateScheduleTimezones (load_ok);
			SetupTimer ();
			// Reported last so the counts reflect any destinations changed by the migration.
			_ReportBackupConfig ();
		}

		// Config and status hold the destinations in the same order (SaveState); a config written
		// before the current version keeps its old location form until its volume is attached.
		private bool _LoadState ()
		{
			try
			{
				if (!_reg_config.Exists)
					return true;
				// A config document without a "destinations" list throws here and makes the load
				// fail.
				var configs = ((JDictionary) JSON.JsonDecode (_reg_config.MultiLineString)).GetList ("destinations");
				// A missing status key leaves every destination with an empty status rather than
				// failing the load.
				var statuses = _reg_status.Exists ? ((JDictionary) JSON.JsonDecode (_reg_status.MultiLineString)).GetList ("destinations") : null;
				for (int i = 0; i < configs.Count; ++i)
				{
					var cfg = configs [i].ToJDictionary ();
					// An index past the end of the status list, e.g. three configs and two
					// statuses, gives the third an empty status.
					var st = statuses != null && i < statuses.Count ? statuses [i].ToJDictionary () : new JDictionary ();
					// A config with no "version" counts as version 1.
					if ((cfg.GetOptInt ("version") ?? 1) < AutomaticBackupDestination.JsonVersion)
						_legacy_configs.Add (System.Tuple.Create (cfg, st));
					else
						_destinations.Add (AutomaticBackupDestination.FromJSON (_state, cfg, st));
				}
				return true;
			}
			catch (Exception e)
			{
				// Destinations added before the exception stay loaded; the false return stops the
				// constructor's migration from saving over the stored keys.
				Log.WriteException ("[broker/backups] could not load the backup destinations", e);
				return false;
			}
		}

		/// <summary>
		/// Only checked for existence: without it the timezone migration is skipped entirely.
		/// </summary>
		internal const string MachineSettingsDir = "/zalsabex/data/MachineSettings";
		/// <summary>
		/// Holds the id of the zone in force before the last change; consumed, or claimed, by the
		/// migration.
		/// </summary>
		internal const string PreviousTimezoneFile = "/zalsabex/data/MachineSettings/system/timezone.previous";

		internal const string CurrentTimezoneFile = "/zalsabex/data/MachineSettings/system/timezone";

		/// <summary>
		/// The record is renamed to this path while a rebase is under way, so its presence at
		/// startup marks an interrupted migration.
		/// </summary>
		internal const string ClaimedTimezoneFile = "/zalsabex/data/MachineSettings/system/timezone.previous.applying";

		/// <summary>
		/// Returns the trimmed id of the previous zone, or null when the file is missing, blank, or
		/// cannot be read.
		/// </summary>
		private static string ReadPreviousTimezone ()
		{
			try
			{
				if (!System.IO.File.Exists (PreviousTimezoneFile))
					return null;
				string b = System.IO.File.ReadAllText (PreviousTimezoneFile).Trim ();
				return b.Length == 0 ? null : b;
			}
			catch (Exception e)
			{
				Log.WriteException ($"[broker/backups] could not read {PreviousTimezoneFile}", e);
				return null;
			}
		}

		// The configured zone, defaulting to UTC when none is recorded; null if it cannot be read.
		private static string ConfiguredTimezoneId ()
		{
			// A read error returns null, which ProcessTimezoneMatchesConfigured treats as a
			// mismatch, so the migration defers instead of guessing.
			try
			{
				if (!System.IO.File.Exists (CurrentTimezoneFile))
					return "UTC";
				string b = System.IO.File.ReadAllText (CurrentTimezoneFile).Trim ();
				return b.Length == 0 ? "UTC" : b;
			}
			catch (Exception e)
			{
				Log.WriteException ($"[broker/backups] could not read {CurrentTimezoneFile}", e);
				return null;
			}
		}

		// Does the process's timezone match the configured one?
		internal static bool ProcessTimezoneMatchesConfigured (TimeZoneInfo local, string configuredId)
		{
			// Null comes from an unreadable configured-zone file; treating it as a mismatch defers
			// the migration.
			if (configuredId == null)
				return false;
			if (local.Id == configuredId)
				return true;
			try
			{
				// Two ids may name zones with identical rules, so an id mismatch is not, by
				// itself, a mismatch.
				return TimeZoneInfo.FindSystemTimeZoneById (configuredId).HasSameRules (local);
			}
			catch (Exception)
			{
				// An id the system does not know cannot be compared, so it counts as a mismatch.
				return false;
			}
		}

		/// <summary>
		/// True only when the load succeeded and no legacy configs are pending; load_ok true with 2
		/// legacy configs gives false.
		/// </summary>
		internal static bool SafeToPersistFromCtor (bool load_ok, int legacyCount)
		{
			return load_ok && legacyCount == 0;
		}

		/// <summary>
		/// Returns the zone to rebase from, or null when there is none: nothing recorded, or the
		/// record equals the current id, e.g. recorded and current both "Europe/Paris".
		/// </summary>
		internal static string ResolveOldZoneId (string recorded, string currentId)
		{
			if (recorded == null)
				return null;
			if (recorded == currentId)
				return null;
			return recorded;
		}

		/// <summary>
		/// True when both zones have the same offsets and transition rules, in which case a rebase
		/// would change nothing.
		/// </summary>
		internal static bool SameZoneUnderAnotherName (TimeZoneInfo recorded, TimeZoneInfo current)
		{
			return recorded.HasSameRules (current);
		}

		/// <summary>
		/// Rebases every automatic schedule by the offset difference between the previous and
		/// current zones, at most once per recorded change. The record file is consumed when there
		/// is nothing to do, claimed by rename before rebasing, and the claim is removed only after
		/// saving.
		/// </summary>
		private void MigrateScheduleTimezones (bool load_ok)
		{
			try
			{
				// A system without the machine-settings directory has no timezone records, so
				// there is nothing to migrate.
				if (!System.IO.Directory.Exists (MachineSettingsDir))
					return;

				var current = TimeZoneInfo.Local;
				string process_zone = current.Id;

				// Offsets computed from TimeZoneInfo.Local would be wrong if the process still
				// runs under an older zone, so the record is left for a later start.
				if (!ProcessTimezoneMatchesConfigured (current, ConfiguredTimezoneId ()))
				{
					Log.WriteInfo ("[broker/backups] process timezone {0} does not match the configured zone; deferring backup schedule migration to the next restart", process_zone);
					return;
				}

				// Checked before anything else is read, so an interrupted rebase is never applied
				// twice.
				if (ClearInterruptedMigration ())
					return;

				// Rebasing would save state, which is refused while the load failed, since saving
				// would drop the stored destinations; legacy configs still awaiting their volume
				// would miss the rebase, so it waits for them too.
				if (!SafeToPersistFromCtor (load_ok, _legacy_configs.Count))
				{
					Log.WriteInfo ("[broker/backups] deferring backup schedule timezone migration (load_ok={0}, legacy={1})", load_ok, _legacy_configs.Count);
					return;
				}

				// Null when no change has been recorded or the record cannot be read.
				string recorded = ReadPreviousTimezone ();

				string old_id = ResolveOldZoneId (recorded, process_zone);
				if (old_id == null)
				{
					// Reaching here with a record means it names the current zone; deleting it
					// stops the check from repeating on each start.
					if (recorded != null)
					{
						Log.WriteInfo ("[broker/backups] recorded timezone {0} matches the current zone; consuming the record, nothing to rebase", recorded);
						DeletePreviousTimezone ();
					}
					return;
				}

				TimeZoneInfo previous;
				try
				{
					previous = TimeZoneInfo.FindSystemTimeZoneById (old_id);
				}
				catch (Exception e)
				{
					// An id the system cannot resolve gives no old offset to rebase from, so the
					// record is discarded instead of kept forever.
					Log.WriteException ($"[broker/backups] unusable previous timezone '{old_id}'; discarding it and leaving schedules alone -- if a backup schedule looks an hour or more off, re-set it once", e);
					DeletePreviousTimezone ();
					return;
				}

				if (SameZoneUnderAnotherName (previous, current))
				{
					Log.WriteInfo ("[broker/backups] recorded timezone {0} is the same zone as {1} under another name; consuming the record, nothing to rebase", old_id, process_zone);
					DeletePreviousTimezone ();
					return;
				}

				// With no destinations no schedule depends on the old zone, so the record is
				// simply consumed.
				if (_destinations.Count == 0)
				{
					Log.WriteInfo ("[broker/backups] no backup destinations; consuming the timezone record ({0}) without rebasing", old_id);
					DeletePreviousTimezone ();
					return;
				}

				int automatic_count = 0;
				for (int i = 0; i < _destinations.Count; ++i)
				{
					if (_destinations [i] is AutomaticBackupDestination)
						automatic_count++;
				}
				// Without any automatic destination the record is left in place and the method
				// returns.
				if (automatic_count == 0)
				{
					return;
				}

				// A false return means the rename failed and was logged; schedules stay as they
				// are for this start.
				if (!ClaimPreviousTimezone ())
					return;

				// Both offsets are taken at the same instant, so daylight saving in force now is
				// part of the difference.
				var at = DateTime.UtcNow;
				var old_offset = previous.GetUtcOffset (at);
				var new_offset = current.GetUtcOffset (at);
				// E.g. an old offset of -05:00 and a new one of +01:00 give a delta of +6 hours,
				// passed to every automatic destination.
				var delta = new_offset - old_offset;

				int rebased = 0;
				for (int i = 0; i < _destinations.Count; ++i)
				{
					var dest = _destinations [i] as AutomaticBackupDestination;
					if (dest == null)
						continue;
					dest.ApplyTimezoneRebase (delta);
					rebased++;
				}

				// Persists the rebased schedules and rearms the timer from them.
				SaveState ();

				Log.WriteInfo (
					"[broker/backups] system timezone changed {0} -> {1}; rebased {2} backup schedule(s) to keep firing at the same time",
					old_id, process_zone, rebased
				);

				// Only once the writes above have landed, so that a crash in between leaves the
				// claim in place and ClearInterruptedMigration reports rather than re-applying.
				try
				{
					System.IO.File.Delete (ClaimedTimezoneFile);
				}
				catch (Exception e)
				{
					Log.WriteException ($"[broker/backups] could not remove {ClaimedTimezoneFile}", e);
				}
			}
			catch (Exception e)
			{
				// Must not take the backup feature down.
				Log.WriteException ("[broker/backups] backup schedule timezone migration failed", e);
			}
		}

		// Rename the record before the rebase, so that only one process can claim it.
		private static bool ClaimPreviousTimezone ()
		{
			return ClaimPreviousTimezone (PreviousTimezoneFile, ClaimedTimezoneFile);
		}

		/// <summary>
		/// Moves the record to the claim path. A stale claim is deleted first so that the move's
		/// destination is free; a missing record makes the move throw, which returns false.
		/// </summary>
		internal static bool ClaimPreviousTimezone (string recordPath, string claimPath)
		{
			try
			{
				// File.Delete does nothing when the file is absent, so the common case with no
				// stale claim passes.
				System.IO.File.Delete (claimPath);
				System.IO.File.Move (recordPath, claimPath);
				return true;
			}
			catch (Exception e)
			{
				var text = $"[broker/backups] could not claim {recordPath}; leaving backup schedules untouched this boot";
				Log.WriteException (text, e);
				// Remove a partial rename.
				try
				{
					// Runs after any failure, including one where the move never started; deleting
					// an absent file does nothing.
					System.IO.File.Delete (claimPath);
				}
				catch (Exception delete)
				{
					Log.WriteException ($"[broker/backups] could not remove the partial claim {claimPath} left by that failure; the next restart will abandon the timezone record rather than retry", delete);
				}
				return false;
			}
		}

		// A claim left from a previous process means an interrupted migration: log and
		// abandon it, never re-apply.
		private static bool ClearInterruptedMigration ()
		{
			return ClearInterruptedMigration (PreviousTimezoneFile, ClaimedTimezoneFile);
		}

		/// <summary>
		/// Returns true whenever a claim file exists, even if removing it or the record fails, so
		/// the caller stops either way.
		/// </summary>
		internal static bool ClearInterruptedMigration (string recordPath, string claimPath)
		{
			if (!System.IO.File.Exists (claimPath))
				return false;

			Log.WriteError ("[broker/backups] found an interrupted timezone migration ({0}); NOT re-applying it -- if a backup schedule looks an hour or more off, re-set it once", claimPath);
			try
			{
				System.IO.File.Delete (claimPath);
			}
			catch (Exception e)
			{
				Log.WriteException ($"[broker/backups] could not clear {claimPath} -- until that file is removed by hand, backup schedules will NOT be corrected after this or any future timezone change", e);
			}
			try
			{
				// The record is deleted as well, so the abandoned change is not picked up again on
				// the next start.
				System.IO.File.Delete (recordPath);
			}
			catch (Exception e)
			{
				Log.WriteException ($"[broker/backups] could not clear {recordPath}", e);
			}
			return true;
		}

		/// <summary>
		/// Consumes the timezone record; a failure is only logged, leaving the record to be
		/// examined again on the next start.
		/// </summary>
		private static void DeletePreviousTimezone ()
		{
			try
			{
				System.IO.File.Delete (PreviousTimezoneFile);
			}
			catch (Exception e)
			{
				Log.WriteException ($"[broker/backups] could not remove {PreviousTimezoneFile}", e);
			}
		}

		/// <summary>
		/// Counts destinations per drive type; drive types other than attached, share and Dropbox
		/// are counted only in the total.
		/// </summary>
		private void _ReportBackupConfig ()
		{
			// One aggregate config event for the backups feature.
			try
			{
				int drive_local_attached = 0;
				int drive_network_share = 0;
				int drive_cloud_dropbox = 0;
				bool any_offline = false;
				// Stay null when there are no destinations, and the matching min and max
				// properties are then left out of the event.
				long? min_secs = null;
				long? max_secs = null;
				int? min_keep = null;
				int? max_keep = null;
				long total_keep = 0;

				foreach (var destination in _destinations)
				{
					var drive = destination.Location.Drive;
					switch (drive.Type)
					{
					case Zalsabex.Broker.Api.DriveType.Attached:
						drive_local_attached++;
						break;
					case Zalsabex.Broker.Api.DriveType.Share:
						drive_network_share++;
						break;
					case Zalsabex.Broker.Api.DriveType.Dropbox:
						drive_cloud_dropbox++;
						break;
					}

					// Only an attached drive reporting an error marks the set as having an offline
					// destination.
					if (drive.Type == Zalsabex.Broker.Api.DriveType.Attached &&
					    drive.Error != null)
					{
						any_offline = true;
					}

					long secs = destination.SecondsBetweenBackups;
					// E.g. intervals of 86400 and 604800 seconds give a minimum of 86400 and a
					// maximum of 604800.
					min_secs = min_secs.HasValue ? Math.Min (min_secs.Value, secs) : secs;
					max_secs = max_secs.HasValue ? Math.Max (max_secs.Value, secs) : secs;
					int keep = destination.NumberOfBackupsKept;
					min_keep = min_keep.HasValue ? Math.Min (min_keep.Value, keep) : keep;
					max_keep = max_keep.HasValue ? Math.Max (max_keep.Value, keep) : keep;
					// Summed as long, so many large keep counts do not overflow an int.
					total_keep += keep;
				}

				var props = new System.Collections.Generic.Dictionary<string, Zalsabex.Analytics.PropertyValue>
				{
					{ "destination_count", _destinations.Count },
					{ "destination_count_local_attached", drive_local_attached },
					{ "destination_count_network_share", drive_network_share },
					{ "destination_count_cloud_dropbox", drive_cloud_dropbox },
					{ "total_backups_kept_all_destinations", total_keep },
					{ "has_any_attached_destination_offline", any_offline },
					{ "has_used_immediate_backup_location", _immediate.HasUsedImmediateBackupLocation }
				};
				if (min_secs.HasValue) props["min_seconds_between_backups"] = min_secs.Value;
				if (max_secs.HasValue) props["max_seconds_between_backups"] = max_secs.Value;
				if (min_keep.HasValue) props["min_number_of_backups_kept"] = min_keep.Value;
				if (max_keep.HasValue) props["max_number_of_backups_kept"] = max_keep.Value;

				Zalsabex.Analytics.EventManager.Instance.Report (new Zalsabex.Analytics.Event
				{
					Type = "core.backups.config",
					Properties = props
				});
			}
			catch (Exception e)
			{
				// Analytics is best-effort — never let it take the backups feature
				// down.
				Log.WriteException ("[broker/backups] failed to report backup config analytics", e);
			}
		}

		/// <summary>
		/// Rebuilds both documents from scratch: live destinations first, then pending legacy
		/// configs, in the same order in config and status so _LoadState can pair them by index.
		/// Every caller runs on the object's thread; the timer is rearmed because a change may
		/// alter the next due time.
		/// </summary>
		public void
		SaveState ()
		{
			var regconfig = new JDictionary ();
			var destinations = new JList ();
			regconfig ["destinations"] = destinations;
			// Every live destination is cast to AutomaticBackupDestination; an entry of any other
			// type throws here before either key is written.
			foreach (var dest in _destinations)
				destinations.Add (((AutomaticBackupDestination) dest).ConfigToJSON ());
			// Legacy configs still awaiting their volume are written back as they were loaded.
			foreach (var cfg in _legacy_configs)
				destinations.Add (cfg.Item1);

			var regstatus = new JDictionary ();
			destinations = new JList ();
			regstatus ["destinations"] = destinations;
			foreach (var dest in _destinations)
				destinations.Add (((AutomaticBackupDestination)dest).StatusToJSON ());
			foreach (var cfg in _legacy_configs)
				destinations.Add (cfg.Item2);

			// The config is written before the status; each write reports its own failure through
			// its key's warning.
			_reg_config.Write (regconfig.ToString ());
			_reg_status.Write (regstatus.ToString ());

			SetupTimer ();
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the clone shares the destination list, timer
		/// and status objects with this instance.
		/// </summary>
		protected override Backups Copy ()
		{
			return (Backups) MemberwiseClone ();
		}

		/// <summary>
		/// Resolves a selected folder to the backup folder to use. It walks from the selection up
		/// through its parents, stopping at a folder named PribeNias, at a lookup that succeeds or
		/// fails, or at the root. If nothing is found, create makes a PribeNias folder inside the
		/// selection; without create the result is BackupNotFound.
		/// </summary>
		private async Task<Base.Result<Zalsabex.Broker.FileBrowser.Entry>>
		FixBackupLocation (Zalsabex.Broker.FileBrowser.Entry selected, bool create, System.Threading.CancellationToken cancel)
		{
			// A selection already named PribeNias is used as is, with no lookup.
			var fixedpath = selected;
			if (fixedpath.Name == "PribeNias")
				return fixedpath;
			// The selection's filesystem and directory are kept, since creation later happens in
			// the selected directory, not in an ancestor.
			var ridir = await fixedpath.GetFSDir (cancel);
			if (!ridir.IsSuccess)
				return new Result<Zalsabex.Broker.FileBrowser.Entry> (ridir);
			var selecteddir = ridir.Value.Item2;
			using (var fs = ridir.Value.Item1.Use ("broker/backups/fixbackuplocation"))
			{
				do
				{
					// A selection nested inside a PribeNias folder resolves to that ancestor.
					if (fixedpath.Name == "PribeNias")
						return fixedpath;
					// ridir is reassigned as the walk goes up, so each pass looks in the current
					// level's directory through the filesystem opened for the selection.
					var r = await PribeNia.Backups.FindBackupDir (fs, ridir.Value.Item2, System.Threading.CancellationToken.None);
					if (r.IsSuccess)
					{
						// A successful lookup with a null value returns the current level itself;
						// a non-null value at an ancestor does not stop the walk.
						if (r.Value == null)
							return fixedpath;
						else if (fixedpath == selected)
							return new Zalsabex.Broker.FileBrowser.Entry ((Zalsabex.Broker.FileBrowser.Drive) fixedpath.Drive, r.Value, fixedpath);
					}
					else if (r.Status != Status.NotFound)
					{
						// An error other than NotFound is returned at the selection, but at an
						// ancestor it only ends the walk.
						if (fixedpath == selected)
							return new Result<Zalsabex.Broker.FileBrowser.Entry> (r);
						else
							break;
					}
					if (fixedpath.IsRoot)
						break;
					fixedpath = (Zalsabex.Broker.FileBrowser.Entry) fixedpath.GetParent ();
					ridir = await fixedpath.GetFSDir (cancel);
				}
				while (ridir.IsSuccess);
				// A level whose directory could not be opened ends the loop, and that error is
				// returned even when create is set.
				if (!ridir.IsSuccess)
					return new Result<Zalsabex.Broker.FileBrowser.Entry> (ridir);

				// make sure at least one new level is selected
				if (create)
				{
					// no PribeNias above selected, so add one
					var r = await fs.MkDir (selecteddir, "PribeNias", cancel);
					if (!r.IsSuccess)
						return new Result<Zalsabex.Broker.FileBrowser.Entry> (r);
					// The new entry sits under the selection and names the created folder.
					return new Zalsabex.Broker.FileBrowser.Entry (r.Value, "PribeNias", selected);
				}

				// it was not found and creation was not requested
				return new Result<Zalsabex.Broker.FileBrowser.Entry> (new Status ("BackupNotFound"));
			}
		}

		/// <summary>
		/// Adds a destination after resolving the location and creating its initial directory; the
		/// list is changed and saved only when every step succeeds, and every outcome is posted
		/// back to the caller's context.
		/// </summary>
		public void
		AddAutomaticBackupDestination (Zalsabex.Broker.Api.AutomaticBackupDestinationConfig config, Base.ResultCallback<Zalsabex.Broker.Api.AutomaticBackupDestination> cb_result)
		{
			Post (async (clientcx) =>
			{
				using (var canceler = new PribeNia.Canceler ())
				{
					var location = (Zalsabex.Broker.FileBrowser.Entry)config.Location;
					// create is true, so a selection without an existing backup folder gets a
					// PribeNias folder made in it.
					var rlocation = await FixBackupLocation (location, true, canceler.Token);
					if (!rlocation.IsSuccess)
					{
						Log.WriteDebug ("[broker/backups] failed to fix backup location: {0}", rlocation);
						clientcx.Post (() => cb_result.Invoke (rlocation.Status));
						return;
					}
					location = rlocation.Value;

					// Compared after resolving, so two selections that resolve to the same backup
					// folder count as duplicates.
					if (_destinations.Where (d => d.Location == location).Any ())
					{
						clientcx.Post (() => cb_result.Invoke (new Status ("BackupAlreadyExists")));
						return;
					}

					// The UTC schedule is turned into a local one using the current offset. E.g.
					// 82800 (23:00 UTC) at +02:00 gives 90000, which the modulo makes 3600 (01:00
					// local); 3600 at -05:00 gives -14400, then 72000 (20:00 local).
					var utcoffset = TimeZoneInfo.Local.GetUtcOffset (DateTime.Now);
					var localoffset = config.SecondsAfterMidnightUtc + (utcoffset.Hours * 3600 + utcoffset.Minutes * 60 + utcoffset.Seconds);
					if (localoffset < 0)
						localoffset = localoffset + 3600 * 24;
					localoffset = localoffset % (3600 * 24);
					// The destination object is built here but is not added to the list until the
					// initial directory exists.
					var dest = new AutomaticBackupDestination (_state, location, localoffset, config.SecondsBetweenBackups, config.NumberOfBackupsKept);

					var ridir = await location.GetFSDir (canceler.Token);
					if (!ridir.IsSuccess)
					{
						Log.WriteDebug ("[broker/backups] failed to locate InitialDir: {0}", ridir);
						clientcx.Post (() => cb_result.Invoke (new Result<Zalsabex.Broker.Api.AutomaticBackupDestination> (ridir)));
						return;
					}

					using (var fs = ridir.Value.Item1.Use ("broker/backups/addautomaticbackupdestination"))
					{
						// The initial directory is tied to this machine's id; any failure is
						// reported as InvalidPath.
						var r = await PribeNia.Backups.CreateInitialDir (fs, ridir.Value.Item2, MachineId.GetMachineId ().ToString (), canceler);
						if (!r.IsSuccess)
						{
							Log.WriteDebug ("[broker/backups] failed to CreateInitialDir: {0}", r);
							clientcx.Post (() => cb_result.Invoke (new Status ("InvalidPath")));
							return;
						}
					}

					Log.WriteTrace ("[broker/backups] AddDestination {0}", dest);
					_destinations.Add (dest);

					SaveState ();

					clientcx.Post (() => cb_result.Invoke (dest));
				}
			});
		}

		/// <summary>
		/// Removes and saves before canceling any backup the destination is running, and answers
		/// NotFound when the destination is not in the list.
		/// </summary>
		public void
		RemoveAutomaticBackupDestination (Zalsabex.Broker.Api.AutomaticBackupDestination destination, Base.ResultCallback cb_result)
		{
			Post ((clientcx) =>
			{
				Log.WriteTrace ("[broker/backups] RemoveDestination {0}", destination);
				if (!_destinations.Remove (destination))
				{
					clientcx.Post (() => cb_result.Invoke (Status.NotFound));
					return;
				}

				SaveState ();

				if (destination.Status != null)
					destination.Status.Cancel ();

				clientcx.Post (() => cb_result.Invoke (Status.Success));
			});
		}

		/// <summary>
		/// Applies the edit on the object's thread; the state is saved only when the edit succeeds,
		/// and the edit result is passed back either way.
		/// </summary>
		public void
		EditAutomaticBackupDestination (Zalsabex.Broker.Api.AutomaticBackupDestination dest_, Zalsabex.Broker.Api.AutomaticBackupDestinationEditConfig config, Base.ResultCallback cb_result)
		{
			var dest = ((AutomaticBackupDestination) dest_);
			Post (async (clientcx) =>
			{
				var res = await dest.Edit (config);
				Log.WriteTrace ("[broker/backups] EditDestination {0}", dest);
				if (res.IsSuccess)
				{
					SaveState ();
				}
				clientcx.Post (() => cb_result.Invoke (res));
			});
		}

		/// <summary>
		/// Lists the backups found at a location without creating anything; a location with no
		/// backup folder yields BackupNotFound.
		/// </summary>
		public void
		GetRestoreItems (Zalsabex.Broker.Api.FileSystemEntry ilocation, Base.ResultCallback<IList<Zalsabex.Broker.Api.RestoreItem>> cb_result)
		{
			var location = (Zalsabex.Broker.FileBrowser.Entry)ilocation;
			Log.WriteDebug ("[broker/backups] getting restore items for location: {0}", location);
			Post (async (clientcx) =>
			{
				var rlocation = await FixBackupLocation (location, false, new System.Threading.CancellationToken ());
				if (!rlocation.IsSuccess)
				{
					Log.WriteDebug ("[broker/backups] failed to fix restore location: {0}", rlocation);
					clientcx.Post (() => cb_result.Invoke (rlocation.Status));
					return;
				}
				location = rlocation.Value;

				var ridir = await location.GetFSDir (new System.Threading.CancellationToken ());
				if (!ridir.IsSuccess)
				{
					Log.WriteDebug ("[broker/backups] failed to find restore location: {0}", rlocation);
					clientcx.Post (() => cb_result.Invoke (new Result<IList<Zalsabex.Broker.Api.RestoreItem>> (ridir)));
					return;
				}

				using (var fs = ridir.Value.Item1.Use ("broker/backups/getrestoreitems"))
				{
					var r = await PribeNia.Backups.GetRestoreItems (fs, ridir.Value.Item2, new System.Threading.CancellationToken ());
					if (r.IsSuccess)
					{
						// Each machine id found is logged at info level before the list is mapped.
						foreach (var x in r.Value)
							Log.WriteInfo ("[broker/backups] item id: {0}", x.MachineId);
						Log.WriteDebug ("[broker/backups] success listing restore location: {0} ({1} items)", rlocation, r.Value.Count);
						// A backup without a machine name shows this machine's name when its id is
						// this machine's, otherwise the id itself.
						clientcx.Post (() => cb_result.Invoke (r.Value.Select (x => new Zalsabex.Broker.Api.RestoreItem
						{
							MachineId = x.MachineId,
							MachineName = x.MachineName ?? (x.MachineId == MachineId.GetMachineId ().ToString () ? _state.MachineName : x.MachineId.ToString ()),
							BackupName = x.BackupName,
							Date = x.When,
							DateUtc = x.When.ToUniversalTime (),
							Description = string.Format ("Version {0}", x.BrokerVersion.DisplayValue)
						}).ToList ()));
					}
					else
					{
						Log.WriteDebug ("[broker/backups] failed to list restore location: {0}", r);
						clientcx.Post (() => cb_result.Invoke (new Result<IList<Zalsabex.Broker.Api.RestoreItem>> (r)));
					}
				}
			});
		}

		/// <summary>
		/// Runs a destination's backup at once; it passes true to StartBackup, while the timer path
		/// calls StartBackup with no argument.
		/// </summary>
		public void
		StartAutomaticBackupNow (Zalsabex.Broker.Api.AutomaticBackupDestination dest)
		{
			Post (async (clientcx) =>
			{
				await ((AutomaticBackupDestination) dest).StartBackup (true);
			});
		}

		/// <summary>
		/// Resolves the location with the immediate status's canceler, so canceling that status
		/// also stops the lookup; a failure ends that status instead of starting a backup.
		/// </summary>
		public void
		StartImmediateBackupNow (Zalsabex.Broker.Api.FileSystemEntry location)
		{
			Post (async (clientcx) =>
			{
				var rlocation = await FixBackupLocation ((Zalsabex.Broker.FileBrowser.Entry)location, true, ((BackupStatus) _immediate.Status).Canceler.Token);
				if (!rlocation.IsSuccess)
				{
					Log.WriteDebug ("[broker/backups] failed to fix immediate backup location: {0}", rlocation.Status);
					((BackupStatus) _immediate.Status).OnDone (rlocation.Status, false, null);
					return;
				}
				location = rlocation.Value;
				// The immediate destination keeps the location of the latest request.
				_immediate.SetLocation (location);

				await _immediate.StartBackup ();
			});
		}

		/// <summary>
		/// Set while a restore runs so that a second request is refused; reset in _RestoreBackup2's
		/// finally.
		/// </summary>
		public bool InProgress { get; set; }

		/// <summary>
		/// Always answers NotSupported; restores go through RestoreBackup2.
		/// </summary>
		public void
		RestoreBackup (Zalsabex.Broker.Api.FileSystemEntry location, string machineid, string backupname, Base.ResultCallback<Zalsabex.Broker.Api.BackupStatus> cb_result)
		{
			Post ((clientcx) =>
			{
				// indicate that it is unsupported and that a new remote must be used
				Log.WriteTrace ("[broker/backups] Old backup restore called, returning not supported error.  Remote must be updated to match core");
				cb_result.Invoke (new Base.Result<Zalsabex.Broker.Api.BackupStatus> (Status.NotSupported, "Remote version is older than core, update remote to current version"));
			});
		}

		/// <summary>
		/// Returns at once: progress and the outcome are exposed through RestoreProgress and the
		/// Changed event.
		/// </summary>
		public void
		RestoreBackup2 (Zalsabex.Broker.Api.FileSystemEntry alocation, string machineid, string backupname)
		{
			var location = (Zalsabex.Broker.FileBrowser.Entry) alocation;
			Post ((clientcx) => _RestoreBackup2 (location, machineid, backupname));
		}

		/// <summary>
		/// Runs a full restore: clear old directories, resolve the location, download into
		/// .restore_tmp, expand and verify snapshots, convert stores, then move the result to
		/// .restore_on_launch. Each step that fails ends the status and returns, leaving the later
		/// steps undone.
		/// </summary>
		private async Task _RestoreBackup2 (Zalsabex.Broker.FileBrowser.Entry location, string machineid, string backupname)
		{
			var status = new RestoreStatus ();
			// The new status is published before the in-progress check, so a refused request
			// appears in RestoreProgress as AlreadyInProgress.
			WriteBarrier (false);
			_restore_progress = status;
			OnChanged ();

			if (InProgress)
			{
				status.OnDone (new Status ("AlreadyInProgress"), false);
				return;
			}
			InProgress = true;
			try
			{
				status.SetProgress ("Initializing", null);
				var datadir = AppEnvironment.GetLocalApplicationDataDirectory ();
				var restoretmpdir = System.IO.Path.Combine (datadir, ".restore_tmp");
				var restoreonlaunchdir = System.IO.Path.Combine (datadir, ".restore_on_launch");
				// Leftovers from an earlier restore are removed so the download starts into an
				// empty directory.
				var clean = _CleanRestoreDirectories (restoretmpdir, restoreonlaunchdir);
				if (clean != null)
				{
					status.OnDone (clean, false);
					return;
				}

				var r = await FixBackupLocation (location, false, status.Canceler.Token);
				if (!r.IsSuccess)
				{
					Log.WriteDebug ("[broker/backups] failed to fix restore location: {0}", r);
					status.OnDone (r, false);
					return;
				}
				var ri = await r.Value.GetFSDir (status.Canceler.Token);
				if (!ri.IsSuccess)
				{
					status.OnDone (ri, false);
					return;
				}
				using (var fs = ri.Value.Item1.Use ("broker/backups/restorebackup2"))
				{
					// The download reports progress through the status and can be stopped by its
					// canceler.
					var x = await PribeNia.Backups.Restore (status.Canceler, fs, ri.Value.Item2, machineid, backupname, restoretmpdir, (y, z) => status.SetProgress (y, z));
					if (!x.IsSuccess)
					{
						Log.WriteWarning ("[broker/backups] restore of {0} failed: {1}", backupname, x);
						status.OnDone (x, false);
						return;
					}
				}

				if (!await DecompressRestoredSnapshots (status, restoretmpdir))
					return;
				if (!await ConvertRestoredStores (status, restoretmpdir))
					return;
				await InstallRestoredDirectory (status, restoretmpdir, restoreonlaunchdir);
			}
			catch (OperationCanceledException)
			{
				Log.WriteDebug ("[broker/backups] canceled restore from {0}", location);
				status.OnDone (Status.Canceled, false);
			}
			finally
			{
				InProgress = false;
			}
		}

		/// <summary>
		/// Runs the expansion off the object's thread; true means the next step may run, false
		/// means the status has already been ended with the error.
		/// </summary>
		internal static async Task<bool> DecompressRestoredSnapshots (RestoreStatus status, string restoretmpdir, Func<string, long> availablebytes = null)
		{
			var cancel = status.Canceler.Token;
			var error = await System.Threading.Tasks.Task.Run (() => _DecompressRestoredSnapshots (restoretmpdir, availablebytes, cancel));
			if (error == null)
				return true;
			status.OnDone (error, false);
			return false;
		}

		/// <summary>
		/// sqlitestorage and convert can be supplied by the caller; by default each directory is
		/// converted with the restore's cancel token.
		/// </summary>
		internal static async Task<bool> ConvertRestoredStores (RestoreStatus status, string restoretmpdir, bool? sqlitestorage = null, Func<string, SqliteMigration.RestoredConversion> convert = null)
		{
			var cancel = status.Canceler.Token;
			if (convert == null)
				convert = dir => SqliteMigration.ConvertRestored (dir, cancel);
			var error = await System.Threading.Tasks.Task.Run (() => _ConvertRestoredStores (restoretmpdir, sqlitestorage, convert, cancel));
			if (error == null)
				return true;
			status.OnDone (error, false);
			return false;
		}

		/// <summary>
		/// Returns null when both directories are gone or never existed, or a failure result naming
		/// the first one that could not be deleted.
		/// </summary>
		private static Base.Result _CleanRestoreDirectories (string restoretmpdir, string restoreonlaunchdir)
		{
			try
			{
				if (Base.IO.LongPathDirectory.Exists (restoretmpdir))
					Base.IO.LongPathDirectory.Delete (restoretmpdir, true);
			}
			catch (Exception e)
			{
				Log.WriteError ("[broker/backups] before restore, failed to delete tmp dir {0}: {1}", restoretmpdir, e.ToString ());
				return new Base.Result (Status.UnexpectedError, "Error deleting temporary restore directory");
			}
			try
			{
				if (Base.IO.LongPathDirectory.Exists (restoreonlaunchdir))
					Base.IO.LongPathDirectory.Delete (restoreonlaunchdir, true);
			}
			catch (Exception e)
			{
				Log.WriteError ("[broker/backups] before restore, could not delete {0}: {1}", restoreonlaunchdir, e.ToString ());
				return new Base.Result (Status.UnexpectedError, "Error deleting old restore directory");
			}
			return null;
		}

		/// <summary>
		/// Maps the expansion's exceptions to results; cancellation is excluded by the filter so it
		/// reaches _RestoreBackup2's cancel handler.
		/// </summary>
		private static Base.Result _DecompressRestoredSnapshots (string restoretmpdir, Func<string, long> availablebytes, System.Threading.CancellationToken cancel)
		{
			try
			{
				DecompressSqliteSnapshots (restoretmpdir, availablebytes, cancel);
				return null;
			}
			catch (InsufficientSpaceException e)
			{
				Log.WriteWarning ("[broker/backups] {0}", e.Message);
				return new Base.Result (Status.QuotaExceeded, "Not enough free disk space to restore the database");
			}
			catch (RestoredStoreCorruptException e)
			{
				Log.WriteError ("[broker/backups] {0}", e.Message);
				return new Base.Result (Status.UnexpectedError, "The restored database failed its integrity check");
			}
			catch (Exception e) when (!(e is OperationCanceledException))
			{
				Log.WriteError ("[broker/backups] could not decompress a restored SQLite snapshot under {0}: {1}", restoretmpdir, e.ToString ());
				return new Base.Result (Status.UnexpectedError, "Error decompressing the restored database");
			}
		}

		/// <summary>
		/// Converts each store directory under Database/Core that SqliteMigration.RestoreConverts
		/// selects, in ordinal order. A restore with no Database/Core directory returns success at
		/// once.
		/// </summary>
		private static Base.Result _ConvertRestoredStores (string restoretmpdir, bool? sqlitestorage, Func<string, SqliteMigration.RestoredConversion> convert, System.Threading.CancellationToken cancel)
		{
			var core = System.IO.Path.Combine (restoretmpdir, "Database", "Core");
			if (!Base.IO.LongPathDirectory.Exists (core))
				return null;

			foreach (var dir in Base.IO.LongPathDirectory.GetDirectories (core).Where (d => SqliteMigration.RestoreConverts (d, sqlitestorage)).OrderBy (d => d, System.StringComparer.Ordinal).ToList ())
			{
				// Checked before each directory, so cancellation stops between conversions rather
				// than within one.
				cancel.ThrowIfCancellationRequested ();
				// Consent is cleared before converting each directory.
				SqliteMigration.ClearConsent (dir);
				var r = convert (dir);
				Log.WriteInfo ("[broker/backups] converted restored {0}: exit {1} {2}", dir, (int) r.Exit, r.Message);
				switch (r.Exit)
				{
				// Both outcomes let the loop go on to the next directory.
				case Sqlite.KvMigration.MigrateExit.Migrated:
				case Sqlite.KvMigration.MigrateExit.NothingToConvert:
					break;
				case Sqlite.KvMigration.MigrateExit.PathTooLong:
				case Sqlite.KvMigration.MigrateExit.InterruptedVacuum:
				case Sqlite.KvMigration.MigrateExit.Locked:
				case Sqlite.KvMigration.MigrateExit.Broken:
				case Sqlite.KvMigration.MigrateExit.NewerVersion:
				case Sqlite.KvMigration.MigrateExit.SourceFault:
				case Sqlite.KvMigration.MigrateExit.Other:
					// These outcomes do not stop the restore; the directory is installed as it was
					// restored.
					Log.WriteWarning ("[broker/backups] installing restored {0} on LevelDB", dir);
					// Only a failed conversion (as the login-time conversion counts one) records a
					// failure for the directory.
					if (r.Exit == Sqlite.KvMigration.MigrateExit.SourceFault || r.Exit == Sqlite.KvMigration.MigrateExit.Other)
						SqliteMigration._RecordFailure (dir, null);
					break;
				// Only lack of space and an outcome not listed above end the restore with an
				// error.
				case Sqlite.KvMigration.MigrateExit.TooLittleSpace:
					return new Base.Result (Status.QuotaExceeded, "Not enough free disk space to convert the restored database");
				default:
					return new Base.Result (Status.UnexpectedError, "Error converting the restored database");
				}
			}
			return null;
		}

		/// <summary>
		/// Ends the status with Success when the move worked, or with the failure result.
		/// </summary>
		internal static async Task InstallRestoredDirectory (RestoreStatus status, string restoretmpdir, string restoreonlaunchdir)
		{
			var r = await System.Threading.Tasks.Task.Run (() => _InstallRestoredDirectory (restoretmpdir, restoreonlaunchdir));
			status.OnDone (r ?? Status.Success, false);
		}

		/// <summary>
		/// Replaces any existing .restore_on_launch with the restored tree; null means success.
		/// </summary>
		private static Base.Result _InstallRestoredDirectory (string restoretmpdir, string restoreonlaunchdir)
		{
			try
			{
				if (Base.IO.LongPathDirectory.Exists (restoreonlaunchdir))
					Base.IO.LongPathDirectory.Delete (restoreonlaunchdir, true);
			}
			catch (Exception e)
			{
				Log.WriteError ("[broker/backups] could not delete {0}: {1}", restoreonlaunchdir, e.ToString ());
				return new Base.Result (Status.UnexpectedError, "Error deleting old restore directory");
			}
			try
			{
				// If this move fails, the deleted launch directory is not restored and the result
				// is an error.
				Base.IO.LongPathDirectory.Move (restoretmpdir, restoreonlaunchdir);
			}
			catch (Exception e)
			{
				Log.WriteError ("[broker/backups] could not move {0} to {1}: {2}", restoretmpdir, restoreonlaunchdir, e.ToString ());
				return new Base.Result (Status.UnexpectedError, "Error moving restore directory into place for next relaunch");
			}
			return null;
		}

		// Expands every restored *.sqlite.gz snapshot in place and verifies it with quick_check.
		internal static void DecompressSqliteSnapshots (string restoretmpdir, Func<string, long> availablebytes = null, System.Threading.CancellationToken cancel = default (System.Threading.CancellationToken))
		{
			// Nothing was restored into the directory, so there is nothing to expand.
			if (!Base.IO.LongPathDirectory.Exists (restoretmpdir))
				return;
			foreach (var gz in _FindSqliteGz (restoretmpdir))
			{
				cancel.ThrowIfCancellationRequested ();
				// The store path is the snapshot path without ".gz", e.g. "x.sqlite.gz" gives
				// "x.sqlite".
				var store = new Sqlite.Kv.StorePath (gz.Substring (0, gz.Length - ".gz".Length));
				var db = store.MainFile;
				// Read from the snapshot's header before any output is written, so a bad header
				// throws InvalidDataException and nothing is created.
				var need = _SqliteGzUncompressedLength (gz);
				// Checked before a byte is written.  -1 (the check itself could not be made) is
				// not refused.
				long free = (availablebytes ?? StoreMigration._AvailableBytes) (System.IO.Path.GetDirectoryName (db));
				if (free >= 0 && free < need)
					throw new InsufficientSpaceException ($"not enough free space to restore '{db}': need {need:N0} bytes, have {free:N0}");
				try
				{
					using (var gzip = Base.IO.LongPathFile.OpenRead (gz))
					using (var gunzip = new System.IO.Compression.GZipStream (gzip, System.IO.Compression.CompressionMode.Decompress))
					using (var db_out = Base.IO.LongPathFile.Open (db, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
					{
						// Copies in 80 KiB chunks and checks for cancellation after each read, so
						// a large snapshot stops promptly.
						var buffer = new byte [80 * 1024];
						int n;
						while ((n = gunzip.Read (buffer, 0, buffer.Length)) > 0)
						{
							cancel.ThrowIfCancellationRequested ();
							db_out.Write (buffer, 0, n);
						}
					}
				}
				catch (OperationCanceledException)
				{
					// Do not leave a partial database behind.
					_DeleteStoreFiles (store);
					throw;
				}
				string integrity;
				try
				{
					integrity = BackupCompute._RunQuickCheck (db);
				}
				catch (Exception e)
				{
					// A check that throws counts as failed, with the exception message kept as the
					// result for the error below.
					integrity = e.Message;
				}
				try
				{
					// Failures while tidying sidecar and shared-memory files are ignored, since
					// the integrity result is already known.
					store.DiscardEmptySidecars ();
				}
				catch
				{
				}
				try
				{
					System.IO.File.Delete (store.Shm);
				}
				catch
				{
				}
				// Cancellation during the check or cleanup also deletes the extracted store before
				// throwing.
				if (cancel.IsCancellationRequested)
				{
					_DeleteStoreFiles (store);
					cancel.ThrowIfCancellationRequested ();
				}
				// An extracted database must never be left to be opened as if it were intact.
				if (!string.Equals (integrity, "ok", System.StringComparison.Ordinal))
				{
					_DeleteStoreFiles (store);
					throw new RestoredStoreCorruptException ("restored SQLite store '" + db + "' failed quick_check: " + integrity);
				}
				// The snapshot is deleted only after its store passed the check; on any throw
				// above the .gz stays.
				Base.IO.LongPathFile.Delete (gz);
			}
		}

		// Every file of a store, rather than only the .sqlite.
		internal static void _DeleteStoreFiles (Sqlite.Kv.StorePath store)
		{
			// Each file is tried on its own, so one that cannot be deleted does not stop the
			// others.
			foreach (var file in store.Files)
			{
				try
				{
					if (Base.IO.LongPathFile.Exists (file))
						Base.IO.LongPathFile.Delete (file);
				}
				catch
				{
				}
			}
		}

		// The uncompressed size, read from the SQLite header and cross-checked against gzip's ISIZE.
		internal static long _SqliteGzUncompressedLength (string gzpath)
		{
			// The SQLite header is the first 100 bytes of the database, so only that much is
			// decompressed.
			var header = new byte [100];
			var trailer = new byte [4];
			using (var fs = Base.IO.LongPathFile.OpenRead (gzpath))
			{
				// The GZipStream leaves fs open, which lets the same stream then seek to the
				// trailer.
				using (var gz = new System.IO.Compression.GZipStream (fs, System.IO.Compression.CompressionMode.Decompress, true))
					gz.ReadExactly (header);
				// ISIZE sits in the last four bytes of the stream, little-endian, and is the
				// length modulo 2^32.
				fs.Seek (-4, System.IO.SeekOrigin.End);
				fs.ReadExactly (trailer);
			}
			try
			{
				// The header's length is checked against ISIZE; an error from that check is
				// rethrown with the snapshot's path.
				return _SqliteLengthFromHeader (header, System.Buffers.Binary.BinaryPrimitives.ReadUInt32LittleEndian (trailer));
			}
			catch (System.IO.InvalidDataException e)
			{
				// Name the snapshot.
				throw new System.IO.InvalidDataException ($"'{gzpath}': {e.Message}", e);
			}
		}

		/// <summary>
		/// Computes the database length from the SQLite header, page size times page count, and
		/// checks it against gzip's ISIZE. It throws InvalidDataException on a bad magic string, an
		/// unreliable page count, or a mismatch.
		/// </summary>
		internal static long _SqliteLengthFromHeader (System.ReadOnlySpan<byte> header, uint isize)
		{
			// The first 16 bytes of a SQLite database are this fixed string, ending in a NUL.
			if (!header.Slice (0, 16).SequenceEqual ("SQLite format 3\0"u8))
				throw new System.IO.InvalidDataException ("not a SQLite store");
			// The page count at offset 28 is only valid when the change counter at offset 24
			// equals the version-valid-for value at offset 92.
			if (System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian (header.Slice (24)) != System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian (header.Slice (92)))
				throw new System.IO.InvalidDataException ("a SQLite header with no valid page count");
			// The page size is a big-endian 16-bit value at offset 16.
			int pagesize = System.Buffers.Binary.BinaryPrimitives.ReadUInt16BigEndian (header.Slice (16));
			// The file format: 1 means 65536.
			if (pagesize == 1)
				pagesize = 65536;
			// int times uint is computed as long, so the product does not wrap; e.g. 4096 bytes
			// times 1000 pages gives 4096000.
			var length = pagesize * System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian (header.Slice (28));
			// ISIZE holds only the low 32 bits, so the product is compared mod 2^32; a 5 GiB store
			// matches an ISIZE of 1 GiB.
			if ((uint) length != isize)
				throw new System.IO.InvalidDataException ($"the SQLite header gives {length:N0} bytes ({(uint) length:N0} mod 2^32), but gzip's ISIZE is {isize:N0}");
			return length;
		}

		/// <summary>
		/// Yields every file ending in ".sqlite.gz", matched without regard to case, in a directory
		/// and all its subdirectories, each directory's own files before those of its
		/// subdirectories.
		/// </summary>
		private static IEnumerable<string> _FindSqliteGz (string dir)
		{
			foreach (var file in Base.IO.LongPathDirectory.GetFiles (dir))
			{
				if (file.EndsWith (".sqlite.gz", System.StringComparison.OrdinalIgnoreCase))
					yield return file;
			}
			foreach (var sub in Base.IO.LongPathDirectory.GetDirectories (dir))
			{
				foreach (var file in _FindSqliteGz (sub))
					yield return file;
			}
		}

		/// <summary>
		/// Cancels any running restore and clears the status, then notifies listeners.
		/// </summary>
		public void ClearRestoreProgress ()
		{
			Post ((clientcx) =>
			{
				WriteBarrier (false);
				if (_restore_progress != null)
					_restore_progress.Cancel ();
				_restore_progress = null;
				OnChanged ();
			});
		}

		/// <summary>
		/// Deletes one backup. The status object goes to the caller at once and again after the
		/// first progress update, and OnDone later reports the outcome on that same object.
		/// </summary>
		public void
		RemoveBackup (Zalsabex.Broker.Api.FileSystemEntry alocation, string machineid, string backupname, Base.ResultCallback<Zalsabex.Broker.Api.BackupStatus> cb_result)
		{
			var location = (Zalsabex.Broker.FileBrowser.Entry) alocation;
			Post (async (clientcx) =>
			{
				var status = new BackupStatus ();

				clientcx.Post (() => cb_result.Invoke (status));

				try
				{
					status.SetProgress ("Initializing", null);
					clientcx.Post (() => cb_result.Invoke (status));

					var r = await FixBackupLocation (location, false, System.Threading.CancellationToken.None);
					if (!r.IsSuccess)
					{
						Log.WriteDebug ("[broker/backups] failed to fix restore locationfor removal: {0}", r);
						status.OnDone (r, false);
						return;
					}
					location = r.Value;

					var ri = await location.GetFSDir (System.Threading.CancellationToken.None);
					if (!ri.IsSuccess)
					{
						status.OnDone (ri, false);
						return;
					}

					// The filesystem handle is disposed in the finally below, whether the removal
					// succeeds, fails or throws.
					var fs = ri.Value.Item1.Use ("broker/backups/removebackup");
					try
					{
						var x = await PribeNia.Backups.Remove (status.Canceler, fs, ri.Value.Item2, machineid, backupname, (y, z) => status.SetProgress (y, z));
						status.OnDone (x, false);
					}
					finally
					{
						fs.Dispose ();
					}
				}
				catch (OperationCanceledException)
				{
					// Cancellation while removing ends the status as Canceled; other exceptions
					// are not caught here.
					Log.WriteDebug ("[broker/backups] canceled remove on {0}", location);
					status.OnDone (Status.Canceled, false);
				}
			});
		}

		// Next firing time of the daily backup schedule, evaluated against the wall clock in `tz`.
		// Advances day by day, for at most 366 days, until the target is not in the past.
		internal static DateTime NextBackupTimeLocal (DateTime anchor, DateTime utcNow, int secondsAfterMidnightLocal, TimeZoneInfo tz)
		{
			// Only the date of the anchor is used. E.g. an anchor at 10:00 with 7200 (02:00) puts
			// the first target at 02:00 that day; if that is already past it moves to 02:00 the
			// next day.
			var day = anchor.Date;
			var target = ResolveLocalWallClock (day.AddSeconds (secondsAfterMidnightLocal), tz);

			for (int i = 0; i < 366; ++i)
			{
				// A delay of exactly zero counts as due now, so the target is kept.
				if (DelayUntilLocal (target, utcNow, tz) >= 0)
					break;
				day = day.AddDays (1);
				target = ResolveLocalWallClock (day.AddSeconds (secondsAfterMidnightLocal), tz);
			}
			// After 366 days without a future time, the last target tried is returned.
			return target;
		}

		// A wall-clock time inside a daylight-saving gap is moved, minute by minute, to the first
		// valid time after the gap.
		private static DateTime ResolveLocalWallClock (DateTime local, TimeZoneInfo tz)
		{
			// Marked Unspecified so that TimeZoneInfo reads it as a wall-clock time in tz instead
			// of by its original kind.
			var unspecified = DateTime.SpecifyKind (local, DateTimeKind.Unspecified);
			if (tz.IsInvalidTime (unspecified))
			{
				var t = unspecified;
				// E.g. 02:30 in a gap from 02:00 to 03:00 moves to 03:00. The search stops after
				// 1440 minutes, one day.
				for (int i = 0; i < 1440 && tz.IsInvalidTime (t); ++i)
					t = t.AddMinutes (1);
				return t;
			}
			return unspecified;
		}

		// UTC instant at which `tz` reads `localTarget` on its wall clock.
		internal static DateTime InstantForLocal (DateTime localTarget, TimeZoneInfo tz)
		{
			// The wall-clock time is adjusted first, since ConvertTimeToUtc rejects a time that
			// falls in a gap.
			return TimeZoneInfo.ConvertTimeToUtc (ResolveLocalWallClock (localTarget, tz), tz);
		}

		// Milliseconds until `localTarget` is due.
		internal static double DelayUntilLocal (DateTime localTarget, DateTime utcNow, TimeZoneInfo tz)
		{
			// Negative when the target has already passed.
			return (InstantForLocal (localTarget, tz) - utcNow).TotalMilliseconds;
		}

		/// <summary>
		/// Computes each destination's next due time, sorts them, and arms one one-shot timer for
		/// the earliest. When it fires, every destination sharing that earliest time that is still
		/// in the list is backed up in turn.
		/// </summary>
		public void SetupTimer ()
		{
			var pairs = new List<Tuple<DateTime, AutomaticBackupDestination>> ();
			var now = DateTime.UtcNow;
			foreach (var destination in _destinations)
			{
				DateTime due;
				// Under this bit the due time is now plus SecondsBetweenBackups / 1440 seconds,
				// e.g. 60 seconds for a daily interval of 86400.
				if (Bits.Get ("zalsabex.broker.backup.set_in_minutes").GetBool (false))
				{
					// minutes, configuration deprecated, based on global settings
					due = now.AddSeconds (destination.SecondsBetweenBackups / 60 / 24);
				}
				else
				{
					// After a recent successful backup, the next firing is anchored one interval
					// after it.
					var local = TimeZoneInfo.ConvertTimeFromUtc (now, TimeZoneInfo.Local);
					DateTime anchor = local;
					var destination_status = ((Zalsabex.Broker.Api.BackupDestination) destination).Status;
					var lastok = destination_status.LastSuccessfulAutoBackupTime;
					// E.g. a backup at 02:00 with a daily interval, and now 08:00, gives an anchor
					// of 02:00 tomorrow, so today's 02:00 is not repeated; a two-day interval
					// skips tomorrow too.
					if (lastok != null && (local - lastok.Value).TotalSeconds < destination.SecondsBetweenBackups)
						anchor = lastok.Value + TimeSpan.FromSeconds (destination.SecondsBetweenBackups);
					due = InstantForLocal (
						NextBackupTimeLocal (anchor, now, destination.SecondsAfterMidnightLocal, TimeZoneInfo.Local),
						TimeZoneInfo.Local
					);
				}
				pairs.Add (Tuple.Create (due, (AutomaticBackupDestination)destination));
			}
			// Sorted ascending so that the first entry is the earliest due time.
			pairs = pairs.OrderBy (x => x.Item1).ToList ();

			// The old timer is disposed whether or not a new one is armed, so there is only ever
			// one timer.
			if (_backup_timer != null)
				_backup_timer.Dispose ();
			if (pairs.Count > 0)
			{
				// this fires the timers
				var msecs = (pairs [0].Item1 - now).TotalMilliseconds;
				// wait at least 90 seconds, and at most Int32.MaxValue milliseconds
				var delay = (int) Math.Min (Math.Max (msecs, 90000), int.MaxValue);

				_backup_timer = new System.Threading.Timer ((_) =>
				{
					Post (async () =>
					{
						// fired before the first listed time: recompute
						if (pairs[0].Item1 > DateTime.UtcNow)
						{
							SetupTimer ();
							return;
						}
						foreach (var p in pairs)
						{
							// this timer is only fired once, but it fires multiple destinations, and the destination might have been removed such that we should not try to use a removed destination
							if (p.Item1 != pairs [0].Item1)
								break;
							// A destination removed since the timer was armed is skipped.
							if (!_destinations.Contains (p.Item2))
								continue;
							// Awaited in turn, so backups due at the same moment run one after
							// another.
							await p.Item2.StartBackup ();
						}
					});
				}, null, delay, Timeout.Infinite);
				Log.WriteDebug ("[broker/backups] next auto backup {0} local, in {1:F0}s", TimeZoneInfo.ConvertTimeFromUtc (pairs [0].Item1, TimeZoneInfo.Local), msecs / 1e3);
			}
			else
			{
				_backup_timer = null;
			}
		}

		internal void
		OnChanged ()
		{
			// Notifies every handler registered through Changed, passing this object.
			FireEvent (ChangedEvent, (h) => h.Invoke (this));
		}

		/// <summary>
		/// Static, so the handler registry is shared by every instance.
		/// </summary>
		private static Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.Backups>> ChangedEvent = new Zalsabex.Concurrency.Event<Action<Zalsabex.Broker.Api.Backups>> ();

		/// <summary>
		/// Handlers are added and removed through the SharedObject helpers rather than a plain
		/// delegate field.
		/// </summary>
		public event Action<Zalsabex.Broker.Api.Backups> Changed
		{
			add { AddHandler (ChangedEvent, value); }
			remove { RemoveHandler (ChangedEvent, value); }
		}

		public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.AutomaticBackupDestination> AutomaticBackups
		{
			// Returns the live list itself, not a snapshot.
			get { return _destinations; }
		}
		public Zalsabex.Broker.Api.ImmediateBackupDestination ImmediateBackup
		{
			get { return _immediate; }
		}
		public Zalsabex.Broker.Api.RestoreStatus RestoreProgress
		{
			get { return _restore_progress; }
		}
		public bool IsRestoreBackup2Supported
		{
			// Always true, so a caller may use RestoreBackup2.
			get { return true; }
		}

		// Thrown when the disk being restored to cannot hold the uncompressed file.
		internal sealed class InsufficientSpaceException : System.IO.IOException
		{
			/// <summary>
			/// Caught in _DecompressRestoredSnapshots and reported as QuotaExceeded.
			/// </summary>
			public InsufficientSpaceException (string message) : base (message) { }
		}

		// Thrown when a restored SQLite store fails its integrity check.
		internal sealed class RestoredStoreCorruptException : System.IO.IOException
		{
			/// <summary>
			/// Caught in _DecompressRestoredSnapshots and reported as an integrity-check failure.
			/// </summary>
			public RestoredStoreCorruptException (string message) : base (message) { }
		}
	}
}
