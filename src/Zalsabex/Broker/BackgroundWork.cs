/*
 * Keeps the status objects for each kind of background job and a live list of background
 * operations, and decides whether the server is inside the user's maintenance window. Two timers
 * and settings changes post work onto the misc thread: one flushes ended operations after a short
 * debounce, and the other runs `_OrchestrateTick` every five minutes. `_OrchestrateTick` finds
 * window edges, fires the window and work events, and records a successful maintenance run. The
 * last-run time and the staleness-notification snooze state are saved to registry entries as
 * round-trip strings and loaded back in the constructor. Writers call `WriteBarrier` before
 * mutating and `OnChanged` afterwards, while public getters read fields through `Read` lambdas.
 */
using System;
using System.Collections.Generic;
using Zalsabex.Analytics;
using Zalsabex.BitsManagement;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Storage;
using Eldelin;
using Event = Zalsabex.Analytics.Event; // because of ambiguity with Zalsabex.Concurrency.Event
using Timer = System.Threading.Timer;

namespace Zalsabex.Broker
{
	/// <summary>
	/// `Copy` uses `MemberwiseClone`, a shallow copy, so a copy shares the same status objects,
	/// timers, operation list and pending-removal dictionary as the instance it came from.
	/// </summary>
	public class BackgroundWork : SharedObject<BackgroundWork, MiscThread>, Broker.Api.BackgroundWork, IScheduledWorkSource
	{
		/// <summary>
		/// Supplies the settings that define the window, the API root that gives the remote's local
		/// time, and the music library that is told about window closes and memory reports.
		/// </summary>
		private readonly State _state;

		private readonly ImportStatus _import;
		private readonly MetadataImprovementStatus _metadataimprovement;
		private readonly AdditionalImageRetrievalStatus _additionalimageretrieval;
		private readonly AudioAnalysisStatus _audioanalysis;
		private readonly ReTagExtractStatus _retagextract;
		private readonly ReIdentifyStatus _reidentify;
		private readonly MetadataUpdateStatus _metadataupdate;

		// Shared activity marker, fed by the background statuses that produce in-window activity
		private readonly BackgroundActivityMarker _activity = new();

		/// <summary>
		/// Each sync status gets a memory-logging hook in the constructor, and `IsQuiescentFor`
		/// reads its `IsWorking` flag.
		/// </summary>
		private readonly ServiceLibrarySyncStatus _tidallibrarysync = new();
		private readonly ServiceLibrarySyncStatus _qobuzlibrarysync = new();
		private readonly ServiceLibrarySyncStatus _kkboxlibrarysync = new();
		/// <summary>
		/// Holds the operations clients see. An ended operation stays in it while it waits in
		/// `_pending_removes`.
		/// </summary>
		private readonly SharedList<Broker.Api.BackgroundOperation, MiscThread> _bgoperations = new();
		/// <summary>
		/// Maps `KeyName` to an ended operation that is waiting for removal. It is read and written
		/// only inside posts to the misc thread.
		/// </summary>
		private readonly Dictionary<string, Broker.Api.BackgroundOperation> _pending_removes = new();

		/// <summary>
		/// The constructor overwrites this from a feature bit. When it ends up false,
		/// `_debounce_timer` is never created and ended operations are removed at once.
		/// </summary>
		private readonly bool _debounce = true;
		private readonly Timer _debounce_timer;

		// schedulable work handling
		private readonly Timer _orchestration_timer;
		/// <summary>
		/// Window state as of the previous scheduled-mode tick, used only to detect entry and exit
		/// edges.
		/// </summary>
		private bool _wasInWindow;
		/// <summary>
		/// Defaults to true. When false, both `_OrchestrateTick` and the settings-change handler
		/// return without doing anything.
		/// </summary>
		private Bit _bit_background_work_scheduling_enabled = Bits.Get( "zalsabex.broker.core.background_work_scheduling_enabled.prod" );
		private readonly Eldelin.EldelinRegistry _reg_last_successful_maintenance_run = new EldelinRegistry("Core", "last_successful_maintenance_run");

	public bool BackgroundWorkSchedulingEnabled =>
				_bit_background_work_scheduling_enabled.GetBool(true);
		private bool _isWithinMaintenanceWindow;  // Thread-safe cached version of IsWithinUserBackgroundUpdateTimeWindow
		private DateTime? _windowEntryTime;  // Set when entering window, cleared when leaving
		
