/*
 * Holds what is known about one broker seen on the network: its identity, address, ports,
 * protocol, device and version details, and the UTC time the record was created. Records compare
 * at three levels. Equals checks every settable property, IsFungible checks only identity and
 * connection endpoints, and Matches accepts either the same UniqueId or the same address with the
 * same TcpPortV2. Sorting through CompareTo puts the newest Timestamp first.
 */
using System;
using System.Net;

namespace Eldelin.Broker.Distributed
{
    public class BrokerDiscoveryData: IComparable<BrokerDiscoveryData>
    {
        public string              Name           { get; set; }
        public IPAddress           Address        { get; set; }
        public Guid                UniqueId       { get; set; }
        public string              ProtocolVersion{ get; set; }
        public string              ProtocolHash   { get; set; }
        public int                 TcpPort        { get; set; }
        public int?                TcpPortV2      { get; set; }
        public int                 HttpPort       { get; set; }
        public Api.DeviceType      DeviceType     { get; set; }
        public Api.DeviceClass     DeviceClass    { get; set; }
        public bool                IsDev          { get; set; }
        public string              DisplayVersion { get; set; }
        public string              OSVersion      { get; set; }
        public bool                IsEssentials   { get; set; }
        public string              UserId         { get; set; }
        public bool                IsInternetDiscovery{ get; set; }

        /// <summary>
        /// Stamped once when the object is constructed and never settable, so it records when this
        /// object was made, not when its properties were last assigned. Equals and GetHashCode
        /// leave it out, so two equal records can carry different timestamps.
        /// </summary>
        public DateTime Timestamp { get; } = DateTime.UtcNow;

        public override string ToString()
        {
            return string.Format( "Id: {0} Name: {1}: {2} tcp={3} tcpv2={4}, http={5}, inet={6}, timestamp={7}", 
                UniqueId, Name, Address, TcpPort, TcpPortV2, HttpPort, IsInternetDiscovery, Timestamp );
        }

        public override bool Equals(object oother)
        {
            var other = oother as BrokerDiscoveryData;
            if( other == null )
                return false;

            // Compares every settable property. The strings are compared with ==, so two null
            // strings count as equal.
            return (
                Name             == other.Name
             && Address.Equals(other.Address)
             && UniqueId         == other.UniqueId
             && ProtocolVersion  == other.ProtocolVersion
             && ProtocolHash     == other.ProtocolHash
             && TcpPort          == other.TcpPort
             && TcpPortV2        == other.TcpPortV2
             && HttpPort         == other.HttpPort
             && DeviceType       == other.DeviceType
             && DeviceClass      == other.DeviceClass
             && IsDev            == other.IsDev
             && DisplayVersion   == other.DisplayVersion
             && OSVersion        == other.OSVersion
             && IsEssentials     == other.IsEssentials
             && UserId           == other.UserId
             && IsInternetDiscovery == other.IsInternetDiscovery);
        }

        public override int GetHashCode()
        {
            // XORs the hashes of the same properties Equals compares, with null references and a
            // null TcpPortV2 contributing 0, so records that are Equal always hash alike.
            return ( Name       != null ? Name.GetHashCode()       : 0 ) ^
                   ( Address    != null ? Address.GetHashCode()    : 0 ) ^
                   UniqueId.GetHashCode() ^
                   ( ProtocolVersion != null ? ProtocolVersion.GetHashCode() : 0 ) ^
                   ( ProtocolHash != null ? ProtocolHash.GetHashCode() : 0 ) ^
                   TcpPort.GetHashCode() ^
                   ( TcpPortV2    != null ? ((int)TcpPortV2).GetHashCode() : 0 ) ^
                   HttpPort.GetHashCode() ^
                   DeviceType.GetHashCode() ^
                   DeviceClass.GetHashCode() ^
                   IsDev.GetHashCode() ^
                   ( DisplayVersion != null ? DisplayVersion.GetHashCode() : 0 ) ^
                   ( OSVersion != null ? OSVersion.GetHashCode() : 0 ) ^
                   IsEssentials.GetHashCode() ^
                   (UserId != null ? UserId.GetHashCode() : 0 ) ^
                    IsInternetDiscovery.GetHashCode();
        }

        /// <summary>
        /// The arguments are swapped so the newer record sorts first. If this record was stamped at
        /// t=5 s and other at t=1 s, other.Timestamp.CompareTo(Timestamp) is negative, so this
        /// record comes first.
        /// </summary>
        public int CompareTo(BrokerDiscoveryData other)
        {
            // Sort descending
            return other.Timestamp.CompareTo( Timestamp );
        }
        
        public bool Matches(BrokerDiscoveryData other)
        {
            // Looser than IsFungible: a shared UniqueId is enough, or otherwise the same Address
            // with the same TcpPortV2. The nullable comparison treats two null ports as equal, so
            // two records with no v2 port on one address match.
            return (this.UniqueId == other.UniqueId) || 
                ((this.TcpPortV2 == other.TcpPortV2) && (this.Address.Equals(other.Address)));
        }

        public bool IsFungible( BrokerDiscoveryData other )
        {
            // Ignores descriptive fields such as Name, versions and device info. Only the
            // identity, the address, all three ports and the internet-discovery flag must agree.
            if( this.UniqueId == other.UniqueId
             && this.Address.Equals(other.Address)
             && this.TcpPort == other.TcpPort
             && this.TcpPortV2 == other.TcpPortV2
             && this.HttpPort == other.HttpPort
             && this.IsInternetDiscovery == other.IsInternetDiscovery )
                return true;

            return false;
        }
    }
}
