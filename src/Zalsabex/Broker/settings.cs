/*
 * Holds the broker's user-facing settings: each value lives in a private field mirrored by a
 * persisted EldelinSettings property, with support flags and defaults taken from the state's
 * Config and from Bits. The constructor loads every property once, fills in defaults when a
 * property is missing, and rewrites defaults when a stored value fails to parse. Most getters go
 * through Read. Most setters Post a lambda that validates, returns early on an unchanged value,
 * calls WriteBarrier, updates field and property, then raises Changed. The constructor also runs a
 * one-time migration of the audio-analysis speed to Scheduled when background scheduling is
 * enabled, and machine-name changes are pushed to DeviceMap and raise a second event.
 */
using System;
using System.Linq;
using Base;
using Eldelin;
using Zalsabex.Concurrency;
using Zalsabex.BitsManagement;
using Zalsabex.BitsManagement.Contracts;

namespace Zalsabex.Broker
{
  /// <summary>
  /// Serves as the concrete settings object behind the Api.Settings interface, built on
  /// SharedObject with MiscThread as its thread type, which supplies Read, Post, WriteBarrier and
  /// the event plumbing used throughout.
  /// </summary>
  public class Settings : SharedObject<Settings, MiscThread>, Zalsabex.Broker.Api.Settings
  {
    /// <summary>
    /// Source of Config (support flags and defaults), Storage (receives the import backend id),
    /// ApiRoot (client clock) and BackgroundWork (scheduling window) for the members below.
    /// </summary>
    readonly State _state;

    /// <summary>
    /// The backing Event is static, while add and remove go through the base's AddHandler and
    /// RemoveHandler; OnChanged fires it with this instance.
    /// </summary>
    static Event<Action<Zalsabex.Broker.Api.Settings>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.Settings>>();

    public event Action<Zalsabex.Broker.Api.Settings> Changed
    {
      add
      {
        AddHandler(ChangedEvent, value);
      }
      remove
      {
        RemoveHandler(ChangedEvent, value);
      }
    }

    /// <summary>
    /// Within this class it is raised only by SetMachineName, right after Changed.
    /// </summary>
    static Event<Action<Settings>> MachineNameChangedEvent = new Event<Action<Settings>>();

    public event Action<Settings> MachineNameChanged
    {
      add
      {
        AddHandler(MachineNameChangedEvent, value);
      }
      remove
      {
        RemoveHandler(MachineNameChangedEvent, value);
      }
    }

    /// <summary>
    /// In-memory copies of the persisted settings; the constructor sets them and the setters change
    /// them only after WriteBarrier. _network_has_squeezebox_activity has no backing property and
    /// starts false on every run.
    /// </summary>
    bool _enable_server;
    bool _enable_valbedor_streaming;
    bool _bits_editor_enabled;
    IDisposable _bits_editor_subscription;
    string _machine_name;
    string _default_machine_name;
    Zalsabex.Broker.Api.AnalysisSpeed _audioanalysis_speed;
    Zalsabex.Broker.Api.AnalysisSpeed _ondemand_audioanalysis_speed;
    int _audioanalysis_parallel;
    Zalsabex.Broker.Api.UpdateMode _update_mode;
    Guid? _import_location_id;
    bool _import_ask_mode;
    TimeSpan _background_work_scheduled_start;
    TimeSpan _background_work_scheduled_end;
    bool _background_work_scheduling_disabled;
    bool _enable_squeezebox;
    bool _network_has_squeezebox_activity;

    /// <summary>
    /// Handles to persisted properties addressed by key; Exists tells whether a value is stored,
    /// and String, Bool and Int read or write it.
    /// </summary>
    readonly EldelinSettings _prop_enable_server            = new EldelinSettings("enable_server");
    readonly EldelinSettings _prop_enable_valbedor_streaming = new EldelinSettings("enable_valbedor_streaming");
    readonly EldelinSettings _prop_bits_editor_enabled      = new EldelinSettings("bits_editor_enabled");
    readonly EldelinSettings _prop_enable_squeezebox = new EldelinSettings("enable_squeezebox");

    EldelinSettings _prop_machine_name                  = new EldelinSettings("machine_name");
    EldelinSettings _prop_audioanalysis_speed           = new EldelinSettings("audioanalysis_speed");
    EldelinSettings _prop_ondemand_audioanalysis_speed  = new EldelinSettings("ondemand_audioanalysis_speed");
    EldelinSettings _prop_audioanalysis_parallel        = new EldelinSettings("audioanalysis_parallel");
    EldelinSettings _prop_audioanalysis_migrated_to_scheduled = new EldelinSettings("audioanalysis_migrated_to_scheduled");
    EldelinSettings _prop_import_location_id            = new EldelinSettings("import_location_id");
    EldelinSettings _prop_import_ask_mode               = new EldelinSettings("import_ask_mode");
    EldelinSettings _prop_update_mode                   = new EldelinSettings("update_mode");
    EldelinSettings _prop_background_work_scheduled_start  = new EldelinSettings("background_work_scheduled_start");
    EldelinSettings _prop_background_work_scheduled_end    = new EldelinSettings("background_work_scheduled_end");
    EldelinSettings _prop_background_work_scheduling_disabled = new EldelinSettings("background_work_scheduling_disabled");

