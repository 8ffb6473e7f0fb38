/*
 * Connects a Raat audio device to the broker's endpoint abstraction, in both directions. The
 * constructor subscribes to the device client's transport messages, which become TransportControl
 * and TransportSeek events. It also subscribes to the client's control reports, which are cached
 * into the volume, mute, standby and source fields that the properties read and Changed announces.
 * Volume, mute, standby and source commands go out through the same client; volume sends are
 * throttled, and source selection first runs wake-on-LAN when a wakeable device is in standby and
 * disconnected. Zone status and stream format pushed in by the broker are merged and forwarded as
 * transport JSON and artwork bytes.
 */
using Meltelio;
using Zalsabex.Audio;
using Eldelin.Broker.Streaming;
using Zalsabex.JSONExtensions;
using System;
using Base;

namespace Eldelin.Broker.Transport
{
    public sealed class RaatEndpointIntegration : EndpointIntegration, IDisposable, EndpointIntegrationDoubleVolume
    {
        #region Local variables

        private readonly State _state;

        private readonly RaatAudioDeviceBase _device;
        private VolumeControlType _volume_control_type;
        private double _min_volume;
        private double _max_volume;
        private double _volume;
        private double _volume_step;
        private bool _is_muted;
        private bool _supports_standby;
        private bool? _is_standby;
        private SourceControlStatus _sourcestatus;
        private bool _supports_source_selection;
        private bool _volume_requires_external_persistence;
        /// <summary>
        /// Starting at MinValue makes the first delta in SetVolumeDouble far larger than the
        /// throttle window, so the first volume request is sent at once.
        /// </summary>
        private DateTime _last_volume_set = DateTime.MinValue;
        private AudioDeviceBranding _branding;
        private AudioDeviceBranding _bridge_branding;
        private EldelinSettings _ext_persistence_mute;
        private EldelinSettings _ext_persistence_volume;

        /// <summary>
        /// Newest volume requested while a throttled send is pending; the one-shot timer sends this
        /// value, not the one that armed it.
        /// </summary>
        private double _last_volume;
        /// <summary>
        /// True between arming the one-shot volume timer and its firing; while set, every volume
        /// request is deferred.
        /// </summary>
        private bool _timer_pending;

        /// <summary>
        /// Read on every UpdateTransport; when on, now-playing fields are filled with fixed literal
        /// text instead of track metadata.
        /// </summary>
        private Bit __frontpanel_test_bit = Bits.Get("zalsabex.broker.raat.frontpanel_test");
        #endregion

