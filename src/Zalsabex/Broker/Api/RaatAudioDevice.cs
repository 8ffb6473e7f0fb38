/*
 * Describes a networked audio device: its identity and address, enablement that yields an
 * Endpoint, an optional forced exit, and a set of optional tuning settings. Each setting pairs a
 * Supports flag with its current value and a setter that, unlike most setters in this API, takes
 * no callback. Changed signals updates.
 */
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface RaatAudioDevice : AudioDevice
  {
    string RaatUniqueId {get;}
    string IPAddress {get;}
    int Port {get;}
    string Vendor {get;}
    string Model {get;}
    string OutputName {get;}
    string Serial {get;}
    string VendorModel {get;}
    string RaatVersion {get;}
    string Version {get;}
    string ConfigUrl {get;}
    bool IsEnabled {get;}
    Endpoint Endpoint {get;}
    bool IsNotCertified {get;}
    bool SupportsForceExit {get;}
    void ForceExit();

    /// <summary>
    /// Enable reports the resulting Endpoint through its callback, while Disable only signals
    /// completion.
    /// </summary>
    void Enable(Base.ResultCallback<Endpoint> cb_result);
    void Disable(Base.ResultCallback cb_result);

    bool SupportsResyncDelay { get; }
    double ResyncDelay { get; }
    void SetResyncDelay(double delay);

    bool SupportsDisableVolume { get; }
    bool DisableVolume { get; }
    void SetDisableVolume(bool enabled);

    bool SupportsMaxBitsPerSample { get; }
    DataList<int> SupportedMaxBitsPerSample { get; }
    /// <summary>
    /// The three maximum settings and the clock priority use int? on both getter and setter, so
    /// null can be read back and passed in.
    /// </summary>
    int? MaxBitsPerSample { get; }
    void SetMaxBitsPerSample(int? mult);

    bool SupportsMaxSampleRateMultiplier { get; }
    DataList<int> SupportedMaxSampleRateMultipliers { get; }
    int? MaxSampleRateMultiplier { get; }
    void SetMaxSampleRateMultiplier(int? mult);

    bool SupportsMaxDsdSampleRateMultiplier { get; }
    DataList<int> SupportedMaxDsdSampleRateMultipliers { get; }
    int? MaxDsdSampleRateMultiplier { get; }
    void SetMaxDsdSampleRateMultiplier(int? mult);

    bool SupportsSyncAdjustment { get; }
    double SyncAdjustment { get; }
    void SetSyncAdjustment(double value);

    bool SupportsClockMasterPriority { get; }
    int? ClockMasterPriority { get; }
    void SetClockMasterPriority(int? value);

    AudioDeviceCommonConfig CommonConfig {get;}

    event Action<RaatAudioDevice> Changed;
  }
}