    /// <summary>
    /// Bits supplying the default schedule window as strings and whether background scheduling is
    /// on; each read falls back to the literal passed to GetString or GetBool.
    /// </summary>
    Bit _bit_background_work_scheduled_start_default = Bits.Get("zalsabex.broker.core.background_work_scheduling_start_default");
    Bit _bit_background_work_scheduled_end_default    = Bits.Get("zalsabex.broker.core.background_work_scheduling_end_default");
    Bit _bit_metadata_scheduled_end_default           = Bits.Get("zalsabex.broker.core.background_work_scheduling_end_default");
    
    Bit _bit_background_work_scheduling_enabled = Bits.Get("zalsabex.broker.core.background_work_scheduling_enabled");

    /// <summary>
    /// Order matters here: the machine name must be set before DeviceMap is told about it, and the
    /// migration block must write audioanalysis_speed before the generic load reads it back.
    /// </summary>
    internal Settings(State state)
    {
      _state = state;

      // Whenever the bits editor model changes, the posted lambda clears the enabled flag if the
      // gate no longer allows the editor, then raises Changed so listeners re-read
      // BitsEditorEnabled.
      _bits_editor_subscription = BitsModel.BitsEditor.Subscribe(null, ()=> {
        Post(()=>{
          WriteBarrier();
          if (!BitsEditorAllowed) {
            _bits_editor_enabled = false;
          }
          OnChanged();
        });
      });

      // A stored start that parses is used as is; one that throws is replaced by the bit default
      // (or "1:00") and written back, while a missing start takes the default without being
      // persisted.
      if (_prop_background_work_scheduled_start.Exists) {
        try {
          _background_work_scheduled_start = TimeSpan.Parse(_prop_background_work_scheduled_start.String);
        }
        catch {
          // delpoy default & overwrite regestry
          _background_work_scheduled_start = TimeSpan.Parse(_bit_background_work_scheduled_start_default.GetString("1:00"));
          // Persists the recovered default in h:mm form, so a default of one hour is stored as
          // "1:00" and parses cleanly next time.
          _prop_background_work_scheduled_start.String = _background_work_scheduled_start.ToString(@"h\:mm");
        }
      } else {
        // deploy default
        _background_work_scheduled_start = TimeSpan.Parse(_bit_background_work_scheduled_start_default.GetString("1:00"));
      }

      // Same recovery rule as the start time, with "5:00" as the last-resort default.
      if (_prop_background_work_scheduled_end.Exists) {
        try {
          _background_work_scheduled_end = TimeSpan.Parse(_prop_background_work_scheduled_end.String);
        }
        catch {
          // delpoy default & overwrite regestry
          _background_work_scheduled_end = TimeSpan.Parse(_bit_background_work_scheduled_end_default.GetString("5:00"));
          _prop_background_work_scheduled_end.String = _background_work_scheduled_end.ToString(@"h\:mm");
        }
      } else {
        // deploy default
        _background_work_scheduled_end = TimeSpan.Parse(_bit_background_work_scheduled_end_default.GetString("5:00"));
      }

      Log.WriteInfo($"[bg scheduler] background work scheduling start: {_background_work_scheduled_start}");
      Log.WriteInfo($"[bg scheduler] background work scheduling end: {_background_work_scheduled_end}");

      // Absent means scheduling stays enabled (disabled is false).
      _background_work_scheduling_disabled = _prop_background_work_scheduling_disabled.Exists ? _prop_background_work_scheduling_disabled.Bool : false;

      // A null or empty stored name falls back to the computed default; that default is held only
      // in memory and not written to the property.
      _machine_name = _prop_machine_name.String;
      if (String.IsNullOrEmpty(_machine_name)) {
        _machine_name = MachineNameDefault;
      }
      // Publishes the chosen name to the device map under "broker_name"; SetMachineName repeats
      // this on every change.
      DeviceMap.Instance.ChangeMyInfo("broker_name", _machine_name);

      // A stored value that fails Guid.TryParse, including an empty string, yields null rather
      // than the config default; the default is used only when no value is stored at all.
      if (_prop_import_location_id.Exists) {
        Guid guid;
        if (Guid.TryParse(_prop_import_location_id.String, out guid)) {
          _import_location_id = guid;
        } else {
          _import_location_id = null;
        }
      } else {
        _import_location_id = _state.Config.DefaultImportLocationId;
      }
      // Storage must see the same id as this object, so it is pushed here and again in
      // SetImportLocationId.
      _state.Storage.ImportBackendId = _import_location_id;

      // A missing value is stored as true once; after that the persisted value is simply read
      // back.
      if (!_prop_import_ask_mode.Exists) {
        //
        // set to true to engage a one time promt
        // this behavior is now defunct, the value will never be ask again
        //
        _prop_import_ask_mode.Bool = true;
      }
      _import_ask_mode = _prop_import_ask_mode.Bool;

      // Unsupported features are forced off in memory while any stored value is left untouched;
      // supported ones get the config default persisted on first run. The valbedor and squeezebox
      // blocks below repeat this pattern.
      if (_state.Config.ServerSupported) {
        if (!_prop_enable_server.Exists) {
          _prop_enable_server.Bool = _state.Config.ServerDefault;
        }
        _enable_server = _prop_enable_server.Bool;
      } else {
        _enable_server = false;
      }

      if (_state.Config.ValbedorStreamingSupported) {
        if (!_prop_enable_valbedor_streaming.Exists) {
          _prop_enable_valbedor_streaming.Bool = _state.Config.ValbedorStreamingDefault;
        }
        _enable_valbedor_streaming = _prop_enable_valbedor_streaming.Bool;
      } else {
        _enable_valbedor_streaming = false;
      }

      if (_state.Config.SqueezeboxSupported) {
        if (!_prop_enable_squeezebox.Exists) {
          _prop_enable_squeezebox.Bool = _state.Config.SqueezeboxDefault;
        }
        _enable_squeezebox = _prop_enable_squeezebox.Bool;
      } else {
        _enable_squeezebox = false;
      }  

      // Without analysis support, all three analysis values are fixed (Off, Off, 1) and nothing is
      // read from or written to storage.
      if (_state.Config.AnalysisSupported) {
        // The same bit decides both whether the migration runs and which default the speed falls
        // back to below.
        bool bgSchedulingEnabled = _bit_background_work_scheduling_enabled.GetBool(false);

        // one time toggle from On-Demand audio analysis to Scheduled audio analysis speed
        if (bgSchedulingEnabled && !_prop_audioanalysis_migrated_to_scheduled.Exists) {
          // Writing the marker first means the migration runs at most once, even when the stored
          // speed fails to parse. Outcomes: Off and Scheduled stay, any other parsed speed becomes
          // Scheduled, and an unparsable or missing value becomes Scheduled.
          _prop_audioanalysis_migrated_to_scheduled.Bool = true;

          if (_prop_audioanalysis_speed.Exists) {
            try {
              var speed = Base.Utils.Parse<Zalsabex.Broker.Api.AnalysisSpeed>(_prop_audioanalysis_speed.String);
              // An explicit Off is a user choice and is left alone; any other stored speed,
              // on-demand or not, becomes Scheduled.
              if (speed == Zalsabex.Broker.Api.AnalysisSpeed.Off) {
                Log.WriteInfo("[settings] audio analysis was Off, keeping it Off after migration");
              } else if (speed == Zalsabex.Broker.Api.AnalysisSpeed.Scheduled) {
                Log.WriteInfo("[settings] audio analysis already Scheduled, no migration needed");
              } else {
                Log.WriteInfo($"[settings] migrating audio analysis from {speed} to Scheduled");
                _prop_audioanalysis_speed.String = Zalsabex.Broker.Api.AnalysisSpeed.Scheduled.ToString();
              }
            }
            catch {
              Log.WriteInfo("[settings] audio analysis setting invalid, setting to Scheduled");
              _prop_audioanalysis_speed.String = Zalsabex.Broker.Api.AnalysisSpeed.Scheduled.ToString();
            }
          } else {
            // new user who should not have audio analysis turned on by default
            Log.WriteInfo("[settings] new user with scheduling enabled, setting audio analysis to Scheduled");
            _prop_audioanalysis_speed.String = Zalsabex.Broker.Api.AnalysisSpeed.Scheduled.ToString();
          }
        }

        // With scheduling enabled, a missing or broken speed becomes Scheduled; otherwise the
        // config default applies.
        var _default = bgSchedulingEnabled ? Zalsabex.Broker.Api.AnalysisSpeed.Scheduled : _state.Config.AnalysisSpeedDefault;

        if (!_prop_audioanalysis_speed.Exists) {
          _prop_audioanalysis_speed.String = _default.ToString();
        }

        // A stored speed that does not parse is replaced in memory and in storage by the default
        // chosen above.
        try {
          _audioanalysis_speed = Base.Utils.Parse<Zalsabex.Broker.Api.AnalysisSpeed>(_prop_audioanalysis_speed.String);
        }
        catch {
          _audioanalysis_speed = _default;
          _prop_audioanalysis_speed.String = _default.ToString();  
        }

        // On-demand speed follows the same missing/unparsable recovery, always using the config's
        // on-demand default.
        if (!_prop_ondemand_audioanalysis_speed.Exists) {
          _prop_ondemand_audioanalysis_speed.String = _state.Config.OnDemandAnalysisSpeedDefault.ToString();
        }

        try {
          _ondemand_audioanalysis_speed = Base.Utils.Parse<Zalsabex.Broker.Api.AnalysisSpeed>(_prop_ondemand_audioanalysis_speed.String);
        }
        catch {
          _ondemand_audioanalysis_speed = _state.Config.OnDemandAnalysisSpeedDefault;
          _prop_ondemand_audioanalysis_speed.String = _state.Config.OnDemandAnalysisSpeedDefault.ToString();  
        }
  
        // Parallelism is stored as a string here, though SetParallelAnalysis writes it through
        // Int.
        if (!_prop_audioanalysis_parallel.Exists ){
          _prop_audioanalysis_parallel.String = _state.Config.AnalysisParallelDefault.ToString();
        }

        try {
          _audioanalysis_parallel = Base.Utils.ParseInt(_prop_audioanalysis_parallel.String);
        }
        catch {
          _audioanalysis_parallel = _state.Config.AnalysisParallelDefault;
          _prop_audioanalysis_parallel.String = _state.Config.AnalysisParallelDefault.ToString();  
        }

        // Only the in-memory value is capped: a stored 16 on an 8-core machine runs with 8, while
        // the property keeps 16.
        if (_audioanalysis_parallel > System.Environment.ProcessorCount) {
          _audioanalysis_parallel = System.Environment.ProcessorCount;
        }
      } else {
        _audioanalysis_speed  = Zalsabex.Broker.Api.AnalysisSpeed.Off;
        _ondemand_audioanalysis_speed = Zalsabex.Broker.Api.AnalysisSpeed.Off;
        _audioanalysis_parallel = 1;
      }

      // Update mode is loaded whether or not updates are supported, with the same
      // missing/unparsable recovery.
      if (!_prop_update_mode.Exists) {
        _prop_update_mode.String = _state.Config.UpdateModeDefault.ToString();
      }
      try {
        _update_mode = Base.Utils.Parse<Zalsabex.Broker.Api.UpdateMode>(_prop_update_mode.String);
      }
      catch {
        _update_mode = _state.Config.UpdateModeDefault;
        _prop_update_mode.String = _state.Config.UpdateModeDefault.ToString(); 
      }
    }