        public RaatEndpointIntegration(State state, RaatAudioDeviceBase device)
        {
            _state = state;
            _device = device;

            // A "button" string is forwarded as a transport control. A "seek" object is forwarded
            // only when its mode is "absolute" or "relative"; any other mode is ignored.
            _device.Client.SubscribeTransport(transport =>
            {
                var button = transport.GetOptString("button");
                if (button != null)
                    OnTransportControl(button);

                JDictionary seek = transport.GetOptObject("seek");
                if (seek != null)
                {
                    switch (seek.GetOptString("mode"))
                    {
                        case "absolute" :
                            OnTransportSeek(seek.GetInt("seconds"), SeekMode.Absolute);
                            break;
                        case "relative" :
                            OnTransportSeek(seek.GetInt("seconds"), SeekMode.Relative);
                            break;
                    }
                }
            });

            // Captured by the control-report closure below. It is cleared only by the first report
            // that requires external persistence, so stored values are restored exactly once.
            bool first_time = true;
            if (_device is RaatAudioDevice raatDevice)
            {
                _branding = AudioDeviceMunge.GetBranding(AudioDeviceMungeType.None, raatDevice.Vendor, raatDevice.Model, DescriptiveName, null);
            }
            else if (_device is RaatServerAudioDevice serverDevice)
            {
                // Vendor and model together give a plain branding. If either is missing, a Local
                // munge is used with the device Name standing in for a missing model, plus the USB
                // id.
                if (serverDevice.Vendor != null && serverDevice.Model != null)
                    _branding = AudioDeviceMunge.GetBranding(AudioDeviceMungeType.None, serverDevice.Vendor, serverDevice.Model, serverDevice.InterfaceName, null);
                else
                {
                    _branding = AudioDeviceMunge.GetBranding(AudioDeviceMungeType.Local, serverDevice.Vendor, serverDevice.Model ?? serverDevice.Name,
                        serverDevice.InterfaceName, serverDevice.UsbId);
                }
            }

            // When the output info carries an ALSA device whose branding differs, that branding
            // wins and the previous one is kept as BridgeBranding. The endpoint then reports both
            // the local hardware and the device reached through it.
            if (_device.Client.OutputInfo != null)
            {
                var sub = _device.Client.OutputInfo.GetOptObject("alsa_device");
                var local_branding = sub == null ? null : AudioDeviceMunge.GetBranding(
                    AudioDeviceMungeType.Local,
                    vendor: null,
                    sub.GetOptString("name"),
                    sub.GetOptString("longname"),
                    sub.GetOptString("usbid") );

                if (local_branding is not null &&
                    !local_branding.Equals(_branding))
                {
                    _bridge_branding = _branding;
                    _branding = local_branding;
                }
            }

            // Each report replaces the cached control state and then raises Changed. Changed is
            // raised even when nothing differs from the previous report.
            _device.Client.SubscribeControls(_state.BrokerId.ToString(), controls =>
            {
                if (controls.VolumeType != RaatVolumeType.None)
                {
                    // Any volume type other than None, Db, Incremental and HiddenNumber falls
                    // through to Number.
                    if (controls.VolumeType == RaatVolumeType.Db)
                        _volume_control_type = VolumeControlType.Db;
                    else if (controls.VolumeType == RaatVolumeType.Incremental)
                        _volume_control_type = VolumeControlType.Incremental;
                    else if (controls.VolumeType == RaatVolumeType.HiddenNumber)
                        _volume_control_type = VolumeControlType.HiddenNumber;
                    else
                        _volume_control_type = VolumeControlType.Number;

                    _min_volume = controls.MinVolume;
                    _max_volume = controls.MaxVolume;
                    _volume = controls.Volume;
                    // A device that reports no step gets a step of 1.
                    _volume_step = controls.VolumeStep ?? 1;
                    _is_muted = controls.IsMuted;
                    _volume_requires_external_persistence = controls.VolumeRequiresExternalPersistence;

                    // On the first report, settings keyed by the encoded endpoint id are opened
                    // and any stored volume and mute are sent back to the device. Later reports
                    // save the device's current values, so the store follows what the device last
                    // reported.
                    if (_volume_requires_external_persistence)
                    {
                        if (first_time)
                        {
                            first_time = false;
                            _ext_persistence_volume = new EldelinSettings($"raat-ext-volume-{Sooid.Encode(device.EndpointId)}");
                            _ext_persistence_mute = new EldelinSettings($"raat-ext-mute-{Sooid.Encode(device.EndpointId)}");

                            // SetVolumeDouble clamps against MinVolume and MaxVolume, which depend
                            // on the range fields assigned just above. That is why the range must
                            // be stored before the restore.
                            if (_ext_persistence_volume.Exists)
                                SetVolumeDouble(_ext_persistence_volume.Double);

                            if (_ext_persistence_mute.Exists)
                                SetMute(_ext_persistence_mute.Bool);
                        }
                        else
                        {
                            _ext_persistence_mute.Bool = _is_muted;
                            _ext_persistence_volume.Double = _volume;
                        }
                    }
                }
                else
                {
                    // Without volume control the range and level are zeroed, while the step and
                    // mute flag keep whatever an earlier report set.
                    _volume_control_type = VolumeControlType.Fixed;
                    _min_volume = 0;
                    _max_volume = 0;
                    _volume = 0;
                    _volume_requires_external_persistence = false;
                }

                _supports_standby = controls.SupportsStandby;
                if (_supports_standby)
                    _is_standby = controls.IsStandby;
                else
                    _is_standby = null;

                // Standby takes precedence over selection state. For example, a report with
                // IsStandby true and IsSourceSelected true yields Standby.
                if (controls.SupportsSourceSelection)
                {
                    if (controls.IsStandby == true) _sourcestatus = SourceControlStatus.Standby;
                    else if (controls.IsSourceSelected == true) _sourcestatus = SourceControlStatus.Selected;
                    else if (controls.IsSourceSelected == false) _sourcestatus = SourceControlStatus.Deselected;
                    else if (controls.IsSourceSelected == null) _sourcestatus = SourceControlStatus.Indeterminate;
                }
                else _sourcestatus = SourceControlStatus.Indeterminate;
                _supports_source_selection = controls.SupportsSourceSelection;

                OnChanged();
            });
        }

