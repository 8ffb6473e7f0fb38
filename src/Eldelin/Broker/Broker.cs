/*
 * Loads broker settings from named stored properties when constructed, and falls back to config
 * defaults or bit defaults when a stored value is missing or will not parse. Where the fallback is
 * written back, the store is repaired. The class then serves these values through getters, most of
 * which go through Read. Changes arrive through Post-wrapped setters that call WriteBarrier,
 * update the field and its stored property together, and then fire the shared Changed event.
 * Feature flags that the config marks unsupported are forced off and never read from storage. A
 * stored-value migration moves audio analysis to the Scheduled speed once.
 */
namespace Eldelin.Broker
{
	using System;
	using System.Linq;
	using System.Threading;


	using Eldelin.Concurrency;

	/// <summary>
	/// Holds one in-memory copy of each setting next to the EldelinSettings property that persists
	/// it. Setters keep the two in step, so a later construction reads back what a setter wrote.
	/// </summary>
	public class Settings : SharedObject<Settings, MiscThread>, Api.Settings
	{
		/// <summary>
		/// Gives access to Config for defaults and support flags, to Storage for the import
		/// backend, to ApiRoot for the remote clock and to BackgroundWork for the schedule window.
		/// </summary>
		readonly State _state;

		bool _enable_server;
		bool _enable_valbedor_streaming;

		string _machine_name;
		string _default_machine_name;

		Eldelin.Broker.Api.AnalysisSpeed _audioanalysis_speed;
		Eldelin.Broker.Api.AnalysisSpeed _ondemand_audioanalysis_speed;
		int _audioanalysis_parallel;

		Eldelin.Broker.Api.UpdateMode _update_mode;

		/// <summary>
		/// Stays null when the stored id is present but does not parse as a Guid, so a cleared
		/// location survives a restart.
		/// </summary>
		Guid? _import_location_id;

		bool _import_ask_mode;

		/// <summary>
		/// Both schedule bounds are offsets from local midnight, and they are stored as "h:mm"
		/// text.
		/// </summary>
		TimeSpan _background_work_scheduled_start;
		TimeSpan _background_work_scheduled_end;
		bool _background_work_scheduling_disabled;

		bool _enable_squeezebox;
		/// <summary>
		/// Has no stored property, so it starts false on every construction and changes only
		/// through SetNetworkHasSqueezeboxActivity.
		/// </summary>
		bool _network_has_squeezebox_activity;

		/// <summary>
		/// Each EldelinSettings wraps one named persisted value; Exists tells a never-written key
		/// apart from a written one.
		/// </summary>
		readonly EldelinSettings _prop_enable_server = new EldelinSettings("enable_server");
		readonly EldelinSettings _prop_enable_valbedor_streaming = new EldelinSettings("enable_valbedor_streaming");
		readonly EldelinSettings _prop_enable_squeezebox = new EldelinSettings("enable_squeezebox");

		EldelinSettings _prop_machine_name = new EldelinSettings("machine_name");
		EldelinSettings _prop_audioanalysis_speed = new EldelinSettings("audioanalysis_speed");
		EldelinSettings _prop_ondemand_audioanalysis_speed = new EldelinSettings("ondemand_audioanalysis_speed");
		EldelinSettings _prop_audioanalysis_parallel = new EldelinSettings("audioanalysis_parallel");
		EldelinSettings _prop_audioanalysis_migrated_to_scheduled = new EldelinSettings("audioanalysis_migrated_to_scheduled");

		EldelinSettings _prop_import_location_id = new EldelinSettings("import_location_id");
		EldelinSettings _prop_import_ask_mode = new EldelinSettings("import_ask_mode");

		EldelinSettings _prop_update_mode = new EldelinSettings("update_mode");

		EldelinSettings _prop_background_work_scheduled_start = new EldelinSettings("background_work_scheduled_start");
		EldelinSettings _prop_background_work_scheduled_end = new EldelinSettings("background_work_scheduled_end");
		EldelinSettings _prop_background_work_scheduling_disabled = new EldelinSettings("background_work_scheduling_disabled");

