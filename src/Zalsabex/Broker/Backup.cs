/*
 * Keeps the shared progress and outcome records for backup and restore runs, and the two kinds of
 * backup destination, immediate and scheduled, that start runs and report their results into them.
 * A run moves its status through SetProgress while working and ends with one OnDone call. OnDone
 * clears the progress, records the success or failure times, updates the skipped-prune counter,
 * fires the events and swaps in a fresh Canceler. The scheduled destination keeps its daily start
 * time as seconds after local midnight. It converts that time to and from UTC, persists its
 * settings and last results as JSON, and reschedules through the Backups timer whenever a run
 * finishes or its settings change.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Base;
using Zalsabex.Concurrency;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Broker {
	public class BackupStatus : SharedObject<BackupStatus, MiscThread>, Zalsabex.Broker.Api.BackupStatus {
		private static Event<Action<Zalsabex.Broker.Api.BackupStatus>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.BackupStatus>>();
		public event Action<Zalsabex.Broker.Api.BackupStatus> Changed {
			add { AddHandler(ChangedEvent, value); }
			remove { RemoveHandler(ChangedEvent, value); }
		}

		string _state;
		public string ProgressState => Read(self => self._state);
		int? _percent;
		public int? ProgressPercent => Read(self => self._percent);

		internal DateTime? _lastsuccessfulbackuptime;
		public DateTime? LastSuccessfulBackupTime => Read(self => self._lastsuccessfulbackuptime);
		internal DateTime? _lastsuccessfulautobackuptime;
		public DateTime? LastSuccessfulAutoBackupTime => Read(self => self._lastsuccessfulautobackuptime);
		internal DateTime? _lastfailedbackuptime;
		public DateTime? LastFailedBackupTime => Read(self => self._lastfailedbackuptime);

		public DateTime? LastSuccessfulBackupTimeUtc => Read(self => self._lastsuccessfulbackuptime?.ToUniversalTime());
		public DateTime? LastSuccessfulAutoBackupTimeUtc => Read(self => self._lastsuccessfulautobackuptime?.ToUniversalTime());
		public DateTime? LastFailedBackupTimeUtc => Read(self => self._lastfailedbackuptime?.ToUniversalTime());

		internal string _lastfailedbackuperror;
		public string LastFailedBackupError => Read(self => self._lastfailedbackuperror);

		// Consecutive automatic backups whose retention prune was skipped.
		// Lets users notice when scheduled backups have silently stopped pruning the destination, letting old backups accumulate without bound.
		internal int _consecutiveskippedprunes;
		/// <summary>
		/// True once the skip count reaches the threshold set by BackupRetentionPolicy; OnDone logs
		/// a warning only on the step into this state.
		/// </summary>
		public bool RetentionStalled => Read(self => PribeNia.BackupRetentionPolicy.IsStalled(self._consecutiveskippedprunes));


		PribeNia.Canceler _canceler = new PribeNia.Canceler();
		public PribeNia.Canceler Canceler {
			get {
				return Read(self => self._canceler);
			}
		}

		public BackupStatus() {
		}

		/// <summary>
		/// Carries over the last success and failure times, the error text and the skipped-prune
		/// count. Progress state and percent stay null, and the field initializer gives the copy
		/// its own Canceler rather than sharing the source's.
		/// </summary>
		public BackupStatus(BackupStatus o) {
			_lastsuccessfulbackuptime = o._lastsuccessfulbackuptime;
			_lastfailedbackuptime = o._lastfailedbackuptime;
			_lastfailedbackuperror = o._lastfailedbackuperror;
			_consecutiveskippedprunes = o._consecutiveskippedprunes;
		}

		protected override BackupStatus Copy() {
			return (BackupStatus)MemberwiseClone();
		}

		public void SetProgress(string state, int? percent) {
			WriteBarrier(false);
			_state = state;
			_percent = percent;
			OnChanged();
		}

		/// <summary>
		/// The check runs inside the posted callback, so it sees the state when the callback runs.
		/// A null state means no run is active, and the token is left untouched. Otherwise the
		/// state shows "Canceling" before the token is signalled.
		/// </summary>
		public void Cancel() {
			Post(clientcx => {
				if (_state == null) {
					Log.WriteTrace("[broker/backups] not running, no need to cancel");
					return;
				}
				Log.WriteTrace("[broker/backups] canceling");
				SetProgress("Canceling", null);
				_canceler.Cancel();
			});
		}

		/// <summary>
		/// Acts only while the state is "NetworkDelayed"; in any other state the request is dropped
		/// rather than queued for later.
		/// </summary>
		public void BreakDelay() {
			Post(clientcx => {
				if (ProgressState == "NetworkDelayed") {
					Log.WriteTrace("[broker/backups] breaking backup delay");
					_canceler.RetryDelay();
				}
			});
		}

		// Resets the consecutive-skipped-prune counter, clearing any stall message.
		internal void ResetSkippedPrunes() {
			WriteBarrier(false);
			// Returning early keeps an already-clear counter from raising a Changed event that
			// carries no change.
			if (_consecutiveskippedprunes == 0) return;
			_consecutiveskippedprunes = 0;
			OnChanged();
		}

		internal void OnChanged() {
			FireEvent(ChangedEvent, h => h(this));
		}

		public event Action<Zalsabex.Broker.Api.BackupStatus,string> Done {
			add { AddHandler(DoneEvent, value); }
			remove { RemoveHandler(DoneEvent, value); }
		}
		private static Event<Action<Zalsabex.Broker.Api.BackupStatus, string>> DoneEvent = new Event<Action<Zalsabex.Broker.Api.BackupStatus, string>>();

		// Finishes a backup: clears the in-progress state, records success/failure, fires Done, and resets the per-backup cancelation token.
		// pruneskipped is true/false for automatic backups (whether the retention prune ran), or null to leave the skipped-prune tracking untouched.
		internal void OnDone(Result r, bool auto = false, bool? pruneskipped = null) {
			Log.WriteDebug("[broker/backups] on done, auto: {0}", auto);
			WriteBarrier(false);
			_state = null;
			_percent = null;
			// The stall state is captured before the counter is updated, so the warning below is
			// logged once, on the transition, and not again after every further skipped prune.
			bool wasstalled = PribeNia.BackupRetentionPolicy.IsStalled(_consecutiveskippedprunes);
			// The first flag tells the policy whether this run reported on pruning at all. For a
			// null pruneskipped it is false, which is how manual runs and failures before pruning
			// can leave the count as the policy decides.
			_consecutiveskippedprunes = PribeNia.BackupRetentionPolicy.NextConsecutiveSkips(_consecutiveskippedprunes, pruneskipped.HasValue, pruneskipped.GetValueOrDefault());
			if (!wasstalled && PribeNia.BackupRetentionPolicy.IsStalled(_consecutiveskippedprunes))
				Log.WriteWarning("[broker/backups] old backups have not been pruned for {0} consecutive backups; the destination will keep growing", _consecutiveskippedprunes);
			// A success clears both failure fields, while a failure keeps the last success time,
			// so the status shows both a past success and a newer failure. An automatic success
			// also updates the separate auto-backup time, and the times are recorded in local
			// time.
			if(r.IsSuccess) {
				_lastsuccessfulbackuptime = System.DateTime.Now;
				if(auto) {
					_lastsuccessfulautobackuptime = System.DateTime.Now;
				}
				_lastfailedbackuptime = null;
				_lastfailedbackuperror = null;
			} else {
				_lastfailedbackuptime = System.DateTime.Now;
				// With error text present the stored message reads "<status>: <text>", for example
				// "Unauthorized: Not logged in."; without it the message is the status alone.
				if(r.ErrorText != null) {
					_lastfailedbackuperror = r.Status + ": " + r.ErrorText;
				} else {
					_lastfailedbackuperror = r.Status;
				}
			}
			// Changed fires before Done, so Done handlers such as the scheduler's SaveState read
			// the already-updated fields.
			OnChanged();
			FireEvent(DoneEvent, h => h(this, r.Status));
			// The used token is disposed only after the events fire, and it is replaced so the
			// next run does not start already canceled.
			_canceler.Dispose();
			_canceler = new PribeNia.Canceler();
			Analytics.EventManager.Instance.Report(new Analytics.Event {
				Type = "core.backups.backup",
				Properties = {
					{ "status", r.Status.ToString() },
					{ "error_text", r.ErrorText },
					{ "is_auto", auto },
					{ "consecutive_skipped_prunes", _consecutiveskippedprunes }
				}
			});
		}
	}

	/// <summary>
	/// Mirrors BackupStatus for restore runs but keeps only the last result status, with no times,
	/// failure text or Done event.
	/// </summary>
	public class RestoreStatus : SharedObject<RestoreStatus, MiscThread>, Zalsabex.Broker.Api.RestoreStatus {
		private static Event<Action<Zalsabex.Broker.Api.RestoreStatus>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.RestoreStatus>>();
		public event Action<Zalsabex.Broker.Api.RestoreStatus> Changed {
			add { AddHandler(ChangedEvent, value); }
			remove { RemoveHandler(ChangedEvent, value); }
		}

		string _state;
		public string ProgressState => Read(self => self._state);
		string _result;
		public string ResultStatus => Read(self => self._result);
		int? _percent;
		public int? ProgressPercent => Read(self => self._percent);

		PribeNia.Canceler _canceler = new PribeNia.Canceler();
		public PribeNia.Canceler Canceler {
			get {
				return Read(self => self._canceler);
			}
		}

		public RestoreStatus() {
		}

		protected override RestoreStatus Copy() {
			return (RestoreStatus)MemberwiseClone();
		}

		public void SetProgress(string state, int? percent) {
			WriteBarrier(false);
			_state = state;
			_percent = percent;
			OnChanged();
		}

		public void Cancel() {
			Post(clientcx => {
				if (_state == null) {
					Log.WriteTrace("[broker/backups] not running, no need to cancel");
					return;
				}
				Log.WriteTrace("[broker/backups] canceling");
				SetProgress("Canceling", null);
				_canceler.Cancel();
			});
		}

		public void BreakDelay() {
			Post(clientcx => {
				if (ProgressState == "NetworkDelayed") {
					Log.WriteTrace("[broker/backups] breaking backup delay");
					_canceler.RetryDelay();
				}
			});
		}
		internal void OnChanged() {
			FireEvent(ChangedEvent, h => h(this));
		}

		internal void OnDone(Result r, bool auto = false) {
			Log.WriteDebug("[broker/backups] on done, auto: {0}, result: {1}", auto, r);
			WriteBarrier(false);
			_state = null;
			_percent = null;
			// The result stays set after the run ends, while state and percent are cleared, so
			// observers can tell a finished restore from one in progress.
			_result = r.Status;
			OnChanged();
			_canceler.Dispose();
			_canceler = new PribeNia.Canceler();
			Analytics.EventManager.Instance.Report(new Analytics.Event {
				Type = "core.backups.restore",
				Properties = {
					{ "status", r.Status.ToString() },
					{ "error_text", r.ErrorText },
					{ "is_auto", auto }
				}
			});
		}
	}

	public class ImmediateBackupDestination : BackupDestination<ImmediateBackupDestination>, Zalsabex.Broker.Api.ImmediateBackupDestination {
		FileBrowser.Entry _location;

		/// <summary>
		/// Reconciles two registry values. If the "used" flag is off but a stored location string
		/// is non-empty, the flag is switched on and the string deleted. Later constructions then
		/// rely on the flag alone.
		/// </summary>
		public ImmediateBackupDestination(State state) : base(state) {
			var hasUsedImmediateBackupLocationRegistry = Eldelin.EldelinRegistry.Get("Core", "backups_immediate_location_used");
			var immediateBackupLocationRegistry = Eldelin.EldelinRegistry.Get("Core", "backups_immediate_location");

			// Check if the registry bool is set or if the string has a value.
			_hasUsedImmediateBackupLocation = hasUsedImmediateBackupLocationRegistry.Bool;
			if (!_hasUsedImmediateBackupLocation && !String.IsNullOrEmpty(immediateBackupLocationRegistry.MultiLineString)) {
				// Remember that the location has been used and delete the registry string.
				_hasUsedImmediateBackupLocation = true;
				hasUsedImmediateBackupLocationRegistry.Bool = true;
				immediateBackupLocationRegistry.Delete();
			}
		}

		public Zalsabex.Broker.Api.FileSystemEntry Location => Read(self => self._location);
		bool _hasUsedImmediateBackupLocation;
		public bool HasUsedImmediateBackupLocation => Read(self => self._hasUsedImmediateBackupLocation);

		/// <summary>
		/// The cast requires a FileBrowser.Entry, and any other entry type throws. Setting null
		/// clears the location but leaves the "used" flag, in memory and in the registry, switched
		/// on.
		/// </summary>
		public void SetLocation(Zalsabex.Broker.Api.FileSystemEntry e) {
			WriteBarrier(false);
			_location = (FileBrowser.Entry)e;
			OnChanged();

			if (_location != null) {
				// Remember that the location has been set and save that to the registry for next time.
				_hasUsedImmediateBackupLocation = true;
				Eldelin.EldelinRegistry.Get("Core", "backups_immediate_location_used").Bool = true;
			}
		}

		/// <summary>
		/// An unlicensed account gets an Unauthorized result through OnDone instead of a run.
		/// Otherwise the run gets no retention count, so nothing is pruned on its behalf.
		/// </summary>
		public async override Task StartBackup() {
			if (!_state.Accounts.IsLicensed) {
				_status.OnDone(new Result(Base.Status.Unauthorized, "Not logged in."));
				return;
			}
			await StartBackup(_location, null, false);
		}

		public override string ToString() {
			return $"ImmediateBackupDestination";
		}

		protected override ImmediateBackupDestination Copy() {
			return (ImmediateBackupDestination)MemberwiseClone();
		}
	}

	public class AutomaticBackupDestination : BackupDestination<AutomaticBackupDestination>, Zalsabex.Broker.Api.AutomaticBackupDestination {
		/// <summary>
		/// Written into both the config and the status JSON.
		/// </summary>
		public static int JsonVersion = 2;

		public AutomaticBackupDestination(State state, FileBrowser.Entry location, int secondsaftermidnight, int secondsbetweenbackups, int numberofbackupskept) : base(state) {
			_location = location;
			_secondsaftermidnight = secondsaftermidnight;
			_secondsbetweenbackups = secondsbetweenbackups;
			_numberofbackupskept = numberofbackupskept;
			// Every finished run, whether scheduled or forced, saves state and re-arms the timer.
			// It uses the result fields that OnDone has already updated.
			_status.Done += (a, b) => {
				_state.Backups.SaveState();
				_state.Backups.SetupTimer();
			};
		}

		// Shifts a stored time-of-day (seconds after local midnight) by a timezone offset change, wrapping across midnight.
		internal static int RebaseSecondsAfterMidnight(int stored, System.TimeSpan delta) {
			int result = (stored + (int)delta.TotalSeconds) % 86400;
			if (result < 0) result += 86400;
			return result;
		}

		// Shifts the stored schedule by a timezone offset change so an unchanged UTC schedule stays put after a DST transition or local timezone change.
		// delta is the change in UTC offset (new offset − old offset).
		internal void ApplyTimezoneRebase(System.TimeSpan delta) {
			WriteBarrier(false);
			_secondsaftermidnight = RebaseSecondsAfterMidnight(_secondsaftermidnight, delta);
			OnChanged();
		}

		public JDictionary ConfigToJSON() {
			var json = new JDictionary();
			json["version"] = JsonVersion;
			json["location"] = _location.ToJSON();
			json["secondsaftermidnight"] = _secondsaftermidnight;
			json["secondsbetweenbackups"] = _secondsbetweenbackups;
			json["numberofbackupskept"] = _numberofbackupskept;
			return json;
		}

		/// <summary>
		/// Times use the round-trip "o" format. Null times, a null error and a zero skip count are
		/// left out, and FromJSON reads those missing keys back as null or 0.
		/// </summary>
		public JDictionary StatusToJSON() {
			var json = new JDictionary();
			json["version"] = JsonVersion;
			json["location"] = _location.ToJSON();
			if(_status._lastsuccessfulbackuptime != null) {
				json["lastsuccessfulbackuptime"] = _status._lastsuccessfulbackuptime.Value.ToString("o");
			}
			if(_status._lastsuccessfulautobackuptime != null) {
				json["lastsuccessfulautobackuptime"] = _status._lastsuccessfulautobackuptime.Value.ToString("o");
			}
			if(_status._lastfailedbackuptime != null) {
				json["lastfailedbackuptime"] = _status._lastfailedbackuptime.Value.ToString("o");
			}
			if(_status._lastfailedbackuperror != null) {
				json["lastfailedbackuperror"] = _status._lastfailedbackuperror;
			}
			if(_status._consecutiveskippedprunes != 0) {
				json["consecutiveskippedprunes"] = _status._consecutiveskippedprunes;
			}
			return json;
		}

		public static AutomaticBackupDestination FromJSON(State state, JDictionary config, JDictionary status) {
			var location = state.FileBrowser.EntryFromJSON(config.GetObject("location").ToJDictionary());
			var abd = new AutomaticBackupDestination(state, location, config.GetInt("secondsaftermidnight"), config.GetInt("secondsbetweenbackups"), config.GetInt("numberofbackupskept"));
			var date = status.GetOptDateTime("lastsuccessfulbackuptime");
			// Stored times are converted to local time, matching the DateTime.Now values OnDone
			// records.
			if(date != null) { abd._status._lastsuccessfulbackuptime = date.Value.ToLocalTime(); }
			date = status.GetOptDateTime("lastsuccessfulautobackuptime");
			if(date != null) { abd._status._lastsuccessfulautobackuptime = date.Value.ToLocalTime(); }
			date = status.GetOptDateTime("lastfailedbackuptime");
			if(date != null) { abd._status._lastfailedbackuptime = date.Value.ToLocalTime(); }
			abd._status._lastfailedbackuperror = status.GetOptString("lastfailedbackuperror");
			abd._status._consecutiveskippedprunes = status.GetOptInt("consecutiveskippedprunes") ?? 0;
			return abd;
		}

		/// <summary>
		/// Subtracts the current local UTC offset from the stored local time. For example, 3600
		/// (01:00 local) at offset +2h gives −3600, then 82800 (23:00 UTC). The offset is taken at
		/// the present moment, not at the scheduled moment.
		/// </summary>
		public int SecondsAfterMidnightUtc {
			get {
				return Read((self) => {
					var utcoffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
					int adtotal = self._secondsaftermidnight - ((utcoffset.Hours * 60 * 60) + (utcoffset.Minutes * 60) + utcoffset.Seconds);
					if (adtotal < 0) {
						adtotal += 24 * 60 * 60;
					}
					return adtotal % (24 * 60 * 60);
				});
			}
		}

		public int SecondsAfterMidnightLocal {
			get {
				return Read(self => self._secondsaftermidnight);
			}
		}

		int _secondsaftermidnight;
		int _secondsbetweenbackups;
		int _numberofbackupskept;
		FileBrowser.Entry _location;

		public int SecondsBetweenBackups => Read((self) => self._secondsbetweenbackups);
		public int NumberOfBackupsKept => Read((self) => self._numberofbackupskept);
		public Zalsabex.Broker.Api.FileSystemEntry Location => Read((self) => self._location);

		public async Task StartBackup(bool force) {
			Log.WriteDebug("[broker/backup] start backup, force? {0}", force);
			if (!_state.Accounts.IsLicensed) {
				_status.OnDone(new Result(Base.Status.Unauthorized, "Not logged in."));
				return;
			}

			// Unless forced, a run is refused when playback activity happened less than 10 minutes
			// ago. Both values are UTC, and the refusal is recorded through OnDone with a
			// "MusicPlaying" status like any other failure.
			if (!force && _state.Transport.LastPlaybackActivity != null && DateTime.UtcNow - _state.Transport.LastPlaybackActivity.Value < TimeSpan.FromMinutes(10)) {
				_status.OnDone(new Result(
					new Base.Status("MusicPlaying"),
					"Could not start backup because music was playing (or was recently playing)."));
				return;
			}

			// A scheduled run passes the kept-backups count for pruning. The third argument is
			// true only for unforced runs.
			await StartBackup(_location, _numberofbackupskept, !force);
			_state.Backups.SaveState();
			_status.Done += (a, b) => _state.Backups.SetupTimer();
		}

		public async override Task StartBackup() {
			await StartBackup(false);
		}

		/// <summary>
		/// Only the fields given in config change. The UTC start time is turned into local seconds
		/// with the current offset. For example, 82800 UTC at +2h gives 90000, which wraps to 3600;
		/// 0 UTC at −5h gives −18000, which becomes 68400. The timer is re-armed afterwards so the
		/// new schedule applies at once.
		/// </summary>
		public Task<Result> Edit(Zalsabex.Broker.Api.AutomaticBackupDestinationEditConfig config) {
			WriteBarrier(false);
			if (config.SecondsAfterMidnightUtc != null) {
				var utcoffset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
				int localSeconds = config.SecondsAfterMidnightUtc.Value + ((utcoffset.Hours * 60 * 60) + (utcoffset.Minutes * 60) + utcoffset.Seconds);
				if (localSeconds < 0) {
					localSeconds += 24 * 60 * 60;
				}
				localSeconds %= (24 * 60 * 60);
				Log.WriteDebug("[broker/backups] UTC Offset: {0}, local seconds: {1}, utc seconds: {2}", utcoffset, localSeconds, config.SecondsAfterMidnightUtc);
				_secondsaftermidnight = localSeconds;
			}
			if (config.SecondsBetweenBackups != null) _secondsbetweenbackups = config.SecondsBetweenBackups.Value;
			if (config.NumberOfBackupsKept != null) _numberofbackupskept = config.NumberOfBackupsKept.Value;
			if (config.HasLocation) {
				var newlocation = (FileBrowser.Entry)config.Location;
				// A different destination makes any earlier stall message stale.
				if (_location?.ToJSON().ToString() != newlocation?.ToJSON().ToString()) _status.ResetSkippedPrunes();
				_location = newlocation;
			}
			OnChanged();
			_state.Backups.SetupTimer();
			return Task.FromResult(new Result(Base.Status.Success));
		}

		public override string ToString() {
			return $"AutomaticBackupDestination[SecondsAfterMidnight={_secondsaftermidnight}, SecondsBetweenBackups={_secondsbetweenbackups}, NumberOfBackupsKept={_numberofbackupskept}, Location={_location}";
		}

		protected override AutomaticBackupDestination Copy() {
			return (AutomaticBackupDestination)MemberwiseClone();
		}
	}
}