        public void Dispose()
        {
        }

        internal RaatAudioDeviceBase Device { get { return _device; } }

        /// <summary>
        /// DisableVolume overrides everything the device reported: the type reads None, every
        /// number reads 0 and IsMuted reads false.
        /// </summary>
        public VolumeControlType VolumeControlType { get { return _device.DisableVolume ? VolumeControlType.None : _volume_control_type; } }

        public double MinVolumeDouble { get { return _device.DisableVolume ? 0 : _min_volume; } }
        public double MaxVolumeDouble { get { return _device.DisableVolume ? 0 : _max_volume; } }
        public double VolumeDouble { get { return _device.DisableVolume ? 0 : _volume; } }
        public double VolumeStepDouble { get { return _device.DisableVolume ? 0 : _volume_step; } }

        /// <summary>
        /// These truncate toward zero, so a minimum of -80.5 reads as -80. SetVolumeDouble clamps
        /// with these integer values, so a request of -80.5 becomes -80.
        /// </summary>
        public int MinVolume { get { return _device.DisableVolume ? 0 : (int)_min_volume; } }
        public int MaxVolume { get { return _device.DisableVolume ? 0 : (int)_max_volume; } }
        public int Volume { get { return _device.DisableVolume ? 0 : (int)_volume; } }

        public bool IsMuted { get { return _device.DisableVolume ? false : _is_muted; } }
        public SourceControlStatus SourceStatus { get { return _sourcestatus; } }

        public bool SupportsStandby { get { return _supports_standby; } }
        /// <summary>
        /// A null state, meaning standby is unsupported, reads as false.
        /// </summary>
        public bool IsStandby { get { return _is_standby.GetValueOrDefault(); } }

        public bool SupportsSourceSelection { get { return _supports_source_selection; } }

        public string DescriptiveName { get { return _device.DescriptiveName; } }
        public Guid? PrivateToMachineId { get { return _device.PrivateToMachineId; } }
        public event EndpointIntegration_TransportSeekDelegate TransportSeek;
        public event EndpointIntegration_TransportControlDelegate TransportControl;
        public event EndpointIntegration_ChangedDelegate Changed;
        public event EndpointIntegration_UnlinkDelegate Unlink;

        public AudioDeviceBranding BridgeBranding { get { return _bridge_branding; } }
        public AudioDeviceBranding Branding {  get { return _branding; } }

