/*
 * An endpoint streaming client that adds a Valbedor audio device, a priority and a buffer size to
 * the base socket handling. It describes itself by that device's model, serial, address and ports.
 */
using System.Net.Sockets;
using Zalsabex.Audio.Valbedor;

namespace Eldelin.Broker.Transport
{
    internal class ValbedorZonePlayerEndpointStreamingClient : EndpointStreamingClient
    {
        public ValbedorZonePlayerEndpointStreamingClient(Socket sock, bool ownssock)
            : base(sock, ownssock)
        {
        }

        public override string ToString()
        {
            // Device must be set before ToString is called, because it is read here with no null
            // check.
            return string.Format(
                "Endpoint[Model={0} Serial={1}, Address={2}, Control={3}, Management={4} Clock={5}]",
                Device.InternalModel,
                Device.Serial,
                Device.Address,
                Device.ControlPort,
                Device.ManagementPort,
                Device.ClockPort);
        }

        public int Priority { get; set; }
        public int BufferSize { get; set; }

        public ValbedorAudioDevice Device { get; set; }
    }
}