    /// <summary>
    /// MemberwiseClone is shallow, so the copy shares _state, the property handles, the bits and
    /// the editor subscription with this instance.
    /// </summary>
    protected override Settings Copy()
    {
      return (Settings)this.MemberwiseClone();
    }

    public string MachineName
    {
      get
      {
        // Read takes a selector over the instance it is given rather than reading this instance's
        // field directly.
        return Read(self => self._machine_name);
      }
    }

    public TimeSpan BackgroundWorkScheduledStart
    {
      get
      {
        return Read(self => self._background_work_scheduled_start);
      }
    }

    public TimeSpan BackgroundWorkScheduledEnd
    {
      get
      {
        return Read(self => self._background_work_scheduled_end);
      }
    }

    public Int32 BackgroundWorkScheduledStartSecondsAfterMidnight
    {
      get
      {
        // Converts the stored window edge to whole seconds, e.g. 5:00 gives 18000; fractions of a
        // second are truncated by the cast.
        return Read(self => (Int32)(self._background_work_scheduled_start).TotalSeconds);
      }
    }

    public Int32 BackgroundWorkScheduledEndSecondsAfterMidnight
    {
      get
      {
        return Read(self => (Int32)(self._background_work_scheduled_end).TotalSeconds);
      }
    }

    public bool BackgroundWorkSchedulingDisabled
    {
      get
      {
        return Read(self => self._background_work_scheduling_disabled);
      }
    }