        /// <summary>
        /// A disconnected device that supports wakeup cannot receive the command, so standby is
        /// recorded locally and announced. Otherwise the client is asked, and the new state returns
        /// through a control report.
        /// </summary>
        public void Standby()
        {
            if (_device is RaatAudioDevice rad && !rad.IsConnected && rad.SupportsWakeup)
            {
                _is_standby = true;
                _sourcestatus = SourceControlStatus.Standby;
                OnChanged();
                return;
            }
            _device.Client.Standby();
        }
        /// <summary>
        /// Only a state of exactly true counts as standby; null (unsupported) goes to Standby.
        /// Waking runs wake-on-LAN and then selects the source, discarding its result.
        /// </summary>
        public void ToggleStandby()
        {
            if (_is_standby == true)
            {
                if (_device is RaatAudioDevice raatDevice &&
                    raatDevice.SupportsWakeup &&
                    !raatDevice.IsConnected)
                {
                    // The listener cancels this token once the device reports it is connected,
                    // which ends the wake-up attempts. The completion callback is posted back to
                    // the calling thread, where the listener is detached before the source is
                    // selected.
                    var wakeOnLanCTS = new System.Threading.CancellationTokenSource();
                    var cx = CallingThread.Current;
                    Action<Eldelin.Broker.Api.RaatAudioDevice> listener = (Eldelin.Broker.Api.RaatAudioDevice device) =>
                    {
                        if (device is RaatAudioDevice _rad &&
                            _rad.IsConnected)
                        {
                            Log.WriteInfo("Raat device {0} connected, cancelling WakeOnLan", device);
                            wakeOnLanCTS.Cancel();
                        }
                    };

                    var device = new WakeOnLanDevice(raatDevice.WoLgInterfaces);
                    device.RunWakeUp(
                        wakeOnLanCTS.Token, ()=> {
                        cx.Post(() => {
                                raatDevice.Changed -= listener;
                                SelectSource(_ => { } );
                            }, null, null);
                        } );
                    raatDevice.Changed += listener;
                }
                else
                    SelectSource(_ => { });
            }
            else Standby();
        }
        /// <summary>
        /// For a disconnected, wakeable device in standby, Success is reported when RunWakeUp calls
        /// back, whether or not the device connected. In every other case the result comes from
        /// SelectSource.
        /// </summary>
        public void WakeUp(ResultCallback cb_result)
        {
            if (_is_standby == true &&
                _device is RaatAudioDevice raatDevice &&
                raatDevice.SupportsWakeup &&
                !raatDevice.IsConnected)
            {
                var wakeOnLanCTS = new System.Threading.CancellationTokenSource();
                var cx = CallingThread.Current;
                Action<Eldelin.Broker.Api.RaatAudioDevice> listener = (Eldelin.Broker.Api.RaatAudioDevice device) =>
                    {
                        if (device is RaatAudioDevice _rad &&
                            _rad.IsConnected)
                        {
                            Log.WriteInfo("Raat device {0} connected, cancelling WakeOnLan", device);
                            wakeOnLanCTS.Cancel();
                        }
                    };

                var device = new WakeOnLanDevice(raatDevice.WoLgInterfaces);
                device.RunWakeUp(
                    wakeOnLanCTS.Token, () => {
                        cx.Post(() => {
                                raatDevice.Changed -= listener;
                                cb_result(Status.Success);
                            }, null, null);
                    } );
                raatDevice.Changed += listener;
            }
            else
                SelectSource(cb_result);
        }

        public void SetVolume(int volume)
        {
            SetVolumeDouble(volume);
        }

        /// <summary>
        /// The device's own auto name comes first. Failing that, a server device on this machine
        /// that is the system output uses its descriptive name; anything else gets null.
        /// </summary>
        public string AutoName 
        {
            get
            {
                if (_device.AutoName != null) return _device.AutoName;
                if (_device is RaatServerAudioDevice serverdevice && 
                    serverdevice.RaatServer.MachineId == MachineId.GetMachineId() &&
                    serverdevice.IsSystemOutput)
                    return DescriptiveName;
                return null;
            } 
        }

        /// <summary>
        /// Local state updates at once, but client sends are limited to one per 125 ms. For
        /// example, a set at t=0 sends at once and a set at t=50 arms a timer for 75 ms. A set at
        /// t=100 only replaces _last_volume, so at t=125 the t=100 value is sent.
        /// </summary>
        public void SetVolumeDouble(double volume)
        {
            if (_device.DisableVolume) return;

            var now = Monotonic.Now;
            var delta = now - _last_volume_set;
            var minimum_delay = TimeSpan.FromMilliseconds(125);

            // Clamping uses the truncated integer limits, not the double range.
            if (volume > MaxVolume) volume = MaxVolume;
            if (volume < MinVolume) volume = MinVolume;

            if (_volume != volume)
            {
                _volume = volume;
                OnChanged();
            }

            // Even after the 125 ms window has passed, a pending timer forces deferral, so an
            // older value cannot be sent after a newer one.
            if (delta > minimum_delay && !_timer_pending)
            {
                _device.Client.SetVolume(volume);
                _last_volume_set = now;
            }
            else
            {
                if (!_timer_pending)
                {
                    _timer_pending = true;

                    _last_volume = volume;
                    // The delay is what remains of the window since the last send. This branch is
                    // reached only with delta at most 125 ms, so the delay is never negative.
                    CallingThread.Current.AddOneShotTimer(minimum_delay - delta, () =>
                    {
                        _timer_pending = false;
                        _last_volume_set = Monotonic.Now;
                        _device.Client.SetVolume(_last_volume);
                    });
                }

                _last_volume = volume;
            }
        }

