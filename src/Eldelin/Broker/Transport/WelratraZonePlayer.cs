using System.Collections.Generic;
using Zalsabex.Audio;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Transport
{
    /// <summary>
    /// Welratra flavour of the UPnP zone player; the quirks set, signal path element type and flavour
    /// tag all come from the Welratra values.
    /// </summary>
    public sealed class WelratraZonePlayer : UPNPZonePlayerBase
    {
        public WelratraZonePlayer(State state, IEnumerable<Endpoint> endpoints, IEnumerable<WelratraEndpointIntegration> endpoint_integrations)
            : base(UPNPQuirks.Welratra, state, endpoints, endpoint_integrations)
        {
        }
        protected override OutputSignalPathElementType OutputSignalPathElementType
        {
            get
            {
                return OutputSignalPathElementType.Welratra;
            }
        }
        protected override string UPnPFlavorTag
        {
            get
            {
                return "welratra";
            }
        }
    }

    public sealed class WelratraEndpointIntegration : UPNPEndpointIntegrationBase
    {
        private readonly WelratraDevice _device;
        /// <summary>
        /// Keeps its own typed reference to the device so Welratra-only members such as the zone name
        /// can be read.
        /// </summary>
        public WelratraEndpointIntegration(State state, Module module, WelratraDevice device)
            : base(state, module, device, UPNPQuirks.Welratra)
        {
            _device = device;
        }
        protected override string UPnPFlavorTag
        {
            get
            {
                return "welratra";
            }
        }
        public override AudioDeviceBranding Branding
        {
            get
            {
                return AudioDeviceMunge.GetBranding(AudioDeviceMungeType.Welratra, "Welratra", _device.InternalModel, DescriptiveName, null);
            }
        }
        /// <summary>
        /// The zone name stored on the device itself serves as the automatic name.
        /// </summary>
        public override string AutoName
        {
            get
            {
                return _device.WelratraZoneName;
            }
        }
        public override string DescriptiveName
        {
            get
            {
                return "Welratra " + _device.InternalModel;
            }
        }
    }
}