		/// <summary>
		/// These bits supply the schedule defaults as strings, and the literal passed to GetString
		/// is used when the bit gives nothing.
		/// </summary>
		private Bit _bit_background_work_scheduled_start_default = Bits.Get("zalsabex.broker.core.background_work_scheduling_start_default");
		private Bit _bit_background_work_scheduled_end_default = Bits.Get("zalsabex.broker.core.background_work_scheduling_end_default");
		private Bit _bit_metadata_scheduled_end_default = Bits.Get("zalsabex.broker.core.background_work_scheduling_end_default");
		private Bit _bit_background_work_scheduling_enabled = Bits.Get("zalsabex.broker.core.background_work_scheduling_enabled");

		/// <summary>
		/// Runs every load step in order and has no locking of its own. The machine name is
		/// published to DeviceMap and the import id is pushed to Storage before any caller can read
		/// them.
		/// </summary>
		internal Settings(State state)
		{
			_state = state;

			// A stored but unparseable start is replaced by the default and written back as
			// "h:mm". A missing start takes the default but is not persisted, so a later change to
			// the bit still applies.
			if (_prop_background_work_scheduled_start.Exists)
			{
				try
				{
					_background_work_scheduled_start = TimeSpan.Parse(_prop_background_work_scheduled_start.String);
				}
				catch
				{
					// With no bit value, "1:00" parses to one hour after midnight. The end bound
					// below falls back to "5:00" the same way.
					_background_work_scheduled_start = TimeSpan.Parse(_bit_background_work_scheduled_start_default.GetString("1:00"));
					_prop_background_work_scheduled_start.String = _background_work_scheduled_start.ToString("h\\:mm");
				}
			}
			else
			{
				_background_work_scheduled_start = TimeSpan.Parse(_bit_background_work_scheduled_start_default.GetString("1:00"));
			}
			if (_prop_background_work_scheduled_end.Exists)
			{
				try
				{
					_background_work_scheduled_end = TimeSpan.Parse(_prop_background_work_scheduled_end.String);
				}
				catch
				{
					_background_work_scheduled_end = TimeSpan.Parse(_bit_background_work_scheduled_end_default.GetString("5:00"));
					_prop_background_work_scheduled_end.String = _background_work_scheduled_end.ToString("h\\:mm"); ;
				}
			}
			else
			{
				_background_work_scheduled_end = TimeSpan.Parse(_bit_background_work_scheduled_end_default.GetString("5:00"));
			}
			Log.WriteInfo($"[bg scheduler] background work scheduling start: {_background_work_scheduled_start}");
			Log.WriteInfo($"[bg scheduler] background work scheduling end: {_background_work_scheduled_end}");
			// A missing key means scheduling stays enabled, which is why this reads false rather
			// than a config default.
			_background_work_scheduling_disabled = _prop_background_work_scheduling_disabled.Exists ? _prop_background_work_scheduling_disabled.Bool : false;

			_machine_name = _prop_machine_name.String;
			// An empty stored name uses the computed default in memory only, so the stored
			// property stays empty and the default follows any later change to the host name.
			if (_machine_name.IsNullOrEmpty())
				_machine_name = MachineNameDefault;
			// Publishes the effective name, whether stored or default, so other devices see the
			// same value that MachineName returns.
			DeviceMap.Instance.ChangeMyInfo("broker_name", _machine_name);

			// Import location id.
			if (_prop_import_location_id.Exists)
			{
				// The stored string "" that SetImportLocationId(null) writes fails TryParse, so
				// the id stays null. Only a missing key falls back to the config default.
				Guid g;
				if (Guid.TryParse(_prop_import_location_id.String, out g))
					_import_location_id = g; ;
			}
			else
			{
				_import_location_id = _state.Config.DefaultImportLocationId;
			}
			// Keeps Storage aligned with the loaded id; SetImportLocationId repeats this step on
			// every change.
			_state.Storage.ImportBackendId = _import_location_id;

			// Ask mode defaults to true, and that default is persisted on first load.
			if (!_prop_import_ask_mode.Exists)
				_prop_import_ask_mode.Bool = true;
			_import_ask_mode = _prop_import_ask_mode.Bool;

			// Server
			if (_state.Config.ServerSupported)
			{
				// The config default is written to storage the first time, so later changes to
				// ServerDefault do not affect existing installs. The streaming flags below follow
				// the same pattern.
				if (!_prop_enable_server.Exists)
					_prop_enable_server.Bool = _state.Config.ServerDefault;
				_enable_server = _prop_enable_server.Bool;
			}
			else
			{
				_enable_server = false;
			}

			// Valbedor Streaming
			if (_state.Config.ValbedorStreamingSupported)
			{
				if (!_prop_enable_valbedor_streaming.Exists)
					_prop_enable_valbedor_streaming.Bool = _state.Config.ValbedorStreamingDefault;
				_enable_valbedor_streaming = _prop_enable_valbedor_streaming.Bool;
			}
			else
			{
				_enable_valbedor_streaming = false;
			}

			// Squeezebox
			if (_state.Config.SqueezeboxSupported)
			{
				if (!_prop_enable_squeezebox.Exists)
					_prop_enable_squeezebox.Bool = _state.Config.SqueezeboxDefault;
				_enable_squeezebox = _prop_enable_squeezebox.Bool;
			}
			else
			{
				_enable_squeezebox = false;
			}

			// Analysis
			if (_state.Config.AnalysisSupported)
			{
				// When this bit is false, the migration below is skipped and the ordinary default
				// comes from the config.
				bool backgroundSchedulingEnabled = _bit_background_work_scheduling_enabled.GetBool(false);

				// One-time migration: existing users with scheduling enabled but old analysis settings
				if (backgroundSchedulingEnabled && !_prop_audioanalysis_migrated_to_scheduled.Exists)
				{
					// The marker is written before the speed is inspected, so the migration runs
					// at most once, even if parsing then fails.
					_prop_audioanalysis_migrated_to_scheduled.Bool = true;
					if (_prop_audioanalysis_speed.Exists)
					{
						try
						{
							// Off and Scheduled are kept as they are. Any other parsed speed, an
							// unparseable value or a missing value is rewritten to Scheduled.
							Api.AnalysisSpeed oldSpeed = (Api.AnalysisSpeed)Utils.Parse<Api.AnalysisSpeed>(_prop_audioanalysis_speed.String);

							if (oldSpeed == Api.AnalysisSpeed.Off)
							{
								Log.WriteInfo("[settings] audio analysis was Off, keeping it Off after migration");
							}
							else if (oldSpeed == Api.AnalysisSpeed.Scheduled)
							{
								Log.WriteInfo("[settings] audio analysis already Scheduled, no migration needed");
							}
							else
							{
								Log.WriteInfo($"[settings] migrating audio analysis from {oldSpeed} to Scheduled");
								_prop_audioanalysis_speed.String = Api.AnalysisSpeed.Scheduled.ToString();
							}
						}
						catch
						{
							Log.WriteInfo("[settings] audio analysis setting invalid, setting to Scheduled");
							_prop_audioanalysis_speed.String = Api.AnalysisSpeed.Scheduled.ToString();
						}
					}
					else
					{
						Log.WriteInfo("[settings] new user with scheduling enabled, setting audio analysis to Scheduled");
						_prop_audioanalysis_speed.String = Api.AnalysisSpeed.Scheduled.ToString();
					}
				}

				// With the scheduling bit on, a missing or broken speed becomes Scheduled;
				// otherwise the config default applies.
				Api.AnalysisSpeed analysisSpeedDefault = backgroundSchedulingEnabled ? Api.AnalysisSpeed.Scheduled : _state.Config.AnalysisSpeedDefault;
				if (!_prop_audioanalysis_speed.Exists)
					_prop_audioanalysis_speed.String = analysisSpeedDefault.ToString();
				try
				{
					// A value that does not parse is replaced in both the field and the store, so
					// the next load parses cleanly.
					_audioanalysis_speed = (Api.AnalysisSpeed)Utils.Parse<Api.AnalysisSpeed>(_prop_audioanalysis_speed.String);
				}
				catch
				{
					_audioanalysis_speed = analysisSpeedDefault;
					_prop_audioanalysis_speed.String = analysisSpeedDefault.ToString();
				}

				// On-demand analysis speed (separate setting)
				if (!_prop_ondemand_audioanalysis_speed.Exists)
					_prop_ondemand_audioanalysis_speed.String = _state.Config.OnDemandAnalysisSpeedDefault.ToString();
				try
				{
					_ondemand_audioanalysis_speed = (Api.AnalysisSpeed)Utils.Parse<Api.AnalysisSpeed>(_prop_ondemand_audioanalysis_speed.String);
				}
				catch
				{
					_ondemand_audioanalysis_speed = _state.Config.OnDemandAnalysisSpeedDefault;
					_prop_ondemand_audioanalysis_speed.String = _state.Config.OnDemandAnalysisSpeedDefault.ToString();
				}

				// Parallelism is stored as text and parsed with ParseInt, and a value that fails
				// to parse is repaired the same way as the speeds.
				if (!_prop_audioanalysis_parallel.Exists)
					_prop_audioanalysis_parallel.String = _state.Config.AnalysisParallelDefault.ToString();
				try
				{
					_audioanalysis_parallel = Utils.ParseInt(_prop_audioanalysis_parallel.String);
				}
				catch
				{
					_audioanalysis_parallel = _state.Config.AnalysisParallelDefault;
					_prop_audioanalysis_parallel.String = _state.Config.AnalysisParallelDefault.ToString();
				}
				// Clamped in memory only. For example, a stored 16 on an 8-processor host gives 8,
				// while the stored 16 is left as it is.
				if (_audioanalysis_parallel > Environment.ProcessorCount)
					_audioanalysis_parallel = Environment.ProcessorCount;
			}
			else
			{
				// When analysis is unsupported, both speeds are Off and parallelism is 1. Nothing
				// is read from storage or written to it.
				_audioanalysis_speed = Api.AnalysisSpeed.Off;
				_ondemand_audioanalysis_speed = Api.AnalysisSpeed.Off;
				_audioanalysis_parallel = 1;
			}

			// Update mode
			if (!_prop_update_mode.Exists)
				_prop_update_mode.String = _state.Config.UpdateModeDefault.ToString();
			// Update mode is loaded whether or not updates are supported, and an unparseable value
			// is repaired to the config default.
			try
			{
				_update_mode = (Api.UpdateMode)Utils.Parse<Api.UpdateMode>(_prop_update_mode.String);
			}
			catch
			{
				_update_mode = _state.Config.UpdateModeDefault;
				_prop_update_mode.String = _state.Config.UpdateModeDefault.ToString();
			}
		}

