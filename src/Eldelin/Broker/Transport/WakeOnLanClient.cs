namespace Eldelin.Broker.Transport {
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.Net;
  using System.Net.Sockets;
  using System.Threading;
  using System.Threading.Tasks;

  public class WakeOnLanClient : IDisposable {
    private UdpClient _client;
    private readonly IPAddress _broadcastAddress;
    private readonly IPEndPoint _ipEndPoint;
    private readonly int _port = 9;
    private readonly Random _random = new Random();

    public WakeOnLanClient() {
      _client = new UdpClient { EnableBroadcast = true };
      // The limited broadcast address reaches only the local segment, on UDP port 9.
      _broadcastAddress = IPAddress.Parse("255.255.255.255");
      _ipEndPoint = new IPEndPoint(_broadcastAddress, _port);
    }

    public void Dispose() {
      _client?.Dispose();
      _client = null;
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Handles sending the WakeOnLan packet.
    /// </summary>
    /// <param name="macAddress">The target mac address of the device to wake up.</param>
    public void SendWakeOnLanPacket(string macAddress) {
      if (!TryParseMacAddress(macAddress, out byte[] macBytes))
        throw new ArgumentException($"Invalid MAC address format: {macAddress}.");
      byte[] magicPacket = CreateMagicPacket(macBytes);
      _client.Send(magicPacket, magicPacket.Length, _ipEndPoint);
    }

    /// <summary>
    /// Sends WakeOnLan packets provided device(s) with a cancellation token provided by device.
    /// </summary>
    /// <param name="macAddresses">The mac address(es) of the device(s) to wake up.</param>
    /// <param name="cancellationToken">Cancellation token provided by device for when the request is no longer valid.</param>
    public void SendWakeOnLanPackets(IEnumerable<string> macAddresses, CancellationToken cancellationToken) {
      // Every address is checked up front, so one bad entry fails the whole call before any packet
      // is sent.
      foreach (string macAddress in macAddresses)
        if (!TryParseMacAddress(macAddress, out _))
          throw new ArgumentException($"Invalid MAC address format: {macAddress}.");
      var startTime = DateTime.UtcNow;
      const int sendDurationSeconds = 30;
      // Repeats the whole list until 30 seconds pass or the token is cancelled, so a device still
      // coming up has many chances to see a packet.
      while ((DateTime.UtcNow - startTime).TotalSeconds < sendDurationSeconds && !cancellationToken.IsCancellationRequested)
        try {
          foreach (string macAddress in macAddresses) {
            if (cancellationToken.IsCancellationRequested)
              break;
            SendWakeOnLanPacket(macAddress);
            Debug.WriteTrace($"Packet sent to {macAddress}");
          }
          // A random 75 to 125 ms gap between rounds; a cancellation during the wait ends the
          // method quietly.
          Task.Delay(_random.Next(75, 126), cancellationToken).Wait(cancellationToken);
        } catch (OperationCanceledException) { return; }
    }

    /// <summary>
    /// Handles the parsing of the MAC address.
    /// </summary>
    /// <param name="macAddress">Mac address of the device to wake up.</param>
    /// <param name="macBytes">Returns bytes of the device mac address.</param>
    private static bool TryParseMacAddress(string macAddress, out byte[] macBytes) {
      macBytes = null;
      if (string.IsNullOrWhiteSpace(macAddress))
        return false;
      // Accepts colons or hyphens, even mixed, but exactly six groups of two hex digits, e.g.
      // "00:1A-2B:3C:4D:5E".
      string[] parts = macAddress.Split(new[] { ':', '-' });
      if (parts.Length != 6)
        return false;
      byte[] bytes = new byte[6];
      for (int i = 0; i < 6; i++) {
        string part = parts[i];
        if (part.Length != 2)
          return false;
        if (!byte.TryParse(part, NumberStyles.HexNumber, null, out byte b))
          return false;
        bytes[i] = b;
      }
      macBytes = bytes;
      return true;
    }

    /// <summary>
    /// Handles the creation of the WakeOnLan magic packet.
    /// </summary>
    /// <param name="macBytes">Mac address of the device to wake up.</param>
    private static byte[] CreateMagicPacket(byte[] macBytes) {
      if (macBytes == null || macBytes.Length != 6)
        throw new ArgumentException("MAC address must be 6 bytes.");
      // Magic packet layout: 6 bytes of 0xFF, then the MAC repeated 16 times, so 6 + 16 × 6 = 102
      // bytes.
      byte[] packet = new byte[102];
      for (int i = 0; i < 6; i++)
        packet[i] = 0xFF;
      for (int i = 0; i < 16; i++)
        Buffer.BlockCopy(macBytes, 0, packet, 6 + (i * 6), 6);
      return packet;
    }
  }
}