		// Tracks the last successful maintenance run (after being in window for required duration)
		private DateTime? _lastSuccessfulMaintenanceRunUtc;
		
		// Snooze state for "Remind me later" button in staleness notifications
		private DateTime? _snoozeUntilUtc;  // When the current snooze period ends (UTC)
		private int _snoozeCount = 0;  // How many times user has snoozed (0-7)
		private DateTime? _lastRunWhenSnoozedUtc;  // The lastSuccessfulMaintenanceRunUtc when user last snoozed
		
		// Registry keys for snooze state persistence
		private readonly EldelinRegistry _reg_snooze_until = new EldelinRegistry("Core", "background_work_snooze_until");
		private readonly EldelinRegistry _reg_snooze_count = new EldelinRegistry("Core", "background_work_snooze_count");
		private readonly EldelinRegistry _reg_last_run_when_snoozed = new EldelinRegistry("Core", "background_work_last_run_when_snoozed");
		
		public event Action ScheduledWorkTime; // Fired on each orchestration tick while within the maintenance window

		public event Action WindowOpened; // Fired when entering maintenance window
		public event Action WindowClosed; // Fired when exiting maintenance window

		// Loads the last successful maintenance run timestamp from registry
		private void _LoadLastSuccessfulMaintenanceRunFromRegistry()
		{
			// A missing or empty entry means no run has been recorded. A value that fails to parse
			// is logged and also becomes null, so it is treated the same as never having run.
			if ( !_reg_last_successful_maintenance_run.Exists || _reg_last_successful_maintenance_run.String == "" )
			{
				_lastSuccessfulMaintenanceRunUtc = null;
				return;
			}

			try
			{
				// `RoundtripKind` keeps the `DateTimeKind` carried by the "o" format, so a UTC
				// value saved by `_SaveLastSuccessfulMaintenanceRunToRegistry` reads back as UTC.
				_lastSuccessfulMaintenanceRunUtc = DateTime.Parse( _reg_last_successful_maintenance_run.String, null, System.Globalization.DateTimeStyles.RoundtripKind );
			}
			catch ( Exception ex )
			{
				Base.Log.WriteWarning( "[bgwork] failed to parse last_successful_maintenance_run: " + ex );
				_lastSuccessfulMaintenanceRunUtc = null;
			}
		}

		// Loads snooze state from registry
		private void _LoadSnoozeStateFromRegistry()
		{
			// Parse failures here are swallowed without logging. Absent or empty entries leave the
			// fields at null, and an absent count gives 0.
			if ( _reg_snooze_until.Exists && _reg_snooze_until.String != "" )
			{
				try
				{
					_snoozeUntilUtc = DateTime.Parse( _reg_snooze_until.String, null, System.Globalization.DateTimeStyles.RoundtripKind );
				}
				catch
				{
					_snoozeUntilUtc = null;
				}
			}

			_snoozeCount = _reg_snooze_count.Exists ? _reg_snooze_count.Int : 0;

			if ( _reg_last_run_when_snoozed.Exists && _reg_last_run_when_snoozed.String != "" )
			{
				try
				{
					_lastRunWhenSnoozedUtc = DateTime.Parse( _reg_last_run_when_snoozed.String, null, System.Globalization.DateTimeStyles.RoundtripKind );
				}
				catch
				{
					_lastRunWhenSnoozedUtc = null;
				}
			}
		}

		// Saves the last successful maintenance run timestamp to registry
		private void _SaveLastSuccessfulMaintenanceRunToRegistry( DateTime? value )
		{
			// Null is stored as an empty string, which the loader treats as "no run recorded".
			_reg_last_successful_maintenance_run.String = value?.ToString( "o" ) ?? "";
		}

		/// <summary>
		/// Sets the field and the registry value, then notifies clients. Snooze is cleared only
		/// when the new run is strictly later than the run stored at snooze time. For example,
		/// snoozing with a last run of Monday 02:00 and then recording Tuesday 02:30 clears it. If
		/// no run existed when the user snoozed, a new run does not clear the snooze.
		/// </summary>
		private void _SetLastSuccessfulMaintenanceRunUtc( DateTime? value )
		{
			WriteBarrier();
			_lastSuccessfulMaintenanceRunUtc = value;
			_SaveLastSuccessfulMaintenanceRunToRegistry( value );

			// Reset snooze state when a new successful run is recorded
			// This allows the staleness monitor to immediately re-evaluate whether to show the notification
			if ( value != null && _lastRunWhenSnoozedUtc != null && value.Value > _lastRunWhenSnoozedUtc.Value )
			{
				_ResetSnooze();
			}

			// Notify clients that LastSuccessfulMaintenanceRun has changed
			OnChanged();
		}