		/// <summary>
		/// MemberwiseClone is shallow, so a copy shares _state and every EldelinSettings object
		/// with the original.
		/// </summary>
		protected override Settings Copy()
		{
			return (Settings)MemberwiseClone();
		}

		public string MachineName
		{
			get { return Read(self => self._machine_name); }
		}

		public TimeSpan BackgroundWorkScheduledStart
		{
			get { return Read(self => self._background_work_scheduled_start); }
		}

		public TimeSpan BackgroundWorkScheduledEnd
		{
			get { return Read(self => self._background_work_scheduled_end); }
		}

		/// <summary>
		/// Truncates to whole seconds; for example, a start of 1:00 gives 3600.
		/// </summary>
		public int BackgroundWorkScheduledStartSecondsAfterMidnight
		{
			get { return Read(self => (int)self._background_work_scheduled_start.TotalSeconds); }
		}
		public int BackgroundWorkScheduledEndSecondsAfterMidnight
		{
			get { return Read(self => (int)self._background_work_scheduled_end.TotalSeconds); }
		}

		public bool BackgroundWorkSchedulingDisabled
		{
			get { return Read(self => self._background_work_scheduling_disabled); }
		}

		/// <summary>
		/// Returns without writing or firing Changed when the value is unchanged.
		/// </summary>
		public void SetBackgroundWorkSchedulingDisabled(bool disabled)
		{
			Post(() =>
			{
				if (_background_work_scheduling_disabled == disabled)
					return;

				WriteBarrier();
				_background_work_scheduling_disabled = disabled;
				_prop_background_work_scheduling_disabled.Bool = disabled;
				Log.WriteInfo($"[bg scheduler] background work scheduling disabled: {disabled}");
				OnChanged();
			});
		}

