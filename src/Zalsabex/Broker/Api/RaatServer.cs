/*
 * Represents a machine that hosts audio devices, with identity and version details, a Devices
 * list, a Refresh call that completes through a callback, and a Changed event.
 */
using Zalsabex.Broker.Remoting;
using System;

namespace Zalsabex.Broker.Api
{
  [ByRef]
  public interface RaatServer
  {
    string IPAddress {get;}
    string MachineName {get;}
    string OSVersion {get;}
    string Vendor {get;}
    string Model {get;}
    Guid MachineId {get;}
    int ConfigVersion {get;}
    string RaatVersion {get;}
    void Refresh(Base.ResultCallback cb_result);

    DataList<RaatServerAudioDevice> Devices {get;}
    event Action<RaatServer> Changed;
  }
}
