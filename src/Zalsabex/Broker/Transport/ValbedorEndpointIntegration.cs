/*
 * Adapts a ValbedorAudioDevice to the EndpointIntegration interface. The constructor hooks the
 * device's management events and applies any endpoint state the device already has. Each event
 * updates a cached EndpointState or the standby and source flags and raises Changed. Volume and
 * mute properties report neutral values whenever the device has DisableVolume set. Commands go to
 * the device's management channel, and SetVolume updates the cache at once but sends at most one
 * volume per 150 ms, keeping the latest value. Dispose detaches each handler the constructor
 * attached.
 */
using System;
using Zalsabex.Audio;
using Zalsabex.Audio.Valbedor;

namespace Zalsabex.Broker.Transport
{
    public sealed class ValbedorEndpointIntegration : EndpointIntegration, IDisposable
    {
        private readonly ValbedorAudioDevice _device;
        /// <summary>
        /// Both support flags are turned on only when Ready reports a fixed volume type.
        /// </summary>
        bool _supportsstandby;
        bool _supportssourceselection;
        bool _isstandby;
        SourceControlStatus _sourcestatus;
        /// <summary>
        /// Default state used until ev_ep_ready replaces the whole object.
        /// </summary>
        EndpointState _epstate = new EndpointState
        {
            AudioPort = 0,
            UniqueId = "",
            SupportsDts = false,
            Name = "",
            DescriptiveName = "",
            Serial = "",
            IsMuted = false,
            VolumeType = VolumeType.Valbedor,
            Volume = 0,
            VolumeStart = 0,
            VolumeEnd = 0
        };
        /// <summary>
        /// Most recent requested volume, sent when the pending timer fires.
        /// </summary>
        int _last_volume;
        /// <summary>
        /// True while a one-shot volume timer is scheduled; further calls then only update
        /// _last_volume.
        /// </summary>
        bool _timer_pending;

        /// <summary>
        /// MinValue makes the elapsed time on the first SetVolume far larger than the throttle
        /// window, so the first volume is sent immediately.
        /// </summary>
        DateTime _last_volume_set = DateTime.MinValue;

        public ValbedorEndpointIntegration(ValbedorAudioDevice device)
        {
            _device = device;
            _device.Management.Ready += ev_ep_ready;
            _device.Management.IsMutedChanged += ev_ep_ismutedchanged;
            _device.Management.VolumeChanged += ev_ep_volumechanged;
            _device.Management.VolumeTypeChanged += ev_ep_volumetypechanged;
            _device.Management.NameChanged += ev_ep_namechanged;
            _device.Management.TransportControl += ev_ep_transportcontrol;
            _device.Management.EnableTransportControls(true);
            // An integration created after the device is ready starts with its current state
            // instead of the defaults.
            if (device.EndpointState != null)
            {
                ev_ep_ready(device.EndpointState);
            }

            _device.Changed += ev_device_changed;
        }

        private void ev_device_changed(Api.ValbedorAudioDevice device)
        {
            OnChanged();
        }

        internal ValbedorAudioDevice Device { get { return _device; } }

        private static readonly char[] _control_separators = new char[] { ' ' };

        void ev_ep_transportcontrol(string control)
        {
            // Only the first space-separated word is used; for example "standby now" becomes
            // "standby".
            control = control.Split(_control_separators, StringSplitOptions.RemoveEmptyEntries)[0];
            switch (control)
            {
                case "deselected":
                    _sourcestatus = SourceControlStatus.Deselected; break;
                case "selected":
                    _sourcestatus = SourceControlStatus.Selected; break;
                case "standby":
                    _sourcestatus = SourceControlStatus.Standby; break;
                default:
                    _sourcestatus = SourceControlStatus.Indeterminate; break;
            }

            // Deselected and standby both count as standby; an unrecognised word leaves _isstandby
            // unchanged.
            if (control == "deselected" || control == "standby")
            {
                _isstandby = true;
            }

            if (control == "selected")
            {
                _isstandby = false;
            }

            OnChanged();
            OnTransportControl(control);
        }