		/// <summary>
		/// Both bounds are replaced together, and nothing happens when both already match. Calling
		/// with (3600, 18000) stores "1:00" and "5:00" and reports 60 and 300 as the new minutes.
		/// </summary>
		public void SetBackgroundWorkSchedule(int startSecondsAfterMidnight, int endSecondsAfterMidnight)
		{
			Post(() =>
			{
				var newStart = TimeSpan.FromSeconds(startSecondsAfterMidnight);
				var newEnd = TimeSpan.FromSeconds(endSecondsAfterMidnight);
				if (_background_work_scheduled_start == newStart && _background_work_scheduled_end == newEnd)
					return;

				// The old minutes are captured before the fields are overwritten so that the
				// analytics event can report the change.
				var oldStartMinutes = (long)_background_work_scheduled_start.TotalMinutes;
				var oldEndMinutes = (long)_background_work_scheduled_end.TotalMinutes;
				var newStartMinutes = (long)newStart.TotalMinutes;
				var newEndMinutes = (long)newEnd.TotalMinutes;

				// Persisting and firing Changed happen before analytics, so a reporting failure
				// cannot undo the new schedule.
				WriteBarrier();
				_background_work_scheduled_start = newStart;
				_background_work_scheduled_end = newEnd;
				_prop_background_work_scheduled_start.String = newStart.ToString("h\\:mm");
				_prop_background_work_scheduled_end.String = newEnd.ToString("h\\:mm");
				Log.WriteInfo($"[bg scheduler] background work schedule updated: {_background_work_scheduled_start} - {_background_work_scheduled_end}");
				OnChanged();

				// Any exception from building or reporting the event is logged as a warning and
				// swallowed.
				try
				{
					var remoteTime = _state.ApiRoot.RemoteLocalDateTime;
					string tz;
					if (remoteTime != null)
					{
						// Computes the remote clock's offset from UTC. For example, a remote time
						// 5h30m behind UTC gives "UTC-05:30". Without a remote time, the local
						// zone id is used instead.
						var offsetFromUtc = remoteTime.Value - RealTime.UtcNow;
						var sign = offsetFromUtc >= TimeSpan.Zero ? "+" : "-";
						var abs = offsetFromUtc.Duration();
						tz = $"UTC{sign}{abs.Hours:D2}:{abs.Minutes:D2}";
					}
					else
					{
						tz = TimeZoneInfo.Local.Id;
					}

					// The event carries old and new bounds in local minutes, the zone string and a
					// fixed min_duration_minutes of 240.
					Zalsabex.Analytics.EventManager.Instance.Report(
						new[] {
							new Zalsabex.Analytics.Event {
								Type = "core.background_work.schedule.changed",
								Properties = {
									{ "old_start_minutes_local", oldStartMinutes },
									{ "old_end_minutes_local", oldEndMinutes },
									{ "new_start_minutes_local", newStartMinutes },
									{ "new_end_minutes_local", newEndMinutes },
									{ "timezone", tz },
									{ "min_duration_minutes", 240 },
								}
							}
						}
					);
				}
				catch (Exception ex)
				{
					Log.WriteWarning($"[bg scheduler] failed to report schedule changed analytics: {ex}");
				}
			});
		}

