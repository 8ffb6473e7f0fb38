/*
 * An audio output endpoint: its identity, the device and signal path behind it, its zone, and
 * controls for volume, mute, standby, source selection and naming. Volume comes in two forms: an
 * int set and a double set gated by SupportsVolumeDouble, whose setters report through callbacks.
 * Other optional features follow the same pattern of a Supports flag to check first. Product
 * identity appears both as manufacturer and model key strings and as Product objects, each given
 * for the endpoint itself, its bridge and its transducer.
 */
namespace Zalsabex.Broker.Api
{
    using Base;
    using Remoting;
    using System;
    [ByRef]
    public interface Endpoint
    {
        Sooid EndpointId { get; }
        AudioDevice Device { get; }
        SignalPath SignalPath { get; }
        EndpointType Type { get; }
        Guid? PrivateToMachineId { get; }
        bool IsAvailable { get; }
        Zone Zone { get; }
        DataList<Endpoint> LinkCandidates { get; }
        VolumeControlType VolumeControlType { get; }
        bool IsMuted { get; }
        bool SupportsVolumeDouble { get; }
        double MinVolumeDouble { get; }
        double MaxVolumeDouble { get; }
        double VolumeDouble { get; }
        double VolumeStepDouble { get; }
        void SetVolumeDouble(double volume, ResultCallback cb_result);
        void IncrementVolumeDouble(double volume_increment, ResultCallback cb_result);
        void SetMute(bool mute);
        void ToggleMute();
        string IconKey { get; }
        bool SupportsVolumeLimits { get; }
        double VolumeHardLimitMin { get; }
        double VolumeHardLimitMax { get; }
        double VolumeSoftLimit { get; }
        /// <summary>
        /// Every limit parameter is nullable, so a single call may pass values for only some of the
        /// limits.
        /// </summary>
        void SetVolumeLimits(double? hard_limit_min, double? hard_limit_max, double? soft_limit, ResultCallback cb_result);
        bool SupportsAutoSleep { get; }
        bool IsAutoSleepEnabled { get; }
        bool SupportsSourceControls { get; }
        DataList<SourceControl> SourceControls { get; }
        void Standby();
        void ConvenienceSwitch(ResultCallback cb_result);
        string Name { get; }
        string DescriptiveName { get; }
        void SetName(string name);
        string ManufacturerKey { get; }
        string ModelKey { get; }
        string BridgeManufacturerKey { get; }
        string BridgeModelKey { get; }
        string TransducerManufacturerKey { get; }
        string TransducerModelKey { get; }
        Product Product { get; }
        Product BridgeProduct { get; }
        Product TransducerProduct { get; }
        event Action<Endpoint> Changed;
        /// <summary>
        /// Integer volume set, kept alongside the double set above. Check SupportsVolumeDouble
        /// before switching to the double members.
        /// </summary>
        int MinVolume { get; }
        int MaxVolume { get; }
        int Volume { get; }
        void SetVolume(int volume);
        void IncrementVolume(int volume_increment);
        bool SupportsStandby { get; }
        bool IsStandby { get; }
        void ToggleStandby();
        bool SupportsSourceSelection { get; }
        /// <summary>
        /// Overload without a callback; the overload that follows reports its outcome through a
        /// ResultCallback.
        /// </summary>
        void SelectSource();
        void SelectSource(ResultCallback cb_result);
    }
}
