/*
 * Mirrors a remote radiance filter on the client side: six fields hold the property values last
 * decoded from the remoting byte stream, and the interface getters return them through Read.
 * Populate is the only method that fills the fields. On any call except the initial one it clears
 * them with Reset, decodes the properties the message carries and raises Changed. The context and
 * object id are fixed at construction and exposed only through IReferenceTypeProxy. No remote
 * events are defined, so NotifyEvent rejects every id.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using System;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using System.Linq;

namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_RadianceFilter_Proxy : SharedObject<Eldelin_Broker_Api_RadianceFilter_Proxy, RemotingThread>, IReferenceTypeProxy, RadianceFilter
    {
        private readonly IRemotingContext _cx;
        private readonly long _oid;

        /// <summary>
        /// Only Reset and Populate write these backing fields, so each holds either the value from
        /// the latest message or its type's default.
        /// </summary>
        private string _backing__Eldelin_Broker_Api_RadianceFilter_filterid;
        private DateTime _backing__Eldelin_Broker_Api_RadianceFilter_measuretimestamp;
        private string _backing__Eldelin_Broker_Api_RadianceFilter_endpointdisplayname;
        private string _backing__Eldelin_Broker_Api_RadianceFilter_brokerdisplayname;
        private Sooid _backing__Eldelin_Broker_Api_RadianceFilter_endpointid;
        private Guid _backing__Eldelin_Broker_Api_RadianceFilter_brokerid;

        internal Eldelin_Broker_Api_RadianceFilter_Proxy(IRemotingContext cx, long oid)
        {
            _cx = cx;
            _oid = oid;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares the same context, object id
        /// and string references as the original.
        /// </summary>
        protected override Eldelin_Broker_Api_RadianceFilter_Proxy Copy()
        {
            var proxy = (Eldelin_Broker_Api_RadianceFilter_Proxy) MemberwiseClone();
            return proxy;
        }

        IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
        long IReferenceTypeProxy.ObjectId { get { return _oid; } }

        /// <summary>
        /// Clears every field so that a property missing from the next update reads as null,
        /// DateTime.MinValue, default Sooid or Guid.Empty instead of its old value.
        /// </summary>
        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_RadianceFilter_filterid = null;
            _backing__Eldelin_Broker_Api_RadianceFilter_measuretimestamp = default(DateTime);
            _backing__Eldelin_Broker_Api_RadianceFilter_endpointdisplayname = null;
            _backing__Eldelin_Broker_Api_RadianceFilter_brokerdisplayname = null;
            _backing__Eldelin_Broker_Api_RadianceFilter_endpointid = default(Sooid);
            _backing__Eldelin_Broker_Api_RadianceFilter_brokerid = default(Guid);
        }

        /// <summary>
        /// Decodes one property block starting at pos and leaves pos just past it. An initial fill
        /// neither resets nor raises Changed; a later update does both.
        /// </summary>
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            // For updates, WriteBarrier(false) runs before Reset, and the fields are then cleared
            // and refilled. For example, a message carrying only FilterId leaves the other five
            // fields at their defaults.
            if (!initial)
            {
                WriteBarrier(false);
                Reset();
            }

            int pid;
            // Property ids are read as flex ints until a 0 terminator. Each id indexes props, so
            // an id at or past props.Length throws IndexOutOfRangeException.
            while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                var mp = props[pid];
                // The mapping's LocalId picks the field, not the wire id itself, so the sender's
                // numbering can differ from the 1 to 6 used here.
                switch (mp.LocalId)
                {
                    case 1: // FilterId
                    {
                        _backing__Eldelin_Broker_Api_RadianceFilter_filterid = RemotingUtils.ReadString(r, ref pos);
                        break;
                    }
                    case 2: // MeasureTimestamp
                    {
                        _backing__Eldelin_Broker_Api_RadianceFilter_measuretimestamp = RemotingUtils.ReadDateTime(r, ref pos);
                        break;
                    }
                    case 3: // EndpointDisplayName
                    {
                        _backing__Eldelin_Broker_Api_RadianceFilter_endpointdisplayname = RemotingUtils.ReadString(r, ref pos);
                        break;
                    }
                    case 4: // BrokerDisplayName
                    {
                        _backing__Eldelin_Broker_Api_RadianceFilter_brokerdisplayname = RemotingUtils.ReadString(r, ref pos);
                        break;
                    }
                    case 5: // EndpointId
                    {
                        _backing__Eldelin_Broker_Api_RadianceFilter_endpointid = RemotingUtils.ReadSooid(r, ref pos);
                        break;
                    }
                    case 6: // BrokerId
                    {
                        _backing__Eldelin_Broker_Api_RadianceFilter_brokerid = RemotingUtils.ReadGuid(r, ref pos);
                        break;
                    }
                    // Unmapped properties go to mp.Skip so that pos still moves past their encoded
                    // value and the next id is read from the right offset.
                    default:
                    {
                        mp.Skip(r, ref pos);
                        break;
                    }
                }
            }

            // Changed is raised once, after the whole block has been decoded.
            if (!initial)
            {
                FireEvent(Eldelin_Broker_Api_RadianceFilter_ChangedEvent, h => h(this));
            }
        }

        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            switch (eid)
            {
                default:
                {
                    throw new MissingEventException("unknown event id: " + eid);
                }
            }
        }

        /// <summary>
        /// Subscriptions go through the same static event object that Populate passes to FireEvent.
        /// </summary>
        event Action<RadianceFilter> RadianceFilter.Changed
        {
            add { AddHandler(Eldelin_Broker_Api_RadianceFilter_ChangedEvent, value); }
            remove { RemoveHandler(Eldelin_Broker_Api_RadianceFilter_ChangedEvent, value); }
        }

        /// <summary>
        /// Each getter reads its backing field through Read. None of them contacts the remote side.
        /// </summary>
        string RadianceFilter.FilterId { get { return Read(x => x._backing__Eldelin_Broker_Api_RadianceFilter_filterid); } }
        DateTime RadianceFilter.MeasureTimestamp { get { return Read(x => x._backing__Eldelin_Broker_Api_RadianceFilter_measuretimestamp); } }
        string RadianceFilter.EndpointDisplayName { get { return Read(x => x._backing__Eldelin_Broker_Api_RadianceFilter_endpointdisplayname); } }
        string RadianceFilter.BrokerDisplayName { get { return Read(x => x._backing__Eldelin_Broker_Api_RadianceFilter_brokerdisplayname); } }
        Sooid RadianceFilter.EndpointId { get { return Read(x => x._backing__Eldelin_Broker_Api_RadianceFilter_endpointid); } }
        Guid RadianceFilter.BrokerId { get { return Read(x => x._backing__Eldelin_Broker_Api_RadianceFilter_brokerid); } }

        /// <summary>
        /// Because this is static, one Event instance is shared by every proxy of this type and
        /// serves as the handle for AddHandler, RemoveHandler and FireEvent.
        /// </summary>
        private static Event<Action<RadianceFilter>> Eldelin_Broker_Api_RadianceFilter_ChangedEvent = new Event<Action<RadianceFilter>>();
    }
}