    /// <summary>
    /// Returns without raising Changed when the value is unchanged; otherwise updates field and
    /// property and logs the new state.
    /// </summary>
    public void SetBackgroundWorkSchedulingDisabled(bool disabled)
    {
      Post(() => {
        if (_background_work_scheduling_disabled == disabled) {
          return;
        }

        WriteBarrier();
        _background_work_scheduling_disabled = disabled;
        _prop_background_work_scheduling_disabled.Bool = disabled;

        Log.WriteInfo($"[bg scheduler] background work scheduling disabled: {disabled}");

        OnChanged();
      });
    }

    /// <summary>
    /// Takes seconds since midnight, compares the full TimeSpans against the current window,
    /// persists both edges, raises Changed, then reports an analytics event.
    /// </summary>
    public void SetBackgroundWorkSchedule(Int32 startSecondsAfterMidnight, Int32 endSecondsAfterMidnight)
    {
      Post(() => {
        TimeSpan start = TimeSpan.FromSeconds(startSecondsAfterMidnight);
        TimeSpan end = TimeSpan.FromSeconds(endSecondsAfterMidnight);

        // Both edges must match for the call to be a no-op; changing only one still rewrites both
        // properties.
        if (_background_work_scheduled_start == start && _background_work_scheduled_end == end) {
          return;
        }

        // Old values are captured before the fields change so the event can report before and
        // after, e.g. a window of 1:00 to 5:00 becomes 60 and 300 minutes.
        var oldStartMinutes = (long)_background_work_scheduled_start.TotalMinutes;
        var oldEndMinutes = (long)_background_work_scheduled_end.TotalMinutes;
        var newStartMinutes = (long)start.TotalMinutes;
        var newEndMinutes = (long)end.TotalMinutes;

        WriteBarrier();
        _background_work_scheduled_start = start;
        _background_work_scheduled_end = end;
        // The h:mm format keeps only hours and minutes, so 3630 seconds is stored as "1:00"
        // although the in-memory TimeSpan keeps the extra 30 seconds.
        _prop_background_work_scheduled_start.String = start.ToString(@"h\:mm");
        _prop_background_work_scheduled_end.String = end.ToString(@"h\:mm");

        Log.WriteInfo($"[bg scheduler] background work schedule updated: {_background_work_scheduled_start} - {_background_work_scheduled_end}");

        // Changed is raised before the analytics report, so a reporting failure cannot stop
        // listeners from seeing the new window.
        OnChanged();

        // Report analytics using the client's UTC offset so the backend can convert to the user's local time
        try
        {
          string timezone;
          var clientUtcNow = _state.ApiRoot.RemoteLocalDateTime;
          if (clientUtcNow.HasValue)
          {
            // Offset is the client clock minus the local UTC clock, e.g. client 10:30 against UTC
            // 12:00 gives -1:30 and the string "UTC-01:30"; without a client time the local zone
            // id is sent instead.
            var offset = clientUtcNow.Value - RealTime.UtcNow;
            var sign = offset >= TimeSpan.Zero ? "+" : "-";
            var totalOffset = offset.Duration();
            timezone = $"UTC{sign}{totalOffset.Hours:D2}:{totalOffset.Minutes:D2}";
          }
          else
          {
            timezone = TimeZoneInfo.Local.Id;
          }

          // Any exception from building or sending the event is caught and logged as a warning;
          // the schedule change already applied is kept.
          Analytics.EventManager.Instance.Report(new[]
          {
            new Analytics.Event
            {
              Type = "core.background_work.schedule.changed",
              Properties =
              {
                { "old_start_minutes_local", oldStartMinutes },
                { "old_end_minutes_local", oldEndMinutes },
                { "new_start_minutes_local", newStartMinutes },
                { "new_end_minutes_local", newEndMinutes },
                { "timezone", timezone },
                { "min_duration_minutes", 240 },
              }
            }
          });
        }
        catch (Exception e)
        {
          Log.WriteWarning($"[bg scheduler] failed to report schedule changed analytics: {e}");
        }
      });
    }

