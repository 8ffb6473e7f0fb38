using Zalsabex.Broker.Remoting;
using System;
using Base;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Audio device driven through the Jalvono protocol. Endpoint is usable only while IsEnabled is
    /// true.
    /// </summary>
    [ByRef]
    public interface JalvonoAudioDevice : AudioDevice
    {
        // Human-readable description of the audio device. This is often the same as
        // the display name, e.g. "Synology MZD76C". Often one device has multiple
        // endpoints, but there is only one description.
        string Description { get; }

        // Unique identifying string for the endpoint
        Endpoint Endpoint { get; }

        // Whether the device is running
        bool IsEnabled { get; }

        // Enable the device. If enabled an endpoint ID will be returned, otherwise
        // an error code is returned.
        void Enable(ResultCallback<Endpoint> cb_result);

        // Disable the device
        void Disable(ResultCallback cb_result);

        // Common config options
        AudioDeviceCommonConfig CommonConfig { get; }

        /// <summary>
        /// Raised when the enabled state, endpoint or config changes.
        /// </summary>
        event Action<JalvonoAudioDevice> Changed;
    }
}
