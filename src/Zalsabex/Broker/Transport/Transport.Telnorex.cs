/*
 * Adapts one TelnorexDevice to an EndpointIntegration. It caches mute, volume, power and current
 * source from the device, raises Changed whenever any of them differ, and maps power, source
 * selection, volume and mute commands onto the device. Source selection first powers the device on
 * if needed, polling once a second for up to 30 seconds. It then switches to the network source
 * and reports success a second later, and a sequence counter lets a newer call cancel an older
 * pending one. Volume runs from -97.5 to 30 in 0.5 steps unless the device has DisableVolume set;
 * then volume values read 0 and the volume and mute setters do nothing.
 */
namespace Zalsabex.Broker.Transport;

using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Audio;
using Eldelin;
using System;

public sealed class TelnorexEndpointIntegration : EndpointIntegration, IDisposable, EndpointIntegrationDoubleVolume
{
    private void   OnTransportSeek  (int seconds, SeekMode mode) { TransportSeek   ?.Invoke(this, seconds, mode);    }
    private void   OnTransportControl(string control)            { TransportControl?.Invoke(this, control);          }
    private void   OnChanged         ()                          { Changed         ?.Invoke(this);                   }
    private void   OnUnlink          ()                          { Unlink          ?.Invoke(this);                   }

    private readonly TelnorexDevice _device;
    private readonly State _state;

    public TelnorexEndpointIntegration(State state, Module module, TelnorexDevice device)
    {
        _device = device;
        _state = state;

        // cache the current volume values
        _ismuted = device.InternalDevice.Data.Mute;
        _volume = device.InternalDevice.Data.Volume;
        
        _device.InternalDevice.Changed += ev_changed;
        
        // Mute and volume were just seeded, so this call only registers a difference for standby
        // or source against their defaults of false and 0; no Changed handler can be attached yet.
        ev_changed(_device.InternalDevice);
    }

    private void ev_changed(Zalsabex.Audio.Telnorex.Device devdev)
    {
        // Standby is the inverse of PowerOn, so PowerOn equal to _isstandby means the cached power
        // state is stale, e.g. PowerOn true while _isstandby is still true.
        if (_ismuted       != devdev.Data.Mute ||
            _volume        != devdev.Data.Volume ||
            devdev.Data.PowerOn == _isstandby ||
            devdev.Data.CurrentSource != _currentsource)
        {
            _ismuted       = devdev.Data.Mute;
            _volume        = devdev.Data.Volume;
            _isstandby     = ! devdev.Data.PowerOn;
            _currentsource = devdev.Data.CurrentSource;
            OnChanged();
        }
    }

    public string AutoName => null;
    public SourceControlStatus SourceStatus
    {
        get
        {
            if (IsStandby) 
                return SourceControlStatus.Standby;

            // An index of -1 means no network source is known, so selection cannot be judged.
            if (_device.InternalDevice.NetworkSourceIndex == -1) 
                return SourceControlStatus.Indeterminate;

            // Compares the cached source, e.g. network index 3 with current source 3 gives
            // Selected, current source 1 gives Deselected.
            return (_currentsource == _device.InternalDevice.NetworkSourceIndex)
                ? SourceControlStatus.Selected
                : SourceControlStatus.Deselected;
        }
    }
    public bool SupportsStandby => true;
    public bool IsStandby { get { return _isstandby; } }
    public bool SupportsSourceSelection => true;
    public string DescriptiveName => _device.DeviceData.DisplayName;

    public Guid? PrivateToMachineId => null;

    public Zalsabex.Broker.Api.VolumeControlType VolumeControlType
    {
        get
        {
            if (_isstandby) return Zalsabex.Broker.Api.VolumeControlType.TemporarilyUnavailable;
            if (_device.DisableVolume) return Zalsabex.Broker.Api.VolumeControlType.Fixed;
            return Zalsabex.Broker.Api.VolumeControlType.Other;
        }
    }
    public double MinVolumeDouble => _device.DisableVolume ? 0 : -97.50;
    public double MaxVolumeDouble => _device.DisableVolume ? 0 : 30;
    public double VolumeDouble => _device.DisableVolume ? 0 : _volume;
    public double VolumeStepDouble => _device.DisableVolume ? 0 : 0.5;

    /// <summary>
    /// The casts truncate toward zero, so the integer range is -97 to 30.
    /// </summary>
    public int MinVolume => (int) MinVolumeDouble;
    public int MaxVolume => (int) MaxVolumeDouble;

    /// <summary>
    /// Truncated the same way, e.g. a cached -20.5 reports -20.
    /// </summary>
    public int Volume => _device.DisableVolume ? 0 : (int) _volume;
    public bool IsMuted => _device.DisableVolume ? false : _ismuted;
    public AudioDeviceBranding BridgeBranding => null;
    public AudioDeviceBranding Branding => new AudioDeviceBranding { ManufacturerKey = "telnorex", ModelKey = "expert" };