		/// <summary>
		/// Returns the field directly, without going through Read.
		/// </summary>
		public string ThreadSafeMachineName
		{
			get { return _machine_name; }
		}

		public Guid? ImportLocationId
		{
			get { return _import_location_id; }
		}

		/// <summary>
		/// Runs on the caller's thread with no Post. A null value is stored as "" and is read back
		/// as null on the next load.
		/// </summary>
		public void SetImportLocationId(Guid? value)
		{
			if (_import_location_id == value)
				return;
			WriteBarrier();
			_import_location_id = value;
			_state.Storage.ImportBackendId = value;
			_prop_import_location_id.String = value != null ? value.Value.ToString("n") : "";
			OnChanged();
		}

		public bool ImportAskMode
		{
			get { return _import_ask_mode; }
		}

		/// <summary>
		/// Returns without writing or firing Changed when the mode is unchanged.
		/// </summary>
		public void SetImportAskMode(bool mode)
		{
			if (_import_ask_mode == mode)
				return;

			WriteBarrier();
			_import_ask_mode = mode;
			_prop_import_ask_mode.Bool = mode;
			OnChanged();
		}

		public string MachineNameBase
		{
			get { return Base.Utils.MachineName; }
		}
		/// <summary>
		/// Computed once and cached as the host machine name plus the app name modifier, so later
		/// changes to the host name are not picked up.
		/// </summary>
		public string MachineNameDefault
		{
			get
			{
				if (_default_machine_name == null)
				{
					var username = Base.Utils.MachineName;
					_default_machine_name = username + Base.Utils.AppNameModifier;
				}
				return _default_machine_name;
			}
		}

