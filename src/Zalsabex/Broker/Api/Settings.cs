/*
 * Exposes system settings as groups, each pairing a Supported flag, a default, the current value
 * and a setter. It also holds a background-work schedule, the machine name and the device kind.
 * Most setters return nothing, while SetUpdateMode and SetMachineName report through callbacks.
 * Changed announces updates.
 */
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface Settings
  {
    bool EnableValbedorStreamingSupported {get;}
    bool EnableValbedorStreamingDefault {get;}
    bool EnableValbedorStreaming {get;}
    void SetEnableValbedorStreaming(bool value);

    bool BitsEditorAllowed {get;}
    bool BitsEditorEnabled {get;}
    void SetBitsEditorEnabled(bool value);
    int BitsOverrideCount {get;}

    bool EnableSqueezeboxSupported {get;}
    bool EnableSqueezeboxDefault {get;}
    bool EnableSqueezebox {get;}
    bool NetworkHasSqueezeboxActivity {get;}
    void SetEnableSqueezebox(bool value);

    bool EnableServerSupported {get;}
    bool EnableServerDefault {get;}
    bool EnableServer {get;}
    void SetEnableServer(bool value);

    bool UpdatesSupported {get;}
    UpdateMode UpdateModeDefault {get;}
    UpdateMode UpdateMode {get;}
    void SetUpdateMode(UpdateMode mode, Base.ResultCallback cb_result);

    bool AnalysisSupported {get;}
    AnalysisSpeed AnalysisSpeedDefault {get;}
    AnalysisSpeed AnalysisSpeed {get;}
    void SetAnalysisSpeed(AnalysisSpeed speed);

    bool OnDemandAnalysisSpeedSupported { get; }
    AnalysisSpeed OnDemandAnalysisSpeedDefault { get; }
    AnalysisSpeed OnDemandAnalysisSpeed { get; }
    void SetOnDemandAnalysisSpeed(AnalysisSpeed speed);

    bool ParallelAnalysisSupported {get;}
    int ParallelAnalysisDefault {get;}
    int ParallelAnalysis {get;}
    /// <summary>
    /// ParallelAnalysisMaxValue gives callers the upper end to offer when choosing a value for
    /// SetParallelAnalysis.
    /// </summary>
    int ParallelAnalysisMaxValue { get; }
    void SetParallelAnalysis(int x);

    /// <summary>
    /// The schedule is given in seconds after midnight, so 0 is midnight and 3600 is 01:00. A start
    /// later than the end, such as 79200 with 21600, describes a window crossing midnight, and the
    /// interface does not forbid it.
    /// </summary>
    int BackgroundWorkScheduledStartSecondsAfterMidnight { get; }
    int BackgroundWorkScheduledEndSecondsAfterMidnight { get; }
    bool BackgroundWorkSchedulingDisabled { get; }
    void SetBackgroundWorkSchedule(int startSecondsAfterMidnight, int endSecondsAfterMidnight);
    void SetBackgroundWorkSchedulingDisabled(bool disabled);

    string MachineName {get;}
    string MachineNameDefault {get;}
    string MachineNameBase {get;}
    void SetMachineName(string machinename, Base.ResultCallback cb_result);

    DeviceClass DeviceClass {get;}
    DeviceType DeviceType {get;}

    event Action<Settings> Changed;
  }
}
