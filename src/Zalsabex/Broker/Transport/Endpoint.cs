/*
 * Models one audio output endpoint owned by the transport thread. It binds an optional endpoint
 * integration and audio device, then derives its visible state from them: volume and source
 * controls, volume range and limits, branding, products, link candidates and name. Change
 * notifications from the integration, the device config and the controls only call Dirty(), so the
 * work is batched and done in ev_threadexit, which then raises OnChanged. Public API calls Post
 * their work onto the owning thread and answer through the client context, while getters go
 * through Read. Volume limits are stored in settings and checked against the current control
 * range.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Zalsabex.Logging;
using Zalsabex.Storage;
using Eldelin;
using MusicDb;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalsabex.Broker.Transport
{
  /// <summary>
  /// Read and WriteBarrier come from the SharedObject base. Copy uses MemberwiseClone, which makes
  /// a shallow copy, so a copy shares lists such as _source_controls with the instance it came
  /// from.
  /// </summary>
  public class Endpoint : SharedObject<Endpoint, TransportThread>, Zalsabex.Broker.Api.Endpoint, IDisposable
  {
    #region Logging

    /// <summary>
    /// Each logging helper adds the "[ep] " prefix so endpoint messages can be told apart in the
    /// shared log.
    /// </summary>
    void WriteTrace(string s)
    {
      Base.Log.WriteTrace("[ep] " + s);
    }
    void WriteTrace(string s, params object[] args)
    {
      Base.Log.WriteTrace("[ep] " + string.Format(s, args));
    }
    void WriteWarning(string s)
    {
      Base.Log.WriteWarning("[ep] " + s);
    }
    void WriteWarning(string s, params object[] args)
    {
      Base.Log.WriteWarning("[ep] " + string.Format(s, args));
    }
    #endregion

    public bool SupportsSourceControls => true;

    /// <summary>
    /// These are the API wrappers that ev_threadexit rebuilds whenever the underlying source
    /// controls change.
    /// </summary>
    public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SourceControl> SourceControls
    {
      get => _api_sourcecontrols;
    }

    /// <summary>
    /// This is the key for config entries, the per-endpoint settings names and the SignalPath.
    /// </summary>
    readonly Sooid _endpointid;
    readonly Module _module;
    EndpointType _type;
    EndpointIntegration _epintegration;
    IAudioDevice _device;
    VolumeControlType _volumecontroltype;
    bool _ismuted;
    bool _supportsstandby;
    bool _isstandby;
    bool _supportssourceselection;
    double _minvolume;
    double _maxvolume;
    double _volume;
    double _volume_step;
    /// <summary>
    /// This is the last ComputedName that ev_threadexit published. Comparing against it decides
    /// when to re-log and cache the name.
    /// </summary>
    string? _name;
    /// <summary>
    /// The user-set name loaded from config. It takes precedence over every other name source.
    /// </summary>
    string? _custom_name;
    /// <summary>
    /// The name saved from an earlier run. It is used only while no integration is attached.
    /// </summary>
    string? _cached_name;
    Zalsabex.Audio.AudioDeviceBranding? _bridge_branding;
    Zalsabex.Audio.AudioDeviceBranding? _branding;
    Zalsabex.Audio.AudioDeviceBranding? _transducer_branding;
    Product? _bridge_product;
    Product? _product;
    Product? _transducer_product;
    /// <summary>
    /// Dirty() sets this flag and ev_threadexit clears it. While it is false, ev_threadexit skips
    /// the whole recompute block.
    /// </summary>
    bool _dirty;
    bool _isdisposed;
    Zone? _zone;
    string _descriptivename;
    string? _iconkey;
    Guid? _private_to_machine_id;

    /// <summary>
    /// The integration-backed controls exist only while both an integration and a device are set,
    /// as arranged in Setup.
    /// </summary>
    IVolumeControl? _epintegration_volumecontrol;
    ISourceControl? _epintegration_sourcecontrol;
    /// <summary>
    /// These external controls come from the device's CommonConfig. When an external volume control
    /// is present, it replaces the integration volume control.
    /// </summary>
    ExternalVolumeControl? _ext_volumecontrol;
    List<ExternalSourceControl> _ext_sourcecontrols = new();
    /// <summary>
    /// The volume control actually in use, chosen in ev_threadexit. It is kept so its Changed
    /// handler can be detached when the choice changes.
    /// </summary>
    IVolumeControl? _volumecontrol;
    List<ISourceControl> _source_controls = new();
    SharedList<Zalsabex.Broker.Api.SourceControl, TransportThread> _api_sourcecontrols = new();
    protected readonly SignalPath _signalpath;
    readonly SharedList<Zalsabex.Broker.Api.Endpoint, TransportThread> _linkcandidates = new();

    /// <summary>
    /// The zone state from the previous ev_threadexit. Autosleep uses it to detect the move from
    /// active to inactive.
    /// </summary>
    ZoneState? _last_zone_state;
    /// <summary>
    /// Each scheduled autosleep timer captures this value. Incrementing it makes any earlier
    /// pending timer a no-op.
    /// </summary>
    int _auto_sleep_seq;
    bool _is_auto_sleep_enabled;

    /// <summary>
    /// The signal path is kept in four groups so that UpdateSignalPath can replace one group and
    /// leave the others as they are.
    /// </summary>
    readonly List<SignalPathElement> _sourceelements = new();
    readonly List<SignalPathElement> _outputelements = new();
    readonly List<SignalPathElement> _postoutputelements = new();
    readonly List<SignalPathElement> _preoutputelements = new();

    EldelinSettings _setting_volume_hard_limit_min;
    EldelinSettings _setting_volume_hard_limit_max;
    EldelinSettings _setting_volume_soft_limit;
    EldelinRegistry _reg_did_report_volume_limits;
    /// <summary>
    /// A null limit means the control's own min or max range applies, through the VolumeHardLimit
    /// and VolumeSoftLimit getters.
    /// </summary>
    double? _volume_hard_limit_min;
    double? _volume_hard_limit_max;
    double? _volume_soft_limit;

    /// <summary>
    /// This counter only increases, so each new SourceControl wrapper created by this instance gets
    /// a distinct key.
    /// </summary>
    int _sourcecontrolkeygen;

    /// <summary>
    /// _fake_volume holds the last requested volume until its one-second timer clears it.
    /// _inc_volume_seq makes sure only the newest timer does that.
    /// </summary>
    int _inc_volume_seq;
    double? _fake_volume;

    /// <summary>
    /// This logger is gated by a bits flag, so the volume debug lines appear only when that flag is
    /// on.
    /// </summary>
    private readonly Logger VolumeLog = new Logger(
        "volume_debug",
        "volume_debug",
        Zalsabex.BitsManagement.Bits.Gate("zalsabex.broker.set_volume_debugging"));

    public Endpoint(State state, Module module, Sooid endpointid, string descriptivename, EndpointType type, EndpointIntegration? epintegration = null, IAudioDevice? device = null)
    {
      _module = module;
      _type = type;
      _endpointid = endpointid;
      _descriptivename = descriptivename;

      // The signal path is created first, and its processing-speed summaries feed the analytics
      // report.
      _signalpath = new SignalPath(_endpointid);
      _signalpath.ProcessingSpeedSessionEnded += AnalyticsReportProcessingSpeed;

      // Setup wires up the integration and device handlers before the config is saved and loaded.
      Setup(device, epintegration);

      _module.Config.SaveEndpointData(_endpointid, _type, _descriptivename);
      _module.Config.TryLoadEndpointName(_endpointid, out _custom_name);
      _module.Config.TryLoadCachedEndpointName(_endpointid, out _cached_name);
      // The icon key is looked up under a separate id built from the endpoint's GUID data.
      _module.Config.TryLoadZoneIconKey(new Sooid(22, _endpointid.GuidData),
          out _iconkey);

      // Starting dirty makes the first ev_threadexit compute every derived field.
      _dirty = true;

      // Every settings key embeds the encoded endpoint id, so the stored limits are kept per
      // endpoint.
      var keyid = Sooid.Encode(endpointid);
      _setting_volume_hard_limit_min =
          new EldelinSettings("endpoint_" + keyid + "_volume_hard_limit_min");
      _setting_volume_hard_limit_max =
          new EldelinSettings("endpoint_" + keyid + "_volume_hard_limit_max");
      _setting_volume_soft_limit =
          new EldelinSettings("endpoint_" + keyid + "_volume_soft_limit");
      _reg_did_report_volume_limits = new EldelinRegistry(
          "Core",
          "endpoint_" + keyid + "_did_report_volume_limits");

      // A limit is loaded only when its setting exists; otherwise it stays null and the control
      // range applies.
      _volume_hard_limit_min =
          _setting_volume_hard_limit_min.Exists
              ? _setting_volume_hard_limit_min.Double
              : null;
      _volume_hard_limit_max =
          _setting_volume_hard_limit_max.Exists
              ? _setting_volume_hard_limit_max.Double
              : null;
      _volume_soft_limit =
          _setting_volume_soft_limit.Exists ? _setting_volume_soft_limit.Double : null;
    }

    /// <summary>
    /// A null argument leaves its group unchanged, while an empty sequence clears it. For example,
    /// UpdateSignalPath(source: [a], output: [b]) publishes a, then the kept preoutput elements,
    /// then b, then the kept postoutput elements.
    /// </summary>
    internal void UpdateSignalPath(
        IEnumerable<SignalPathElement>? source = null,
        IEnumerable<SignalPathElement>? preoutput = null,
        IEnumerable<SignalPathElement>? output = null,
        IEnumerable<SignalPathElement>? postoutput = null)
    {
      if (source != null)
      {
        _sourceelements.Replace(source);
      }
      if (preoutput != null)
      {
        _preoutputelements.Replace(preoutput);
      }
      if (output != null)
      {
        _outputelements.Replace(output);
      }
      if (postoutput != null)
      {
        _postoutputelements.Replace(postoutput);
      }
      // With no source elements the published path is empty, even when the other groups still hold
      // elements.
      if (_sourceelements.Count > 0)
      {
        _signalpath.Update(_sourceelements.Concat(_preoutputelements).Concat(_outputelements).Concat(_postoutputelements));
      }
      else
      {
        _signalpath.Update(Array.Empty<SignalPathElement>());
      }
    }

    /// <summary>
    /// This empties only the source and output groups. SignalPath itself is not updated here; the
    /// next UpdateSignalPath does that, and with no source elements it publishes an empty path.
    /// </summary>
    internal void ClearSignalPath()
    {
      _sourceelements.Clear();
      _outputelements.Clear();
    }

    public string? IconKey
    {
      get => Read(self => self._iconkey);
      // Dirty runs WriteBarrier before the field is written.
      set { Dirty(); _iconkey = value; }
    }

    public override string ToString()
    {
      // Availability is computed directly from the fields here rather than through Read.
      return string.Format("{0} ({1}) [IsAvailable={2}]", _descriptivename, _endpointid, _epintegration != null && _device != null ? true : false);
    }

    public string LogTag => ComputedName ?? _descriptivename;

    /// <summary>
    /// Setup may return early when the integration and device are unchanged, but the type and
    /// descriptive name are still replaced and saved.
    /// </summary>
    public void Update(EndpointType type, string descriptivename, EndpointIntegration? epintegration, IAudioDevice? device)
    {
      Dirty();
      _type = type;
      _descriptivename = descriptivename;
      Setup(device, epintegration);

      _module.Config.SaveEndpointData(_endpointid, _type, _descriptivename);
    }

    private void Setup(IAudioDevice? device, EndpointIntegration? epintegration)
    {
      // When the integration and device are the same as before, this skips re-subscribing, so no
      // handler is attached twice.
      if (_epintegration == epintegration && _device == device)
      {
        return;
      }

      Dirty();

      // Handlers are detached from the old integration before the field is replaced, so it can no
      // longer mark this endpoint dirty.
      if (_epintegration != null)
      {
        _epintegration.TransportControl -= ev_epintegration_transportcontrol;
        _epintegration.TransportSeek -= ev_epintegration_transportseek;
        _epintegration.Changed -= ev_epintegration_changed;
      }

      _epintegration = epintegration;
      if (_epintegration != null)
      {
        _epintegration.TransportControl += ev_epintegration_transportcontrol;
        _epintegration.TransportSeek += ev_epintegration_transportseek;
        _epintegration.Changed += ev_epintegration_changed;
      }

      if (_device != null)
      {
        _device.CommonConfig.Changed -= ev_commonconfig_changed;
      }

      _device = device;
      if (_device != null)
      {
        // The handler is attached before Init, so any Changed event raised by Init is already
        // caught.
        _device.CommonConfig.Changed += ev_commonconfig_changed;
        _device.CommonConfig.Init();
      }

      // The integration-backed volume and source controls need both parts. If either is missing,
      // they are dropped.
      if (_epintegration != null && _device != null)
      {
        _epintegration_volumecontrol = new EndpointIntegrationVolumeControl(_device, _epintegration);
        _epintegration_sourcecontrol = new EndpointIntegrationSourceControl(_device, _epintegration);
      }
      else
      {
        _epintegration_volumecontrol = null;
        _epintegration_sourcecontrol = null;
      }
    }

    /// <summary>
    /// The first time the endpoint joins a zone, any stored limits are reported once. The registry
    /// flag is then set, even when there are no limits, so later zone changes never report again.
    /// </summary>
    internal void SetZone(Zone? zone)
    {
      Dirty();
      _zone = zone;

      if (zone != null && !_reg_did_report_volume_limits.Bool)
      {
        if (_volume_hard_limit_min.HasValue
            || _volume_hard_limit_max.HasValue
            || _volume_soft_limit.HasValue)
        {
          // _zone is assigned before this call, so the report is not skipped by its null-zone
          // guard.
          AnalyticsReportVolumeLimits(false);
        }
        _reg_did_report_volume_limits.Bool = true;
      }
    }

    protected override Endpoint? Copy()
    {
      return (Endpoint?)MemberwiseClone();
    }

    void ev_epintegration_changed(EndpointIntegration epintegration)
    {
      Dirty();
    }

    void ev_commonconfig_changed(AudioDeviceCommonConfig commonconfig)
    {
      Dirty();
    }

    void ev_extvolumecontrol_changed(Zalsabex.Broker.Api.ExternalVolumeControl evc)
    {
      Dirty();
    }

    void ev_extsourcecontrol_changed(Zalsabex.Broker.Api.ExternalSourceControl isc)
    {
      Dirty();
    }

    void ev_volumecontrol_changed(IVolumeControl ivc)
    {
      Dirty();
    }

    void ev_sourcecontrol_changed(ISourceControl isc)
    {
      Dirty();
    }

    /// <summary>
    /// A source control losing its source is reported as a non-user loss.
    /// </summary>
    void ev_sourcecontrol_lostsource(ISourceControl isc, string? reason)
    {
      OnLostCurrentSource(false);
      Dirty();
    }

    internal IAudioDevice? Device
    {
      get => _device;
    }

    Zalsabex.Broker.Api.AudioDevice? Zalsabex.Broker.Api.Endpoint.Device
    {
      get => Read(self => self._device as Zalsabex.Broker.Api.AudioDevice);
    }

    /// <summary>
    /// This runs when the owning thread finishes a unit of work. The recompute block runs only when
    /// something called Dirty, while the autosleep and name handling below it run on every call.
    /// </summary>
    internal void ev_threadexit()
    {
      if (_dirty)
      {
        _dirty = false;
        _zone?.Dirty();

        // Candidates are sorted by EndpointId so that SequenceEqual compares a stable order. The
        // shared list is replaced only when the set actually differs.
        var linkcandidates = _module.Endpoints
            .Where(x => ZonePlayerFactory.CanLink(this, x))
            .OrderBy(x => x.EndpointId)
            .ToList();
        if (!linkcandidates.SequenceEqual(_linkcandidates))
        {
          _linkcandidates.Replace(linkcandidates);
        }

        // With no device, every external control is detached and dropped, so their events stop
        // marking this endpoint dirty.
        if (_device == null)
        {
          if (_ext_volumecontrol != null)
          {
            _ext_volumecontrol.Changed -= ev_extvolumecontrol_changed;
          }
          foreach (var x in _ext_sourcecontrols)
          {
            x.Changed -= ev_extsourcecontrol_changed;
          }
          _ext_volumecontrol = null;
          _ext_sourcecontrols.Clear();
        }
        else
        {
          // The external volume control is re-read on every dirty pass. The old handler is removed
          // first so that re-subscribing the same object does not add a second handler.
          if (_ext_volumecontrol != null)
          {
            _ext_volumecontrol.Changed -= ev_extvolumecontrol_changed;
          }
          _ext_volumecontrol = _device.CommonConfig.ExternalVolumeControl;
          if (_ext_volumecontrol != null)
          {
            _ext_volumecontrol.Changed += ev_extvolumecontrol_changed;
          }

          // The external source controls are rewired only when the config's list differs from the
          // list held here.
          if (!_device.CommonConfig.ExternalSourceControls.SequenceEqual(_ext_sourcecontrols))
          {
            foreach (var x in _ext_sourcecontrols)
            {
              x.Changed -= ev_extsourcecontrol_changed;
            }
            _ext_sourcecontrols = _device.CommonConfig.ExternalSourceControls.ToList();
            foreach (var x in _ext_sourcecontrols)
            {
              x.Changed += ev_extsourcecontrol_changed;
            }
          }
        }

        // An external volume control takes precedence over the integration one. When an external
        // control is set but its VolumeControl is null, the result is no control at all.
        IVolumeControl? volumecontrol =
            _ext_volumecontrol == null ?
            _epintegration_volumecontrol :
            _ext_volumecontrol.VolumeControl;
        if (volumecontrol != _volumecontrol)
        {
          if (_volumecontrol != null)
          {
            _volumecontrol.Changed -= ev_volumecontrol_changed;
          }
          _volumecontrol = volumecontrol;
          if (_volumecontrol != null)
          {
            _volumecontrol.Changed += ev_volumecontrol_changed;
          }
        }

        // The integration source control comes first, followed by the external ones, and nulls are
        // dropped. This order also decides which standby-capable control is picked below.
        var source_controls = new[] { _epintegration_sourcecontrol }.Concat(_ext_sourcecontrols.Select(x => x.SourceControl)).Where(x => x != null).ToList();
        if (!source_controls.SequenceEqual(_source_controls))
        {
          foreach (var x in _source_controls)
          {
            x.Changed -= ev_sourcecontrol_changed;
            x.LostSource -= ev_sourcecontrol_lostsource;
          }
          _source_controls.Replace(source_controls);
          foreach (var x in _source_controls)
          {
            x.Changed += ev_sourcecontrol_changed;
            x.LostSource += ev_sourcecontrol_lostsource;
          }

          // Existing API wrappers are looked up by their underlying control and reused, so they
          // keep their keys. For example, with [A→"1", B→"2"] and new controls [B, C], B keeps "2"
          // and C gets "3".
          var old_apicontrols =
              _api_sourcecontrols.ToDictionary(
                  x => ((SourceControl)x).SourceControlImp);
          _api_sourcecontrols.Replace(
              from x in _source_controls
              select old_apicontrols.TryGetValue(x, out var control) ?
                  control :
                  new SourceControl(
                      this,
                      x,
                      (++_sourcecontrolkeygen).ToString()));
        }
        // Every wrapper gets its own thread-exit pass, whether or not the list changed.
        foreach (var x in _api_sourcecontrols)
        {
          ((SourceControl)x).ev_threadexit();
        }

        // Integration-provided state is read only when both _epintegration and _device are present,
        // which matches IsAvailable.
        if (_epintegration != null && _device != null)
        {
          // Integration state is read only when the endpoint is available; it is cleared in the
          // else branch.
          if (_volumecontrol != null)
          {
            _volumecontroltype = _volumecontrol.Type;
            _minvolume = _volumecontrol.MinVolume;
            _maxvolume = _volumecontrol.MaxVolume;
            _volume = _volumecontrol.Volume;
            _volume_step = _volumecontrol.VolumeStep;
            _ismuted = _volumecontrol.IsMuted;
          }
          else
          {
            _volumecontroltype = VolumeControlType.None;
            _minvolume = 0.0;
            _maxvolume = 0.0;
            _volume = 0.0;
            _ismuted = false;
          }

          // The first standby-capable source control in list order decides standby state. Source
          // selection counts as supported only when such a control exists.
          var standbycapablesc = _source_controls.Where(x => x.SupportsStandby).FirstOrDefault();
          if (standbycapablesc != null)
          {
            _isstandby = standbycapablesc.Status == SourceControlStatus.Standby;
            _supportsstandby = standbycapablesc.SupportsStandby;
            _supportssourceselection = true;
          }
          else
          {
            _isstandby = false;
            _supportsstandby = false;
            _supportssourceselection = false;
          }

          _private_to_machine_id = _epintegration.PrivateToMachineId;

          _branding = _epintegration.Branding;
          _bridge_branding = _epintegration.BridgeBranding;
          _transducer_branding = _device.CommonConfig.DspConfig.TransducerBranding;
          // An override on the device replaces product autodetection for both the product and the
          // bridge product.
          if (_device.OverrideProduct)
          {
            _bridge_product = _device.OverrideBridgeProductValue;
            _product = _device.OverrideProductValue;
          }
          else
          {
            _module.DeviceDb.Autodetect(_device.AutodetectData, out _product, out _bridge_product);
          }
          // The transducer product comes from the DSP config, with autodetection used only when
          // that value is null.
          _transducer_product = _device.CommonConfig.DspConfig.TransducerProduct;
          if (_transducer_product == null)
          {
            _module.DeviceDb.Autodetect(_device.CommonConfig.DspConfig.TransducerAutodetectData, out _transducer_product);
          }
        }
        else
        {
          _volumecontroltype = VolumeControlType.None;
          _minvolume = 0.0;
          _maxvolume = 0.0;
          _volume = 0.0;
          _ismuted = false;
          _isstandby = false;
          _supportsstandby = false;
          _supportssourceselection = false;
          _private_to_machine_id = null;
          _branding = null;
          _bridge_branding = null;
          _transducer_branding = null;
        }

        // Limit sanitising runs only for these three control types, and it compares against the
        // volume range refreshed just above.
        if (VolumeControlType == VolumeControlType.Other
            || VolumeControlType == VolumeControlType.DigitalAttenuationDb
            || VolumeControlType == VolumeControlType.HiddenNumber)
        {
          // Equal hard min and max are cleared together with the soft limit. This happens in
          // memory only, so the stored settings remain. For example, min=max=40 leaves all three
          // null.
          if (_volume_hard_limit_min == _volume_hard_limit_max &&
              _volume_hard_limit_min != null)
          {
            _volume_hard_limit_min = _volume_hard_limit_max = null;
            _volume_soft_limit = null;
          }
          // Limits are checked against the control's double range. A limit that falls outside the
          // device's current range is deleted from settings as well as from memory.
          if (_volume_hard_limit_min < MinVolumeDouble)
          {
            _volume_hard_limit_min = null;
            _setting_volume_hard_limit_min.Delete();
            WriteWarning("invalidating out of range hard limit min");
          }
          // A comparison with a null limit is false, so unset limits pass every check untouched.
          if (_volume_hard_limit_min > MaxVolumeDouble)
          {
            _volume_hard_limit_min = null;
            _setting_volume_hard_limit_min.Delete();
            WriteWarning("invalidating out of range hard limit min");
          }
          if (_volume_hard_limit_max < MinVolumeDouble)
          {
            _volume_hard_limit_max = null;
            _setting_volume_hard_limit_max.Delete();
            WriteWarning("invalidating out of range hard limit max");
          }
          if (_volume_hard_limit_max > MaxVolumeDouble)
          {
            _volume_hard_limit_max = null;
            _setting_volume_hard_limit_max.Delete();
            WriteWarning("invalidating out of range hard limit max");
          }
          // The soft limit is checked against the effective hard limits. These fall back to the
          // control range when a hard limit was just cleared. For example, soft 60 with a cleared
          // max on a 0–100 range is kept.
          if (_volume_soft_limit < VolumeHardLimitMin)
          {
            _volume_soft_limit = null;
            _setting_volume_soft_limit.Delete();
            WriteWarning("invalidating out of range soft limit");
          }
          if (_volume_soft_limit > VolumeHardLimitMax)
          {
            _volume_soft_limit = null;
            _setting_volume_soft_limit.Delete();
            WriteWarning("invalidating out of range soft limit");
          }
          // This compares effective bounds, so a null side uses the control range. For example,
          // hard max 0 with no hard min on a range starting at 0 gives 0 == 0, and both hard
          // limits are dropped in memory.
          if ((_volume_hard_limit_max ?? _maxvolume) == (_volume_hard_limit_min ?? _minvolume))
          {
            WriteWarning("invalidating volume range with same min/max");
            _volume_hard_limit_min = null;
            _volume_hard_limit_max = null;
          }
        }

        // This fires once per dirty pass, after every derived field has been updated.
        OnChanged();
      }

      // IsAvailable guarantees _device is non-null in this block.
      if (IsAvailable && _zone != null)
      {
        if (_device.CommonConfig.AutoSleepSeconds.HasValue)
        {
          // Autosleep is scheduled only on the change from Playing or Paused to any other state. A
          // zone that stays inactive does not reschedule.
          if (!IsActive(_zone.State) && IsActive(_last_zone_state))
          {
            int seq = ++_auto_sleep_seq;
            Eldelin.Debug.WriteInfo($"[transport/autosleep] scheduling autosleep for {this} in {_device.CommonConfig.AutoSleepSeconds} seconds");
            // The delay is in milliseconds. For example, an AutoSleepSeconds of 900 gives a 900000
            // ms timer.
            CallingThread.Current.AddOneShotTimer(
                (long)(_device.CommonConfig.AutoSleepSeconds.Value * 1000),
                () =>
                {
                  // The timer gives up if a newer timer was scheduled, the endpoint left its zone,
                  // or the zone became active again.
                  if (seq != _auto_sleep_seq || _zone == null || IsActive(_zone.State))
                  {
                    Eldelin.Debug.WriteInfo($"[transport/autosleep] autosleep canceled for {this}");
                    return;
                  }
                  foreach (var sc in _source_controls)
                  {
                    // Only controls that support standby and are currently selected are put into
                    // standby; the rest are logged and skipped.
                    if (sc.SupportsStandby && sc.Status == SourceControlStatus.Selected)
                    {
                      Eldelin.Debug.WriteInfo($"[transport/autosleep] autosleeping for {this}");
                      sc.Standby();
                    }
                    else
                    {
                      Eldelin.Debug.WriteInfo($"[transport/autosleep] skipping autosleeping for {this} supports_standby={sc.SupportsStandby} status={sc.Status}");
                    }
                  }
                },
                null);
          }
          _is_auto_sleep_enabled = _device.CommonConfig.AutoSleepSeconds.HasValue;
        }
        else
        {
          _is_auto_sleep_enabled = false;
        }
      }
      else
      {
        _is_auto_sleep_enabled = false;
      }
      // The previous state is updated on every call, including unavailable ones, so each
      // transition is seen only once.
      _last_zone_state = _zone?.State;

      // A name change marks the endpoint dirty, so the next thread exit publishes it through
      // OnChanged. The new name also updates the log tag and the cached name used when no
      // integration is present.
      var name = ComputedName;
      if (name != _name)
      {
        Dirty();
        _name = name;
        TransportLogger.UpdateLogTag(_endpointid, ComputedName ?? _descriptivename);
        _module.Config.SaveCachedEndpointName(_endpointid, name);
      }
    }

    internal void Dirty()
    {
      // The barrier runs before the flag is written, in the same way as the other field writes in
      // this class.
      WriteBarrier();
      _dirty = true;
    }

    /// <summary>
    /// Names are chosen in this order: custom name, then integration AutoName, then cached name
    /// only when no integration is attached. For example, an attached integration with a null
    /// AutoName and no custom name gives null, even if a cached name exists.
    /// </summary>
    internal string? ComputedName
    {
      get
      {
        var name = _custom_name;
        if (name == null && _epintegration != null && _epintegration.AutoName != null)
        {
          name = _epintegration.AutoName;
        }
        if (name == null && _epintegration == null && _cached_name != null)
        {
          name = _cached_name;
        }
        return name;
      }
    }

    /// <summary>
    /// Only Playing and Paused count as active; null and every other state count as inactive.
    /// </summary>
    internal static bool IsActive(ZoneState? state)
    {
      return state == ZoneState.Playing || state == ZoneState.Paused;
    }

    internal EndpointIntegration? EndpointIntegration => _epintegration;

    public Sooid EndpointId
    {
      get => _endpointid;
    }

    public bool IsAvailable
    {
      get => Read(self => self._epintegration != null && self._device != null);
    }

    public Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Endpoint> LinkCandidates
    {
      get => _linkcandidates;
    }

    Zalsabex.Broker.Api.SignalPath Zalsabex.Broker.Api.Endpoint.SignalPath
    {
      get => _signalpath;
    }

    internal SignalPath SignalPath
    {
      get => _signalpath;
    }

    public bool SupportsStandby
    {
      get => Read(self => self._supportsstandby);
    }

    public bool IsStandby
    {
      get => Read(self => self._isstandby);
    }

    /// <summary>
    /// This needs at least one standby-capable control. After that, the listed endpoint types
    /// qualify directly, and any other type qualifies only through a standby-capable external
    /// source control.
    /// </summary>
    public bool SupportsAutoSleep
    {
      get
      {
        if (!_source_controls.Any(x => x.SupportsStandby))
        {
          return false;
        }

        if (_type == EndpointType.NowPlaying)
        {
          return true;
        }
        if (_type == EndpointType.CalriRioMobile)
        {
          return true;
        }
        if (_type == EndpointType.Analog)
        {
          return true;
        }
        if (_type == EndpointType.SoundMatic)
        {
          return true;
        }

        if (_source_controls.Any(x => x is IExternalSourceControl && x.SupportsStandby))
        {
          return true;
        }

        return false;
      }
    }

    public string? ManufacturerKey
    {
      get => Read(self => self._branding?.ManufacturerKey);
    }
    public string? ModelKey
    {
      get => Read(self => self._branding?.ModelKey);
    }
    public string? BridgeManufacturerKey
    {
      get => Read(self => self._bridge_branding?.ManufacturerKey);
    }
    public string? BridgeModelKey
    {
      get => Read(self => self._bridge_branding?.ModelKey);
    }
    public string? TransducerManufacturerKey
    {
      get => Read(self => self._transducer_branding?.ManufacturerKey);
    }
    public string? TransducerModelKey
    {
      get => Read(self => self._transducer_branding?.ModelKey);
    }

    public Api.Product? Product
    {
      get => Read(self => self._product);
    }
    public Api.Product? BridgeProduct
    {
      get => Read(self => self._bridge_product);
    }
    public Api.Product? TransducerProduct
    {
      get => Read(self => self._transducer_product);
    }

    public Guid? PrivateToMachineId
    {
      get => Read(self => self._private_to_machine_id);
    }

    #region Source Control (synchronous part)

    /// <summary>
    /// The counter starts at the number of controls plus one. The final finish() accounts for the
    /// extra one, so cb_result fires exactly once, including with zero controls or when a callback
    /// completes synchronously. For example, with 2 controls: 3, then 2, then 1, then 0, and then
    /// the callback runs. When several controls fail, the last failure reported wins.
    /// </summary>
    void _SelectSource(Base.ResultCallback cb_result)
    {
      int count = 1 + _source_controls.Count;
      Base.Result? failure_result = null;
      Base.Thunk finish = () =>
      {
        if (0 == --count)
        {
          cb_result(failure_result ?? new Base.Result(Base.Status.Success));
        }
      };
      foreach (var sc in _source_controls)
      {
        sc.ConvenienceSwitch(result =>
        {
          if (!result.IsSuccess)
          {
            failure_result = result;
          }
          finish();
        });
      }
      finish();
    }

    void _Standby()
    {
      // The source loss is raised as user-initiated before any control is put into standby.
      OnLostCurrentSource(user: true);

      foreach (var sc in _source_controls)
      {
        if (sc.SupportsStandby)
        {
          sc.Standby();
        }
      }
    }

    public void Standby()
    {
      Post(() => _Standby());
    }

    public void ToggleStandby()
    {
      // _isstandby is the value last computed in ev_threadexit, not a fresh query.
      Post(() =>
      {
        OnLostCurrentSource(user: true);
        if (_isstandby)
        {
          _SelectSource(_ => { });
        }
        else
        {
          _Standby();
        }
      });
    }

    public bool SupportsSourceSelection
    {
      get => Read(self => self._supportssourceselection);
    }

    public void SelectSource(Base.ResultCallback cb_result)
    {
      Post(() => _SelectSource(cb_result));
    }

    public void ConvenienceSwitch(Base.ResultCallback cb_result)
    {
      // The result is sent back to the caller's client context instead of being invoked on the
      // transport thread.
      Post((ClientContext clientcx) =>
      {
        _SelectSource(result =>
        {
          clientcx.Post(() => cb_result(result));
        });
      });
    }

    #endregion

    #region Transport Control (asynchronous part)

    void ev_epintegration_transportseek(EndpointIntegration epintegration,
        int seconds, SeekMode mode)
    {
      OnTransportSeek(seconds, mode);
    }

    /// <summary>
    /// The recognised playback strings are forwarded as they are to TransportControl listeners.
    /// "deselected" and "standby" count as a non-user source loss, "selected" is ignored, and
    /// anything else is logged.
    /// </summary>
    void ev_epintegration_transportcontrol(EndpointIntegration epintegration, string control)
    {
      Eldelin.Debug.WriteTrace("[zone] {0} received transport control from endpoint integration: {1}", _name, control);

      switch (control)
      {
        case "play":
          OnTransportControl(control);
          break;

        case "pause":
          OnTransportControl(control);
          break;

        case "playpause":
          OnTransportControl(control);
          break;

        case "stop":
          OnTransportControl(control);
          break;

        case "next":
          OnTransportControl(control);
          break;

        case "previous":
          OnTransportControl(control);
          break;

        case "suspend":
          OnTransportControl(control);
          break;

        case "toggleloop":
          OnTransportControl(control);
          break;

        case "toggleshuffle":
          OnTransportControl(control);
          break;

        case "loop_toggle":
          OnTransportControl(control);
          break;

        case "loop_off":
          OnTransportControl(control);
          break;

        case "loop_all":
          OnTransportControl(control);
          break;

        case "loop_one":
          OnTransportControl(control);
          break;

        case "shuffle_on":
          OnTransportControl(control);
          break;

        case "shuffle_off":
          OnTransportControl(control);
          break;

        case "shuffle_toggle":
          OnTransportControl(control);
          break;

        case "deselected":
          OnLostCurrentSource();
          break;

        case "standby":
          OnLostCurrentSource();
          break;

        case "selected":
          break;

        default:
          Eldelin.Debug.WriteWarning("[epintegration] unknown transport control from audiodevice: '" + control + "'");
          break;
      }
    }

    /// <summary>
    /// The internal Changed event fires first, followed by the API-level event registered through
    /// ChangedEvent.
    /// </summary>
    private void OnChanged()
    {
      Changed?.Invoke(this);
      FireEvent<Action<Zalsabex.Broker.Api.Endpoint>>(ChangedEvent, h => h.Invoke(this));
    }

    internal event Action<Endpoint, int, SeekMode>? TransportSeek;
    internal event Action<Endpoint, string>? TransportControl;

    // The endpoint's internal state has changed
    internal event Action<Endpoint>? Changed;

    // The endpoint has decided the current source is no longer viable.
    internal event Action<Endpoint, bool /* user */>? LostCurrentSource;

    /// <summary>
    /// This static Event instance is the key that AddHandler and RemoveHandler use for the API
    /// Changed event.
    /// </summary>
    private static Event<Action<Zalsabex.Broker.Api.Endpoint>> ChangedEvent = new Event<Action<Zalsabex.Broker.Api.Endpoint>>();

    event Action<Zalsabex.Broker.Api.Endpoint> Zalsabex.Broker.Api.Endpoint.Changed
    {
      add { AddHandler(ChangedEvent, value); }
      remove { RemoveHandler(ChangedEvent, value); }
    }

    internal void OnLostCurrentSource(bool user = false)
    {
      Eldelin.Debug.WriteInfo($"[transport] endpoint lost source (user={user})");
      LostCurrentSource?.Invoke(this, user);
    }

    void OnTransportControl(string control)
    {
      if (TransportControl != null)
      {
        TransportControl(this, control);
      }
    }

    void OnTransportSeek(int seconds, SeekMode mode)
    {
      if (TransportSeek != null)
      {
        TransportSeek(this, seconds, mode);
      }
    }

    #endregion

    #region Volume Control

    void Zalsabex.Broker.Api.Endpoint.SetVolumeDouble(double volume, Base.ResultCallback cb_result)
    {
      Post((ClientContext clientcx) =>
      {
        // A NaN volume is rejected before it reaches the control.
        if (double.IsNaN(volume))
        {
          Eldelin.Debug.WriteWarning($"[endpoint] client tried to set volume to NaN");
          clientcx.Post(() => cb_result(Base.Status.InvalidArgument));
          return;
        }
        if (_volumecontrol != null)
        {
          // Non-incremental controls are clamped to the effective hard limits. For example, with a
          // hard min of 10 and max of 80, a request of 95 becomes 80. Incremental controls receive
          // the value as it is.
          if (_volumecontrol.Type != VolumeControlType.Incremental)
          {
            volume = Math.Min(Math.Max(volume, VolumeHardLimitMin), VolumeHardLimitMax);
          }
          VolumeLog.WriteDebug($"[Endpoint] [{_device?.Name}] SetVolumeDouble volume={volume}");
          _volumecontrol.SetVolume(volume);
          _SetFakeVolume(volume);
        }
        // Success is returned even when there is no volume control and nothing was set.
        clientcx.Post(() => cb_result(Base.Status.Success));
      });
    }

    /// <summary>
    /// VolumeDouble reports the requested value until one second after the last request. Each call
    /// increments the sequence, so only the newest timer clears it. For example, setting 50 and
    /// then 55 half a second later makes the first timer a no-op, and the second one clears at 1.5
    /// s.
    /// </summary>
    private void _SetFakeVolume(double value)
    {
      WriteBarrier();
      _fake_volume = value;

      var seq = ++_inc_volume_seq;
      CallingThread.Current.AddOneShotTimer(1000, () =>
      {
        if (seq == _inc_volume_seq && _fake_volume != null)
        {
          WriteBarrier();
          _ = VolumeDouble;
          _fake_volume = null;
          OnChanged();
        }
      }, null); // we don't expect to be removed, so no pointer

      OnChanged();
    }

    /// <summary>
    /// The target is computed from VolumeDouble, which includes the fake volume. This lets rapid
    /// increments build on the last request, so 50 followed by +5 twice gives 55 and then 60 before
    /// the device reports.
    /// </summary>
    void Zalsabex.Broker.Api.Endpoint.IncrementVolumeDouble(double inc, Base.ResultCallback cb_result)
    {
      Post((ClientContext clientcx) =>
      {
        if (_volumecontrol != null)
        {
          if (_volumecontrol.Type == VolumeControlType.Incremental)
          {
            _volumecontrol.IncrementVolume(inc);
          }
          else if (inc != 0)
          {
            // The step is trimmed so the target lands exactly on the limit. For example, volume 75
            // with a max of 80 and +10 becomes +5. At 80 it becomes 0, and nothing is sent.
            if (VolumeDouble + inc >= VolumeHardLimitMax && inc > 0)
            {
              inc = VolumeHardLimitMax - VolumeDouble;
            }
            if (VolumeDouble + inc < VolumeHardLimitMin && inc < 0)
            {
              inc = VolumeHardLimitMin - VolumeDouble;
            }
            if (inc != 0)
            {
              double volume = VolumeDouble + inc;
              _SetFakeVolume(volume);
              VolumeLog.WriteDebug($"[Endpoint] [{_device?.Name}] IncrementVolumeDouble volume={volume}");
              _volumecontrol.SetVolume(volume);
            }
          }
        }
        clientcx.Post(() => cb_result(Base.Status.Success));
      });
    }

    /// <summary>
    /// The integer is passed straight to the active control on the owning thread. Nothing happens
    /// when there is no control.
    /// </summary>
    void Zalsabex.Broker.Api.Endpoint.SetVolume(int volume)
    {
      Post(() =>
      {
        if (_volumecontrol != null)
        {
          VolumeLog.WriteDebug($"[Endpoint] [{_device?.Name}] SetVolume volume={volume}");
          _volumecontrol.SetVolume(volume);
        }
      });
    }

    void Zalsabex.Broker.Api.Endpoint.IncrementVolume(int inc)
    {
      Post(() =>
      {
        if (_volumecontrol != null)
        {
          VolumeLog.WriteDebug($"[Endpoint] [{_device?.Name}] IncrementVolume volume={inc}");
          _volumecontrol.IncrementVolume(inc);
        }
      });
    }

    void Zalsabex.Broker.Api.Endpoint.SetMute(bool mute)
    {
      Post(() =>
      {
        if (_volumecontrol != null)
        {
          _volumecontrol.SetMute(mute);
        }
      });
    }

    void Zalsabex.Broker.Api.Endpoint.ToggleMute()
    {
      Post(() =>
      {
        if (_volumecontrol != null)
        {
          _volumecontrol.ToggleMute();
        }
      });
    }

    public VolumeControlType VolumeControlType => Read(self => self._volumecontroltype);

    /// <summary>
    /// These integer views truncate the stored doubles, so 42.7 reads as 42.
    /// </summary>
    public int MinVolume => Read(self => (int)self._minvolume);

    public int MaxVolume => Read(self => (int)self._maxvolume);

    public int Volume => (int)VolumeDouble;

    public bool IsMuted => Read(self => self._ismuted);

    public bool SupportsVolumeDouble => true;

    public double MinVolumeDouble => Read(self => self._minvolume);

    public double MaxVolumeDouble => Read(self => self._maxvolume);

    public double VolumeDouble => Read(self => self._fake_volume ?? self._volume);

    public double VolumeStepDouble => Read(self => self._volume_step);

    public bool IsAutoSleepEnabled => Read(self => self._is_auto_sleep_enabled);

    public bool SupportsVolumeLimits => true;

    /// <summary>
    /// An unset limit falls back to the control's range, and the soft limit falls back to the
    /// maximum.
    /// </summary>
    public double VolumeHardLimitMin => Read(self => self._volume_hard_limit_min ?? self._minvolume);

    public double VolumeHardLimitMax => Read(self => self._volume_hard_limit_max ?? self._maxvolume);

    public double VolumeSoftLimit => Read(self => self._volume_soft_limit ?? self._maxvolume);

    /// <summary>
    /// Each null argument is filled from the stored limit, and failing that from the control range.
    /// The merged values must lie within the range, with hmin &lt;= smax &lt;= hmax. For example,
    /// on a 0–100 range with a stored hard max of 80, (null, null, 90) fails because 90 &gt; 80.
    /// </summary>
    internal bool ValidateVolumeLimits(
        double? hard_limit_min, double? hard_limit_max, double? soft_limit)
    {
      double hmin = hard_limit_min ?? _volume_hard_limit_min ?? _minvolume;
      double hmax = hard_limit_max ?? _volume_hard_limit_max ?? _maxvolume;
      double smax = soft_limit ?? _volume_soft_limit ?? _maxvolume;
      if (hmin < _minvolume ||
          hmin > _maxvolume ||
          hmax < _minvolume ||
          hmax > _maxvolume ||
          smax < _minvolume ||
          smax > _maxvolume ||
          hmax < hmin ||
          smax < hmin ||
          smax > hmax)
      {
        return false;
      }
      return true;
    }

    /// <summary>
    /// A null argument leaves the current limit unchanged rather than clearing it. Valid values are
    /// written to memory and to settings, then reported as a user action and published.
    /// </summary>
    internal bool SetVolumeLimits(
        double? hard_limit_min, double? hard_limit_max, double? soft_limit)
    {
      if (!ValidateVolumeLimits(hard_limit_min, hard_limit_max, soft_limit))
      {
        return false;
      }

      WriteBarrier();
      if (hard_limit_min.HasValue)
      {
        _volume_hard_limit_min = hard_limit_min;
        if (hard_limit_min.HasValue)
        {
          _setting_volume_hard_limit_min.Double = (double)hard_limit_min;
        }
        else
        {
          _setting_volume_hard_limit_min.Delete();
        }
      }
      if (hard_limit_max.HasValue)
      {
        _volume_hard_limit_max = hard_limit_max;
        if (hard_limit_max.HasValue)
        {
          _setting_volume_hard_limit_max.Double = (double)hard_limit_max;
        }
        else
        {
          _setting_volume_hard_limit_max.Delete();
        }
      }
      if (soft_limit.HasValue)
      {
        _volume_soft_limit = soft_limit;
        if (soft_limit.HasValue)
        {
          _setting_volume_soft_limit.Double = (double)soft_limit;
        }
        else
        {
          _setting_volume_soft_limit.Delete();
        }
      }

      AnalyticsReportVolumeLimits(true /* user */);
      OnChanged();
      return true;
    }

    /// <summary>
    /// Nothing is reported while not in a zone. Callers reach this from SetZone with a zone and
    /// from user limit changes.
    /// </summary>
    void AnalyticsReportVolumeLimits(bool user)
    {
      // Only limits that are set are added to the zone's analytics properties.
      if (_zone == null)
      {
        return;
      }
      var values = _zone.GetAnalyticsZoneProperties(this);
      if (_volume_hard_limit_min.HasValue)
      {
        values["volume_hard_limit_min"] = _volume_hard_limit_min.Value;
      }
      if (_volume_hard_limit_max.HasValue)
      {
        values["volume_hard_limit_max"] = _volume_hard_limit_max.Value;
      }
      if (_volume_soft_limit.HasValue)
      {
        values["volume_soft_limit"] = _volume_soft_limit.Value;
      }
      values["is_user_action"] = user;
      Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event
      {
        Type = "core.transport.zone.set_volume_limits",
        Properties = values,
      });
    }

    /// <summary>
    /// This is subscribed to the signal path in the constructor. Reports are skipped while the
    /// endpoint is not in a zone, and the speed value is added only when it is present.
    /// </summary>
    void AnalyticsReportProcessingSpeed(ProcessingSpeedSummary summary)
    {
      if (_zone == null)
      {
        return;
      }

      var values = _zone.GetAnalyticsZoneProperties(this);
      if (summary.Speed.HasValue)
      {
        values["processing_speed"] = summary.Speed.GetValueOrDefault();
      }
      values["processing_speed_duration_seconds"] = summary.DurationSeconds;
      values["dropouts"] = summary.Dropouts;
      values["dropout_seconds"] = summary.DropoutSeconds;
      Zalsabex.Analytics.EventManager.Instance.Report(new Zalsabex.Analytics.Event
      {
        Type = "core.transport.zone.processing_speed",
        Properties = values,
      });
    }

    public void SetVolumeLimits(double? hard_limit_min, double? hard_limit_max, double? soft_limit, Base.ResultCallback cb_result)
    {
      Post((ClientContext clientcx) =>
      {
        // A validation failure is reported as InvalidArgument, and in that case no limit is
        // changed.
        if (!SetVolumeLimits(hard_limit_min, hard_limit_max, soft_limit))
        {
          clientcx.Post(() => cb_result(Base.Status.InvalidArgument));
          return;
        }
        clientcx.Post(() => cb_result(Base.Status.Success));
      });
    }

    #endregion

    public void SelectSource()
    {
      SelectSource(_ => { });
    }

    public string? Name => Read(self => self._name);

    public string DescriptiveName => Read(self => self._descriptivename);

    Zalsabex.Broker.Api.Zone? Zalsabex.Broker.Api.Endpoint.Zone => Read(self => self._zone);

    public EndpointType Type => _type;

    internal Zone? Zone => _zone;

    /// <summary>
    /// The name is saved and then read back, so _custom_name holds exactly what the config stored.
    /// The new name is published through ComputedName at the next ev_threadexit.
    /// </summary>
    public void SetName(string name)
    {
      Post(() =>
      {
        Dirty();
        _module.Config.SaveEndpointName(_endpointid, name);
        _module.Config.TryLoadEndpointName(_endpointid, out _custom_name);
      });
    }

    #region IDisposable

    /// <summary>
    /// The flag makes repeated calls return early. Only the current integration is disposed.
    /// </summary>
    public void Dispose()
    {
      if (_isdisposed)
      {
        return;
      }
      _isdisposed = true;

      if (_epintegration != null)
      {
        _epintegration.Dispose();
      }
    }

    #endregion
  }
}