    /// <summary>
    /// Reads the field directly rather than through Read.
    /// </summary>
    public string ThreadSafeMachineName
    {
      get
      {
        return _machine_name;
      }
    }

    /// <summary>
    /// Also a direct field read rather than a Read.
    /// </summary>
    public Guid? ImportLocationId
    {
      get
      {
        return _import_location_id;
      }
    }

    /// <summary>
    /// Unlike most setters here, this runs inline instead of inside Post: it returns on an
    /// unchanged value, otherwise updates field, Storage and property, then raises Changed.
    /// </summary>
    public void SetImportLocationId(Guid? value) {
      if (_import_location_id == value) {
        return;
      }
      WriteBarrier();
      _import_location_id = value;
      _state.Storage.ImportBackendId = value;
      if (value.HasValue) {
        // The "n" format writes 32 hex digits with no hyphens; null is stored as an empty string,
        // which the constructor later reads back as null.
        _prop_import_location_id.String = value.Value.ToString("n");
      } else {
        _prop_import_location_id.String = "";
      }
      OnChanged();
    }

    public bool ImportAskMode
    {
      get
      {
        return _import_ask_mode;
      }
    }

    /// <summary>
    /// Runs inline like SetImportLocationId; it changes only the field and property, with no other
    /// side effects.
    /// </summary>
    public void SetImportAskMode(bool mode) {
      if (_import_ask_mode == mode) {
        return;
      }
      WriteBarrier();
      _import_ask_mode = mode;
      _prop_import_ask_mode.Bool = mode;
      OnChanged();
    }

    /// <summary>
    /// The raw platform machine name, without the modifier that MachineNameDefault appends.
    /// </summary>
    public string MachineNameBase
    {
      get
      {
        return AppEnvironment.MachineName;
      }
    }