        /// <summary>
        /// Increments go straight to the client with no clamping or throttling. _volume changes
        /// only through SetVolumeDouble or a control report.
        /// </summary>
        public void IncrementVolume(int inc)
        {
            _device.Client.IncrementVolume(inc);
        }

        public void IncrementVolumeDouble(double inc)
        {
            _device.Client.IncrementVolume(inc);
        }

        /// <summary>
        /// Only the request is sent; _is_muted changes only when a control report arrives.
        /// </summary>
        public void SetMute(bool mute)
        {
            if (_device.DisableVolume) return;
            _device.Client.SetMute(mute);
        }

        public void ToggleMute()
        {
            if (_device.DisableVolume) return;
            _device.Client.ToggleMute();
        }

        /// <summary>
        /// These raisers do nothing when no handler is attached.
        /// </summary>
        private void OnTransportSeek(int seconds, SeekMode mode)
        {
            if (TransportSeek != null) TransportSeek(this, seconds, mode);
        }

        private void OnTransportControl(string control)
        {
            if (TransportControl != null) TransportControl(this, control);
        }

        private void OnChanged()
        {
            if (Changed != null) Changed(this);
        }

        private void OnUnlink()
        {
            if (Unlink != null) Unlink(this);
        }

        /// <summary>
        /// Setting the force flag makes the next UpdateTransport resend artwork even if the image
        /// has not changed. A client without source selection reports Success at once.
        /// </summary>
        private void DoSelectSource(ResultCallback cb_result)
        {
            _force_update_image = true;

            if (!_device.Client.IsSourceSelectionSupported)
            {
                cb_result(Status.Success);
                return;
            }

            // The display URL points at the broker's HTTP port on the local address of the client
            // connection, forced to IPv4. The endpoint id is rebuilt as a Sooid from the
            // endpoint's GUID data.
            int port = _state.Server.HttpPort;
            var local = _device.Client.LocalEndPoint.Address;
            Utils.EnsureIPv4Address(ref local);
            var zalsabex_sooid = new Sooid(22, _device.EndpointId.GuidData);
            var request_url = $"http://{local}:{port}/display/2/?endpoint_id={Uri.EscapeDataString(Sooid.Encode(zalsabex_sooid))}";
            // Devices of this display type also receive their unique id as display_key.
            if (_device is TizenDisplayRaatAudioDevice) request_url += $"&display_key={Uri.EscapeDataString(_device.UniqueId)}";

            var data = new JDictionary {
                ["app_init_data"] = new JDictionary {
                    ["endpointId"] = Sooid.Encode(zalsabex_sooid),
                    ["zoneId"] = Sooid.Encode(zalsabex_sooid),
                    ["coreid"] = _state.Config.UniqueId.ToString(),
                    ["url"] = request_url
                },
                ["app_id"] = "YOUR_DISPLAY_APP_ID",
                ["app_message_port_name"] = "ZALSABEX_DISPLAY_PORT",
                ["request"] = "open"
            };

            // Any response other than Success is reported as UnexpectedError.
            _device.Client.RequestSource(data, result =>
            {
                if (result == RaatRequestSourceResponse.Success)
                    cb_result(Status.Success);
                else
                    cb_result(Status.UnexpectedError);
            });
        }

        /// <summary>
        /// Takes the same wake-on-LAN path as WakeUp, then runs DoSelectSource. A success that
        /// follows a wake is reported as the distinct status "SuccessReconnected", so callers can
        /// tell a reconnect happened.
        /// </summary>
        public void SelectSource(ResultCallback cb_result)
        {
            if (_is_standby == true &&
                _device is RaatAudioDevice raatDevice &&
                raatDevice.SupportsWakeup &&
                !raatDevice.IsConnected)
            {
                var wakeOnLanCTS = new System.Threading.CancellationTokenSource();
                var cx = CallingThread.Current;
                Action<Eldelin.Broker.Api.RaatAudioDevice> listener = (Eldelin.Broker.Api.RaatAudioDevice device) =>
                {
                    if (device is RaatAudioDevice rad && rad.IsConnected)
                    {
                        Log.WriteInfo("Raat device {0} connected, cancelling WakeOnLan", device);
                        wakeOnLanCTS.Cancel();
                    }
                };

                var device = new WakeOnLanDevice(raatDevice.WoLgInterfaces);
                device.RunWakeUp(
                    wakeOnLanCTS.Token, () => {
                    cx.Post(() => {
                            raatDevice.Changed -= listener;
                            DoSelectSource(result =>
                            {
                                if (result.Status == Status.Success)
                                    cb_result(new Status("SuccessReconnected"));
                                else
                                    cb_result(result);
                            });
                        }, null, null);
                    } );
                raatDevice.Changed += listener;
            }
            else
                DoSelectSource(cb_result);
        }