		// Resets snooze state (called when a new successful run is recorded)
		private void _ResetSnooze()
		{
			_snoozeUntilUtc = null;
			_snoozeCount = 0;
			_lastRunWhenSnoozedUtc = null;

			// Clear registry
			_reg_snooze_until.String = "";
			_reg_snooze_count.Int = 0;
			_reg_last_run_when_snoozed.String = "";

			Base.Log.WriteInfo( "[bgwork] snooze reset due to new successful maintenance run" );
		}

		/// <summary>
		/// Posts the change to the owning thread and returns before it is applied. The nth snooze
		/// lasts n days, capped at 7: the first snooze lasts 1 day, the third 3 days, and the
		/// eighth or any later one 7 days. The command-line switch turns days into minutes.
		/// </summary>
		public void SnoozeAlert()
		{
			Post( () =>
			{
				WriteBarrier();

				// Increment snooze counter and cap at 7
				_snoozeCount = Math.Min( _snoozeCount + 1, 7 );
				_reg_snooze_count.Int = _snoozeCount;

				// Calculate snooze duration: 1 day per snooze (1, 2, 3, ... 7 days)
				_snoozeUntilUtc = RealTime.UtcNow.AddDays( _snoozeCount );

				// For testing: if bgworkaggressivenag is set, use minutes instead of days
				if ( CommandLine.Get( "bgworkaggressivenag" ) != null )
				{
					_snoozeUntilUtc = RealTime.UtcNow.AddMinutes( _snoozeCount );
				}

				_reg_snooze_until.String = _snoozeUntilUtc?.ToString( "o" ) ?? "";

				// Store the current staleness timestamp so we can detect when a new run completes
				_lastRunWhenSnoozedUtc = _lastSuccessfulMaintenanceRunUtc;
				_reg_last_run_when_snoozed.String = _lastRunWhenSnoozedUtc?.ToString( "o" ) ?? "";

			// Report the analytics event
			try
			{
				// Truncated to whole days, so 2.9 days gives 2. It is null when no run exists and
				// is then reported as 0.
				long? stale_age_days = _lastSuccessfulMaintenanceRunUtc is {} lmr ? (long) (RealTime.UtcNow - lmr).TotalDays : null;
				
				// Snooze end in the remote's local time
				DateTime? snoozeUntilLocal = null;
				// Shifts the UTC end by the remote clock's offset from server UTC, the same way
				// `SnoozeUntil` does, or falls back to the server's local time.
				if ( _snoozeUntilUtc != null )
				{
					var remoteTime = ( (Broker.Api.Broker) _state.ApiRoot ).RemoteLocalDateTime;
					snoozeUntilLocal = remoteTime != null
						? _snoozeUntilUtc.Value + ( remoteTime.Value - DateTime.UtcNow )
						: _snoozeUntilUtc.Value.ToLocalTime();
				}

				// A failure to report is caught, so the log line and `OnChanged` still run after a
				// reporting error.
				EventManager.Instance.Report(
				new Event
				{
					Type = "core.background_work.staleness_notification.snoozed",
					Properties =
					{
						{ "stale_age_days", stale_age_days ?? 0L },
						{ "snooze_count", (long) _snoozeCount },
						{ "snooze_until", snoozeUntilLocal?.ToString( "o" ) ?? "" },
						{ "last_successful_run", _lastSuccessfulMaintenanceRunUtc?.ToString( "o" ) ?? "" },
					},
				}
			);
			}
			catch ( Exception ex )
			{
				Base.Log.WriteWarning( $"[bgwork] failed to report snooze analytics: {ex}" );
			}

				Base.Log.WriteInfo( $"[bgwork] alert snoozed for {_snoozeCount} (count={_snoozeCount})" );

				OnChanged();
			} );
		}

		/// <summary>
		/// True only while the current UTC time is strictly before the stored end. A null end means
		/// not snoozed.
		/// </summary>
		public bool IsAlertSnoozed
		{
			get
			{
				DateTime? snoozeUntil = Read( self => self._snoozeUntilUtc );
				return snoozeUntil != null && RealTime.UtcNow < snoozeUntil.Value;
			}
		}