    /// <summary>
    /// Computed on first access and cached for the object's lifetime, e.g. base name plus the app
    /// name modifier.
    /// </summary>
    public string MachineNameDefault
    {
      get
      {
        if (_default_machine_name == null) {
          var base_machine_name = AppEnvironment.MachineName;
          _default_machine_name = base_machine_name + AppEnvironment.AppNameModifier;
        }
        return _default_machine_name;
      }
    }

    /// <summary>
    /// Groups device types into classes; a value not listed, such as one added to the enum later,
    /// throws InvalidOperationException.
    /// </summary>
    Zalsabex.Broker.Api.DeviceClass _DeviceTypeToDeviceClass(Zalsabex.Broker.Api.DeviceType c)  
    {
      switch (c) {
        case Zalsabex.Broker.Api.DeviceType.AndroidPhone:
        case Zalsabex.Broker.Api.DeviceType.iOSPhone:
          return Zalsabex.Broker.Api.DeviceClass.Phone;
        case Zalsabex.Broker.Api.DeviceType.Touchpad:
        case Zalsabex.Broker.Api.DeviceType.AndroidTablet:
        case Zalsabex.Broker.Api.DeviceType.iOSTablet:
          return Zalsabex.Broker.Api.DeviceClass.Tablet;
        case Zalsabex.Broker.Api.DeviceType.PC:
          return Zalsabex.Broker.Api.DeviceClass.PC;
        case Zalsabex.Broker.Api.DeviceType.ValbedorAppliance:
        case Zalsabex.Broker.Api.DeviceType.JalvonoAmp1:
        case Zalsabex.Broker.Api.DeviceType.TeldeVel:
          return Zalsabex.Broker.Api.DeviceClass.Appliance;
        case Zalsabex.Broker.Api.DeviceType.Unknown:
          return Zalsabex.Broker.Api.DeviceClass.Unknown;
        default:
          throw new InvalidOperationException();
      }
    }

    public Zalsabex.Broker.Api.DeviceType DeviceType { get => _state.Config.DeviceType; }
    /// <summary>
    /// Derived from Config each time it is read rather than stored.
    /// </summary>
    public Zalsabex.Broker.Api.DeviceClass DeviceClass { get => _DeviceTypeToDeviceClass(_state.Config.DeviceType); }

    public bool EnableValbedorStreamingSupported
    {
      get
      {
        return _state.Config.ValbedorStreamingSupported;
      }
    }

    public bool EnableValbedorStreamingDefault
    {
      get
      {
        return _state.Config.ValbedorStreamingDefault;
      }
    }

    /// <summary>
    /// The in-memory value, which is false when the feature is unsupported, whatever is stored.
    /// </summary>
    public bool EnableValbedorStreaming
    {
      get
      {
        return Read(self => self._enable_valbedor_streaming);
      }
    }

    public bool EnableSqueezeboxSupported
    {
      get
      {
        return _state.Config.SqueezeboxSupported;
      }
    }

    public bool EnableSqueezeboxDefault
    {
      get
      {
        return _state.Config.SqueezeboxDefault;
      }
    }

    public bool EnableSqueezebox
    {
      get
      {
        return Read(self => self._enable_squeezebox);
      }
    }

    public bool NetworkHasSqueezeboxActivity
    {
      get
      {
        return Read(self => self._network_has_squeezebox_activity);
      }
    }

    /// <summary>
    /// Held in memory only; Changed is raised only when the value actually flips.
    /// </summary>
    internal void SetNetworkHasSqueezeboxActivity(bool value)
    {
      Post(() => {
        if (value != _network_has_squeezebox_activity)
        {
          WriteBarrier();
          _network_has_squeezebox_activity = value;
          OnChanged();
        }
      });
    }

    public bool AnalysisSupported
    {
      get
      {
        return _state.Config.AnalysisSupported;
      }
    }

    public Zalsabex.Broker.Api.AnalysisSpeed AnalysisSpeedDefault
    {
      get
      {
        return _state.Config.AnalysisSpeedDefault;
      }
    }

    public Zalsabex.Broker.Api.AnalysisSpeed AnalysisSpeed
    {
      get
      {
        return Read(self => self._audioanalysis_speed);
      }
    }

    /// <summary>
    /// Direct field read that skips Read; ParallelAnalysis and ShouldScheduleBackgroundAnalysis
    /// read the same field directly too.
    /// </summary>
    public Zalsabex.Broker.Api.AnalysisSpeed VolatileAnalysisSpeed
    {
      get
      {
        return _audioanalysis_speed;
      }
    }

    public bool OnDemandAnalysisSpeedSupported
    {
      get
      {
        return _state.Config.AnalysisSupported;
      }
    }

    public Zalsabex.Broker.Api.AnalysisSpeed OnDemandAnalysisSpeedDefault
    {
      get
      {
        return _state.Config.OnDemandAnalysisSpeedDefault;
      }
    }

