/*
 * Holds one discovered broker's identity and connection details, stamped with its UTC creation
 * time. Equals and GetHashCode cover every property except Timestamp, so two sightings with
 * identical details compare equal. Sorting puts the newest first. Matches and IsFungible are
 * looser tests built on the id, address and ports.
 */
using System;
using System.Net;

using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Distributed
{
	public class BrokerDiscoveryData : IComparable<BrokerDiscoveryData>, IBrokerConnectionData, IAdvertisedVersions
	{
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
		/// <summary>
		/// Set once at construction, so it records when this instance was created; Equals and
		/// GetHashCode leave it out.
		/// </summary>
		public DateTime Timestamp { get; } = DateTime.UtcNow;
		public string DisplayVersion { get; set; }
		public string OSVersion { get; set; }
		public string UserId { get; set; }
		public bool IsInternetDiscovery { get; set; }

		public override string ToString()
		{
			return $"Id: {UniqueId} Name: {Name}: {Address} tcp={TcpPort} tcpv2={TcpPortV2}, http={HttpPort}, inet={IsInternetDiscovery}, timestamp={Timestamp}";
		}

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

		public override int GetHashCode()
		{
			// XORs the hash of each property Equals compares, with null references adding 0, so
			// equal instances hash alike.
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
				(UserId?.GetHashCode() ?? 0) ^
				IsInternetDiscovery.GetHashCode();
		}

		public int CompareTo(BrokerDiscoveryData other)
		{
			// Compares other's time against this one, reversing the usual order: if this instance
			// was created later, the result is negative and it sorts first.
			return other.Timestamp.CompareTo(Timestamp);
		}

		public bool Matches(BrokerDiscoveryData other)
		{
			// I just want to match server and player-in-a-box, not app on same machine
			if (UniqueId == other.UniqueId)
				return true;

			// When the ids differ, a match needs the same V2 port and address; two null V2 ports
			// count as equal.
			return TcpPortV2 == other.TcpPortV2 &&
				Address.Equals(other.Address);
		}

		public bool IsFungible(BrokerDiscoveryData other)
		{
			// Stricter than Matches: the id, address, all three ports and discovery source must
			// agree, while name, versions and device fields may differ.
			return UniqueId == other.UniqueId &&
				Address.Equals(other.Address) &&
				TcpPort == other.TcpPort &&
				TcpPortV2 == other.TcpPortV2 &&
				HttpPort == other.HttpPort &&
				IsInternetDiscovery == other.IsInternetDiscovery;
		}

	}
}