		public DateTime? SnoozeUntil
		{
			get
			{
				DateTime? snoozeUntil = Read( self => self._snoozeUntilUtc );
				if ( snoozeUntil == null )
					return null;

				// Convert UTC to remote's local time
				var remoteTime = ( (Broker.Api.Broker) _state.ApiRoot ).RemoteLocalDateTime;
				// Offset is the remote's local time minus server UTC now. For example, the remote
				// reports 14:00 while server UTC is 12:00, giving +2h, so a 09:00 UTC end is
				// returned as 11:00.
				if ( remoteTime != null )
				{
					// We have remote's local time; compute offset and apply to UTC
					var clockDiff = remoteTime.Value - DateTime.UtcNow;
					return snoozeUntil.Value + clockDiff;
				}

				// Fall back to server's local time
				return snoozeUntil.Value.ToLocalTime();
			}
		}

		public int SnoozeCount => Read( self => self._snoozeCount );

		public DateTime? LastSuccessfulMaintenanceRun
		{
			get
			{
				// Same conversion as `SnoozeUntil`, so clients see the last run in their own local
				// time.
				DateTime? utc = Read( self => self._lastSuccessfulMaintenanceRunUtc );
				if ( utc == null ) return null;

				// Convert UTC to remote's local time (same as we do for window open times)
				// This ensures the displayed time matches what the remote client expects
				var remoteTime = ( (Broker.Api.Broker) _state.ApiRoot ).RemoteLocalDateTime;
				if ( remoteTime != null )
				{
					// We have remote's local time; compute offset and apply to UTC
					var clockDiff = remoteTime.Value - DateTime.UtcNow;
					return utc.Value + clockDiff;
				}

				// Fall back to server's local time if remote time not available
				return utc.Value.ToLocalTime();
			}
		}

		// UTC-only access
		public DateTime? LastSuccessfulMaintenanceRunUtc => Read( self => self._lastSuccessfulMaintenanceRunUtc );

		protected override BackgroundWork Copy()
		{
			return (BackgroundWork) MemberwiseClone();
		}

		/// <summary>
		/// Returns at once; the removal happens later on the misc thread. With debounce on, the
		/// operation is parked and the one-shot timer is re-armed. Every end pushes the flush back,
		/// so removals happen about one second after the last end. An older parked operation with
		/// the same key is dropped first so `Add` does not throw on a duplicate key.
		/// </summary>
		internal void EndBackgroundOperation( BackgroundOperation op )
		{
			// doing removal on the misc thread
			SharedState<MiscThread>.Post(
				() =>
				{
					Eldelin.Debug.WriteInfo( "[bgwork] end bg operation {0}", op.KeyName );
					if ( _debounce )
					{
						if ( _pending_removes.TryGetValue( op.KeyName, out var existing ) )
						{
							_bgoperations.Remove( existing );
							_pending_removes.Remove( op.KeyName );
						}

						_pending_removes.Add( op.KeyName, op );
						// Due in 1000 ms; a period of -1 means it fires once.
						_debounce_timer.Change( 1000, -1 );
					}
					else
					{
						_bgoperations.Remove( op );
					}
				}
			);
		}

		/// <summary>
		/// The operation is built and returned synchronously, but it is added to the list only when
		/// the post runs. A parked operation with the same key is removed first, so the list never
		/// shows both the ended and the new one.
		/// </summary>
		internal BackgroundOperation BeginBackgroundOperation( string key, int? total_items = 0, int? completed_items = 0 )
		{
			BackgroundOperation op = new BackgroundOperation( key, total_items, completed_items );

			// doing the post on the misc thread
			SharedState<MiscThread>.Post(
				() =>
				{
					Eldelin.Debug.WriteInfo( "[bgwork] begin bg operation {0} @ {1}/{2}", op.KeyName, completed_items, total_items );
					if ( _debounce && _pending_removes.TryGetValue( key, out var existing ) )
					{
						// if we are debouncing and we are reusing an operation, delete the existing op
						_bgoperations.Remove( existing );
						_pending_removes.Remove( key );
					}

					_bgoperations.Add( op );
				}
			);

			return op;
		}