        void ev_ep_namechanged(string newname)
        {
            _epstate.Name = newname;
            OnChanged();
        }

        void ev_ep_volumetypechanged(VolumeType type, int start, int end, int volume)
        {
            _epstate.Volume = volume;
            _epstate.VolumeType = type;
            _epstate.VolumeStart = start;
            _epstate.VolumeEnd = end;
            OnChanged();
        }

        void ev_ep_volumechanged(int volume)
        {
            _epstate.Volume = volume;
            // A volume report is taken to mean the endpoint is unmuted.
            ev_ep_ismutedchanged(false);
            OnChanged();
        }

        void ev_ep_ismutedchanged(bool ismuted)
        {
            _epstate.IsMuted = ismuted;
            OnChanged();
        }

        void ev_ep_ready(EndpointState info)
        {
            // The whole state object is replaced, so earlier name or volume updates are
            // overwritten by the ready payload.
            _epstate = info;
            OnChanged();

            // Other volume types leave the standby and source-selection flags as they were.
            if (info.VolumeType == VolumeType.Fixed)
            {
                // Let's assume standby if the volume is fixed...
                _supportsstandby = true;
                _isstandby = true;
                _supportssourceselection = true;
            }
        }
        
        private Api.VolumeControlType _ConvertVolumeType(VolumeType vt)
        {
            // DisableVolume overrides every type; DigitalDb is reported as Valbedor, and an
            // unlisted type throws, which surfaces from the VolumeControlType getter.
            if (_device.DisableVolume) return Api.VolumeControlType.None;
            switch (vt)
            {
                case VolumeType.Fixed: return Api.VolumeControlType.Fixed;
                case VolumeType.Valbedor: return Api.VolumeControlType.Valbedor;
                case VolumeType.DigitalDb: return Api.VolumeControlType.Valbedor;
                case VolumeType.Other: return Api.VolumeControlType.None;
                default: throw new ArgumentException();
            }
        }

        #region EndpointIntegration Implementation
        public string AutoName => null;
        public Api.VolumeControlType VolumeControlType { get { return _ConvertVolumeType(_epstate.VolumeType); } }
        /// <summary>
        /// With volume disabled, the range, level and mute state read as 0, 0, 0 and false.
        /// </summary>
        public int MinVolume { get { if (_device.DisableVolume) return 0; return _epstate.VolumeStart; } }
        public int MaxVolume { get { if (_device.DisableVolume) return 0; return _epstate.VolumeEnd; } }
        public int Volume { get { if (_device.DisableVolume) return 0; return _epstate.Volume; } }
        public bool IsMuted { get { if (_device.DisableVolume) return false; return _epstate.IsMuted; } }
        public SourceControlStatus SourceStatus { get { return _sourcestatus; } }

        public bool SupportsStandby { get { return _supportsstandby; } }
        public bool IsStandby { get { return _isstandby; } }

        public bool SupportsSourceSelection { get { return _supportssourceselection; } }

        public string DescriptiveName { get { return _epstate.DescriptiveName; } }

        public Guid? PrivateToMachineId => null;

        public AudioDeviceBranding BridgeBranding
        {
            get { return null; }
        }

        public AudioDeviceBranding Branding
        {
            get { return AudioDeviceMunge.GetBranding(AudioDeviceMungeType.Valbedor, "Valbedor", _device.InternalModel, DescriptiveName, null); }
        }

        public void Standby()
        {
            // The local flag is set without waiting for the device to confirm.
            _isstandby = true;
            _device.Management.Standby();
            OnChanged();
        }

        public void ToggleStandby()
        {
            if (_isstandby)
            {
                // Leaving standby goes through SelectSource with a callback that ignores the
                // result.
                SelectSource(result => { });
            }
            else
            {
                Standby();
            }
            OnChanged();
        }

