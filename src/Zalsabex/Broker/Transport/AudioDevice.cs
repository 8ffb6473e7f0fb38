/*
 * Declares the device-facing contracts of the transport layer: MQA capability bits, endpoint
 * integrations exposing volume, mute, standby and source selection and raising events back, cast
 * and display hosts, and the RAAT device interface with its format limits and per-rate timing
 * queries. Integration events pass the integration itself first, so one handler can serve many
 * integrations. Volume comes in two shapes: EndpointIntegration uses int, while IVolumeControl and
 * EndpointIntegrationDoubleVolume use double.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Base;
using Zalsabex.Core;
using IMessage = global::Messaging.IMessage;
using MusicDb;
using Eldelin;
using System;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.ZalsabexApi;
using Zalsabex.Moo;
using System.Collections;
using Newtonsoft.Json.Linq;
using Zalsabex.Broker.Music;
using Zalsabex.Audio;
using Zalsabex.FileSystem;
using Zalsabex.Broker.Audio;

namespace Zalsabex.Broker.Transport
{
    /// <summary>
    /// CoreDecoder is 1, Renderer 2 and CoreDecoderAndRenderer their OR, 3; a device with both
    /// reports 3, so checking for one capability means masking its bit, not comparing for equality.
    /// </summary>
    public enum MQACapabilities
    {
        None = 0,
        CoreDecoder = 1 << 0,
        Renderer = 1 << 1,
        CoreDecoderAndRenderer = CoreDecoder | Renderer,
    }

    /// <summary>
    /// Each delegate receives the integration that raised it; the seek delegate also carries a
    /// seconds count and a SeekMode.
    /// </summary>
    public delegate void EndpointIntegration_ChangedDelegate(EndpointIntegration epintegration);
    public delegate void EndpointIntegration_TransportControlDelegate(EndpointIntegration epintegration, string control);
    public delegate void EndpointIntegration_UnlinkDelegate(EndpointIntegration epintegration);
    public delegate void EndpointIntegration_TransportSeekDelegate(EndpointIntegration epintegration, int seconds, SeekMode mode);

    /// <summary>
    /// A cast target with a display; ReadyApplication and SetActiveDisplayZone report back through
    /// a ResultCallback, and the zone id passed to SetActiveDisplayZone is nullable.
    /// </summary>
    internal interface ICastDisplayDevice
    {
        string Name { get; }
        bool AppReady { get; }
        bool HasDisplay { get; }

        bool ZoneNeedsApp { get; }

        bool PlaybackStarting { get; }

        void ReadyApplication(ResultCallback cb_result);
        void SetActiveDisplayZone(Sooid? zone_id, JDictionary settings, ResultCallback cb_result);
        void StopApplication();
        void DisplayChanged();
    }

    /// <summary>
    /// Registration pairs a zone display with an action over IZoneDisplay, and
    /// UnregisterZoneDisplay takes the same display back; the host also reports HDMI state, local
    /// endpoint ids and a display key.
    /// </summary>
    internal interface IRockDisplayHost
    {
        string DisplayName { get; }
        string HdmiMonitorName { get; }
        bool HdmiConnected { get; }
        void RegisterZoneDisplay(IZoneDisplay display, Action<IZoneDisplay> onServiceDisplayChanged);
        void UnregisterZoneDisplay(IZoneDisplay display);
        IReadOnlyList<Sooid> FindLocalEndpointIds();
        DisplayKeyResult LoadOrCreateDisplayKey();
    }

    /// <summary>
    /// LostSource passes a string along with the control, while Changed passes only the control.
    /// </summary>
    public interface ISourceControl
    {
        string DisplayName { get; }
        bool SupportsStandby { get; }
        SourceControlStatus Status { get; }
        void Standby();
        void ConvenienceSwitch(ResultCallback cb_result);
        event Action<ISourceControl, string> LostSource;
        event Action<ISourceControl> Changed;
    }

    /// <summary>
    /// Volume state as doubles with minimum, maximum and step, plus mute; Changed passes the
    /// control that changed.
    /// </summary>
    public interface IVolumeControl
    {
        VolumeControlType Type { get; }
        double MinVolume { get; }
        double MaxVolume { get; }
        double Volume { get; }
        double VolumeStep { get; }
        bool IsMuted { get; }
        void SetVolume(double volume);
        void IncrementVolume(double volume);
        void SetMute(bool mute);
        void ToggleMute();
        event Action<IVolumeControl> Changed;
    }

    /// <summary>
    /// Integer-volume form of an integration, with standby and source status; as an IDisposable it
    /// is disposed by its owner.
    /// </summary>
    public interface EndpointIntegration : IDisposable
    {
        Guid? PrivateToMachineId { get; }
        string AutoName { get; }
        VolumeControlType VolumeControlType { get; }
        int MinVolume { get; }
        int MaxVolume { get; }
        int Volume { get; }
        bool IsMuted { get; }
        SourceControlStatus SourceStatus { get; }
        bool SupportsStandby { get; }
        bool IsStandby { get; }
        void Standby();

        void ToggleStandby();

        void UpdateStatus(ZoneStatus status);

        AudioDeviceBranding Branding { get; }
        AudioDeviceBranding BridgeBranding { get; } // used to display the branding of a Zalsabex Bridge over another input, ie where the Core was behind another Bridge
        bool SupportsSourceSelection { get; }

        void SelectSource(ResultCallback cb_result);

        void SetVolume(int volume);

        void IncrementVolume(int inc);

        void SetMute(bool mute);

        void ToggleMute();

        event EndpointIntegration_TransportSeekDelegate TransportSeek;
        event EndpointIntegration_TransportControlDelegate TransportControl;
        event EndpointIntegration_ChangedDelegate Changed;
        event EndpointIntegration_UnlinkDelegate Unlink;
    }

    /// <summary>An endpoint integration whose volume has a non-integer step, so the device's true
    /// step cannot be represented by an integer volume.</summary>
    public interface EndpointIntegrationDoubleVolume
    {
        double MinVolumeDouble { get; }
        double MaxVolumeDouble { get; }
        double VolumeDouble { get; }
        double VolumeStepDouble { get; }

        void SetVolumeDouble(double volume);
        void IncrementVolumeDouble(double volume);
    }

    /// <summary>
    /// RAAT device: format caps are nullable ints, and timing queries take a sample rate so each
    /// rate can give different answers.
    /// </summary>
    public interface RaatAudioDeviceBase : IAudioDevice
    {
        string SignalPathModel { get; }
        string DescriptiveName { get; }
        string UniqueId { get; }

        System.Net.IPAddress Address { get; }

        // CLIENT COMMUNICATION API
        RaatTransportClient Client { get; }
        /// <summary>
        /// Takes the client being replaced, so the implementer knows which connection is stale.
        /// </summary>
        void Reconnect(RaatTransportClient stale);

        bool IsPrivate { get; }
        Guid? PrivateToMachineId { get; }
        string AutoName { get; }

        // PROPERTIES
        System.Nullable<Int32> MaxDsdSampleRateMultiplier { get; }

        System.Nullable<Int32> MaxSampleRateMultiplier { get; }

        System.Nullable<Int32> MaxBitsPerSample { get; }

        // true if the device/client cannot perform volume control (or if Zalsabex should not perform the control)
        bool DisableVolume { get; }

        // 0 if the device is not resyncing
        double ResyncDelay { get; }

        // null if the device will never be a clock master
        System.Nullable<Int32> ClockMasterPriority { get; }

        double SyncAdjustment { get; }

        /// <summary>
        /// Requested buffer size and ready threshold come back as doubles and the minimum output
        /// delay as a long, each for the given sample rate.
        /// </summary>
        double GetRequestedBufferSize(int samplerate);
        long GetMinOutputDelay(int samplerate);
        double GetReadyThreshold(int samplerate);

        void SetEndpoint(Endpoint endpoint);
    }

    /// <summary>
    /// Success is pinned to 0 and the rest count up, IsLoading 1 through DatabaseError 5, so any
    /// nonzero value means the load did not complete.
    /// </summary>
    internal enum OHDLoadStatus
    {
        Success = 0,   // Track was lodaded successfully and ready for playback
        IsLoading,     // Track is already loading, try again in a few seconds
        InvalidUrl,    // Track URL is invalid
        NotFound,      // Track was not found on the server
        NetworkError,  // General network error
        DatabaseError, // Intrernal database error
    }

    /// <summary>
    /// Base device description: identity, common config, supported formats, current endpoint,
    /// nullable MQA capabilities, product overrides and whether the user enabled it.
    /// </summary>
    public interface IAudioDevice
    {
        string Name { get; }
        Sooid EndpointId { get; }
        string PushDeviceId { get; }
        AudioDeviceCommonConfig CommonConfig { get; }
        IList<Zalsabex.Audio.StreamFormat> SupportedFormats { get; }
        Endpoint Endpoint { get; }
        MQACapabilities? MQACapabilities { get; }
        DeviceAutodetectData AutodetectData { get; }
        bool OverrideProduct { get; }
        Product OverrideProductValue { get; }
        Product OverrideBridgeProductValue { get; }
        bool IsUserEnabled { get; }
    }
}