		/// <summary>
		/// Persisted state is loaded before the orchestration timer exists, so every tick sees the
		/// saved last run and snooze. The first tick comes five minutes after construction, unless
		/// a settings change triggers one sooner.
		/// </summary>
		public BackgroundWork( State state )
		{
			_state = state;

			// These statuses share the single `_activity` marker that `IsQuiescentFor` inspects.
			// `AdditionalImageRetrievalStatus` is created without it.
			_import = new ImportStatus { ActivityMarker = _activity };
			_metadataimprovement = new MetadataImprovementStatus { ActivityMarker = _activity };
			_audioanalysis = new AudioAnalysisStatus { ActivityMarker = _activity };
			_retagextract = new ReTagExtractStatus { ActivityMarker = _activity };
			_reidentify = new ReIdentifyStatus { ActivityMarker = _activity };
			_metadataupdate = new MetadataUpdateStatus { ActivityMarker = _activity };
			_additionalimageretrieval = new AdditionalImageRetrievalStatus();

			_LoadLastSuccessfulMaintenanceRunFromRegistry();
			_LoadSnoozeStateFromRegistry();

			_tidallibrarysync.Initialized();
			_qobuzlibrarysync.Initialized();
			_kkboxlibrarysync.Initialized();

			_SetupMemoryLogging( _tidallibrarysync, "tidal" );
			_SetupMemoryLogging( _qobuzlibrarysync, "qobuz" );
			_SetupMemoryLogging( _kkboxlibrarysync, "kkbox" );
			_SetupMemoryLogging( _metadataupdate );

			// Defaults to true when the bit is not set.
			_debounce = Bits.Get( "zalsabex.broker.core.debounce_backgroundwork_removal" ).GetBool( true );
			if ( _debounce )
			{
				// Created disarmed, with due time -1, and armed only by `EndBackgroundOperation`.
				// The callback runs on a timer thread, so it posts the flush to the misc thread
				// where the dictionary is used.
				_debounce_timer = new Timer(
					_ =>
					{
						SharedState<MiscThread>.Post(
							() =>
							{
								Eldelin.Debug.WriteInfo( "[bgwork] cleaning up pending bg operation removals" );
								foreach ( var pending in _pending_removes )
								{
									_pending_removes.Remove( pending.Key );
									_bgoperations.Remove( pending.Value );
								}
							}
						);
					},
					null,
					-1,
					-1
				);
			}

			// Fires every five minutes. The callback posts the tick so all window state is mutated
			// on the misc thread.
			_orchestration_timer = new Timer(
				_ => SharedState<MiscThread>.Post( () => _OrchestrateTick() ),
				null,
				TimeSpan.FromMinutes( 5 ),
				TimeSpan.FromMinutes( 5 )
			);

			// Re-evaluates the window right away when settings change, so edited window hours
			// apply without waiting for the next tick.
			_state.Settings.Changed += _OnSettingsChanged;

			// Registered in the constructor, so the library is notified on every window close
			// along with any other `WindowClosed` subscribers.
			WindowClosed += () => _state.Music?.Library?.OnMaintenanceWindowClosed();
		}

		// Logs a memory report whenever a service library sync starts or ends
		private void _SetupMemoryLogging( ServiceLibrarySyncStatus status, string service )
		{
			// `prev` is captured per registration, so each status tracks its own last state. Only
			// transitions log: a change from false to true for the first status logs
			// "tidal.sync_start", and repeated `Changed` events with the same `IsWorking` value do
			// nothing.
			bool prev = false;
			status.Changed += _ =>
			{
				if ( status.IsWorking == prev )
					return;

				prev = status.IsWorking;
				string label = prev ? service + ".sync_start" : service + ".sync_end";
				_state.Music?.Library?.LogMemoryReport( label );
			};
		}

		// Logs a memory report whenever a metadata update starts or ends
		private void _SetupMemoryLogging( MetadataUpdateStatus status )
		{
			// Same transition-only logging as the service overload, with fixed metadata labels.
			bool prev = false;
			status.Changed += _ =>
			{
				if ( status.IsWorking == prev )
					return;

				prev = status.IsWorking;
				string label = prev ? "metadata.update_start" : "metadata.update_end";
				_state.Music?.Library?.LogMemoryReport( label );
			};
		}

