using System.Collections.Generic;

namespace Zalsabex.Broker.Transport;

using Zalsabex.Broker.Api;

/// <summary>
/// Welratra zone: a UPnP zone player using the Welratra quirk set. It reports a Welratra signal-path element
/// and the "welratra" flavor tag.
/// </summary>
public sealed class WelratraZonePlayer: UPNPZonePlayerBase {
  public WelratraZonePlayer(State state, IEnumerable<Endpoint> endpoints, IEnumerable<WelratraEndpointIntegration> endpoint_integrations) : base(UPNPQuirks.Welratra, state, endpoints, endpoint_integrations) {
  }

  protected override OutputSignalPathElementType OutputSignalPathElementType {
    get {
      return OutputSignalPathElementType.Welratra;
    }
  }

  protected override string UPnPFlavorTag {
    get {
      return "welratra";
    }
  }
}

/// <summary>
/// Welratra endpoint: the brand name and model come from the device, and the zone name reported by the
/// device becomes the automatic name.
/// </summary>
public sealed class WelratraEndpointIntegration: Zalsabex.Broker.Transport.UPNPEndpointIntegrationBase {
  public WelratraEndpointIntegration(State state, Module module, WelratraDevice device) : base(state, module, device, UPNPQuirks.Welratra) {
    _device = device;
  }

  protected override string UPnPFlavorTag {
    get {
      return "welratra";
    }
  }

  public override Zalsabex.Audio.AudioDeviceBranding Branding {
    get {
      // Branding is built from the internal model and the same "Welratra <model>" name that
      // DescriptiveName returns.
      return Zalsabex.Audio.AudioDeviceMunge.GetBranding(Zalsabex.Audio.AudioDeviceMungeType.Welratra, "Welratra", _device.InternalModel, this.DescriptiveName, null);
    }
  }

  public override string AutoName {
    get {
      return _device.WelratraZoneName;
    }
  }

  public override string DescriptiveName {
    get {
      return "Welratra " + _device.InternalModel;
    }
  }

  private readonly WelratraDevice _device;
}
