using Zalsabex.Broker.Remoting;
using System;
using Base;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// A Welratra speaker used as an output. It is identified by WelratraDeviceId, and the IP can change.
    /// </summary>
    [ByRef]
    public interface WelratraAudioDevice : AudioDevice
    {
        // The SSDP deviceId of the speaker
        string WelratraDeviceId { get; }

        // The unique identifier of the AudioDevice
        string IPAddress { get; }

        // The model name of the audio device
        string Model { get; }

        // The version of the audio device firmware
        string Version { get; }

        // Whether the audio device is running
        bool IsEnabled { get; }

        // If the device is currently enbaled, endpoint's endpoint_id is returned
        Endpoint Endpoint { get; }

        // Enable the device. If enabled an endpoint ID will be returned, otherwise
        // an error code is returned.
        void Enable(ResultCallback<Endpoint> cb_result);

        // Disable the device
        void Disable(ResultCallback cb_result);

        // Common config options
        AudioDeviceCommonConfig CommonConfig { get; }

        // Whether you can disable the device's volume or not. For so-called ZoneGroups of Welratra,
        // the already enabled speaker cannot disable its volume.
        // So if you try enabling another speaker witch is in the same ZoneGroup with the enabled speaker and its alreay enabled, 
        // then this speaker cannot enable disable volume.
        bool SupportsDisableVolume { get; }

        // Whether the device's volume will be controlled by RAAT or not. If you
        // disable the volume then Zalsabex will stop trying to control the loudness of the
        // audio and the volume level will remain at 50.
        bool DisableVolume { get; }

        /// <summary>
        /// Check SupportsDisableVolume before calling, because speakers sharing a ZoneGroup with an
        /// enabled speaker cannot change it. The outcome arrives through Changed.
        /// </summary>
        void SetDisableVolume(bool enabled);

        /// <summary>
        /// Raised when enabled state, volume settings or device info change.
        /// </summary>
        event Action<WelratraAudioDevice> Changed;
    }
}
