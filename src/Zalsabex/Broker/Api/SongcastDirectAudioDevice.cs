using Zalsabex.Broker.Remoting;
using System;
using Base;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Songcast output reached directly by IP. Descriptive fields come from the device and may be
    /// empty when it does not report them.
    /// </summary>
    [ByRef]
    public interface SongcastDirectAudioDevice : AudioDevice
    {
        // The unique identifier of the endpoint, e.g. "192.168.0.1:21080"
        string IPAddress { get; }

        // The identity of the audio device vendor, e.g. "Klimax 2001-2005"
        string Vendor { get; }

        // The model name of the audio device, e.g. "Klimax DS/1"
        string Model { get; }

        // The name of the room the audio device exists in.
        string RoomName { get; }

        // The serial number of the audio device
        string Serial { get; }

        // The URL of the configuration page of the device.
        string ConfigUrl { get; }

        // The version of the audio device firmware
        string Version { get; }

        // Whether the audio endpoint is running
        bool IsEnabled { get; }

        // If the endpoint is currently enbaled, endpoint's endpoint_id is returned
        Endpoint Endpoint { get; }

        // Common config options
        AudioDeviceCommonConfig CommonConfig { get; }

        // Enable the device. If enabled an endpoint ID will be returned, otherwise
        // an error code is returned.
        void Enable(ResultCallback<Endpoint> cb_result);

        // Disable the device
        void Disable(ResultCallback cb_result);

        // Whether you can disable the device's volume or not. If you disable the
        // volume then Zalsabex will stop trying to control the loudness of the audio.
        bool SupportsDisableVolume { get; }

        // Whether the device's volume will be controlled by RAAT or not. If you
        // disable the volume then Zalsabex will stop trying to control the loudness of the
        // audio and the volume level will remain at 50.
        bool DisableVolume { get; }

        /// <summary>
        /// Has meaning only when SupportsDisableVolume is true. It returns no result, so watch
        /// Changed to see whether it took effect.
        /// </summary>
        void SetDisableVolume(bool enabled);

        // Whether you can set the resync delay guess for Songcast.
        bool SupportsResyncDelay { get; }

        // The resync delay, in ms. Songcast is a streaming protocol so there will be
        // buffering and latency. This delay lets your tune this audio device if you
        // expect that the device has own internal latency that Songcast can't sense.
        // Standard units are: "150ms"
        double ResyncDelay { get; }

        /// <summary>
        /// Value is in milliseconds, as in ResyncDelay, so pass 150 for 150ms. Has meaning only
        /// when SupportsResyncDelay is true. The outcome arrives through Changed.
        /// </summary>
        void SetResyncDelay(double delay);

        /// <summary>
        /// Raised when device info, enabled state, volume or delay settings change.
        /// </summary>
        event Action<SongcastDirectAudioDevice> Changed;
    }
}
