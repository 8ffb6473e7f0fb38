/*
 * Describes an audio output hosted by a RaatServer, with a back-reference to that server, hardware
 * and status details, and enable, disable and retry operations. Its configuration is versioned and
 * read and written as strings. GetConfigInfo takes an options string and returns structured
 * information.
 */
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface RaatServerAudioDevice : AudioDevice
  {
    RaatServer RaatServer {get;}
    string LocalUniqueId {get;}
    string GlobalUniqueId {get;}
    string InterfaceName {get;}
    string Vendor {get;}
    string Type {get;}
    bool IsSystemOutput {get;}
    bool IsUsbDevice {get;}
    bool IsSinkConnected {get;}
    bool IsHdmiPort {get;}
    bool IsEnabled {get;}
    bool IsConfigured {get;}
    Endpoint Endpoint {get;}
    /// <summary>
    /// Nullable, so a device can report no machine id at all.
    /// </summary>
    Guid? PrivateToMachineId {get;}
    string Status {get;}
    string ErrorMessage {get;}
    bool IsSecondaryDriver {get;}

    void Enable(Base.ResultCallback<Endpoint> cb_result);
    void Disable(Base.ResultCallback cb_result);
    void Retry(Base.ResultCallback cb_result);

    int ConfigVersion {get;}
    void SetConfig(string config, Base.ResultCallback cb_result);
    void GetConfig(Base.ResultCallback<string> cb_result);
    void GetConfigInfo(string options, Base.ResultCallback<RaatServerAudioDeviceConfigInfo> cb_result);

    AudioDeviceCommonConfig CommonConfig {get;}
    event Action<RaatServerAudioDevice> Changed;
  }
}