		private void _OnSettingsChanged( Broker.Api.Settings settings )
		{
			SharedState<MiscThread>.Post(
				() =>
				{
					if ( !BackgroundWorkSchedulingEnabled )
						return;

					Base.Log.WriteTrace( "[bgwork] settings changed, re-checking window state" );
					_OrchestrateTick();
				}
			);
		}

		/// <summary>
		/// Runs only on the misc thread. With scheduling disabled in settings, the server counts as
		/// always in the window: no open or close edges fire, and `ScheduledWorkTime` is not
		/// raised. That branch returns before `_wasInWindow` is updated, so the next scheduled-mode
		/// tick compares against the value from before.
		/// </summary>
		private void _OrchestrateTick()
		{
			if ( !BackgroundWorkSchedulingEnabled )
				return;

			// With scheduling disabled, work runs continuously and we are always in the window
			if ( _state.Settings.BackgroundWorkSchedulingDisabled )
			{
				if ( !_isWithinMaintenanceWindow )
				{
					WriteBarrier();
					_isWithinMaintenanceWindow = true;
					OnChanged();
				}

				// Records at most one run per 12 hours. A last run 11 hours ago records nothing,
				// while one 12 hours ago records now, checked at five-minute tick granularity.
				if ( _lastSuccessfulMaintenanceRunUtc == null || RealTime.UtcNow - _lastSuccessfulMaintenanceRunUtc.Value >= TimeSpan.FromHours( 12 ) )
				{
					Base.Log.WriteInfo( "[bgwork] recording successful maintenance run (scheduling disabled, work runs continuously)" );
					_SetLastSuccessfulMaintenanceRunUtc( RealTime.UtcNow );
				}

				return;
			}

			bool inWindow = IsWithinUserBackgroundUpdateTimeWindow;
			// Only the cached flag behind `IsWithinMaintenanceWindow` is updated here; `OnChanged`
			// comes from the edge branches below.
			if ( _isWithinMaintenanceWindow != inWindow )
			{
				WriteBarrier();
				_isWithinMaintenanceWindow = inWindow;
			}

			// If the server starts inside the window, `_wasInWindow` is false, so the first tick
			// counts as entry and the in-window time is measured from that tick.
			if ( inWindow && !_wasInWindow )
			{
				Base.Log.WriteInfo( "[bgwork] entering scheduled work window" );
				_windowEntryTime = RealTime.UtcNow;
				OnWindowOpened();
				OnChanged();
			}
			else if ( !inWindow && _wasInWindow )
			{
				Base.Log.WriteInfo( "[bgwork] leaving scheduled work window" );
				// Runs before `_windowEntryTime` is cleared, because the closed-window analytics
				// use it to compute how long the window was open.
				OnWindowClosed();
				_windowEntryTime = null;
				OnChanged();
			}

			if ( inWindow )
			{
				// Raised on every in-window tick, including the entry tick.
				OnScheduledWorkTime();

				// Record a successful run once the server has been in the window long enough
				if ( _windowEntryTime != null )
				{
					TimeSpan timeInWindow = RealTime.UtcNow - _windowEntryTime.Value;
					// Read on each tick, with a default of 30 minutes. For example, with an entry
					// at 01:00, the first tick at or after 01:30 records a run, but only if the
					// last run is at least 12 hours old. That limits a long window to one recorded
					// run.
					int requiredMinutes = Bits.Get( "zalsabex.broker.core.bgwork_success_duration_minutes" ).GetInt( 30, 0, int.MaxValue );
					bool longEnough = timeInWindow >= TimeSpan.FromMinutes( requiredMinutes );
					bool due = _lastSuccessfulMaintenanceRunUtc == null || RealTime.UtcNow - _lastSuccessfulMaintenanceRunUtc.Value >= TimeSpan.FromHours( 12 );
					if ( longEnough && due )
					{
						Base.Log.WriteInfo( $"[bgwork] recording successful maintenance run: server has been in window for {timeInWindow}" );
						_SetLastSuccessfulMaintenanceRunUtc( RealTime.UtcNow );
					}
				}
			}

			// Saved for edge detection on the next tick.
			_wasInWindow = inWindow;
		}

		protected void OnScheduledWorkTime()
		{
			// Copying the delegate to a local means a handler removed between the null check and
			// the call cannot cause a null invocation.
			var handler = ScheduledWorkTime;
			if ( handler != null )
			{
				Base.Log.WriteTrace( "[bgwork] notifying modules: scheduled work time" );
				handler();
			}
		}

