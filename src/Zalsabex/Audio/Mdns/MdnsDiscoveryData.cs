/*
 * Holds what is known about one discovered mDNS service instance: port, the resolved address and
 * the responder that supplied it, TTL and expiry, flags for which record kinds arrived, and the
 * TXT key/value pairs. DeviceId is fixed at construction and drives hashing. Every other field is
 * overwritten as records arrive.
 */
using System;
using System.Net;
using System.Text;
using System.Collections.Concurrent;

namespace Zalsabex.Audio.Mdns
{
    /// <summary>
    /// Cross-thread reads:
    /// <list type="bullet">
    ///   <item>mDNS receive thread (<c>ev_mdns_process</c>) writes fields + populates <c>Properties</c>.</item>
    ///   <item>Consumers read <c>Properties.TryGetValue</c> and <c>Address</c>.</item>
    /// </list>
    /// <c>Properties</c> is a <see cref="ConcurrentDictionary{TKey,TValue}"/> so the map is
    /// memory-safe during concurrent write. Individual field reads (<c>Address</c>, <c>Port</c>,
    /// <c>LastSeen</c>) are not synchronized.
    /// </summary>
    public class MdnsDiscoveryData {
        public string Name { get; set; }
        public string DeviceId { get; }
        public IPAddress Address { get; set; }
        // The source address of the packet that reported the address.
        public IPAddress ResponderAddress { get; set; }
        public int Port { get; set; }
        public IPEndPoint EndPoint {
            get {
                // Null until an address is known, and Port may still be 0, so a non-null EndPoint
                // alone does not make the device dispatchable.
                return Address is null ? null : new IPEndPoint(Address, Port);
            }
        }
        public DateTime LastSeen { get; set; }
        public DateTime ExpirationUtc { get; set; }
        /// <summary>
        /// In seconds, as the record carried it; ExpirationUtc is derived from it, and 0 marks a
        /// goodbye.
        /// </summary>
        public int TTL { get; set; }
        public bool GotSRV { get; set; }
        public bool GotTXT { get; set; }

        /// <summary>
        /// A public field that the TXT handler replaces as a whole, so code holding an earlier
        /// reference keeps reading the earlier map.
        /// </summary>
        public ConcurrentDictionary<string, string> Properties = new ConcurrentDictionary<string, string>();

        public MdnsDiscoveryData(string deviceId)
        {
            DeviceId = deviceId;
        }

        // A TTL=0 goodbye is complete news: a device that is leaving needs nothing
        // discoverable.
        public bool IsDispatchable => TTL == 0 || (Address != null && ResponderAddress != null && Port > 0);

        public override string ToString() {
            var builder = new StringBuilder ();
            builder.Append ($"Name={Name}, DeviceId={DeviceId}, Address={Address}, ResponderAddress={ResponderAddress}, Port={Port}, EndPoint={EndPoint}");
            // Used in debug logs. The second line ends with a newline and is followed by one
            // indented line per property.
            builder.AppendLine($", LastSeen={LastSeen}, ExpirationUtc={ExpirationUtc}, TTL={TTL}, GotSRV={GotSRV}, GotTXT={GotTXT}");
            builder.AppendLine ("Properties:");
            try {
                foreach (var kvp in Properties) {
                    builder.AppendLine ($"    {kvp.Key}={kvp.Value}");
                }
            }
            catch {}
            return builder.ToString ();
        }

        public override int GetHashCode()
        {
            // The hash comes from the immutable DeviceId, so it stays stable while other fields
            // change inside a HashSet.
            return DeviceId.GetHashCode ();
        }

        /// <summary>
        /// Shallow copy with an independent <see cref="Properties"/> container, so mutating
        /// the copy's Properties cannot leak into the original. Properties entries are
        /// strings, so a shallow dictionary copy is sufficient.
        /// </summary>
        public MdnsDiscoveryData Clone() {
            var clone = (MdnsDiscoveryData) MemberwiseClone ();
            clone.Properties = new ConcurrentDictionary<string, string> (Properties);
            return clone;
        }
    }
}
