/*
 * Presents one CastDevice as an EndpointIntegration. Volume and mute are read from the device's
 * latest receiver status, and commands are forwarded to the device. Changed is raised whenever the
 * receiver status or the app availability changes. Volume is exposed as whole numbers 0 to 100,
 * while the device uses a level from 0.0 to 1.0. After Dispose, the command methods return without
 * acting and the device event handlers are detached.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using Zalsabex.Logging;
using Zalsabex.Broker.Api;
using Zalsabex.Audio;
using Zalsabex.Audio.Cast;
using static Zalsabex.Audio.Cast.CastReceiverChannel;
using Zalsabex.Broker.Transport;
using Zalsabex.Audio.Mdns;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Transport
{
    public sealed class CastEndpointIntegration : EndpointIntegration, IDisposable
    {
        private readonly CastDevice _device;
        private readonly Module _module;
        private bool _isdisposed;

        internal CastDevice Device => _device;

        private Logger Log => _device.Log;

        private readonly CallingThread _cx = CallingThread.Current;
        /// <summary>
        /// Serialises Dispose's check-and-set, so concurrent calls unsubscribe only once.
        /// </summary>
        private readonly object _lock = new Object();

        /// <summary>
        /// Subscribes to device events here; the subscriptions last until Dispose removes them.
        /// </summary>
        public CastEndpointIntegration(State state, Module module, CastDevice device)
        {
            _device = device;
            _module = module;
            _device.ReceiverStatusChanged += OnReceiverStatusChanged;
            _device.CalriRioAvailabilityChanged += OnCalriRioAvailabilityChanged;
        }

        private void OnReceiverStatusChanged(CastReceiverStatus receiverStatus)
        {
            OnChanged();
        }

        private void OnCalriRioAvailabilityChanged(bool available)
        {
            Log.WriteInfo("[cast] Zalsabex app " + (available ? "available" : "unavailable") + ": " + _device.Name);
            OnChanged();
        }

        #region EndpointIntegration Members

        public VolumeControlType VolumeControlType
        {
            // DisableVolume wins over any reported type. Master, Attenuation and Fixed map to
            // Fixed, and Fader maps to None. A missing status or any other type falls to Other.
            get {
                if (_device.DisableVolume) {
                    return VolumeControlType.None;
                }
                switch (_device.ReceiverStatus?.CastVolumeStatus?.VolumeControlType) {
                case CastVolumeStatus.ControlType.Master:
                case CastVolumeStatus.ControlType.Attenuation:
                case CastVolumeStatus.ControlType.Fixed:
                    return VolumeControlType.Fixed;
                case CastVolumeStatus.ControlType.Fader:
                    return VolumeControlType.None;
                default:
                    return VolumeControlType.Other;
                }
            }
        }

        public int MinVolume => 0;

        public int MaxVolume => 100;

        /// <summary>
        /// Multiplication binds before ??, so a missing status gives null and then 0. Math.Round
        /// rounds halves to even: level 0.456 gives 46, while 0.125 gives 12.5 and then 12.
        /// </summary>
        public int Volume => (int)Math.Round(100.0 * _device.ReceiverStatus?.CastVolumeStatus?.Level ?? 0);

        /// <summary>
        /// A missing status reads as not muted.
        /// </summary>
        public bool IsMuted => _device.ReceiverStatus?.CastVolumeStatus?.IsMuted ?? false;

        public bool SupportsSourceSelection => true;
        public bool SupportsStandby => false;

        public SourceControlStatus SourceStatus => SourceControlStatus.Indeterminate;

        public bool IsStandby => false;

        public string DescriptiveName => _device.DescriptiveName;

        public string Manufacturer => null;

        public string Model => _device.Model;

        #region Devices Page
        public string AutoName => _device.FriendlyName;
        public Guid? PrivateToMachineId => null;
        public AudioDeviceBranding BridgeBranding => null;
        public AudioDeviceBranding Branding => AudioDeviceMunge.GetBranding(AudioDeviceMungeType.Cast, "Cast", _device.Model, DescriptiveName, null);
        #endregion

        public void Standby()
        {
            if (_isdisposed) {
                return;
            }
        }

        public void ToggleStandby()
        {
            if (_isdisposed) {
                return;
            }
        }

        public void SelectSource(Base.ResultCallback cb_result)
        {
            if (_isdisposed) {
                return;
            }
            // Selecting this source means readying the Cast application on the device;
            // ReadyApplication owns cb_result.
            _device.ReadyApplication(cb_result);
        }

        public void UpdateStatus(ZoneStatus status)
        {
            if (_isdisposed) {
                return;
            }

            _device.UpdateStatus(status);
        }

        public void SetVolume(int volume)
        {
            if (_isdisposed || _device.DisableVolume) {
                return;
            }
            // The value is clamped before scaling: 75 sends 0.75, 150 sends 1.0 and -5 sends 0.0.
            if (volume > MaxVolume) {
                volume = MaxVolume;
            } else if (volume < MinVolume) {
                volume = MinVolume;
            }

            _device.SetVolume((double)volume / MaxVolume);
        }

        /// <summary>
        /// Steps by the receiver's own StepInterval rather than by whole percent. With level 0.5,
        /// step 0.05 and inc 3, the result is 0.65. If status is missing, vol is null and nothing
        /// is sent.
        /// </summary>
        public void IncrementVolume(int inc)
        {
            if (_isdisposed || _device.DisableVolume) {
                return;
            }
            var vol = _device.ReceiverStatus?.CastVolumeStatus?.Level +
                      _device.ReceiverStatus?.CastVolumeStatus?.StepInterval * inc;
            if (vol == null) {
                return;
            }
            // Clamping keeps the level in the device's range, so a level of 0.95 with step 0.05
            // and inc 3 gives 1.10, which is sent as 1.
            if (vol < 0) {
                vol = 0;
            } else if (vol > 1) {
                vol = 1;
            }

            _device.SetVolume(vol.Value);
        }

        public void SetMute(bool mute)
        {
            if (_isdisposed || _device.DisableVolume) {
                return;
            }
            _device.SetMute(mute);
        }

        public void ToggleMute()
        {
            if (_isdisposed || _device.DisableVolume) {
                return;
            }
            // Toggling needs the current state, so with no status nothing is sent.
            bool? mute = _device.ReceiverStatus?.CastVolumeStatus?.IsMuted;
            if (mute != null) {
                _device.SetMute(!(bool) mute);
            }
        }

        private void OnTransportSeek(int seconds, SeekMode mode)
        {
            TransportSeek?.Invoke(this, seconds, mode);
        }

        private void OnTransportControl(string control)
        {
            TransportControl?.Invoke(this, control);
        }

        private void OnChanged()
        {
            // Raised from both device handlers, so listeners re-read every property instead of
            // being told what changed.
            Changed?.Invoke(this);
        }

        private void OnUnlink()
        {
            Unlink?.Invoke(this);
        }

        public event EndpointIntegration_TransportSeekDelegate TransportSeek;
        public event EndpointIntegration_TransportControlDelegate TransportControl;
        public event EndpointIntegration_ChangedDelegate Changed;
        public event EndpointIntegration_UnlinkDelegate Unlink;

        #endregion
        public void Dispose()
        {
            // The lock covers only disposal; the command methods read _isdisposed without it.
            lock (_lock) {
                if (_isdisposed) {
                    return;
                }

                _isdisposed = true;
                _device.ReceiverStatusChanged -= OnReceiverStatusChanged;
                _device.CalriRioAvailabilityChanged -= OnCalriRioAvailabilityChanged;
            }
        }
    }
}