    private bool _ismuted;
    private double _volume;
    private bool _isstandby;
    private int _currentsource;
    
    public void UpdateStatus(ZoneStatus status)
    {
    }

    internal TelnorexDevice Device => _device;
    public void Standby()                       { _device.InternalDevice.SetPower(false); }
    public void ToggleStandby()                 { _device.InternalDevice.SetPower(!_device.InternalDevice.Data.PowerOn); }

    private int _select_source_seq;

    public void SelectSource(ResultCallback cb_result)
    {
        // Each call bumps the counter; a pending timer from an older call sees a different value
        // and reports Canceled instead of completing.
        var seq = ++_select_source_seq;

        Action finish = () =>
        {
            // Switches only when a network source is known and not yet selected; otherwise,
            // including index -1, success is reported at once.
            if (_device.InternalDevice.NetworkSourceIndex != -1 &&
                _device.InternalDevice.Data.CurrentSource != _device.InternalDevice.NetworkSourceIndex)
            {
                Debug.WriteTrace("[telnorex] [{0}] setting source index", seq);
                _device.InternalDevice.SetSource(_device.InternalDevice.NetworkSourceIndex);
                // Success is reported one second after SetSource without rechecking that the
                // device adopted the source.
                CallingThread.Current.AddOneShotTimer(1000, () =>
                    {
                        if (seq != _select_source_seq)
                        {
                            Debug.WriteTrace("[telnorex] [{0}] canceled (B)", seq);
                            cb_result(Status.Canceled);
                            return;
                        }

                        Debug.WriteTrace("[telnorex] [{0}] Selecting Source Succeeded", seq);
                        cb_result(Status.Success);
                    });
            }
            else
            {
                cb_result(Status.Success);
            }
        };

        if (_device.InternalDevice.Data.PowerOn)
        {
            finish();
        }
        else
        {
            _device.InternalDevice.SetPower(true);

            // 30 ticks of 1000 ms make the 30-second limit named in the warning.
            var iter_left = 30;
            Debug.WriteTrace("[telnorex] [{0}] waiting for power on...", seq);
            CallingThread.Current.AddPeriodicTimer(1000, () =>
                {
                    if (seq != _select_source_seq)
                    {
                        Debug.WriteTrace("[telnorex] [{0}] canceled (A)", seq);
                        cb_result(Status.Canceled);
                        // Every path that ends the wait returns true; false is returned only to
                        // keep polling.
                        return true;
                    }

                    if (_device.InternalDevice.Data.PowerOn)
                    {
                        Debug.WriteTrace("[telnorex] [{0}] power is on!", seq);
                        finish();
                        return true;
                    }
                    else
                    if (--iter_left == 0)
                    {
                        Debug.WriteWarning("[telnorex] [{0}] timed out after 30 seconds. Device did not power up :(", seq);
                        cb_result(Status.UnexpectedError);
                        return true;
                    }
                    else
                    {
                        Debug.WriteTrace("[telnorex] [{0}] waiting for power on...", seq);
                        return false;
                    }
                });
        }
    }
    public void SetVolume(int volume)
    {
        SetVolumeDouble(volume);
    }

    public void SetVolumeDouble(double volume)
    {
        if (_device.DisableVolume) return;

        // Clamping uses the integer bounds, so the lowest settable value is -97 rather than -97.5,
        // e.g. -100 becomes -97.
        if (volume < MinVolume) volume = MinVolume;
        if (volume > MaxVolume) volume = MaxVolume;
        // The cache is updated and Changed raised right away, before the device confirms; a later
        // differing device report is picked up by ev_changed.
        _volume = volume;
        this._device.InternalDevice.SetVolume(volume);
        OnChanged();
    }
    public void IncrementVolumeDouble(double inc)
    {
        if (_device.DisableVolume) return;

        // Goes through SetVolumeDouble for clamping, e.g. 29.5 plus 1 becomes 30.
        SetVolumeDouble(_volume + inc);
    }
    public void IncrementVolume(int inc)
    {
        if (_device.DisableVolume) return;

        SetVolumeDouble(_volume + inc);
    }
    public void SetMute(bool mute)
    {
        if (_device.DisableVolume) return;

        // Like volume, the cached mute state changes and Changed fires before the device reports
        // back.
        _ismuted = mute;
        this._device.InternalDevice.SetMute(mute);
        OnChanged();
    }

    public void ToggleMute()
    {
        if (_device.DisableVolume) return;

        SetMute(!_ismuted);
    }
    public event EndpointIntegration_TransportSeekDelegate TransportSeek;
    public event EndpointIntegration_TransportControlDelegate TransportControl;
    public event EndpointIntegration_ChangedDelegate Changed;
    public event EndpointIntegration_UnlinkDelegate Unlink;

    /// <summary>
    /// Only detaches from the device events; the device itself stays owned by the Telnorex
    /// transport.
    /// </summary>
    public void Dispose()
    {
        _device.InternalDevice.Changed -= ev_changed;
    }
}