    public Zalsabex.Broker.Api.AnalysisSpeed OnDemandAnalysisSpeed
    {
      get
      {
        return Read(self => self._ondemand_audioanalysis_speed);
      }
    }

    /// <summary>
    /// Internal direct read of the on-demand speed, skipping Read.
    /// </summary>
    internal Zalsabex.Broker.Api.AnalysisSpeed VolatileOnDemandAnalysisSpeed
    {
      get
      {
        return _ondemand_audioanalysis_speed;
      }
    }

    public bool ParallelAnalysisSupported
    {
      get
      {
        return _state.Config.AnalysisSupported;
      }
    }

    public int ParallelAnalysisDefault
    {
      get
      {
        return _state.Config.AnalysisParallelDefault;
      }
    }

    /// <summary>
    /// Reports zero workers while the speed is Scheduled, scheduling is enabled in BackgroundWork
    /// and the current time falls outside the user window; otherwise it returns the stored count,
    /// e.g. 4 inside the window and 0 outside it.
    /// </summary>
    public int ParallelAnalysis
    {
      get
      {
        var parallelAnalysis = Read(self => self._audioanalysis_parallel);

        if (_audioanalysis_speed == Zalsabex.Broker.Api.AnalysisSpeed.Scheduled && _state.BackgroundWork.BackgroundWorkSchedulingEnabled &&
        !_state.BackgroundWork.IsWithinUserBackgroundUpdateTimeWindow) {
          return 0;
        }

        return parallelAnalysis;
      }
    }

    public int ParallelAnalysisMaxValue
    {
      get
      {
        return _state.Config.AnalysisParallelMax;
      }
    }

    /// <summary>
    /// True only for the Scheduled speed; Off and all other speeds return false.
    /// </summary>
    public bool ShouldScheduleBackgroundAnalysis
    {
      get
      {
        return _audioanalysis_speed == Zalsabex.Broker.Api.AnalysisSpeed.Scheduled;
      }
    }

    public bool UpdatesSupported
    {
      get
      {
        return Zalsabex.Updates.Instance.IsSupported;
      }
    }

    public Zalsabex.Broker.Api.UpdateMode UpdateModeDefault
    {
      get
      {
        return _state.Config.UpdateModeDefault;
      }
    }

    public Zalsabex.Broker.Api.UpdateMode UpdateMode
    {
      get
      {
        return Read(self => self._update_mode);
      }
    }

    public bool EnableServerSupported
    {
      get
      {
        return _state.Config.ServerSupported;
      }
    }

    public bool EnableServerDefault
    {
      get
      {
        return _state.Config.ServerDefault;
      }
    }

    public bool EnableServer
    {
      get
      {
        return Read(self => self._enable_server);
      }
    }

    /// <summary>
    /// Throws inside the posted lambda when the server is unsupported; an unchanged value returns
    /// without raising Changed.
    /// </summary>
    public void SetEnableServer(bool enable)
    {
      Post(() => {
        if (!EnableServerSupported)
        {
          throw new InvalidOperationException("attempted to set unsupported setting");
        }

        if (_enable_server == enable)
        {
          return;
        }

        WriteBarrier();
        // One assignment updates both the persisted property and the field.
        _enable_server = _prop_enable_server.Bool = enable;
        OnChanged();
      });
    }

    /// <summary>
    /// Evaluated live on each access, so it can change between calls without this object being
    /// notified except through the constructor's subscription.
    /// </summary>
    public bool BitsEditorAllowed => BitsEditorGate.IsAllowed;

    public bool BitsEditorEnabled
    {
      get
      {
        // True only when the flag is set and the gate currently allows it, so a later denial hides
        // a stale true.
        return Read(self => self._bits_editor_enabled) && BitsEditorAllowed;
      }
    }

    /// <summary>
    /// Queried from Bits on each read, not cached here.
    /// </summary>
    public int BitsOverrideCount => Zalsabex.BitsManagement.Bits.DeclaredOverrideCount();

    /// <summary>
    /// Changes no field; it only raises Changed so listeners re-read BitsOverrideCount.
    /// </summary>
    internal void OnBitsOverridesChanged()
    {
      Post(() => {
        WriteBarrier();
        OnChanged();
      });
    }

    /// <summary>
    /// Enabling is refused when the gate disallows it, while disabling is always accepted; the flag
    /// is not written to storage, so it starts false on every run.
    /// </summary>
    public void SetBitsEditorEnabled(bool enable)
    {
      Post(() => {
        if (enable && !BitsEditorAllowed) {
          throw new InvalidOperationException("the bits editor is not allowed on this core");
        }

        if (_bits_editor_enabled == enable)
        {
          return;
        }

        WriteBarrier();
        _bits_editor_enabled = enable;
        OnChanged();
      });
    }