		/// <summary>
		/// Maps each known device type to a device class, and throws InvalidOperationException for
		/// any other value. DeviceClass calls it on every read.
		/// </summary>
		Api.DeviceClass _DeviceTypeToDeviceClass(Api.DeviceType c)
		{
			switch (c)
			{
				case Api.DeviceType.Controller:
					return Api.DeviceClass.Control;
				case Api.DeviceType.Music:
					return Api.DeviceClass.Speakers;
				case Api.DeviceType.MusicCableBox:
				case Api.DeviceType.PortableMusic:
					return Api.DeviceClass.Headphones;
				case Api.DeviceType.HiFi:
					return Api.DeviceClass.CableBox;
				case Api.DeviceType.MonitorHiFi:
					return Api.DeviceClass.Computer;
				case Api.DeviceType.Monitor:
					return Api.DeviceClass.CableBox;
				case Api.DeviceType.Full:
					return Api.DeviceClass.Computer;
				case Api.DeviceType.PortableFull:
					return Api.DeviceClass.Headphones;
				default:
					throw new InvalidOperationException();
			}
		}

		public Api.DeviceType DeviceType { get { return _state.Config.DeviceType; } }
		public Api.DeviceClass DeviceClass { get { return _DeviceTypeToDeviceClass(_state.Config.DeviceType); } }
		public bool EnableValbedorStreamingSupported { get { return _state.Config.ValbedorStreamingSupported; } }
		public bool EnableValbedorStreamingDefault { get { return _state.Config.ValbedorStreamingDefault; } }
		public bool EnableValbedorStreaming { get { return Read(self => self._enable_valbedor_streaming); } }
		public bool EnableSqueezeboxSupported { get { return _state.Config.SqueezeboxSupported; } }
		public bool EnableSqueezeboxDefault { get { return _state.Config.SqueezeboxDefault; } }
		public bool EnableSqueezebox { get { return Read(self => self._enable_squeezebox); } }
		public bool NetworkHasSqueezeboxActivity { get { return Read(self => self._network_has_squeezebox_activity); } }

		/// <summary>
		/// Only fires Changed when the value actually flips, so repeated reports of the same state
		/// raise no event.
		/// </summary>
		internal void SetNetworkHasSqueezeboxActivity(bool value)
		{
			Post(() =>
			{
				if (value != _network_has_squeezebox_activity)
				{
					WriteBarrier();
					_network_has_squeezebox_activity = value;
					OnChanged();
				}
			});
		}