        /// <summary>
        /// No source-selection command is sent to management; streaming is unmuted and success is
        /// reported synchronously.
        /// </summary>
        public void SelectSource(Base.ResultCallback cb_result)
        {
            _isstandby = false;
            _sourcestatus = SourceControlStatus.Selected;
            _device.Streaming.UnmuteIfMuted();
            OnChanged();
            cb_result(Base.Status.Success);
        }

        public void SetVolume(int volume)
        {
            if (_device.DisableVolume) return;

            var now = Monotonic.Now;
            var since = now - _last_volume_set;
            var throttle_window = TimeSpan.FromMilliseconds(150);

            // Clamped to the cached range; for example with a range of 0..100, a request of 130
            // becomes 100.
            if (volume > MaxVolume) volume = MaxVolume;
            if (volume < MinVolume) volume = MinVolume;

            // The cache and listeners see the new value at once, even when the send is deferred.
            if (_epstate.Volume != volume)
            {
                _epstate.Volume = volume;
                OnChanged();
            }

            // Example: last send at 0 ms and a call at 50 ms schedules a timer in 100 ms; calls
            // before it fires only replace _last_volume, so one send at about 150 ms carries the
            // latest value.
            if (since > throttle_window && !_timer_pending)
            {
                _device.Management.SetVolume(volume);
                _last_volume_set = now;
                return;
            }

            if (!_timer_pending)
            {
                _timer_pending = true;
                _last_volume = volume;
                CallingThread.Current.AddOneShotTimer(throttle_window - since, () =>
                {
                    _timer_pending = false;
                    // The timer resets the send time, so a call right after it fires is throttled
                    // again.
                    _last_volume_set = Monotonic.Now;
                    _device.Management.SetVolume(_last_volume);
                });
            }
            else
            {
                _last_volume = volume;
            }
        }

        public void IncrementVolume(int inc)
        {
            if (_device.DisableVolume) return;
            // Relative changes bypass the throttle and the cache; the cached volume updates when
            // VolumeChanged arrives.
            _device.Management.SetVolumeRelative(inc);
        }

        public void SetMute(bool mute)
        {
            if (_device.DisableVolume) return;
            // The cached IsMuted changes only when the device reports it through IsMutedChanged.
            _device.Management.Mute(mute ? MuteMode.Mute : MuteMode.Unmute);
        }

        public void ToggleMute()
        {
            if (_device.DisableVolume) return;
            _device.Management.Mute(MuteMode.ToggleMute);
        }

        public event EndpointIntegration_TransportSeekDelegate TransportSeek;
        public event EndpointIntegration_TransportControlDelegate TransportControl;
        public event EndpointIntegration_ChangedDelegate Changed;
        public event EndpointIntegration_UnlinkDelegate Unlink;

        /// <summary>
        /// Each raise helper checks for subscribers before invoking, so raising with no listeners
        /// does nothing.
        /// </summary>
        void OnTransportControl(string control)
        {
            if (TransportControl != null)
                TransportControl(this, control);
        }

        void OnTransportSeek(int seconds, SeekMode mode)
        {
            if (TransportSeek != null)
                TransportSeek(this, seconds, mode);
        }

        void OnChanged()
        {
            if (Changed != null)
                Changed(this);
        }

        void OnUnlink()
        {
            if (Unlink != null)
                Unlink(this);
        }
        #endregion

        public void UpdateStatus(ZoneStatus status)
        {
        }

        public void Dispose()
        {
            // Detaches the device handler and each management handler the constructor attached, so
            // no further events reach this integration.
            _device.Changed -= ev_device_changed;
            _device.Management.Ready -= ev_ep_ready;
            _device.Management.IsMutedChanged -= ev_ep_ismutedchanged;
            _device.Management.VolumeChanged -= ev_ep_volumechanged;
            _device.Management.VolumeTypeChanged -= ev_ep_volumetypechanged;
            _device.Management.NameChanged -= ev_ep_namechanged;
            _device.Management.TransportControl -= ev_ep_transportcontrol;
        }
    }
}
