/*
 * Extends AudioDevice with network and firmware details, optional signal strength, and enable and
 * disable calls. Enable returns the Endpoint through its callback. Each tunable setting comes as a
 * Supports flag, a list of supported values, a nullable current value, and a setter whose int?
 * parameter matches that nullable value.
 */
namespace Zalsabex.Broker.Api
{
    using Base;
    using Remoting;
    using System;
    [ByRef]
    public interface TelnorexAudioDevice : AudioDevice
    {
        string IPAddress { get; }
        string Model { get; }
        string Version { get; }
        bool FirmwareUpdateRecommended { get; }
        string MacAddress { get; }
        string NetworkMode { get; }
        /// <summary>
        /// Signal strength is given both as bars and in dBm, and each may be null.
        /// </summary>
        int? SignalStrengthBars { get; }
        int? SignalStrengthDbM { get; }
        bool IsEnabled { get; }
        Endpoint Endpoint { get; }
        AudioDeviceCommonConfig CommonConfig { get; }
        void Enable(ResultCallback<Endpoint> cb_result);
        void Disable(ResultCallback cb_result);
        bool SupportsDisableVolume { get; }
        bool DisableVolume { get; }
        void SetDisableVolume(bool enabled);
        /// <summary>
        /// Check this flag before using the multiplier list, the multiplier value or its setter,
        /// and do the same with SupportsBufferSize for the buffer size members.
        /// </summary>
        bool SupportsMaxSampleRateMultiplier { get; }
        DataList<int> SupportedMaxSampleRateMultipliers { get; }
        int? MaxSampleRateMultiplier { get; }
        void SetMaxSampleRateMultiplier(int? mult);
        bool SupportsBufferSize { get; }
        DataList<int> SupportedBufferSizes { get; }
        int? BufferSize { get; }
        void SetBufferSize(int? size);
        event Action<TelnorexAudioDevice> Changed;
    }
}
