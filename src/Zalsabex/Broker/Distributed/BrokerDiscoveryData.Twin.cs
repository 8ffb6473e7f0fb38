/*
 * Describes one broker found by discovery, either local or over the internet: its network
 * endpoints, protocol and device details, and when the record was created. Equality and hashing
 * cover every field except that creation time. Ordering puts the newest record first. Matches and
 * IsFungible give two looser tests of whether two records describe the same broker.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Zalsabex.Concurrency;
using Zalsabex.Http;
using Zalsabex.Kv;
using Eldelin;
using Base;

namespace Zalsabex.Broker.Distributed
{
    public class BrokerDiscoveryData : IComparable<BrokerDiscoveryData>, IBrokerConnectionData, IAdvertisedVersions
    {
        public override string ToString()
        {
            return $"Id: {UniqueId} Name: {Name}: {Address} tcp={TcpPort} tcpv2={TcpPortV2}, http={HttpPort}, inet={IsInternetDiscovery}, timestamp={Timestamp}";
        }
        /// <summary>
        /// Compares every property except Timestamp, so two records of the same broker built at
        /// different times are equal. A null argument, or one of another type, gives false.
        /// </summary>
        public override bool Equals(object oother)
        {
            var other = oother as BrokerDiscoveryData;
            if (other == null)
                return false;
            return Name == other.Name &&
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
                    UserId == other.UserId &&
                    IsInternetDiscovery == other.IsInternetDiscovery;
        }
        /// <summary>
        /// XORs the hashes of the same fields Equals uses, with a null string or address counting
        /// as 0, so equal records hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return (Name?.GetHashCode() ?? 0) ^ (Address?.GetHashCode() ?? 0) ^
                UniqueId.GetHashCode() ^ (ProtocolVersion?.GetHashCode() ?? 0) ^
                (ProtocolHash?.GetHashCode() ?? 0) ^ TcpPort.GetHashCode() ^ TcpPortV2.GetHashCode() ^
                HttpPort.GetHashCode() ^ DeviceType.GetHashCode() ^ DeviceClass.GetHashCode() ^
                IsDev.GetHashCode() ^ (DisplayVersion?.GetHashCode() ?? 0) ^ (OSVersion?.GetHashCode() ?? 0) ^
                (UserId?.GetHashCode() ?? 0) ^ IsInternetDiscovery.GetHashCode()
                ;
        }
        /// <summary>
        /// The comparison is reversed so newer records sort first: if this record is newer than
        /// other, other.Timestamp.CompareTo(Timestamp) is negative and this one sorts ahead.
        /// </summary>
        public int CompareTo(BrokerDiscoveryData other)
        {
            return other.Timestamp.CompareTo(Timestamp);
        }
        /// <summary>
        /// Records match on the same UniqueId, or, when the ids differ, on the same address and
        /// TcpPortV2. Two null TcpPortV2 values also count as equal here.
        /// </summary>
        public bool Matches(BrokerDiscoveryData other)
        {
            if (UniqueId == other.UniqueId)
                return true;
            else if (TcpPortV2 == other.TcpPortV2 && Address.Equals(other.Address)) // NAT!
                return true;
            else
                return false;
        }
        /// <summary>
        /// Stricter than Matches: the id, address, all three ports and the internet flag must
        /// agree, while name, version, device and user fields may differ.
        /// </summary>
        public bool IsFungible(BrokerDiscoveryData other)
        {
            if (UniqueId != other.UniqueId) return false;
            if (!Address.Equals(other.Address)) return false;
            if (TcpPort != other.TcpPort) return false;
            if (TcpPortV2 != other.TcpPortV2) return false;
            if (HttpPort != other.HttpPort) return false;
            if (IsInternetDiscovery != other.IsInternetDiscovery) return false;
            return true;
        }

        public string Name { get; set; }
        public IPAddress Address { get; set; }
        public Guid UniqueId { get; set; }
        public string ProtocolVersion { get; set; }
        public string ProtocolHash { get; set; }
        public int TcpPort { get; set; }
        /// <summary>
        /// Nullable, unlike the other ports; Matches and IsFungible compare it with lifted
        /// equality, where null equals only null.
        /// </summary>
        public int? TcpPortV2 { get; set; }
        public int HttpPort { get; set; }
        public Zalsabex.Broker.Api.DeviceType DeviceType { get; set; }
        public Zalsabex.Broker.Api.DeviceClass DeviceClass { get; set; }
        public bool IsDev { get; set; }
        public string DisplayVersion { get; set; }
        public string OSVersion { get; set; }
        public string UserId { get; set; }
        /// <summary>
        /// Set once when the record is created and never changed; it drives CompareTo but plays no
        /// part in Equals or GetHashCode.
        /// </summary>
        public DateTime Timestamp { get; } = DateTime.UtcNow;
        public bool IsInternetDiscovery { get; set; }
    }
}
