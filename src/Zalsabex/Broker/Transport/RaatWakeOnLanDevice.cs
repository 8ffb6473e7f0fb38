/*
 * Wakes machines by broadcasting Wake-on-LAN magic packets for a set of MAC addresses.
 * `WakeOnLanDevice` holds the addresses and starts a background task that uses a short-lived
 * `WakeOnLanClient`. The client checks every address up front. It then repeats sends to all of
 * them every 75–125 ms for up to 30 seconds or until cancelled, each to UDP port 9 on the limited
 * broadcast address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Zalsabex.Broker.Transport
{
    public class WakeOnLanDevice
    {
        public WakeOnLanDevice(IEnumerable<string> macAddresses)
        {
            // Null and empty address lists are rejected here, but the format of each address is
            // only checked when packets are sent.
            this.MacAddresses = macAddresses ?? throw new ArgumentNullException(nameof(macAddresses), "MAC addresses cannot be null.");
            if (!this.MacAddresses.Any())
            {
                throw new ArgumentException("At least one MAC address must be provided.", nameof(macAddresses));
            }
        }

        public IEnumerable<string> MacAddresses { get; set; }

        /// <summary>
        /// Returns right away; sending happens on a pool thread. Errors are only traced and never
        /// reach the caller.
        /// </summary>
        public void RunWakeUp(CancellationToken cancellationToken, Action onComplete = null)
        {
            // If the token is already cancelled, the task does not start and `onComplete` never
            // runs.
            _ = Task.Run(() =>
            {
                using var client = new WakeOnLanClient();
                try
                {
                    client.SendWakeOnLanPackets(this.MacAddresses, cancellationToken);
                    Eldelin.Debug.WriteTrace($"[WakeOnLan] WakeOnLan packets sent to: {string.Join(", ", this.MacAddresses)}");
                    // Runs after the 30-second loop ends, whether by timeout or cancellation,
                    // because cancellation is caught inside. It does not run if an address is
                    // invalid.
                    onComplete?.Invoke();
                }
                catch (Exception ex)
                {
                    Eldelin.Debug.WriteTrace($"[WakeOnLan] Error sending WakeOnLan packets: {ex.Message}");
                }
            }, cancellationToken);
        }
    }

    public class WakeOnLanClient : IDisposable
    {
        private UdpClient _client;

        private readonly IPAddress _broadcastAddress;
        private readonly IPEndPoint _ipEndPoint;
        private readonly int _port = 9; // Default WoL port
        private readonly Random _random = new();

        public WakeOnLanClient()
        {
            _client = new UdpClient
            {
                EnableBroadcast = true
            };

            _broadcastAddress = IPAddress.Parse("255.255.255.255");
            _ipEndPoint = new IPEndPoint(_broadcastAddress, _port);
        }

        /// <summary>
        /// Safe to call more than once; the socket is disposed once and the field nulled.
        /// </summary>
        public void Dispose()
        {
            _client?.Dispose();
            _client = null;
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Throws on a malformed address instead of sending a partial packet.
        /// </summary>
        public void SendWakeOnLanPacket(string macAddress)
        {
            if (!TryParseMacAddress(macAddress, out var macBytes))
            {
                throw new ArgumentException("Invalid MAC address format: " + macAddress + ".");
            }

            var magicPacket = CreateMagicPacket(macBytes);
            _client.Send(magicPacket, magicPacket.Length, _ipEndPoint);
        }

        public void SendWakeOnLanPackets(IEnumerable<string> macAddresses, CancellationToken cancellationToken)
        {
            foreach (var macAddress in macAddresses)
            {
                // Validates every address before anything is sent, so one bad entry fails the
                // whole batch rather than stopping partway through.
                _ = TryParseMacAddress(macAddress, out _) ? macAddress : throw new ArgumentException($"Invalid MAC address format: {macAddress}.");
            }

            var startTime = DateTime.UtcNow;
            // At 75–125 ms per round and ignoring send time, 30 s gives about 240 to 400 rounds.
            while ((DateTime.UtcNow - startTime).TotalSeconds < 30 && !cancellationToken.IsCancellationRequested)
            {
                try
                {
                    // Send WoL packets to all devices
                    foreach (var macAddress in macAddresses)
                    {
                        // This break only leaves the inner loop. The cancelled delay that follows
                        // then throws `OperationCanceledException`, and the catch ends the outer
                        // loop.
                        if (cancellationToken.IsCancellationRequested)
                        {
                            break; // Exit if cancellation is requested
                        }

                        SendWakeOnLanPacket(macAddress);
                        Eldelin.Debug.WriteTrace("Packet sent to " + macAddress);
                    }
                    // Random interval between 75ms and 125ms
                    Task.Delay(_random.Next(75, 126), cancellationToken).Wait(cancellationToken);
                }
                catch (OperationCanceledException)
                {
                    // Handle cancellation gracefully
                    break;
                }
            }
        }

        /// <summary>
        /// Both ':' and '-' are accepted, and a single address may mix them.
        /// </summary>
        private static readonly char[] _macAddressSeparators = new[] { ':', '-' };
        private static bool TryParseMacAddress(string macAddress, out byte[] macBytes)
        {
            macBytes = null;

            if (string.IsNullOrWhiteSpace(macAddress)) return false;

            // Example: "01-23-45-67-89-AB" splits into six parts, the last parsing as 0xAB.
            var parts = macAddress.Split(_macAddressSeparators);

        // Must have exactly 6 parts
        if (parts.Length != 6)
                return false;

            var bytes = new byte[6];

            for (int i = 0; i < 6; i++)
            {
                var part = parts[i];

                // Every group must be exactly two hex digits, so "1:2:3:4:5:6" is rejected.
                if (part.Length != 2)
                    return false;

                if (!byte.TryParse(part, System.Globalization.NumberStyles.HexNumber, null, out var value))
                    return false;

                bytes[i] = value;
            }

            macBytes = bytes;
            return true;
        }

        /// <summary>
        /// The standard magic packet: six 0xFF bytes, then the MAC repeated 16 times.
        /// </summary>
        private static byte[] CreateMagicPacket(byte[] macBytes)
        {
            if (macBytes == null || macBytes.Length != 6)
            {
                throw new ArgumentException("MAC address must be 6 bytes.");
            }

            // 6 + 16 × 6 = 102 bytes. The copies start at offsets 6, 12, …, 96.
            var packet = new byte[102];
            for (int i = 0; i < 6; i++)
            {
                packet[i] = 0xFF;
            }

            for (int i = 0; i < 16; i++)
            {
                Buffer.BlockCopy(macBytes, 0, packet, 6 + i * 6, 6);
            }

            return packet;
        }
    }
}
