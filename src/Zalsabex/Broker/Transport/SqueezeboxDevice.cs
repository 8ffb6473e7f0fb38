/*
 * Presents one connected network audio client as a configurable audio device. The constructor
 * loads per-device settings keyed by MAC address and seeds its fields from the client's reported
 * data and optional display. Client data changes and display changes are copied into fields
 * through _Update and ev_display_changed, and each raises Changed. Public setters post onto the
 * object's own thread, change one field and call _SettingsChanged, which persists the value,
 * pushes the volume mode to the client and restarts the endpoint if one is attached. The nested
 * Setup class keeps original and pending values: CommitImp copies the pending values into the
 * device, and AbortImp writes the original display values back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Base;
using Zalsabex;
using Zalsabex.Audio;
using Zalsabex.Broker.Api;
using Zalsabex.Concurrency;
using Sooid = System.Sooid;
using Eldelin;
using Eldelin.Broker;
using Zalsabex.Broker.Audio;

namespace Zalsabex.Broker.Transport;

/// <summary>
/// Copy returns a shallow MemberwiseClone, so clones share the client, display and settings
/// objects. Every mutator shown here, except Enable and Disable, calls WriteBarrier before writing
/// fields.
/// </summary>
public class SqueezeboxDevice : SharedObject<SqueezeboxDevice, TransportThread>,
    SqueezeboxAudioDevice, IAudioDevice
  {
    readonly Squeezebox          _squeezebox;
    readonly SqueezeboxClient    _client;

    /// <summary>
    /// Set once by Dispose. The audio setters check it and do nothing afterwards; the display
    /// setters do not check it.
    /// </summary>
    bool          _isdisposed;

    /// <summary>
    /// Loaded from module config by EndpointId and changed only by Enable and Disable.
    /// _SettingsChanged reads it to decide whether to re-add the endpoint after a restart.
    /// </summary>
    bool          _isenabled;
    /// <summary>
    /// Assigned only through SetEndpoint. When it is non-null, _SettingsChanged removes and re-adds
    /// the endpoint, and the neighborhood record reports is_enabled from it.
    /// </summary>
    Endpoint      _endpoint;
    IPEndPoint    _ipep;
    String        _name;
    String        _model;
    String        _macaddress;
    String        _uuid;

    EldelinSettings _setting_output_dsdstrategy;
    EldelinSettings _setting_output_useflaccompression;
    /// <summary>
    /// Falls back to ConvertToPcm when the stored string cannot be parsed, and is stored only when
    /// it differs from ConvertToPcm.
    /// </summary>
    DsdStrategy     _dsdstrategy;

    EldelinSettings _setting_output_resyncdelay;
    double          _resyncdelay;
    EldelinSettings _setting_output_disablevolume;
    bool            _isdisablevolume;
    EldelinSettings _setting_output_maxsampleratemultiplier;
    /// <summary>
    /// A null value means no sample-rate cap. It is null when the setting key does not exist, and
    /// _SettingsChanged deletes the key when it is set back to null.
    /// </summary>
    int?            _maxsampleratemultiplier;
    AudioDeviceCommonConfig _commonconfig;

    /// <summary>
    /// These three flags are recomputed from client data on every _Update, so they follow the rate
    /// and outputs the client reports.
    /// </summary>
    bool          _supports_maxsampleratemultiplier;
    bool          _supports_dsdstrategy;
    bool          _supports_disabledvolume;
    
    int           _maxsamplerate;

    /// <summary>
    /// Cached copies of the display state. ev_display_changed refreshes them from the display, and
    /// Setup.CommitImp overwrites them before pushing them back to the display.
    /// </summary>
    SqueezeboxDisplay _display;
    int               _brightnessvalue;
    String            _nowplayingdisplayvalue;
    String            _nowplayingdisplay2value;
    String            _inactivedisplayvalue;
    String            _timezonevalue;
    bool              _use24hourclock;


    bool              _useflaccompression;

    Product           _product;

    // Constructors
    //--------------------------------------------------------------------

    public SqueezeboxDevice(Squeezebox squeezebox, SqueezeboxClient client)
    {
      // _Update runs first so that model, MAC address, rate limits and support flags are set
      // before autodetection and before the endpoint may be added below.
      _squeezebox = squeezebox;
      _client     = client;
      _Update(client.DeviceData);

      // The colons are stripped from the MAC, so each setting key has the form squeezebox_<mac
      // hex>_<name> and stays unique per physical device.
      var db      = client.DeviceData.MacAddress.Replace(":", "");
      _setting_output_disablevolume           = new EldelinSettings("squeezebox_" + db + "_isdisablevolume");

      _setting_output_maxsampleratemultiplier = new EldelinSettings("squeezebox_" + db + "_maxsampleratemultiplier");
      _setting_output_resyncdelay             = new EldelinSettings("squeezebox_" + db + "_resyncdelay");
      _setting_output_dsdstrategy             = new EldelinSettings("squeezebox_" + db + "_dsdstrategy");
      _setting_output_useflaccompression      = new EldelinSettings("squeezebox_" + db + "_useflaccompression");

      _isdisablevolume                        = _setting_output_disablevolume.Bool;
      // Exists separates "never stored" (null, so no cap) from a stored multiplier value.
      _maxsampleratemultiplier                = _setting_output_maxsampleratemultiplier.Exists ? _setting_output_maxsampleratemultiplier.Int : (int?)null;
      // A delay of zero is never stored, because _SettingsChanged deletes the key instead. An
      // absent key therefore stands for a zero delay.
      _resyncdelay                            = _setting_output_resyncdelay.Double;
      _useflaccompression                     = _setting_output_useflaccompression.Bool;

      // Any exception from parsing, for example an unknown or missing stored name, leaves the
      // strategy at ConvertToPcm.
      try
        {
        _dsdstrategy = Base.Utils.Parse<DsdStrategy>(_setting_output_dsdstrategy.String);    
        }
      catch
        {
        _dsdstrategy  = DsdStrategy.ConvertToPcm;    
        }


      _commonconfig = new AudioDeviceCommonConfig(squeezebox._module, this);
    
      // Uses the stored flag directly. _SettingsChanged later forces digital volume on when the
      // client has no digital output.
      _client.EnableDigitalVolumeControl = !_isdisablevolume;            // CAN get toggled once it's connected -> AVS

      // The enabled flag must be known before deciding whether to register the endpoint with the
      // module.
      _isenabled = _squeezebox._module.Config.LoadSqueezeboxIsEnabled(EndpointId);

      if (_isenabled)
        squeezebox._module._AddSqueezeboxEndpoint(this);

      // Each later data change from the client runs _Update, which also raises Changed.
      _client.DataChanged += (c, d) => _Update(d);

      // The display is optional. Every display Supports* property tests _display for null. The
      // direct call below seeds the cached display values before any Changed event arrives.
      if (client.Display != null)
      {
        _display = client.Display;
        _display.Changed += ev_display_changed;
        ev_display_changed(_display);
      }

      // Turns compression on for devices that have never stored the setting. After the first
      // _SettingsChanged the key always exists, because the compression flag is written both when
      // true and when false.
      if (!_setting_output_useflaccompression.Exists) // default setting
      {
        _setting_output_useflaccompression.Bool = true;
        _useflaccompression = true;
      }

      // Fills _product when the database recognises the model. ProductState reports exact_match
      // only when it is non-null.
      _squeezebox._module.DeviceDb.Autodetect(AutodetectData, out _product);
  }

  /// <summary>
  /// Matches the key that Dispose removes from the device neighborhood, "squeezebox/" followed by
  /// the MAC address.
  /// </summary>
  public string PushDeviceId => $"squeezebox/{_macaddress}";
  
  public Api.Product Product         => Read(self => self._product);
  public string  ProductState    => Read(self => self._product != null ? "exact_match" : "none");
  public Api.Product BridgedProduct  => null;
  public string  BridgedProductState => "none";

  public bool OverrideProduct      => false;
  
  public Product OverrideProductValue       => null;
  public Product OverrideBridgeProductValue => null;

  public string  BridgedDeviceName => null;

  /// <summary>
  /// A new object is built on each access. Model is read through Read, so it reflects the latest
  /// _Update.
  /// </summary>
  public DeviceAutodetectData AutodetectData => new() 
  { 
    Type   = DeviceAutodetectType.Squeezebox,
    Vendor = "Logitech",
    Model  = Model
  };

  /// <summary>
  /// Copies all six display values in one step, then raises a single Changed event for them.
  /// </summary>
  void ev_display_changed(SqueezeboxDisplay display)
  {
    WriteBarrier();

    _brightnessvalue        = display.Brightness;
    _nowplayingdisplayvalue = display.NowPlayingDisplay;
    _nowplayingdisplay2value= display.NowPlayingDisplay2;
    _inactivedisplayvalue   = display.InactiveDisplay;
    _timezonevalue          = display.TimeZone;
    _use24hourclock         = display.Use24HourClock;

    OnChanged();
  }

  /// <summary>
  /// Trace of the thresholds: 48000 Hz gives neither DSD nor multiplier, 96000 Hz gives multiplier
  /// only, 176400 Hz and above give both. Disable-volume support depends only on HasDigitalOut.
  /// </summary>
  void _Update(SqueezeboxDeviceData data)
  {
    WriteBarrier();

    _name                       = data.Name;
    _macaddress                 = data.MacAddress;
    _uuid                       = data.Uuid;
    _model                      = data.Model;
    _ipep                       = data.IPEndPoint;

    _maxsamplerate              = data.MaxSampleRate;

    _supports_dsdstrategy       = data.MaxSampleRate >= 176400;
    _supports_maxsampleratemultiplier = (data.MaxSampleRate > 48000);
    _supports_disabledvolume    = data.HasDigitalOut;

    OnChanged();
  }

  /// <summary>
  /// The cap is min(device max, multiplier × 48000). Example: a 192000 Hz device with multiplier 2
  /// is capped at 96000 Hz, giving 16- and 24-bit stereo at 44100, 48000, 88200 and 96000 Hz, eight
  /// formats. With multiplier 1 only the four formats at 44100 and 48000 Hz remain. A device below
  /// 44100 Hz gets an empty list.
  /// </summary>
  public IList<StreamFormat> SupportedFormats
  {
    get
      {
      var formats = new List<StreamFormat>();

      var maxsamplerate = _maxsamplerate;

      // This is null when the device does not support a multiplier, so a stored multiplier is
      // ignored on devices at or below 48000 Hz.
      if (MaxSampleRateMultiplierInternal != null)
        maxsamplerate    = Math.Min(maxsamplerate, MaxSampleRateMultiplierInternal.Value * 48000);

      if (maxsamplerate >= 44100)
      {
        formats.Add(new StreamFormat(2, 16, 44100, StreamChannelLayout.Stereo, false));
        formats.Add(new StreamFormat(2, 24, 44100, StreamChannelLayout.Stereo, false));
      }

      if (maxsamplerate >= 48000)
      {
        formats.Add(new StreamFormat(2, 16, 48000, StreamChannelLayout.Stereo, false));
        formats.Add(new StreamFormat(2, 24, 48000, StreamChannelLayout.Stereo, false));
      }

      if (maxsamplerate >= 88200)
      {
        formats.Add(new StreamFormat(2, 16, 88200, StreamChannelLayout.Stereo, false));
        formats.Add(new StreamFormat(2, 24, 88200, StreamChannelLayout.Stereo, false));
      }
            
      if (maxsamplerate >= 96000)
      {
        formats.Add(new StreamFormat(2, 16, 96000, StreamChannelLayout.Stereo, false));
        formats.Add(new StreamFormat(2, 24, 96000, StreamChannelLayout.Stereo, false));
      }
      
      if (maxsamplerate >= 176400)
      {
        formats.Add(new StreamFormat(2, 16, 176400, StreamChannelLayout.Stereo, false));
        formats.Add(new StreamFormat(2, 24, 176400, StreamChannelLayout.Stereo, false));
      }

      if (maxsamplerate >= 192000)
      {
        formats.Add(new StreamFormat(2, 16, 192000, StreamChannelLayout.Stereo, false));
        formats.Add(new StreamFormat(2, 24, 192000, StreamChannelLayout.Stereo, false));
      }
  
      // The DSD64 entry checks the uncapped device rate, not the capped local value, and is added
      // only for the two encapsulating strategies.
      if (_maxsamplerate >= 176400)
      { 
        if (_dsdstrategy == DsdStrategy.EncapsulateDop || _dsdstrategy == DsdStrategy.EncapsulateDcs)
          formats.Add(new StreamFormat(2, 1, 2822400, StreamChannelLayout.Stereo, false)); // DSD 64       
      }


      return formats;
      }
  }

  /// <summary>
  /// Persists each supported setting so that a missing key means the default: volume not disabled,
  /// no multiplier, zero delay and ConvertToPcm are stored by deleting the key. Compression is
  /// always written explicitly. It then updates the client's volume mode and restarts any attached
  /// endpoint so the new settings take effect, and finally raises Changed.
  /// </summary>
  private void _SettingsChanged()
  {
    if (SupportsDisableVolume)
    {
      if (_isdisablevolume)
      {
        _setting_output_disablevolume.Bool = true;
      }
      else
      {
        _setting_output_disablevolume.Delete();
      }
    }

    if (SupportsUseFlacCompression)
    {
      if (_useflaccompression)
      {
        _setting_output_useflaccompression.Bool = true;
      }
      else
      {
        _setting_output_useflaccompression.Bool = false;
      }
    }

    if (SupportsMaxSampleRateMultiplier)
    {
      if (_maxsampleratemultiplier != null)
      {
        _setting_output_maxsampleratemultiplier.Int = _maxsampleratemultiplier.Value;
      }
      else
      {
        _setting_output_maxsampleratemultiplier.Delete();
      }
    }

    if (SupportsResyncDelay)
    {
      if (_resyncdelay != 0)
        _setting_output_resyncdelay.Double = _resyncdelay;
      else
        _setting_output_resyncdelay.Delete();
    }

    if (SupportsDsdStrategy)
    {
      if (_dsdstrategy != DsdStrategy.ConvertToPcm)
        _setting_output_dsdstrategy.String = _dsdstrategy.ToString();
      else
        _setting_output_dsdstrategy.Delete();
    }

    // Without a digital output the disable-volume choice has no effect, and digital volume stays
    // enabled.
    if (_supports_disabledvolume)
      _client.EnableDigitalVolumeControl = !_isdisablevolume;
    else
      _client.EnableDigitalVolumeControl = true;


    // The endpoint is removed now and re-added by a 50 ms one-shot timer. The timer checks
    // _isenabled when it fires, so a Disable that runs in between prevents the re-add.
    if (_endpoint != null) // Restart the endpoint;
    {
      _squeezebox._module._RemoveSqueezeboxEndpoint(this);
      CallingThread.Current.AddOneShotTimer(50, () =>
        {
        if (_isenabled)
          _squeezebox._module._AddSqueezeboxEndpoint(this);
        });
    }

    OnChanged();
  }
  
  // SqueezeBox
  //--------------------------------------------------------------------
  internal string      DescriptiveName   => _name + " (" + _model + "# " + _macaddress+ " @ " + _ipep?.ToString() + ")";

  // AudioDevice
  //--------------------------------------------------------------------
  public EndpointType    EndpointType      => EndpointType.AirPlay;
  
  /// <summary>
  /// Prefers the autodetected product's friendly name and also passes the raw model to
  /// MakeDisplayName.
  /// </summary>
  public String        Name              => Read(self => TransportUtil.MakeDisplayName(null, self._product?.FriendlyName, self._model));
  public String        Model             => Read(self => self._model);
  public String        Uuid              => Read(self => self._uuid);
  public String        MacAddress        => Read(self => self._macaddress);
  public String        IPAddress         => Read(self => self._ipep.Address.ToString());
  public bool          IsEnabled         => Read(self => self._isenabled);
  Zalsabex.Broker.Api.Endpoint SqueezeboxAudioDevice.Endpoint         => Read(self => self._endpoint);


  public int           MaxSampleRate     => Read(self => self._maxsamplerate);

  public AudioDeviceCommonConfig CommonConfig => _commonconfig;

  Zalsabex.Broker.Api.AudioDeviceCommonConfig SqueezeboxAudioDevice.CommonConfig  => _commonconfig;

  public bool IsUserEnabled => _isenabled;

  internal SqueezeboxClient Client => _client;

  /// <summary>
  /// This is a shallow copy, so reference fields such as _client, _display and the settings objects
  /// are shared with the original.
  /// </summary>
  protected override SqueezeboxDevice Copy() => (SqueezeboxDevice)MemberwiseClone();


  /// <summary>
  /// Does nothing when already enabled and still reports Success. Otherwise it saves the flag,
  /// registers the endpoint and raises Changed before the result is posted back to the caller's
  /// context.
  /// </summary>
  public void Enable(ResultCallback<Zalsabex.Broker.Api.Endpoint> cb_result)
  {
    Post(clientcx =>
      {
      if (_isenabled)
        {
        clientcx.Post(() => cb_result(Status.Success));
        return;
        }

      _isenabled = true;
      
      _squeezebox._module.Config.SaveSqueezeboxIsEnabled(EndpointId, _isenabled);

      _squeezebox._module._AddSqueezeboxEndpoint(this);

      OnChanged();
      clientcx.Post(() => cb_result(Status.Success));
      });
  }

  /// <summary>
  /// Unlinks only this device's endpoint before saving the flag and removing the endpoint. Calling
  /// it when already disabled reports Success without any change.
  /// </summary>
  public void Disable(ResultCallback cb_result)
  {
    Post(clientcx =>
      {

      if (!_isenabled)
        {
        clientcx.Post(() => cb_result(Status.Success));
        return;
        }

      _isenabled = false;

      _squeezebox._module.UnlinkEndpoints(new[] { EndpointId }); //  Just me

      _squeezebox._module.Config.SaveSqueezeboxIsEnabled(EndpointId, _isenabled);

      _squeezebox._module._RemoveSqueezeboxEndpoint(this);

      OnChanged();
      clientcx.Post(() => cb_result(Status.Success));
      });
  }

  //  properties
  //--------------------------------------------------------------------
  internal DsdStrategy DsdStrategyInternal
    {
    // Devices below 176400 Hz always convert to PCM, whatever strategy is stored.
    get 
      {
      if (_maxsamplerate < 176400) 
        return DsdStrategy.ConvertToPcm;

      return _dsdstrategy; 
      }
    }

  public bool UseFlacCompressionInternal => _useflaccompression;

  /// <summary>
  /// Returns the stored cap only when the device supports multipliers. SupportedFormats uses this
  /// value to limit the rate.
  /// </summary>
  internal int? MaxSampleRateMultiplierInternal => _supports_maxsampleratemultiplier ? _maxsampleratemultiplier : null;


  internal double ResyncDelayInternal => _resyncdelay;

  /// <summary>
  /// True only when the user chose fixed volume and the client has a digital output.
  /// </summary>
  internal bool DisableVolumeInternal => _isdisablevolume && _supports_disabledvolume;

  //--------------------------------------------------------------------

  public bool SupportsDisableVolume => Read(self => _supports_disabledvolume);

  /// <summary>
  /// The stored flag is masked by device support, the same way DisableVolumeInternal masks it.
  /// </summary>
  public bool DisableVolume => Read(self => self._isdisablevolume && self._supports_disabledvolume);

  /// <summary>
  /// The change is ignored after dispose, on devices without a digital output, or when the value is
  /// unchanged. This keeps _SettingsChanged, and with it the endpoint restart, from running on
  /// no-op calls.
  /// </summary>
  public void SetDisableVolume(bool enabled)
  {
    Post(() =>
      {
      if (_isdisposed) return;

      if (!SupportsDisableVolume)
        return;

      if (_isdisablevolume == enabled)
        return;

      WriteBarrier();
      _isdisablevolume = enabled;
      
      _SettingsChanged();
      });
  }

  //--------------------------------------------------------------------

  /// <summary>
  /// The Squeezebox can always change the ResyncDelay
  /// </summary>
  public bool SupportsResyncDelay => true;
  
  public double ResyncDelay => Read(self => self._resyncdelay);

  /// <summary>
  /// Compares with exact double equality. Setting 0 deletes the stored key in _SettingsChanged.
  /// </summary>
  public void SetResyncDelay(double delay)
  {
    Post(() =>
      {
      if (_isdisposed) return;

      if (!SupportsResyncDelay)
        return;

      if (_resyncdelay == delay)
        return;

      WriteBarrier();
      _resyncdelay = delay;
      _SettingsChanged();
      });
  }

  public bool SupportsMaxSampleRateMultiplier => Read(self => _supports_maxsampleratemultiplier);

  public int? MaxSampleRateMultiplier => Read(self => self._maxsampleratemultiplier);

  /// <summary>
  /// Passing null removes the cap and deletes the stored setting. The call is ignored on devices at
  /// or below 48000 Hz.
  /// </summary>
  public void SetMaxSampleRateMultiplier(int? rate)
  {
    Post(() =>
      {
      if (_isdisposed) return;

      if (!SupportsMaxSampleRateMultiplier)
        return;

      if (_maxsampleratemultiplier == rate)
        return;

      WriteBarrier();
      _maxsampleratemultiplier = rate;
      _SettingsChanged();
      
      });
  }

  public bool                     SupportsDsdStrategy         => _supports_dsdstrategy;

  /// <summary>
  /// Empty when the device is below 176400 Hz. Otherwise it lists the three strategies that
  /// SupportedFormats and _SettingsChanged handle.
  /// </summary>
  public IList<DsdStrategy>       SupportedDsdStrategies      => !SupportsDsdStrategy ? [] : [DsdStrategy.ConvertToPcm, DsdStrategy.EncapsulateDop, DsdStrategy.EncapsulateDcs];
  public DsdStrategy              DsdStrategy                 => Read(self => self._dsdstrategy);
  /// <summary>
  /// The call is ignored below 176400 Hz. Choosing ConvertToPcm deletes the stored key, so the
  /// stored default stays implicit.
  /// </summary>
  public void SetDsdStrategy(DsdStrategy strategy)
  {
    Post(() =>
      {
      if (_isdisposed) return;

      if (!SupportsDsdStrategy) return;

      if (_dsdstrategy == strategy) return;

      WriteBarrier();
      _dsdstrategy = strategy;
      _SettingsChanged();
      });
  }
  
  //--------------------------------------------------------------------
  //  explore the options for displaying on the squeezebox display 
  //--------------------------------------------------------------------
  public bool SupportsNowPlayingDisplay
    {
    get { return _display != null; }
    }

  public IList<string> SupportedNowPlayingDisplayValues
    {
    get { return _display == null ? new List<string>() : _display.SupportedNowPlayingDisplayValues; }
    }

  public String NowPlayingDisplay
    {
    get { return Read(self => self._nowplayingdisplayvalue); }
    }

  /// <summary>
  /// Only forwards the value to the display. The cached _nowplayingdisplayvalue is not changed
  /// here; it is refreshed by ev_display_changed.
  /// </summary>
  public void SetNowPlayingDisplay(String display)
    {
    Post(() =>
      {
      if (_display != null)
        _display.SetNowPlayingDisplay(display);
      });
    }

  /// <summary>
  /// Requires both an attached display and the display's own support for a second line.
  /// </summary>
  public bool SupportsNowPlayingDisplay2
    {
    get { return _display != null && _display.SupportsDisplay2; }
    }

  public IList<string> SupportedNowPlayingDisplay2Values
    {
    get { return _display == null ? new List<string>() : _display.SupportedNowPlayingDisplay2Values; }
    }

  public String NowPlayingDisplay2
    {
    get { return Read(self => self._nowplayingdisplay2value); }
    }

  /// <summary>
  /// Ignored when there is no display. The cached value is refreshed only through
  /// ev_display_changed.
  /// </summary>
  public void SetNowPlayingDisplay2(String display2)
    {
    Post(() =>
      {
      if (_display != null)
        _display.SetNowPlayingDisplay2(display2);
      });
    }

  public bool SupportsInactiveDisplay
    {
    get { return _display != null; }
    }

  public IList<string> SupportedInactiveDisplayValues
    {
    get { return _display == null ? new List<string>() : _display.SupportedInactiveDisplayValues; }
    }

  public String InactiveDisplay
    {
    get { return Read(self => self._inactivedisplayvalue); }
    }

  /// <summary>
  /// Forwards the value to the display; the cached inactive value is updated through
  /// ev_display_changed.
  /// </summary>
  public void SetInactiveDisplay(String display)
    {
    Post(() =>
      {
      if (_display != null)
        _display.SetInactiveDisplay(display);
      });
    }

  public bool SupportsTimeZone
    {
    get { return _display != null; }
    }

  public IList<string> SupportedTimeZoneValues
    {
    get { return _display == null ? new List<string>() : _display.SupportedTimeZoneValues; }
    }

  public String TimeZone
    {
    get { return Read(self => self._timezonevalue); }
    }

  /// <summary>
  /// The parameter holds a time zone value, despite its name. It is forwarded as is; no check
  /// against SupportedTimeZoneValues is made here.
  /// </summary>
  public void SetTimeZone(String display)
    {
    Post(() =>
      {
      if (_display != null)
        _display.SetTimeZone(display);
      });
    }

  public bool SupportsUse24HourClock
    {
    get { return _display != null; }
    }

  public bool Use24HourClock
    {
    get { return Read(self => self._use24hourclock); }
    }

  public void SetUse24HourClock(bool enable)
    {
    Post(() =>
      {
      if (_display != null)
        _display.SetUse24HourClock(enable);
      });
    }

  public bool SupportsUseFlacCompression    => true;
  
  public bool UseFlacCompression => Read(self => self._useflaccompression);

  /// <summary>
  /// Same guard order as the other audio setters: disposed, unsupported, unchanged. A real change
  /// restarts any attached endpoint through _SettingsChanged.
  /// </summary>
  public void SetUseFlacCompression(bool enable)
  {
    Post(() =>
      {
      if (_isdisposed)
        return;

      if (!SupportsUseFlacCompression)
        return;

      if (_useflaccompression == enable)
        return;

      WriteBarrier();
      _useflaccompression = enable;
      _SettingsChanged();
      });
  }

  public bool SupportsBrightness
    {
    get { return _display != null; }
    }

  public int Brightness
    {
    get { return Read(self => self._brightnessvalue); }
    }

  /// <summary>
  /// The value is passed to the display without a range check.
  /// </summary>
  public void SetBrightness(int brightness)
    {
    Post(() =>
      {
      if (_display != null)
        _display.SetBrightness(brightness);
      });
    }

  // Base.IBeginSetup
  // -----------------------------------------------------------

  public void BeginSetup(ResultCallback<AudioDeviceSetup> cb_result)
  {
    BeginSetup(BeginSetupParameters.Default, cb_result);
  }

  /// <summary>
  /// The parameters are not read. Setup snapshots the current field values on this object's thread,
  /// and the result is posted to the caller's context.
  /// </summary>
  public void BeginSetup(BeginSetupParameters ps, ResultCallback<AudioDeviceSetup> cb_result)
  {
    Post(clientcx =>
      {
      var setup = new SqueezeboxDevice.Setup(this);
      clientcx.Post(() => cb_result(setup));
      });
  }

  // Base.IState
  // -----------------------------------------------------------

  internal Squeezebox Squeezebox => _squeezebox;

  // object
  // -----------------------------------------------------------

  public override string ToString()
    {
    // Formats as "name (model# mac @ endpoint)". When _ipep is null the endpoint part becomes
    // empty, because string concatenation turns null into an empty string.
    return DescriptiveName;
    }

  // GenericOutput
  // -----------------------------------------------------------
  public Sooid EndpointId => new Sooid(23, StringHash.StringToGuid(_macaddress));

  public Endpoint Endpoint => _endpoint;

  /// <summary>
  /// A repeat of the same reference returns early, so no Changed event or neighborhood update is
  /// sent.
  /// </summary>
  internal void SetEndpoint(Endpoint endpoint)
  {
    if (endpoint == _endpoint)
      return;

    WriteBarrier();
    _endpoint = endpoint;
    OnChanged();
    _UpdatePushNeighborhood();
    }

  
  /// <summary>
  /// Publishes a record keyed by MAC address with uuid, model and the one known IP. is_enabled is
  /// true whenever an endpoint is attached, and zone_name is the endpoint's computed name or ""
  /// when attached, and null when not.
  /// </summary>
  void _UpdatePushNeighborhood()
    {
      var device = new Zalsabex.DeviceMap.Device
      {
        Type        = "squeezebox",
        Id          = _macaddress,
        Information = new JDictionary(new object[] { "mac_address", _macaddress, "uuid", _uuid, "model", _model, "ips", new JList { _ipep.Address.ToString() }, "is_enabled", Endpoint != null, "zone_name", Endpoint != null ? Endpoint.ComputedName ?? "" : null })
      };

      Zalsabex.DeviceMap.Instance.ChangeNeighborhood(null, null, null, device, null);
  }


  public MQACapabilities? MQACapabilities => null; // We do not know
  // AudioDevice
  // -----------------------------------------------------------
  static readonly Event<Action<SqueezeboxAudioDevice>> ChangedEvent = new();

  /// <summary>
  /// Subscribers receive this device instance as the argument.
  /// </summary>
  protected void OnChanged()
  {
      FireEvent(ChangedEvent, self => self(this));
  }

  public event Action<SqueezeboxAudioDevice> Changed
  {
      add => AddHandler(ChangedEvent, value);
      remove => RemoveHandler(ChangedEvent, value);
  }

  /// <summary>
  /// The guard makes repeated calls harmless. The client is disposed, the endpoint unregistered and
  /// the neighborhood entry removed under the same key that PushDeviceId uses.
  /// </summary>
  public void Dispose()
  {
      if (_isdisposed)
        return;

      _isdisposed = true;
      _client.Dispose();
      _squeezebox._module._RemoveSqueezeboxEndpoint(this);
      Zalsabex.DeviceMap.Instance.ChangeNeighborhood(null, null, null, null, "squeezebox/" + _macaddress);
  }

    /// <summary>
    /// Holds pending edits until commit. For bool, int, double and enum values a null _new_ field
    /// means "untouched". Strings and the nullable multiplier use a separate _edited_ flag, because
    /// null is itself a valid new value for them.
    /// </summary>
    public class Setup : AudioDeviceSetupBase<SqueezeboxDevice.Setup, SqueezeboxDevice>
    {
        bool _orig_disablevolume;
        bool? _new_disablevolume;

        double _orig_resyncdelay;
        double? _new_resyncdelay;

        int? _orig_maxsampleratemultiplier;
        bool _edited_maxsampleratemultiplier;
        int? _new_maxsampleratemultiplier;

        DsdStrategy _orig_dsdstrategy;
        DsdStrategy? _new_dsdstrategy;

        String _orig_nowplayingdisplay;
        bool _edited_nowplayingdisplay;
        String _new_nowplayingdisplay;

        String _orig_nowplayingdisplay2;
        bool _edited_nowplayingdisplay2;
        String _new_nowplayingdisplay2;

        String _orig_inactivedisplay;
        bool _edited_inactivedisplay;
        String _new_inactivedisplay;

        String _orig_timezone;
        bool _edited_timezone;
        String _new_timezone;

        bool _orig_use24hourclock;
        bool? _new_use24hourclock;

        int _orig_brightness;
        int? _new_brightness;

        bool _orig_useflaccompression;
        bool? _new_useflaccompression;

        public override bool AlwaysExclusiveMode => true;

        /// <summary>
        /// Reads the device fields directly, not through Read, to take the starting values used by
        /// HasUnsavedChanges and AbortImp.
        /// </summary>
        public Setup(SqueezeboxDevice device) : base(device._squeezebox._module, device)
        {
            _orig_disablevolume = _device._isdisablevolume;

            _orig_resyncdelay = _device._resyncdelay;

            _orig_maxsampleratemultiplier = _device._maxsampleratemultiplier;

            _orig_dsdstrategy = _device._dsdstrategy;

            _orig_nowplayingdisplay = _device._nowplayingdisplayvalue;
            _orig_nowplayingdisplay2 = _device._nowplayingdisplay2value;
            _orig_inactivedisplay = _device._inactivedisplayvalue;
            _orig_timezone = _device._timezonevalue;
            _orig_use24hourclock = _device._use24hourclock;
            _orig_brightness = _device._brightnessvalue;

            _orig_useflaccompression = _device._useflaccompression;
        }

        /// <summary>
        /// Each pending value falls back to its original, so an untouched field compares equal. An
        /// edit to null, as for time zone or multiplier, also falls back and so does not count as a
        /// change here.
        /// </summary>
        protected override bool HasUnsavedChanges =>
          (_new_disablevolume ?? _orig_disablevolume) != _orig_disablevolume ||
          (_new_maxsampleratemultiplier ?? _orig_maxsampleratemultiplier) != _orig_maxsampleratemultiplier ||
          (_new_resyncdelay ?? _orig_resyncdelay) != _orig_resyncdelay ||
          (_new_dsdstrategy ?? _orig_dsdstrategy) != _orig_dsdstrategy ||
          (_new_nowplayingdisplay ?? _orig_nowplayingdisplay) != _orig_nowplayingdisplay ||
          (_new_nowplayingdisplay2 ?? _orig_nowplayingdisplay2) != _orig_nowplayingdisplay2 ||
          (_new_inactivedisplay ?? _orig_inactivedisplay) != _orig_inactivedisplay ||
          (_new_timezone ?? _orig_timezone) != _orig_timezone ||
          (_new_use24hourclock ?? _orig_use24hourclock) != _orig_use24hourclock ||
          (_new_brightness ?? _orig_brightness) != _orig_brightness ||
          (_new_useflaccompression ?? _orig_useflaccompression) != _orig_useflaccompression;

        protected override bool SupportsVolumeControl => true;

        /// <summary>
        /// Two choices are offered: "device" uses the client's digital volume, and "fixed" maps to
        /// the disable-volume flag.
        /// </summary>
        protected override DataList<Api.AudioDeviceVolumeControl> SupportedVolumeControls => new List<Api.AudioDeviceVolumeControl> { new AudioDeviceVolumeControl("device", null, null, null), new AudioDeviceVolumeControl("fixed", null, null, null) }.ToDataList();

        protected override AudioDeviceVolumeControl VolumeControl
          => Read(self => (self._new_disablevolume ?? self._orig_disablevolume) ? new AudioDeviceVolumeControl("fixed", null, null, null) : new AudioDeviceVolumeControl("device", null, null, null));

        /// <summary>
        /// Any type other than "fixed", including unknown ones, sets the pending flag to false.
        /// </summary>
        protected override void SetVolumeControl(Api.AudioDeviceVolumeControl value)
          => Post(() =>
            {
                Dirty();
                _new_disablevolume = value.Type == "fixed";
            }
          );

        public override bool SupportsResyncDelay => true;

        public override double ResyncDelay => Read(self => self._new_resyncdelay ?? self._orig_resyncdelay);

        /// <summary>
        /// The reply goes through the caller's context. Several other setters in this class call
        /// their callback directly or not at all.
        /// </summary>
        public override void SetResyncDelay(double delay, ResultCallback cb_result)
          => Post(clientcx =>
            {
                Dirty();
                _new_resyncdelay = delay;
                clientcx.Post(() => cb_result(Status.Success));
            });

        public override bool SupportsMaxSampleRateMultiplier => _device._supports_maxsampleratemultiplier;
        /// <summary>
        /// Example: 192000 Hz gives [1,2,4], 96000 Hz gives [1,2] and 48000 Hz gives [1]. A 176400
        /// Hz device also gets [1,2,4], since 4 × 48000 exceeds its rate.
        /// </summary>
        public override DataList<int> SupportedMaxSampleRateMultipliers => _device._maxsamplerate > 96000 ? _multipliers_1_2_4 : (_device._maxsamplerate > 48000 ? _multipliers_1_2 : _multipliers_1);
        /// <summary>
        /// A null multiplier, edited or original, is shown as the largest supported one, for
        /// example 4 on a 192000 Hz device, which matches "no cap".
        /// </summary>
        public override int? MaxSampleRateMultiplier => (Read(self => self._edited_maxsampleratemultiplier ? self._new_maxsampleratemultiplier ?? SupportedMaxSampleRateMultipliers.LastOrDefault() : self._orig_maxsampleratemultiplier ?? SupportedMaxSampleRateMultipliers.LastOrDefault()));

        /// <summary>
        /// The edited flag is needed because null is a valid choice that removes the cap at commit.
        /// The callback runs on this object's thread.
        /// </summary>
        public override void SetMaxSampleRateMultiplier(int? value, ResultCallback cb_result)
          => Post(() =>
            {
                Dirty();
                _edited_maxsampleratemultiplier = true;
                _new_maxsampleratemultiplier = value;
                cb_result(Status.Success);
            });

        public override bool SupportsDsdStrategy => _device._supports_dsdstrategy;
        public override DataList<DsdStrategy> SupportedDsdStrategies => SupportsDsdStrategy ? new[] { DsdStrategy.ConvertToPcm, DsdStrategy.EncapsulateDop, DsdStrategy.EncapsulateDcs }.ToDataList() : EmptyDataList<DsdStrategy>.Instance;
        public override DsdStrategy DsdStrategy => Read(self => self._new_dsdstrategy ?? self._orig_dsdstrategy);
        public override void SetDsdStrategy(DsdStrategy value, ResultCallback cb_result)
          => Post(() =>
            {
                Dirty();
                _new_dsdstrategy = value;
            });

        public override bool Squeezebox_SupportsNowPlayingDisplay => _device._display != null;
        public override DataList<string> Squeezebox_SupportedNowPlayingDisplayValues => _device._display == null ? null : _device._display.SupportedNowPlayingDisplayValues.ToDataList();
        /// <summary>
        /// When an edit is set to null, "elapsed" is shown; this matches the value
        /// RestoreDefaultsImp uses.
        /// </summary>
        public override string Squeezebox_NowPlayingDisplay => Read(self => self._edited_nowplayingdisplay ? self._new_nowplayingdisplay ?? "elapsed" : self._orig_nowplayingdisplay);
        /// <summary>
        /// The value is sent to the live display at once so the change is visible during setup.
        /// AbortImp sends the original back.
        /// </summary>
        public override void Squeezebox_SetNowPlayingDisplay(string value, ResultCallback cb_result)
          => Post(() =>
            {
                Dirty();
                _edited_nowplayingdisplay = true;
                _edited_nowplayingdisplay = true;
                _new_nowplayingdisplay = value;
                _device._display.SetNowPlayingDisplay(value);
            });

        public override bool Squeezebox_SupportsNowPlayingDisplay2 => _device._display != null && _device._display.SupportsDisplay2;
        public override DataList<string> Squeezebox_SupportedNowPlayingDisplay2Values => _device._display == null ? null : _device._display.SupportedNowPlayingDisplay2Values.ToDataList();
        /// <summary>
        /// Null edits are shown as "spectrum", the same default as RestoreDefaultsImp.
        /// </summary>
        public override string Squeezebox_NowPlayingDisplay2 => Read(self => self._edited_nowplayingdisplay2 ? self._new_nowplayingdisplay2 ?? "spectrum" : self._orig_nowplayingdisplay2);
        public override void Squeezebox_SetNowPlayingDisplay2(string value, ResultCallback cb_result)
          => Post(() =>
            {
                Dirty();
                _edited_nowplayingdisplay2 = true;
                _edited_nowplayingdisplay2 = true;
                _new_nowplayingdisplay2 = value;
                _device._display.SetNowPlayingDisplay2(value);
            });

        public override bool Squeezebox_SupportsInactiveDisplay => _device._display != null;
        public override DataList<string> Squeezebox_SupportedInactiveDisplayValues => _device._display == null ? null : _device._display.SupportedInactiveDisplayValues.ToDataList();
        /// <summary>
        /// Null edits are shown as "zalsabex_icon", the default RestoreDefaultsImp uses.
        /// </summary>
        public override string Squeezebox_InactiveDisplay => Read(self => self._edited_inactivedisplay ? self._new_inactivedisplay ?? "zalsabex_icon" : self._orig_inactivedisplay);
        public override void Squeezebox_SetInactiveDisplay(string value, ResultCallback cb_result)
          => Post(() =>
            {
                Dirty();
                _edited_inactivedisplay = true;
                _edited_inactivedisplay = true;
                _new_inactivedisplay = value;
                _device._display.SetInactiveDisplay(value);
            });

        public override bool Squeezebox_SupportsTimeZone => _device._display != null;
        public override DataList<string> Squeezebox_SupportedTimeZoneValues => _device._display == null ? null : _device._display.SupportedTimeZoneValues.ToDataList();
        /// <summary>
        /// There is no fallback here, so an edit to null, as RestoreDefaultsImp makes, is shown as
        /// null.
        /// </summary>
        public override string Squeezebox_TimeZone => Read(self => self._edited_timezone ? self._new_timezone : self._orig_timezone);
        public override void Squeezebox_SetTimeZone(string value, ResultCallback cb_result)
          => Post(() =>
            {
                Dirty();
                _edited_timezone = true;
                _edited_timezone = true;
                _new_timezone = value;
                _device._display.SetTimeZone(value);
            });

        public override bool Squeezebox_SupportsUse24HourClock => _device._display != null;
        /// <summary>
        /// Nullable pending flag: null means the original stays in effect.
        /// </summary>
        public override bool Squeezebox_Use24HourClock => Read(self => self._new_use24hourclock ?? self._orig_use24hourclock);
        public override void Squeezebox_SetUse24HourClock(bool value, ResultCallback cb_result)
          => Post(() =>
            {
                Dirty();
                _new_use24hourclock = value;
                _device._display.SetUse24HourClock(value);
            });

        public override bool Squeezebox_SupportsBrightness => _device._display != null;
        /// <summary>
        /// Brightness is sent to the display immediately; AbortImp puts _orig_brightness back.
        /// </summary>
        public override int Squeezebox_Brightness => Read(self => self._new_brightness ?? self._orig_brightness);
        public override void Squeezebox_SetBrightness(int value, ResultCallback cb_result)
          => Post(() =>
            {
                Dirty();
                _new_brightness = value;
                _device._display.SetBrightness(value);
            });

        public override bool Squeezebox_SupportsUseFlacCompression => true;
        public override bool Squeezebox_UseFlacCompression => Read(self => self._new_useflaccompression ?? self._orig_useflaccompression);
        /// <summary>
        /// Only the pending value is recorded. It reaches the device, and the stored setting, at
        /// commit.
        /// </summary>
        public override void Squeezebox_SetUseFlacCompression(bool value, ResultCallback cb_result)
          => Post(() =>
            {
                Dirty();
                _new_useflaccompression = value;
            });

        /// <summary>
        /// Only pending values change here; nothing reaches the device or display until CommitImp.
        /// The resync delay is cleared to null, so commit leaves the device's current delay. The
        /// multiplier is edited to null, which removes the cap.
        /// </summary>
        protected override void RestoreDefaultsImp(ResultCallback cb_result)
        {
            _new_disablevolume = false;
            _new_resyncdelay = null;
            _edited_maxsampleratemultiplier = true;
            _new_maxsampleratemultiplier = null;
            _new_dsdstrategy = DsdStrategy.ConvertToPcm;

            _edited_nowplayingdisplay = true;
            _new_nowplayingdisplay = "elapsed";
            _edited_nowplayingdisplay2 = true;
            _new_nowplayingdisplay2 = "spectrum";
            _edited_inactivedisplay = true;
            _new_inactivedisplay = "zalsabex_icon";
            _edited_timezone = true;
            _new_timezone = null;
            _new_use24hourclock = false;
            _new_brightness = 4;

            _new_useflaccompression = true;

            cb_result(Status.Success);
        }

        /// <summary>
        /// Only display values need restoring, because the other pending values never reached the
        /// device. With no display it just reports Success.
        /// </summary>
        protected override void AbortImp(ResultCallback cb_result)
        {
            if (_device._display == null)
            {
                cb_result(Status.Success);
                return;
            }

            _device._display.SetBrightness(_orig_brightness);
            _device._display.SetNowPlayingDisplay(_orig_nowplayingdisplay);
            _device._display.SetNowPlayingDisplay2(_orig_nowplayingdisplay2);
            _device._display.SetInactiveDisplay(_orig_inactivedisplay);
            _device._display.SetTimeZone(_orig_timezone);
            _device._display.SetUse24HourClock(_orig_use24hourclock);

            cb_result(Status.Success);
        }

        /// <summary>
        /// Copies only fields that were edited, or whose pending value is non-null, so untouched
        /// settings keep their live device values. _SettingsChanged then persists them, updates the
        /// client's volume mode and restarts the endpoint.
        /// </summary>
        protected override void CommitImp(ResultCallback cb_result)
        {
            _device.WriteBarrier();

            if (_new_disablevolume != null)
                _device._isdisablevolume = _new_disablevolume.Value;

            if (_new_resyncdelay != null)
                _device._resyncdelay = _new_resyncdelay.Value;

            if (_edited_maxsampleratemultiplier)
                _device._maxsampleratemultiplier = _new_maxsampleratemultiplier;

            if (_new_dsdstrategy != null)
                _device._dsdstrategy = _new_dsdstrategy.Value;

            if (_edited_nowplayingdisplay)
                _device._nowplayingdisplayvalue = _new_nowplayingdisplay;
            if (_edited_nowplayingdisplay2)
                _device._nowplayingdisplay2value = _new_nowplayingdisplay2;
            if (_edited_inactivedisplay)
                _device._inactivedisplayvalue = _new_inactivedisplay;
            if (_edited_timezone)
                _device._timezonevalue = _new_timezone;
            if (_new_use24hourclock != null)
                _device._use24hourclock = _new_use24hourclock.Value;
            if (_new_brightness != null)
                _device._brightnessvalue = _new_brightness.Value;

            if (_new_useflaccompression != null)
                _device._useflaccompression = _new_useflaccompression.Value;


            // Display values are written again here, since restored defaults were not sent to the
            // display by any setter.
            if (_device._display != null)
            {
                _device._display.SetBrightness(_device._brightnessvalue);
                _device._display.SetNowPlayingDisplay(_device._nowplayingdisplayvalue);
                _device._display.SetNowPlayingDisplay2(_device._nowplayingdisplay2value);
                _device._display.SetInactiveDisplay(_device._inactivedisplayvalue);
                _device._display.SetTimeZone(_device._timezonevalue);
                _device._display.SetUse24HourClock(_device._use24hourclock);
            }
            // This runs after all fields are written, so the one endpoint restart picks up every
            // committed change together.
            _device._SettingsChanged();

            cb_result(Status.Success);
        }

        /// <summary>
        /// Shared, read-only lists returned by SupportedMaxSampleRateMultipliers, so no new list is
        /// built on each access.
        /// </summary>
        static readonly DataList<int> _multipliers_1_2_4 = new[] { 1, 2, 4 }.ToDataList();
        static readonly DataList<int> _multipliers_1_2 = new[] { 1, 2 }.ToDataList();
        static readonly DataList<int> _multipliers_1 = new[] { 1 }.ToDataList();
    }
}
