/*
 * Extends AudioDevice with network identity fields and enable and disable calls. Enable hands back
 * the resulting Endpoint through its callback, while Disable reports only completion.
 */
namespace Zalsabex.Broker.Api
{
    using Base;
    using Remoting;
    using System;
    [ByRef]
    public interface CastAudioDevice : AudioDevice
    {
        string IPAddress { get; }
        string Model { get; }
        string Serial { get; }
        string ConfigUrl { get; }
        string Version { get; }
        bool IsEnabled { get; }
        Endpoint Endpoint { get; }
        AudioDeviceCommonConfig CommonConfig { get; }
        void Enable(ResultCallback<Endpoint> cb_result);
        void Disable(ResultCallback cb_result);
        /// <summary>
        /// Check each Supports flag before calling the setter paired with it.
        /// </summary>
        bool SupportsDisableVolume { get; }
        bool DisableVolume { get; }
        void SetDisableVolume(bool enabled);
        bool SupportsResyncDelay { get; }
        double ResyncDelay { get; }
        void SetResyncDelay(double delay);
        event Action<CastAudioDevice> Changed;
    }
}
