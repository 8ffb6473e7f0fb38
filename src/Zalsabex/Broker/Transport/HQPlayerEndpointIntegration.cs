/*
 * Exposes a networked player device to the broker as an endpoint with volume, mute, standby and
 * source selection. It caches volume, volume range and bitstream mode from the client's state
 * reports and raises Changed whenever one of them differs. The constructor subscribes to the
 * device's Connected and Disconnected events and to the client's State event, and Dispose removes
 * those three handlers. State reports are posted to the thread captured at construction, so the
 * cached fields are written there, while the control methods forward to the device client.
 */
using System;
using Base;
using Zalsabex.Audio;
using Zalsabex.Audio.HQPlayer;
using Zalsabex.Broker.Api;
using System;

namespace Zalsabex.Broker.Transport;
using Client = Zalsabex.Audio.HQPlayer.Client;

public sealed class HQPlayerEndpointIntegration : EndpointIntegration, IDisposable
{
    /// <summary>
    /// The constructor must run on the thread that should receive cached-state updates. Until the
    /// first state report, volume, minimum and maximum are all 0, so SetVolume clamps any request
    /// to 0.
    /// </summary>
    public HQPlayerEndpointIntegration(State state, HQPlayerDevice device)
    {
        _device = device;
        _volume = 0;

        // ev_state posts every state report to this captured thread.
        _cx = CallingThread.Current;
        _device.Connected += ev_connected;
        _device.Disconnected += ev_disconnected;
        _device.Client.State += ev_state;
    }

    // --------------------------------------------------------------------------------------------
    // device events
    // --------------------------------------------------------------------------------------------

    private void ev_connected(HQPlayerDevice device)
    {
        // Playback is stopped on connect, so the player matches the Stopped state that the zone
        // player takes on the same event.
        _device.Client.Stop();
        // The fetched state raises Changed only on success; the OnChanged call below reports the
        // new connection at once without waiting for it.
        device.Client.GetState(result =>
        {
            if (result.IsSuccess)
            {
                OnChanged();
            }
        });
        device.Client.GetVolumeRange(result =>
        {
        });
        OnChanged();
    }

    /// <summary>
    /// Listeners get the "deselected" transport control before the change notice, so they see the
    /// endpoint leave before its properties change.
    /// </summary>
    private void ev_disconnected(HQPlayerDevice device)
    {
        OnTransportControl("deselected");
        OnChanged();
    }


    // --------------------------------------------------------------------------------------------
    // construction / destruction
    // --------------------------------------------------------------------------------------------

    public void Dispose()
    {
        _device.Connected -= ev_connected;
        _device.Disconnected -= ev_disconnected;
        _device.Client.State -= ev_state;
    }

    /// <summary>
    /// Bitstream mode is read as a disabled volume range. Changed fires only when volume, minimum,
    /// maximum or bitstream differs from the cache, so a repeated identical report raises nothing.
    /// </summary>
    private void ev_state(Client client, HQPlayerStateFull state)
    {
        _cx.Post(() =>
        {
            var new_vol = (int)state.State.Volume;
            var min_vol = (int)state.VolumeRange.Min;
            var max_vol = (int)state.VolumeRange.Max;
            var is_bs = !state.VolumeRange.IsEnabled;
            if (new_vol != _volume || min_vol != _min_volume || max_vol != _max_volume || is_bs != _is_bitstream)
            {
                _volume = new_vol;
                _min_volume = min_vol;
                _max_volume = max_vol;
                _is_bitstream = is_bs;
                OnChanged();
            }
        });
    }

    internal HQPlayerDevice Device => _device;

    /// <summary>
    /// Tested in order: the internal disable flag gives Fixed even when disconnected; connected
    /// non-bitstream gives dB attenuation; connected bitstream gives Fixed; disconnected gives
    /// None.
    /// </summary>
    public VolumeControlType VolumeControlType =>
        _device.DisableVolumeInternal ? VolumeControlType.Fixed :
        _device.IsConnected && !_is_bitstream ? VolumeControlType.DigitalAttenuationDb :
        (_device.IsConnected && _is_bitstream) ? VolumeControlType.Fixed : VolumeControlType.None;

    public string AutoName => null;
    public int MinVolume => _min_volume;
    public int MaxVolume => _max_volume;
    public int Volume => _volume;
    public bool IsMuted => false;
    public SourceControlStatus SourceStatus => SourceControlStatus.Indeterminate;
    public bool SupportsStandby => true;
    public bool IsStandby => false;
    public bool SupportsSourceSelection => true;
    public string DescriptiveName => _device.Name;
    public Guid? PrivateToMachineId => null;
    public AudioDeviceBranding BridgeBranding => null;
    public AudioDeviceBranding Branding => AudioDeviceMunge.GetBranding(AudioDeviceMungeType.None, "Signalyst", "HQPlayer", DescriptiveName, null);

    /// <summary>
    /// Sends "suspend" to listeners before the client disconnects.
    /// </summary>
    public void Standby()
    {
        OnTransportControl("suspend");
        _device.Client.Disconnect();
    }

    /// <summary>
    /// IsStandby is always false, so a toggle always enters standby.
    /// </summary>
    public void ToggleStandby()
    {
        Standby();
    }

    /// <summary>
    /// Does nothing while disconnected. The request is clamped to the cached range, e.g. range
    /// -60..0 with a request of 5 sends 0. The cache and Changed are updated before the player
    /// confirms, and a later state report can overwrite them.
    /// </summary>
    public void SetVolume(int new_vol)
    {
        if (!_device.IsConnected)
        {
            return;
        }

        if (new_vol < MinVolume)
        {
            new_vol = MinVolume;
        }

        if (new_vol > MaxVolume)
        {
            new_vol = MaxVolume;
        }

        _device.Client.SetVolume(new_vol);
        _volume = new_vol;
        OnChanged();
    }

    /// <summary>
    /// Works from the cached volume; a negative step lowers it, and SetVolume clamps the result.
    /// </summary>
    public void IncrementVolume(int inc)
    {
        SetVolume(_volume + inc);
    }

    /// <summary>
    /// Only a true request reaches the client; IsMuted still reports false afterwards.
    /// </summary>
    public void SetMute(bool mute)
    {
        if (mute)
        {
            _device.Client.VolumeMute();
        }
    }

    /// <summary>
    /// Sends the same mute command as SetMute(true), with no check of the current mute state.
    /// </summary>
    public void ToggleMute()
    {
        _device.Client.VolumeMute();
    }

    /// <summary>
    /// When already connected, success is reported at once; otherwise the callback goes to Connect,
    /// which reports the outcome.
    /// </summary>
    public void SelectSource(ResultCallback cb_result)
    {
        if (_device.IsConnected)
        {
            cb_result(Status.Success);
        }
        else
        {
            _device.Connect(cb_result);
        }
    }

    public void UpdateStatus(ZoneStatus status)
    {
        // do nothing
    }

    // --------------------------------------------------------------------------------------------
    // private
    // --------------------------------------------------------------------------------------------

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

    private readonly CallingThread _cx;
    private readonly HQPlayerDevice _device;
    private int _volume;
    private int _min_volume;
    private int _max_volume;
    /// <summary>
    /// True when the last state report had its volume range disabled.
    /// </summary>
    private bool _is_bitstream;
}
