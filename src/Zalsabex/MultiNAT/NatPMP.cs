using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace Zalsabex.MultiNAT
{
	/// <summary>
	/// Speaks NAT-PMP and PCP to a single gateway over one UdpClient. Each call sends a request and
	/// waits for one reply, so calls must not overlap on the same instance.
	/// </summary>
	public class NatPMP : IDisposable
	{
		private const int NAT_PMP_PORT = 5351;
		private const int PCP_VERSION = 2;
		private const int RECV_TIMEOUT = 1500;

		private readonly IPAddress _gateway_address;
		private UdpClient _udp_Client;
		private MultiNatLogger _logger;
		private readonly byte[] _pcp_nonce = new byte[12];

		public NatPMP(IPAddress gatewayAddress, MultiNatLogger logger)
		{
			_gateway_address = gatewayAddress;
			_logger = logger;
			_udp_Client = new UdpClient();
			Random.Shared.NextBytes(_pcp_nonce);
			// This socket timeout applies only to synchronous receives. The async calls below are
			// bounded by a cancellation timeout instead.
			_udp_Client.Client.ReceiveTimeout = 2000;   // 2-second timeout
		}

		/// <summary>
		/// Probes the gateway for NAT-PMP and PCP support.
		/// A NAT-PMP probe is sent first, then a PCP probe; each protocol
		/// that answers is reported.
		/// </summary>
		public async Task<NatProtocols> CheckProtocolSupport()
		{
			var protocols = NatProtocols.None;
			try
			{
				// NAT-PMP probe: request with OP = EXTERNAL ADDRESS REQUEST (0).
				var probeData = new byte[2];
				await _udp_Client.SendAsync(probeData, probeData.Length, new IPEndPoint(_gateway_address, NAT_PMP_PORT));

				// If the wait times out, the pending receive is cancelled.
				var response = await ReceiveWithTimeout(RECV_TIMEOUT);
				if (response.Buffer.Length >= 3 && response.Buffer[0] == 0)
				{
					protocols = NatProtocols.NatPmp;
				}
			}
			catch
			{
				// No response or socket error - fall through and continue PCP probe.
			}

			try
			{
				// PCP probe: minimal ANNOUNCE request (OP = 0, no payload).
				// This is enough to fingerprint without committing to a real announce.
				var probeData = new byte[] { PCP_VERSION, 0 };
				await _udp_Client.SendAsync(probeData, probeData.Length, new IPEndPoint(_gateway_address, NAT_PMP_PORT));

				var response = await ReceiveWithTimeout(RECV_TIMEOUT);
				// Both probes go to port 5351, so the first byte of the reply is what tells a PCP
				// answer (version 2) from a NAT-PMP answer (version 0).
				if (response.Buffer.Length >= 4 && response.Buffer[0] == PCP_VERSION)
				{
					protocols |= NatProtocols.Pcp;
				}
			}
			catch
			{
				// No response or socket error - leave the PCP bit clear.
			}

			if (protocols != NatProtocols.None)
			{
				_logger?.WriteInfo($"NAT protocols found: {protocols} via {_gateway_address}");
			}

			return protocols;
		}

		/// <summary>
		/// Creates a port mapping using NAT-PMP (RFC 6886).
		/// </summary>
		/// <param name="protocol">TCP or UDP.</param>
		/// <param name="internalPort">Private port on the local network.</param>
		/// <param name="externalPort">Desired public port.</param>
		/// <param name="lifetimeSeconds">0 removes the mapping, otherwise time in seconds.</param>
		public async Task<bool> OpenPortNatPmp(ProtocolType protocol, ushort internalPort, ushort externalPort, uint lifetimeSeconds = 7200)
		{
			_logger?.WriteInfo($"NAT-PMP OpenPort: {protocol} {internalPort}->{externalPort} via {_gateway_address}");
			try
			{
				// Per RFC 6886, opcode 1 maps UDP and opcode 2 maps TCP. The reply opcode is the
				// request opcode plus 128.
				byte opCode = protocol == ProtocolType.Tcp ? (byte)2 : (byte)1;
				var request = new byte[12];
				request[0] = 0; // Version: NAT-PMP uses 0
				request[1] = opCode;
				request[2] = 0;
				request[3] = 0; // Reserved
				// The 12-byte request holds version, opcode and 2 reserved bytes, then internal
				// port, external port and lifetime, all big-endian.
				WriteUInt16BE(request, 4, internalPort);
				WriteUInt16BE(request, 6, externalPort);
				WriteUInt32BE(request, 8, lifetimeSeconds);

				await _udp_Client.SendAsync(request, request.Length, new IPEndPoint(_gateway_address, NAT_PMP_PORT));
				var response = await ReceiveWithTimeout(3000);
				if (response.Buffer.Length >= 12)
				{
					byte version = response.Buffer[0];
					byte opResponse = response.Buffer[1];
					ushort resultCode = ReadUInt16BE(response.Buffer, 2);
					uint lifetime = ReadUInt32BE(response.Buffer, 4);
					ushort respInternalPort = ReadUInt16BE(response.Buffer, 8);
					ushort respExternalPort = ReadUInt16BE(response.Buffer, 10);
					uint respLifetime = ReadUInt32BE(response.Buffer, 12);

					// Check that response is valid
					if (version == 0 && opResponse == (128 + opCode))
					{
						// A result code of 0 means the gateway accepted the mapping. Any other
						// code is logged through DescribeResult and the method returns false.
						if (resultCode == 0)
						{
							return true;
						}
						else
						{
							var error = DescribeResult(resultCode);
							_logger?.WriteError("NAT-PMP OpenPortNatPmp: " + error);
						}
					}
				}
			}
			catch(Exception ex)
			{
				_logger?.WriteError("NAT-PMP OpenPortNatPmp: " + ex.Message);
			}
			return false;
		}

		/// <summary>
		/// Gets the public IP address of the router using NAT-PMP's EXTERNAL ADDRESS REQUEST (op 0).
		/// Returns null if the gateway doesn't answer or doesn't support NAT-PMP.
		/// </summary>
		public async Task<IPAddress> GetExternalIpNatPmp()
		{
			try
			{
				// The external address request is just version 0 and opcode 0. The reply carries
				// the IPv4 address in bytes 8–11.
				var request = new byte[] { 0, 0, 0, 0 };
				await _udp_Client.SendAsync(request, request.Length, new IPEndPoint(_gateway_address, NAT_PMP_PORT));

				var response = await ReceiveWithTimeout(RECV_TIMEOUT);
				if (response.Buffer.Length >= 12)
				{
					byte version = response.Buffer[0];
					byte opResponse = response.Buffer[1];
					ushort resultCode = ReadUInt16BE(response.Buffer, 2);
					uint epoch = ReadUInt32BE(response.Buffer, 4);
					var ip = new IPAddress(new byte[] { response.Buffer[8], response.Buffer[9], response.Buffer[10], response.Buffer[11] });

					if (version == 0 && opResponse == 128)
					{
						if (resultCode == 0)
						{
							return ip;
						}
						var error = DescribeResult(resultCode);
						_logger?.WriteError("NAT-PMP GetExternalIpNatPmp: " + error);
					}
				}
			}
			catch (Exception ex)
			{
				_logger?.WriteError("NAT-PMP GetExternalIpNatPmp: " + ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Removes a NAT-PMP mapping by requesting a port mapping with zero lifetime.
		/// </summary>
		public async Task<bool> ClosePortNatPmp(ProtocolType protocol, ushort internalPort)
		{
			// NAT-PMP deletes a mapping when both the external port and the lifetime are 0, with
			// the internal port identifying the mapping.
			return await OpenPortNatPmp(protocol, internalPort, 0, 0);
		}

		/// <summary>
		/// Creates a port mapping using PCP (RFC 6887).
		/// </summary>
		/// <param name="protocol">TCP or UDP.</param>
		/// <param name="internalPort">Private port on the local network.</param>
		/// <param name="externalPort">Desired public port.</param>
		/// <param name="localIp">Local IPv4 address the mapping is bound to.</param>
		/// <param name="lifetimeSeconds">0 removes the mapping, otherwise seconds.</param>
		public async Task<bool> OpenPortPcp(ProtocolType protocol, ushort internalPort, ushort externalPort, IPAddress localIp, uint lifetimeSeconds = 7200)
		{
			_logger?.WriteInfo($"PCP OpenPort: {protocol} {internalPort}->{externalPort} via {_gateway_address}");
			try
			{
				var request = new byte[60];

				request[0] = PCP_VERSION;
				request[1] = 1; // Opcode MAP, request (R=0)
				// bytes [2-3] reserved = 0
				Array.Copy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)lifetimeSeconds)), 0, request, 4, 4);
				if (localIp != null)
				{
					Array.Copy(localIp.MapToIPv6().GetAddressBytes(), 0, request, 8, 16);
				}

				// MAP payload: nonce, protocol, ports and suggested external address.
				Array.Copy(_pcp_nonce, 0, request, 24, 12);
				// The IANA protocol number goes here: 6 for TCP, 17 for UDP.
				request[36] = protocol == ProtocolType.Tcp ? (byte)6 : (byte)17;
				Array.Copy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)internalPort)), 0, request, 40, 2);
				Array.Copy(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((short)externalPort)), 0, request, 42, 2);
				request[54] = 0xFF;
				request[55] = 0xFF; // no preferred external IPv4 address

				await _udp_Client.SendAsync(request, request.Length, new IPEndPoint(_gateway_address, NAT_PMP_PORT));
				var response = await ReceiveWithTimeout(3000);

				return response.Buffer.Length >= 24 && response.Buffer[1] == 0x81 && response.Buffer[3] == 0;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Removes a PCP mapping by requesting a port mapping with zero lifetime.
		/// </summary>
		public async Task<bool> ClosePortPcp(ProtocolType protocol, ushort externalPort)
		{
			// To remove a mapping, send a MAP request with the same external port and lifetime 0.
			return await OpenPortPcp(protocol, 0, externalPort, null, 0);
		}

		// Helpers
		private async Task<UdpReceiveResult> ReceiveWithTimeout(int milliseconds)
		{
			using var cts = new CancellationTokenSource(milliseconds);
			return await _udp_Client.ReceiveAsync(cts.Token);
		}

		private static void WriteUInt16BE(byte[] buffer, int offset, ushort value)
		{
			// For example, 0x1F90 (port 8080) is written as the bytes 1F 90.
			buffer[offset] = (byte)(value >> 8);
			buffer[offset + 1] = (byte)(value & 0xFF);
		}

		private static void WriteUInt32BE(byte[] buffer, int offset, uint value)
		{
			buffer[offset] = (byte)((value >> 24) & 0xFF);
			buffer[offset + 1] = (byte)((value >> 16) & 0xFF);
			buffer[offset + 2] = (byte)((value >> 8) & 0xFF);
			buffer[offset + 3] = (byte)(value & 0xFF);
		}

		private static ushort ReadUInt16BE(byte[] buffer, int offset)
		{
			return (ushort)((buffer[offset] << 8) | buffer[offset + 1]);
		}

		private static uint ReadUInt32BE(byte[] buffer, int offset)
		{
			return (uint)((buffer[offset] << 24) | (buffer[offset + 1] << 16) |
				(buffer[offset + 2] << 8) | buffer[offset + 3]);
		}

		/// <summary>
		/// Codes 0–5 follow the NAT-PMP result codes in RFC 6886. Any other value is reported with
		/// its number.
		/// </summary>
		private static string DescribeResult(int code)
		{
			switch (code)
			{
				case 0: return "Success";
				case 1: return "Unsupported Version";
				case 2: return "Not Authorized/Refused";
				case 3: return "Network Failure";
				case 4: return "Out of Resources";
				case 5: return "Unsupported Opcode";
				default: return $"Unknown error {code}";
			}
		}

		public void Dispose()
		{
			_udp_Client?.Dispose();
		}
	}
}
