// Stand-in for the IPNP network layer that Valbedor devices announce themselves with: a device
// protocol this machine can't have. Init listens for nothing, so IncomingBroadcast never fires and
// no Valbedor device is discovered; the types carry what the discovery code reads.
using System;
using System.Collections.Generic;
using System.Net;

namespace Eldelin.IPNP
{
    /// <summary>
    /// Describes the types an IncomingBroadcast handler receives: the sender's address, a Serial
    /// compared by its string, a Device compared and ordered by its Guid, and Items, which pairs
    /// the announced device type with the device's answers looked up by name.
    /// </summary>
    public readonly struct Serial : IEquatable<Serial>
    {
        readonly string _value;

        public Serial(string value) { _value = value; }

        public bool Equals(Serial other) => _value == other._value;
        public override bool Equals(object obj) => obj is Serial s && Equals(s);
        public override int GetHashCode() => _value?.GetHashCode() ?? 0;
        public override string ToString() => _value ?? "";
    }

    public readonly struct Device : IEquatable<Device>, IComparable<Device>
    {
        readonly Guid _id;

        public Device(Guid id) { _id = id; }

        public Guid ToGuid() => _id;
        public int CompareTo(Device other) => _id.CompareTo(other._id);
        public bool Equals(Device other) => _id == other._id;
        public override bool Equals(object obj) => obj is Device d && Equals(d);
        public override int GetHashCode() => _id.GetHashCode();
        public override string ToString() => _id.ToString();
        public static bool operator ==(Device a, Device b) => a.Equals(b);
        public static bool operator !=(Device a, Device b) => !a.Equals(b);
    }

    public enum DeviceTypes
    {
        AudioEndpoint,
    }

    public sealed class DiscoveryItem
    {
        public DiscoveryItem(DeviceTypes type) { DeviceType = type; }

        public DeviceTypes DeviceType { get; }
    }

    public sealed class QueryResponseItem
    {
        readonly Dictionary<string, string> _responses;

        public QueryResponseItem(Dictionary<string, string> responses) { _responses = responses; }

        /// <summary>Null when the device gave no answer under that name.</summary>
        public string GetResponse(string name) => _responses.TryGetValue(name, out var v) ? v : null;
    }

    public sealed class Items
    {
        readonly DiscoveryItem _discovery;
        readonly QueryResponseItem _queryresponse;

        public Items(DiscoveryItem discovery, QueryResponseItem queryresponse)
        {
            _discovery = discovery;
            _queryresponse = queryresponse;
        }

        public DiscoveryItem GetDiscoveryItem() => _discovery;
        public QueryResponseItem GetQueryResponseItem() => _queryresponse;
    }

    public delegate void IncomingBroadcastHandler(IPAddress addr, Serial serial, Device device, Items items);

    public static class IO
    {
#pragma warning disable 0067 // nothing is received, so it is never raised
        public static event IncomingBroadcastHandler IncomingBroadcast;
#pragma warning restore 0067

        public static void Init()
        {
        }
    }
}