		public bool AnalysisSupported { get { return _state.Config.AnalysisSupported; } }
		public Api.AnalysisSpeed AnalysisSpeedDefault { get { return _state.Config.AnalysisSpeedDefault; } }
		public Api.AnalysisSpeed AnalysisSpeed { get { return Read(self => self._audioanalysis_speed); } }
		/// <summary>
		/// Reads the field directly, unlike AnalysisSpeed, which goes through Read.
		/// </summary>
		public Api.AnalysisSpeed VolatileAnalysisSpeed { get { return _audioanalysis_speed; } }
		public bool OnDemandAnalysisSpeedSupported { get { return _state.Config.AnalysisSupported; } }
		public Api.AnalysisSpeed OnDemandAnalysisSpeedDefault { get { return _state.Config.OnDemandAnalysisSpeedDefault; } }
		public Api.AnalysisSpeed OnDemandAnalysisSpeed { get { return Read(self => self._ondemand_audioanalysis_speed); } }
		internal Api.AnalysisSpeed VolatileOnDemandAnalysisSpeed { get { return _ondemand_audioanalysis_speed; } }
		public bool ParallelAnalysisSupported { get { return _state.Config.AnalysisSupported; } }
		public int ParallelAnalysisDefault { get { return _state.Config.AnalysisParallelDefault; } }
		/// <summary>
		/// Returns the stored parallelism, except 0 while the speed is Scheduled, scheduling is
		/// enabled and the time is outside the user window. For example, with a 1:00 to 5:00 window
		/// and parallelism 4, this returns 0 at noon and 4 at 2:00.
		/// </summary>
		public int ParallelAnalysis
		{
			get
			{
				var value = Read(self => self._audioanalysis_parallel);

				// If we're in "Scheduled" (scheduled speed) analysis mode, then no background analysis is allowed outside the scheduled time window
				if (_audioanalysis_speed == Api.AnalysisSpeed.Scheduled && _state.BackgroundWork.BackgroundWorkSchedulingEnabled)
				{
					if (!_state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow)
						return 0;
				}

				return value;
			}
		}

		public int ParallelAnalysisMaxValue { get { return _state.Config.AnalysisParallelMax; } }
		/// <summary>
		/// True whenever the speed is Scheduled, regardless of whether the current time is inside
		/// the window.
		/// </summary>
		public bool ShouldScheduleBackgroundAnalysis { get { return _audioanalysis_speed == Api.AnalysisSpeed.Scheduled; } }
		public bool UpdatesSupported { get { return Updates.Instance.IsSupported; } }
		public Api.UpdateMode UpdateModeDefault { get { return _state.Config.UpdateModeDefault; } }
		public Api.UpdateMode UpdateMode { get { return Read(self => self._update_mode); } }
		public bool EnableServerSupported { get { return _state.Config.ServerSupported; } }
		public bool EnableServerDefault { get { return _state.Config.ServerDefault; } }
		public bool EnableServer { get { return Read(self => self._enable_server); } }
		/// <summary>
		/// The support check runs inside the posted action, and an unsupported call throws there
		/// rather than at the call site.
		/// </summary>
		public void SetEnableServer(bool enable)
		{
			Post(() =>
			{
				if (!EnableServerSupported)
					throw new InvalidOperationException("attempted to set unsupported setting");

				if (_enable_server == enable)
					return;

				WriteBarrier();
				// A single chained assignment sets both the stored property and the field.
				_enable_server = _prop_enable_server.Bool = enable;
				OnChanged();
			});
		}

		public void SetEnableValbedorStreaming(bool enable)
		{
			Post(() =>
			{
				if (!EnableValbedorStreamingSupported)
					throw new InvalidOperationException("attempted to set unsupported setting");

				if (_enable_valbedor_streaming == enable)
					return;

				WriteBarrier();
				_enable_valbedor_streaming = _prop_enable_valbedor_streaming.Bool = enable;
				OnChanged();
			});
		}

		public void SetEnableSqueezebox(bool enable)
		{
			Post(() =>
			{
				if (!EnableSqueezeboxSupported)
					throw new InvalidOperationException("attempted to set unsupported setting");

				if (_enable_squeezebox == enable)
					return;

				WriteBarrier();
				_enable_squeezebox = _prop_enable_squeezebox.Bool = enable;
				OnChanged();
			});
		}

		/// <summary>
		/// Has no equality check, so it always persists, fires Changed and reports Success, even
		/// when the mode is the same.
		/// </summary>
		public void SetUpdateMode(Api.UpdateMode mode, ResultCallback cb_result)
		{
			Post(() =>
			{
				if (!UpdatesSupported)
					throw new InvalidOperationException("attempted to set unsupported setting");

				WriteBarrier();
				_update_mode = mode;
				_prop_update_mode.String = mode.ToString();
				OnChanged();
				cb_result.Invoke(Status.Success);
			});
		}

