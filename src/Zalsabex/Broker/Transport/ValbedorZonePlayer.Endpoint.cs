/*
 * Endpoint streaming client over a socket that also carries a priority, a buffer size and its
 * ValbedorAudioDevice; the socket and ownssock go to the base unchanged.
 */
using System.Net.Sockets;
using Zalsabex.Audio.Valbedor;

namespace Zalsabex.Broker.Transport
{
	internal class ValbedorZonePlayerEndpointStreamingClient : EndpointStreamingClient
	{
		public int Priority { get; set; }

		public int BufferSize { get; set; }

		public ValbedorAudioDevice Device { get; set; }

		public ValbedorZonePlayerEndpointStreamingClient(Socket sock, bool ownssock)
			: base(sock, ownssock)
		{
		}

		/// <summary>
		/// Reads only Device fields, so Device must be assigned before this is called.
		/// </summary>
		public override string ToString()
		{
			return string.Format("Endpoint[Model={0} Serial={1}, Address={2}, Control={3}, Management={4} Clock={5}]", Device.InternalModel, Device.Serial, Device.Address, Device.ControlPort, Device.ManagementPort, Device.ClockPort);
		}
	}
}
