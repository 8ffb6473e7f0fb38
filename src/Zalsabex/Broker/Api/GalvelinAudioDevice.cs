using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using System;

namespace Zalsabex.Broker.Api
{
    /// <summary>
    /// Network speaker device; the optional settings each have a Supports flag.
    /// </summary>
    [ByRef]
    public interface GalvelinAudioDevice : AudioDevice
    {
        /// <summary>
        /// Framework uuid (not the device's). Unambiguous identifier for this device while its enabled.
        /// </summary>
        string             GalvelinDeviceId              { get; }
        /// <summary>
        /// Address used to reach the device.
        /// </summary>
        string             IPAddress                { get; }
        string             Model                    { get; }
        string             Version                  { get; }
        string             Serial                   { get; }
        /// <summary>
        /// Changed by Enable and Disable.
        /// </summary>
        bool               IsEnabled                { get; }

        /// <summary>
        /// Set only while enabled; Enable also returns it through the callback.
        /// </summary>
        Endpoint           Endpoint                 { get; }

        void               Enable(Base.ResultCallback<Endpoint> cb_result);
        void               Disable(Base.ResultCallback cb_result);

        /// <summary>
        /// Settings shared by all audio device types.
        /// </summary>
        AudioDeviceCommonConfig         CommonConfig          { get; }

        // defaults to false
        bool                     SupportsDisableVolume     { get; }
        /// <summary>
        /// Applies only when SupportsDisableVolume is true.
        /// </summary>
        bool                     DisableVolume             { get; }
        /// <summary>
        /// No callback; the result shows through Changed.
        /// </summary>
        void                     SetDisableVolume(bool enabled);

        // enables sampling at 2x and 4x the standard rate for 44.1kHz and 48kHz (for supported models)
        // defaults to null
        bool                     SupportsMaxSampleRateMultiplier   { get; }
        /// <summary>
        /// The setter takes only values from this list or null.
        /// </summary>
        DataList<int>            SupportedMaxSampleRateMultipliers { get; }
        /// <summary>
        /// Null means no multiplier, so the base rate: for example 2 turns 44.1 kHz into 88.2 kHz.
        /// </summary>
        int?                     MaxSampleRateMultiplier           { get; }
        /// <summary>
        /// Null clears the limit; no callback, so the result shows through Changed.
        /// </summary>
        void                     SetMaxSampleRateMultiplier(int? mult);

        // sets the max bits per sample. 24 is the default
        bool                     SupportsMaxBitsPerSample          { get; }
        /// <summary>
        /// Allowed bit depths; null falls back to the default of 24.
        /// </summary>
        DataList<int>            SupportedMaxBitsPerSample         { get; }
        /// <summary>
        /// Null means the default of 24 bits.
        /// </summary>
        int?                     MaxBitsPerSample                  { get; }
        /// <summary>
        /// Takes a bit depth despite the parameter name; null restores the default.
        /// </summary>
        void                     SetMaxBitsPerSample(int? mult);

        /// <summary>
        /// Raised when any setting or the enabled state changes.
        /// </summary>
        event Action<GalvelinAudioDevice> Changed;
    }
}