		/// <summary>
		/// The on-demand speed is independent of the scheduled speed, and neither setter touches
		/// the other.
		/// </summary>
		public void SetOnDemandAnalysisSpeed(Api.AnalysisSpeed speed)
		{
			Post(() =>
			{
				if (!AnalysisSupported)
					throw new InvalidOperationException("attempted to set unsupported setting");

				WriteBarrier();
				_ondemand_audioanalysis_speed = speed;
				_prop_ondemand_audioanalysis_speed.String = speed.ToString();
				OnChanged();
			});
		}

		public void SetAnalysisSpeed(Api.AnalysisSpeed speed)
		{
			Post(() =>
			{
				if (!AnalysisSupported)
					throw new InvalidOperationException("attempted to set unsupported setting");

				WriteBarrier();
				_audioanalysis_speed = speed;
				_prop_audioanalysis_speed.String = speed.ToString();
				OnChanged();
			});
		}

		/// <summary>
		/// Takes the value as given; the processor-count clamp applies only during construction.
		/// </summary>
		public void SetParallelAnalysis(int parallel)
		{
			Post(() =>
			{
				if (!AnalysisSupported)
					throw new InvalidOperationException("attempted to set unsupported setting");

				WriteBarrier();
				_audioanalysis_parallel = parallel;
				_prop_audioanalysis_parallel.Int = parallel;
				OnChanged();
			});
		}

		/// <summary>
		/// The posted action receives a ClientContext, and cb_result is invoked through it.
		/// </summary>
		public void SetMachineName(string machinename, ResultCallback cb_result)
		{
			Post
			(
				(ClientContext clientcx) =>
				{
					WriteBarrier();
					// Trimming first makes a name of only spaces count as empty.
					machinename = machinename == null ? null : machinename.Trim();

					// An empty name deletes the stored property rather than storing "", so the
					// default is recomputed in memory from then on.
					if (machinename.IsNullOrEmpty())
					{
						_prop_machine_name.Delete();
						_machine_name = MachineNameDefault;
					}
					else
					{
						_prop_machine_name.String = machinename;
						_machine_name = machinename;
					}

					DeviceMap.Instance.ChangeMyInfo("broker_name", _machine_name);
					
					// Changed fires before MachineNameChanged, so handlers of the general event
					// see the new name first.
					OnChanged();
					OnMachineNameChanged();

					clientcx.Post(() => cb_result.Invoke(Status.Success));
				}
			);
		}

		/// <summary>
		/// Static, so one handler list is shared by every Settings instance and by their copies.
		/// </summary>
		static Event<Action<Eldelin.Broker.Api.Settings>> ChangedEvent = new Event<Action<Eldelin.Broker.Api.Settings>>();
		internal void OnChanged()
		{
			FireEvent(
				ChangedEvent,
				h =>
				{
					h(this);
				}
			);
		}
		public event Action<Eldelin.Broker.Api.Settings> Changed
		{
			add { AddHandler(ChangedEvent, value); }
			remove { RemoveHandler(ChangedEvent, value); }
		}

		/// <summary>
		/// A separate static event fires only from SetMachineName, in addition to Changed.
		/// </summary>
		static Event<Action<Settings>> MachineNameChangedEvent = new Event<Action<Settings>>();
		internal void OnMachineNameChanged()
		{
			FireEvent
			(
				MachineNameChangedEvent,
				h =>
				{
					h(this);
				}
			);
		}
		public event Action<Settings> MachineNameChanged
		{
			add { AddHandler(MachineNameChangedEvent, value); }
			remove { RemoveHandler(MachineNameChangedEvent, value); }
		}
	}

	/// <summary>
	/// Has no members, so only its type identity is available to code that names it. The two
	/// classes below are the same.
	/// </summary>
	public class MediaThread
	{
	}

	public class TransportThread
	{
	}

	public class ZalsabexApiThread
	{
	}
}