    public void SetEnableValbedorStreaming(bool enable)
    {
      Post(() => {
        if (!EnableValbedorStreamingSupported)
        {
          throw new InvalidOperationException("attempted to set unsupported setting");
        }

        if (_enable_valbedor_streaming == enable)
        {
          return;
        }

        WriteBarrier();
        _enable_valbedor_streaming = _prop_enable_valbedor_streaming.Bool = enable;
        OnChanged();
      });
    }

    public void SetEnableSqueezebox(bool enable)
    {
      Post(() => {
        if (!EnableSqueezeboxSupported)
        {
          throw new InvalidOperationException("attempted to set unsupported setting");
        }

        if (_enable_squeezebox == enable)
        {
          return;
        }

        WriteBarrier();
        _enable_squeezebox = _prop_enable_squeezebox.Bool = enable;
        OnChanged();
      });
    }

    /// <summary>
    /// There is no same-value check, so Changed fires on every call. The callback runs inside the
    /// posted lambda, and if updates are unsupported the throw comes first and the callback is
    /// never called.
    /// </summary>
    public void SetUpdateMode(Zalsabex.Broker.Api.UpdateMode mode, Base.ResultCallback cb_result)
    {
      Post(() => {
        if (!UpdatesSupported)
        {
          throw new InvalidOperationException("attempted to set unsupported setting");
        }
        WriteBarrier();
        _update_mode = mode;
        _prop_update_mode.String = mode.ToString();

        OnChanged();

        cb_result(Base.Status.Success);
      });
    }

    /// <summary>
    /// Any speed is accepted and persisted without an equality check, so Changed fires even when
    /// nothing changes.
    /// </summary>
    public void SetOnDemandAnalysisSpeed(Zalsabex.Broker.Api.AnalysisSpeed speed)
    {
      Post(() => {
        if (!AnalysisSupported)
        {
          throw new InvalidOperationException("attempted to set unsupported setting");
        }

        WriteBarrier();
        _ondemand_audioanalysis_speed = speed;
        _prop_ondemand_audioanalysis_speed.String = speed.ToString();

        OnChanged();
      });
    }

    /// <summary>
    /// Same pattern as the on-demand setter; this is the speed that ParallelAnalysis and
    /// ShouldScheduleBackgroundAnalysis consult.
    /// </summary>
    public void SetAnalysisSpeed(Zalsabex.Broker.Api.AnalysisSpeed speed)
    {
      Post(() => {
        if (!AnalysisSupported)
        {
          throw new InvalidOperationException("attempted to set unsupported setting");
        }

        WriteBarrier();
        _audioanalysis_speed = speed;
        _prop_audioanalysis_speed.String = speed.ToString();

        OnChanged();
      });
    }

    /// <summary>
    /// Stores the count as given: the ProcessorCount cap applies only when loading in the
    /// constructor, so a value above the core count is used as is until restart.
    /// </summary>
    public void SetParallelAnalysis(int parallel)
    {
      Post(() => {
        if (!AnalysisSupported)
        {
          throw new InvalidOperationException("attempted to set unsupported setting");
        }

        WriteBarrier();
        _audioanalysis_parallel = parallel;
        _prop_audioanalysis_parallel.Int = parallel;

        OnChanged();
      });
    }

    /// <summary>
    /// Uses the Post overload that supplies the caller's ClientContext, so the result callback can
    /// be posted back to it.
    /// </summary>
    public void SetMachineName(string machinename, Base.ResultCallback cb_result)
    {
      SharedObject<Settings, MiscThread>.Post((ClientContext clientcx)=> {
        WriteBarrier();
        // Trimming comes first, so "  " becomes empty and deletes the stored name, reverting to
        // MachineNameDefault; " Den " is stored as "Den".
        machinename = machinename == null ? null : machinename.Trim();
        if (String.IsNullOrEmpty(machinename)) {
          _prop_machine_name.Delete();
          _machine_name = MachineNameDefault;
        } else {
          _prop_machine_name.String = machinename;
          _machine_name = machinename;
        }
        // The device map gets the effective name, which is the default when the stored name was
        // cleared.
        DeviceMap.Instance.ChangeMyInfo("broker_name", _machine_name);

        OnChanged();
        OnMachineNameChanged();

        // The result goes back through the client context and is always Success, since nothing
        // above reports failure.
        clientcx.Post(()=>{
          cb_result(Base.Status.Success);
        });
      });
    }

    /// <summary>
    /// Invoked after each field change, and in a few places with no field change, so handlers
    /// should re-read whichever values they need.
    /// </summary>
    internal void OnChanged()
    {
      FireEvent(ChangedEvent, (h)=>{h(this);});
    }

    internal void OnMachineNameChanged()
    {
      FireEvent(MachineNameChangedEvent, (h)=>{h(this);});
    }
  }
}
