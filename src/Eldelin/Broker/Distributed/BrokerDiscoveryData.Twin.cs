using System;
using System.Net;
using Eldelin.Broker.Api;

namespace Eldelin.Broker.Distributed;

/// <summary>
/// Sorting a list of these orders entries newest first, not by name or address.
/// </summary>
public class BrokerDiscoveryData : IComparable<BrokerDiscoveryData> {
    public string Name { get; set; }
    public IPAddress Address { get; set; }
    public Guid UniqueId { get; set; }
    public string ProtocolVersion { get; set; }
    public string ProtocolHash { get; set; }
    public int TcpPort { get; set; }
    public int? TcpPortV2 { get; set; }
    public int HttpPort { get; set; }
    public DeviceType DeviceType { get; set; }
    public DeviceClass DeviceClass { get; set; }
    public bool IsDev { get; set; }
    public string DisplayVersion { get; set; }
    public string OSVersion { get; set; }
    public bool IsEssentials { get; set; }
    public string UserId { get; set; }
    public bool IsInternetDiscovery { get; set; }
    /// <summary>
    /// Set once when the instance is created, so it records when the server was found and is left
    /// out of Equals and GetHashCode.
    /// </summary>
    public DateTime Timestamp { get; } = DateTime.UtcNow;

    public override string ToString() {
        return $"Id: {UniqueId} Name: {Name}: {Address} tcp={TcpPort} tcpv2={TcpPortV2}, http={HttpPort}, inet={IsInternetDiscovery}, timestamp={Timestamp}";
    }

    public override bool Equals(object oother) {
        if (oother is not BrokerDiscoveryData other)
            return false;

        // Address is dereferenced without a null check, so Equals throws when this instance has no
        // Address.
        return
            Name == other.Name &&
            Address.Equals(other.Address) &&
            UniqueId == other.UniqueId &&
            ProtocolVersion == other.ProtocolVersion &&
            ProtocolHash == other.ProtocolHash && 
            TcpPort == other.TcpPort &&
            TcpPortV2 == other.TcpPortV2 &&
            HttpPort == other.HttpPort &&
            DeviceType == other.DeviceType &&
            DeviceClass == other.DeviceClass &&
            IsDev == other.IsDev &&
            DisplayVersion == other.DisplayVersion &&
            OSVersion == other.OSVersion &&
            IsEssentials == other.IsEssentials &&
            UserId == other.UserId &&
            IsInternetDiscovery == other.IsInternetDiscovery;
    }

    public override int GetHashCode() {
        // XOR keeps the hash consistent with Equals, since every compared field is included and
        // Timestamp is not.
        return (Name?.GetHashCode() ?? 0) ^
               (Address?.GetHashCode() ?? 0) ^
               UniqueId.GetHashCode() ^
               (ProtocolVersion?.GetHashCode() ?? 0) ^
               (ProtocolHash?.GetHashCode() ?? 0) ^
               TcpPort.GetHashCode() ^
               (TcpPortV2?.GetHashCode() ?? 0) ^
               HttpPort.GetHashCode() ^
               DeviceType.GetHashCode() ^
               DeviceClass.GetHashCode() ^
               IsDev.GetHashCode() ^
               (DisplayVersion?.GetHashCode() ?? 0) ^
               (OSVersion?.GetHashCode() ?? 0) ^
               IsEssentials.GetHashCode() ^
               (UserId?.GetHashCode() ?? 0) ^
               IsInternetDiscovery.GetHashCode();
    }

    public int CompareTo(BrokerDiscoveryData other) {
        // Arguments are reversed so that sorting puts the newest Timestamp first; it throws if
        // other is null.
        return other.Timestamp.CompareTo(Timestamp);
    }

    // match returns true when the other is of the same type and identity as the instance
    public bool Matches(BrokerDiscoveryData other) {
        // An empty UniqueId does not identify a server, so it falls through to the address check.
        if (UniqueId != Guid.Empty && UniqueId == other.UniqueId) {
            return true;
        }
        
        // the legacy discovery reponse message didn't include a UniqueId so we hope that
        // an IpAddress + TcpPortV2 pair are unique enough.
        return TcpPortV2 == other.TcpPortV2 && Address.Equals(other.Address);
    }

    // isFungible returns true if the info is equal enough (for the purposes of display) even if the timestamps are different.
    public bool IsFungible(BrokerDiscoveryData other) {
        // Only identity, address, ports and discovery source are compared; names, versions, device
        // info and owner may change without making the entries differ for display.
        return UniqueId == other.UniqueId &&
               Address.Equals(other.Address) &&
               TcpPort == other.TcpPort &&
               TcpPortV2 == other.TcpPortV2 &&
               HttpPort == other.HttpPort &&
               IsInternetDiscovery == other.IsInternetDiscovery;
    }
}