        #region Transport updates
        /// <summary>
        /// Images match when they are the same reference, or both are non-null with equal non-null
        /// Urls. Two different images whose Urls are both null count as different.
        /// </summary>
        private bool _ImagesSame(Image a, Image b)
        {
            if (a == b) return true;
            if (a == null || b == null) return false;
            if (a.Url != null && a.Url == b.Url) return true;
            return false;
        }

        private StreamFormat _last_format;
        private ZoneStatus _last_status;
        private Image _last_image;
        private bool _force_update_image;
        /// <summary>
        /// Incremented for each artwork send, so asynchronous image loads can tell whether they are
        /// still the newest.
        /// </summary>
        private int _imgload_seq;

        #region Stream format updated
        /// <summary>
        /// An equal format, including null after null, is ignored; otherwise the stored status is
        /// re-sent with the new format.
        /// </summary>
        public void UpdateStreamFormat(StreamFormat format)
        {
            if (object.Equals(format, _last_format)) return;
            _last_format = format;

            UpdateTransport();
        }
        #endregion

        #region Status updated
        public void UpdateStatus(ZoneStatus status)
        {
            if (object.Equals(_last_status, status)) return;
            _last_status = status;

            UpdateTransport();
        }
        #endregion

        /// <summary>
        /// Two independent parts, each gated by client capabilities: transport status JSON, then
        /// artwork bytes.
        /// </summary>
        private void UpdateTransport()
        {
            if (_device.Client == null) return;

            // Nothing is sent until a status has been received. A format update that arrives
            // first is kept and sent with the first status.
            var status = _last_status;
            var sformat = _last_format;
            // Nothing is sent while no status has been received.
            if (status == null) return;

            if (_device.Client.IsTransportSupported && _device.Client.IsTransportUpdateStatusSupported)
            {
                var st = new JDictionary();
                // Enum values are sent as lowercase names.
                st["loop"] = status.Loop.ToString().ToLowerInvariant();
                st["shuffle"] = status.Shuffle;
                st["state"] = status.State.ToString().ToLowerInvariant();
                st["seek"] = status.Seek;
                st["is_previous_allowed"] = status.IsPreviousAllowed;
                st["is_next_allowed"] = status.IsNextAllowed;
                // Pause is also allowed while a channel is loading or playing, even when the
                // status itself disallows it.
                st["is_pause_allowed"] = status.IsPauseAllowed || (status.NowPlaying != null && status.NowPlaying.Channel != null &&
                    (status.State == ZoneState.Loading || status.State == ZoneState.Playing));
                st["is_play_allowed"] = status.IsPlayAllowed;
                st["is_seek_allowed"] = status.IsSeekAllowed;

                if (sformat != null)
                {
                    var ssinfo = new JDictionary();
                    // One bit per sample is labelled DSD; every other depth is labelled PCM.
                    ssinfo["sample_type"] = ((sformat.BitsPerSample == 1) ? "dsd" : "pcm");
                    ssinfo["sample_rate"] = sformat.SampleRate;
                    ssinfo["bits_per_sample"] = sformat.BitsPerSample;
                    ssinfo["channels"] = sformat.Channels;

                    st["stream_format"] = ssinfo;
                }

                if (status.NowPlaying != null)
                {
                    var transport_info = new JDictionary();
                    st["now_playing"] = transport_info;

                    if (__frontpanel_test_bit.GetBool())
                    {
                        transport_info["title"] = "TITLE";
                        transport_info["artist"] = "ARTIST";
                        transport_info["composer"] = "COMPOSER";
                        transport_info["length"] = 12345;
                        transport_info["channel"] = "CHANNEL";
                        transport_info["album"] = "ALBUM";
                        transport_info["one_line"] = "ONE_LINE";
                        transport_info["two_line_title"] = "TWO_LINE_TITLE";
                        transport_info["two_line_subtitle"] = "TWO_LINE_SUBTITLE";
                        transport_info["three_line_title"] = "THREE_LINE_TITLE";
                        transport_info["three_line_subtitle"] = "THREE_LINE_SUBTITLE";
                        transport_info["three_line_subsubtitle"] = "THREE_LINE_SUBSUBTITLE";
                    }
                    else
                    {
                        transport_info["title"] = status.NowPlaying.Title;
                        transport_info["artist"] = status.NowPlaying.Artist;
                        transport_info["composer"] = status.NowPlaying.Composer;
                        transport_info["length"] = status.NowPlaying.Length;
                        transport_info["channel"] = status.NowPlaying.Channel;
                        transport_info["album"] = status.NowPlaying.Album;
                        transport_info["one_line"] = status.NowPlaying.OneLine;
                        transport_info["two_line_title"] = status.NowPlaying.TwoLineTitle;
                        transport_info["two_line_subtitle"] = status.NowPlaying.TwoLineSubtitle;
                        transport_info["three_line_title"] = status.NowPlaying.ThreeLineTitle;
                        transport_info["three_line_subtitle"] = status.NowPlaying.ThreeLineSubtitle;
                        transport_info["three_line_subsubtitle"] = status.NowPlaying.ThreeLineSubsubtitle;
                        if (status.NowPlaying.Image?.Url != null)
                        {
                            try
                            {
                                var url = status.NowPlaying.Image?.Url;
                                int port = _state.Server.HttpPort;
                                var local = _device.Client.LocalEndPoint.Address;
                                Utils.EnsureIPv4Address(ref local);
                                string baseurl = $"http://{local}:{port}";
                                transport_info["artwork_url"] = url.Replace("broker://", baseurl).Replace("__ZALSABEX_IMAGE_SIZE__", "1024");
                            }
                            catch (Exception ex)
                            {
                                Log.WriteWarning("failed to get artwork url: " + ex.Message);
                            }
                        }
                        else
                        {
                            // Sent as an explicit null so the device gets a value for artwork_url
                            // when the track has no image URL.
                            transport_info["artwork_url"] = null;
                        }
                    }
                }

                _device.Client.UpdateTransport(st);
            }

            if (_device.Client.IsTransportSupported && _device.Client.IsTransportUpdateArtworkSupported)
            {
                var now_playing_image = status.NowPlaying == null ? null : status.NowPlaying.Image;
                // Artwork is resent when the image differs from the last one sent, or when
                // DoSelectSource has forced it.
                if (!_ImagesSame(_last_image, now_playing_image) || _force_update_image)
                {
                    int imgload_seq = ++_imgload_seq;

                    if (now_playing_image == null)
                    {
                        _device.Client.UpdateArtwork(null, null);
                    }
                    else
                    {
                        // The device's advertised artwork_size is used, defaulting to 500.
                        int preferred_image_size = _device.Client.TransportInfo.GetOptInt("artwork_size") ?? 500;
                        _state.Images.GetDisplayImageBytes(now_playing_image, new ImageScaleSpec { Size = preferred_image_size }, ImageFormat.Jpeg, result =>
                        {
                            if (result.IsSuccess)
                            {
                                // A result is applied only if no newer send has started and the
                                // client still exists. This stops a slow load from overwriting
                                // newer artwork.
                                if (imgload_seq == _imgload_seq && _device.Client != null)
                                {
                                    _device.Client.UpdateArtwork("image/jpeg", result.Value);
                                }
                            }
                            else
                            {
                                if (imgload_seq == _imgload_seq && _device.Client != null)
                                {
                                    _device.Client.UpdateArtwork(null, null);
                                }
                            }
                        });
                    }

                    // Recorded as soon as the load starts, so a repeat update with the same image
                    // does not start another load.
                    _last_image = now_playing_image;
                    _force_update_image = false;
                }
            }
        }
        #endregion
    }
}
