using Zalsabex.Broker.Remoting;
using System;
using System.Collections.Generic;
using Base;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// A Squeezebox-protocol player. Every setter below has meaning only when its Supports flag is
    /// true, and setters without a callback report only through Changed.
    /// </summary>
    [ByRef]
    public interface SqueezeboxAudioDevice : AudioDevice
    {
        // The model of the audio device, e.g. "Squeezebox Touch"
        string Model { get; }

        // The unique ID of the device
        string Uuid { get; }

        // MAC address of the audio device
        string MacAddress { get; }

        // The maximum sample rate the device can receive
        int MaxSampleRate { get; }

        // The device IP
        string IPAddress { get; }

        // Whether the device is running
        bool IsEnabled { get; }

        // Unique identifying string for the endpoint (same as uuid)
        Endpoint Endpoint { get; }

        // Whether you can set the DSD strategy
        bool SupportsDsdStrategy { get; }
        
        // The list of supported DSD strategies
        IList<DsdStrategy> SupportedDsdStrategies { get; }

        // Current stategy for dealing with DSD PCM conversion
        DsdStrategy DsdStrategy { get; }

        // Updates the strategy for dealing with DSD PCM conversion
        void SetDsdStrategy(DsdStrategy strategy);

        // Whether you can set the max sample rate multiplier
        bool SupportsMaxSampleRateMultiplier { get; }

        // As multipliers are relative to the stream's original sample rates, which
        // isn't known in advance, a multiplier relative to the highest 44.1kHz -based sample rate
        // supported by the device is returned.
        int? MaxSampleRateMultiplier { get; }

        // Updates the max sample rate multiplier of the device
        void SetMaxSampleRateMultiplier(int? mult);

        // Whether the device volume can be disabled by RAATServer
        bool SupportsDisableVolume { get; }

        // Whether the device's volume will be controlled by RAATServer or not.
        // If you disable the volume then Zalsabex will stop trying to control the loudness of the
        // audio and the volume level will remain at 50.
        bool DisableVolume { get; }

        // Disables or enables the volume control of RAATServer
        void SetDisableVolume(bool enabled);

        // Whether you can set the resync delay
        bool SupportsResyncDelay { get; }

        // The resync delay, in ms. This delay lets you tune Squeezebox to your
        // preferences. Squeezebox is a streaming protocol so there will be some
        // buffering and latency. If the latency isn't well handled by the transport
        // (often it isn't), then RAATServer can compensate for this by artifically
        // delaying the timestamps of the track it plays so as to be perfectly
        // synchronised with other outputs.
        // Standard units are: "1.5s" or "150ms"
        double ResyncDelay { get; }

        // Updates the resync delay of the device
        void SetResyncDelay(double delay);

        // Whether you can configure the now playing display
        bool SupportsNowPlayingDisplay { get; }

        // The list of supported now playing display options
        IList<string> SupportedNowPlayingDisplayValues { get; }

        // The current now play display option
        string NowPlayingDisplay { get; }

        // Updates the now playing display option
        void SetNowPlayingDisplay(string display);

        // Whether you can configure the now playing display 2
        bool SupportsNowPlayingDisplay2 { get; }

        // The list of supported now playing display 2 options
        IList<string> SupportedNowPlayingDisplay2Values { get; }

        // The current now play display 2 option
        string NowPlayingDisplay2 { get; }

        // Updates the now playing display 2 option
        void SetNowPlayingDisplay2(string display2);

        // Whether you can configure the inactive display option for a squeezebox device
        bool SupportsInactiveDisplay { get; }

        // The list of supported inactive display options
        IList<string> SupportedInactiveDisplayValues { get; }

        // The current inactive display option
        string InactiveDisplay { get; }

        // Updates the inactive display option
        void SetInactiveDisplay(string display);

        // Whether you can configure the timezone
        bool SupportsTimeZone { get; }
        // The list of supported timezones
        IList<string> SupportedTimeZoneValues { get; }

        // The current timezone
        string TimeZone { get; }
        
        // Updates the timezone configuration
        void SetTimeZone(string timezone);

        // Whether you can configure the clock format
        bool SupportsUse24HourClock { get; }

        // Whether to use 24 hour clock
        bool Use24HourClock { get; }

        // Updates the clock format configuration
        void SetUse24HourClock(bool enabled);

        // Whether you can configure the use_flac_compression field
        bool SupportsUseFlacCompression { get; }
        
        // Whether to use FLAC compression
        bool UseFlacCompression { get; }
        
        // Updates the use_flac_compression field
        void SetUseFlacCompression(bool enabled);

        // Whether you can configure the brightness field
        bool SupportsBrightness { get; }
        
        // The current brightness of the squeezebox
        int Brightness { get; }

        // Updates the brightness
        void SetBrightness(int brightness);

        // Enable the device. If enabled an endpoint ID will be returned, otherwise
        // an error code is returned.
        void Enable(ResultCallback<Endpoint> cb_result);

        // Disable the device
        void Disable(ResultCallback cb_result);

        // Common config options
        AudioDeviceCommonConfig CommonConfig { get; }

        /// <summary>
        /// Raised when any device setting or state changes.
        /// </summary>
        event Action<SqueezeboxAudioDevice> Changed;
    }
}