		protected void OnWindowOpened()
		{
			var handler = WindowOpened;
			if ( handler != null )
			{
				Base.Log.WriteInfo( "[bgwork] notifying modules: window opened" );
				handler();
			}

			DateTime now = RealTime.UtcNow;
			// Hours are truncated. The state counts as stale when no run exists or the last run is
			// 7 or more days old. The window hours are truncated too, so a 22:30 start reports 22.
			long? stale_age_hours = _lastSuccessfulMaintenanceRunUtc is {} lmr ? (long) (now - lmr).TotalHours : null;
			bool is_stale = _lastSuccessfulMaintenanceRunUtc == null || now - _lastSuccessfulMaintenanceRunUtc.Value >= TimeSpan.FromDays( 7 );

			EventManager.Instance.Report(
				new Event
				{
					Type = "core.background_work.maintenance_window.opened",
					Properties =
					{
						{ "window_start_hour", (int) _state.Settings.BackgroundWorkScheduledStart.TotalHours },
						{ "window_end_hour", (int) _state.Settings.BackgroundWorkScheduledEnd.TotalHours },
						{ "is_stale_state", is_stale },
						{ "last_successful_run_timestamp", _lastSuccessfulMaintenanceRunUtc?.ToString( "o" ) },
						{ "stale_age_hours", stale_age_hours is {} hours ? (PropertyValue) hours : null },
					},
				}
			);
		}

		protected void OnWindowClosed()
		{
			// Analytics are reported before the handlers run.
			_ReportWindowClosedAnalytics();

			var handler = WindowClosed;
			if ( handler != null )
			{
				Base.Log.WriteInfo( "[bgwork] notifying modules: window closed" );
				handler();
			}
		}

		private void _ReportWindowClosedAnalytics()
		{
			// Reports 0 when no entry time was recorded.
			long open_duration_seconds = _windowEntryTime != null ? (long) (RealTime.UtcNow - _windowEntryTime.Value).TotalSeconds : 0L;

			EventManager.Instance.Report(
				new Event
				{
					Type = "core.background_work.maintenance_window.closed",
					Properties =
					{
						{ "window_start_hour", (int) _state.Settings.BackgroundWorkScheduledStart.TotalHours },
						{ "window_end_hour", (int) _state.Settings.BackgroundWorkScheduledEnd.TotalHours },
						{ "actual_open_duration_seconds", open_duration_seconds },
					},
				}
			);
		}

		private void OnChanged()
		{
			// Raises `Changed` with this instance for every subscriber registered through the
			// `Changed` event.
			FireEvent<Action<Broker.Api.BackgroundWork>>( ChangedEvent, h => h( this ) );
		}

		/// <summary>
		/// Computed live on each call, unlike the cached `IsWithinMaintenanceWindow`. When start
		/// &lt; end, both ends are inclusive: 01:00–05:00 includes 05:00. Otherwise the window
		/// wraps midnight: 22:00–06:00 includes 23:30 and 03:00 but not 12:00. If start equals end,
		/// the wrap branch is true at every time of day.
		/// </summary>
		public bool IsWithinUserBackgroundUpdateTimeWindow
		{
			get
			{
				if ( _state.Settings.BackgroundWorkSchedulingDisabled )
					return true;

				// Prefer the remote's local time of day, fall back to the server's
				TimeSpan now = ( (Broker.Api.Broker) _state.ApiRoot )?.RemoteLocalDateTime?.TimeOfDay ?? DateTime.Now.TimeOfDay;
				TimeSpan start = _state.Settings.BackgroundWorkScheduledStart;
				TimeSpan end = _state.Settings.BackgroundWorkScheduledEnd;

				if ( start < end )
					return start <= now && now <= end;

				// window wraps around midnight
				return now >= start || now <= end;
			}
		}

		public bool ShouldScheduleBackgroundWork( TimeSpan time_past_due )
		{
			// An overdue amount of zero or less never schedules, even inside the window.
			return time_past_due > TimeSpan.Zero && IsWithinUserBackgroundUpdateTimeWindow;
		}

		public bool IsQuiescentFor( TimeSpan idle, out string blocker )
		{
			// A null blocker means quiescent. It combines the three sync flags with how long the
			// shared marker has been idle and its last source. These values are read directly
			// rather than through `Read`.
			blocker = BackgroundQuiescence.Blocker( _tidallibrarysync.IsWorking, _qobuzlibrarysync.IsWorking, _kkboxlibrarysync.IsWorking, _activity.IdleFor, idle, _activity.LastSource );
			return blocker == null;
		}

		/// <summary>
		/// For the statuses built with the shared marker, these return `_activity` itself.
		/// </summary>
		internal BackgroundActivityMarker AudioAnalysisActivity => _audioanalysis?.ActivityMarker;
		internal BackgroundActivityMarker ReTagExtractActivity => _retagextract?.ActivityMarker;
		internal BackgroundActivityMarker MetadataImprovementActivity => _metadataimprovement?.ActivityMarker;

		public ImportStatus Import => _import;
		public MetadataImprovementStatus MetadataImprovement => _metadataimprovement;
		public ReTagExtractStatus ReTagExtract => _retagextract;
		public ReIdentifyStatus ReIdentify => _reidentify;
		public AudioAnalysisStatus AudioAnalysis => _audioanalysis;
		public MetadataUpdateStatus MetadataUpdate => _metadataupdate;
		public ServiceLibrarySyncStatus TidalLibrarySync => _tidallibrarysync;
		public ServiceLibrarySyncStatus QobuzLibrarySync => _qobuzlibrarysync;
		public ServiceLibrarySyncStatus KKBoxLibrarySync => _kkboxlibrarysync;
		public AdditionalImageRetrievalStatus AdditionalImageRetrieval => _additionalimageretrieval;

		Broker.Api.ImportStatus Broker.Api.BackgroundWork.Import => Import;
		Broker.Api.MetadataImprovementStatus Broker.Api.BackgroundWork.MetadataImprovement => MetadataImprovement;
		Broker.Api.AdditionalImageRetrievalStatus Broker.Api.BackgroundWork.AdditionalImageRetrieval => AdditionalImageRetrieval;
		Broker.Api.ReTagExtractStatus Broker.Api.BackgroundWork.ReTagExtract => ReTagExtract;
		Broker.Api.ReIdentifyStatus Broker.Api.BackgroundWork.ReIdentify => ReIdentify;
		Broker.Api.AudioAnalysisStatus Broker.Api.BackgroundWork.AudioAnalysis => AudioAnalysis;
		Broker.Api.MetadataUpdateStatus Broker.Api.BackgroundWork.MetadataUpdate => MetadataUpdate;
		Broker.Api.ServiceLibrarySyncStatus Broker.Api.BackgroundWork.TidalLibrarySync => TidalLibrarySync;
		Broker.Api.ServiceLibrarySyncStatus Broker.Api.BackgroundWork.QobuzLibrarySync => QobuzLibrarySync;
		Broker.Api.ServiceLibrarySyncStatus Broker.Api.BackgroundWork.KKBoxLibrarySync => KKBoxLibrarySync;
		DataList<Broker.Api.BackgroundOperation> Broker.Api.BackgroundWork.BackgroundOperations => _bgoperations;
		/// <summary>
		/// Returns the flag cached by ticks, so it can lag a settings or clock change until the
		/// next tick runs.
		/// </summary>
		bool Broker.Api.BackgroundWork.IsWithinMaintenanceWindow => Read( self => self._isWithinMaintenanceWindow );
		DateTime? Broker.Api.BackgroundWork.LastSuccessfulMaintenanceRun => LastSuccessfulMaintenanceRun;
		DateTime? Broker.Api.BackgroundWork.LastSuccessfulMaintenanceRunUtc => LastSuccessfulMaintenanceRunUtc;
		bool Broker.Api.BackgroundWork.IsAlertSnoozed => IsAlertSnoozed;
		DateTime? Broker.Api.BackgroundWork.SnoozeUntil => SnoozeUntil;
		void Broker.Api.BackgroundWork.SnoozeAlert() => SnoozeAlert();

		public event Action<Broker.Api.BackgroundWork> Changed
		{
			// Handlers are stored through the base class under the `ChangedEvent` key, and
			// `OnChanged` fires that same key.
			add => AddHandler( ChangedEvent, value );
			remove => RemoveHandler( ChangedEvent, value );
		}

		/// <summary>
		/// Static, and used only as the key passed to `AddHandler`, `RemoveHandler` and
		/// `FireEvent`.
		/// </summary>
		private static Event<Action<Broker.Api.BackgroundWork>> ChangedEvent = new();
	}
}
