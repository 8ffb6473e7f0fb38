/*
 * Mirrors a remote radiance item on the client: eight backing fields, filled from the remoting
 * byte stream by Populate, back read-only getters, and three setters forward changes to the remote
 * object as method calls. Scalar properties are decoded in place. The two lists and the current
 * filter are read as object references through the context's GetObject and cast to their declared
 * types. Setters never write the backing fields, so a new Mix, TargetCurve or Filter appears
 * locally only after a later Populate stores it. Each setter can report completion through an
 * optional callback that is posted back through the caller's context.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using System;
using System.IO;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Base;
using System.Linq;

namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_RadianceItem_Proxy : SharedObject<Eldelin_Broker_Api_RadianceItem_Proxy, RemotingThread>, IReferenceTypeProxy, RadianceItem
    {
        private readonly IRemotingContext _cx;
        private readonly long _oid;

        /// <summary>
        /// Only Reset and Populate assign these backing fields.
        /// </summary>
        private DataList<RadianceFilter> _backing__Eldelin_Broker_Api_RadianceItem_availablefilters;
        private bool _backing__Eldelin_Broker_Api_RadianceItem_islicensed;
        private bool _backing__Eldelin_Broker_Api_RadianceItem_supportsmix;
        private double _backing__Eldelin_Broker_Api_RadianceItem_mix;
        private bool _backing__Eldelin_Broker_Api_RadianceItem_supportstargetcurve;
        private DataList<string> _backing__Eldelin_Broker_Api_RadianceItem_supportedtargetcurves;
        private string _backing__Eldelin_Broker_Api_RadianceItem_targetcurve;
        private RadianceFilter _backing__Eldelin_Broker_Api_RadianceItem_filter;

        internal Eldelin_Broker_Api_RadianceItem_Proxy(IRemotingContext cx, long oid)
        {
            _cx = cx;
            _oid = oid;
        }

        /// <summary>
        /// This is a shallow copy: the clone shares the context, the object id and the same list
        /// and filter references.
        /// </summary>
        protected override Eldelin_Broker_Api_RadianceItem_Proxy Copy()
        {
            var proxy = (Eldelin_Broker_Api_RadianceItem_Proxy) MemberwiseClone();
            return proxy;
        }

        IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
        long IReferenceTypeProxy.ObjectId { get { return _oid; } }

        /// <summary>
        /// Clears all fields before an update so that properties missing from the message don't
        /// keep stale values. For example, Mix drops to 0.0 and the three flags to false.
        /// </summary>
        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_RadianceItem_availablefilters = default(DataList<RadianceFilter>);
            _backing__Eldelin_Broker_Api_RadianceItem_islicensed = default(bool);
            _backing__Eldelin_Broker_Api_RadianceItem_supportsmix = default(bool);
            _backing__Eldelin_Broker_Api_RadianceItem_mix = default(double);
            _backing__Eldelin_Broker_Api_RadianceItem_supportstargetcurve = default(bool);
            _backing__Eldelin_Broker_Api_RadianceItem_supportedtargetcurves = default(DataList<string>);
            _backing__Eldelin_Broker_Api_RadianceItem_targetcurve = default(string);
            _backing__Eldelin_Broker_Api_RadianceItem_filter = default(RadianceFilter);
        }

        /// <summary>
        /// Decodes a property block at pos. An initial fill skips the WriteBarrier/Reset step and
        /// the Changed event; later updates run both.
        /// </summary>
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            if (!initial)
            {
                WriteBarrier(false);
                Reset();
            }

            int pid;
            // Ids are read until a 0 terminator. Each id indexes props, and the mapping's LocalId
            // selects one of the eight fields.
            while ((pid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                var mp = props[pid];
                switch (mp.LocalId)
                {
                    case 1: // AvailableFilters
                    {
                        // GetObject reads an object reference from the stream. The cast throws
                        // InvalidCastException if the resolved object is of another type.
                        _backing__Eldelin_Broker_Api_RadianceItem_availablefilters = (DataList<RadianceFilter>) _cx.GetObject(r, ref pos);
                        break;
                    }
                    case 2: // IsLicensed
                    {
                        _backing__Eldelin_Broker_Api_RadianceItem_islicensed = RemotingUtils.ReadBoolean(r, ref pos);
                        break;
                    }
                    case 3: // SupportsMix
                    {
                        _backing__Eldelin_Broker_Api_RadianceItem_supportsmix = RemotingUtils.ReadBoolean(r, ref pos);
                        break;
                    }
                    case 4: // Mix
                    {
                        _backing__Eldelin_Broker_Api_RadianceItem_mix = RemotingUtils.ReadDouble(r, ref pos);
                        break;
                    }
                    case 5: // SupportsTargetCurve
                    {
                        _backing__Eldelin_Broker_Api_RadianceItem_supportstargetcurve = RemotingUtils.ReadBoolean(r, ref pos);
                        break;
                    }
                    case 6: // SupportedTargetCurves
                    {
                        _backing__Eldelin_Broker_Api_RadianceItem_supportedtargetcurves = (DataList<string>) _cx.GetObject(r, ref pos);
                        break;
                    }
                    case 7: // TargetCurve
                    {
                        _backing__Eldelin_Broker_Api_RadianceItem_targetcurve = RemotingUtils.ReadString(r, ref pos);
                        break;
                    }
                    case 8: // Filter
                    {
                        _backing__Eldelin_Broker_Api_RadianceItem_filter = (RadianceFilter) _cx.GetObject(r, ref pos);
                        break;
                    }
                    // Unmapped properties are skipped through their mapping so that pos lands on
                    // the next id.
                    default:
                    {
                        mp.Skip(r, ref pos);
                        break;
                    }
                }
            }

            // Raised once per update, after every field in the block has been written.
            if (!initial)
            {
                FireEvent(Eldelin_Broker_Api_RadianceItem_ChangedEvent, h => h(this));
            }
        }

        /// <summary>
        /// The switch has only a default branch, so any event id throws MissingEventException.
        /// </summary>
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

        event Action<RadianceItem> RadianceItem.Changed
        {
            add { AddHandler(Eldelin_Broker_Api_RadianceItem_ChangedEvent, value); }
            remove { RemoveHandler(Eldelin_Broker_Api_RadianceItem_ChangedEvent, value); }
        }

        /// <summary>
        /// The call is built inside Post, whose callback receives clientcx. The double is written
        /// to a memory stream, and its bytes become the argument for method number 358 on this
        /// object's id.
        /// </summary>
        void RadianceItem.SetMix(double value, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                using (var mem_ = new MemoryStream())
                {
                    RemotingUtils.WriteDouble(value, mem_);
                    // If cb_result is null, the result handler does nothing. Otherwise it uses
                    // clientcx.Post to wrap the raw result in a Result and pass it to cb_result.
                    _cx.CallMethod(
                        _oid, 358, // SetMix
                        mem_.ToArray(),
                        result => { if (cb_result != null) clientcx.Post(() => cb_result(new Result(result))); }
                    );
                }
            });
        }

        /// <summary>
        /// Follows the same pattern as SetMix, with the string written by WriteString and sent as
        /// method 359. The value is sent as given; it isn't compared with SupportsTargetCurve or
        /// SupportedTargetCurves.
        /// </summary>
        void RadianceItem.SetTargetCurve(string value, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                using (var mem_ = new MemoryStream())
                {
                    RemotingUtils.WriteString(value, mem_);
                    _cx.CallMethod(
                        _oid, 359, // SetTargetCurve
                        mem_.ToArray(),
                        result => { if (cb_result != null) clientcx.Post(() => cb_result(new Result(result))); }
                    );
                }
            });
        }

        /// <summary>
        /// The filter argument is serialized through the context's PutObject instead of a
        /// RemotingUtils writer. The bytes are then sent as method 360 with the same result
        /// handling.
        /// </summary>
        void RadianceItem.SetFilter(RadianceFilter filter, ResultCallback cb_result)
        {
            Post(clientcx =>
            {
                using (var mem_ = new MemoryStream())
                {
                    _cx.PutObject(filter, mem_, false);
                    _cx.CallMethod(
                        _oid, 360, // SetFilter
                        mem_.ToArray(),
                        result => { if (cb_result != null) clientcx.Post(() => cb_result(new Result(result))); }
                    );
                }
            });
        }

        /// <summary>
        /// Getters return the latest decoded values via Read. After a SetMix call, Mix keeps its
        /// old value until a Populate update stores the new one.
        /// </summary>
        DataList<RadianceFilter> RadianceItem.AvailableFilters { get { return Read(x => x._backing__Eldelin_Broker_Api_RadianceItem_availablefilters); } }
        bool RadianceItem.IsLicensed { get { return Read(x => x._backing__Eldelin_Broker_Api_RadianceItem_islicensed); } }
        bool RadianceItem.SupportsMix { get { return Read(x => x._backing__Eldelin_Broker_Api_RadianceItem_supportsmix); } }
        double RadianceItem.Mix { get { return Read(x => x._backing__Eldelin_Broker_Api_RadianceItem_mix); } }
        bool RadianceItem.SupportsTargetCurve { get { return Read(x => x._backing__Eldelin_Broker_Api_RadianceItem_supportstargetcurve); } }
        DataList<string> RadianceItem.SupportedTargetCurves { get { return Read(x => x._backing__Eldelin_Broker_Api_RadianceItem_supportedtargetcurves); } }
        string RadianceItem.TargetCurve { get { return Read(x => x._backing__Eldelin_Broker_Api_RadianceItem_targetcurve); } }
        RadianceFilter RadianceItem.Filter { get { return Read(x => x._backing__Eldelin_Broker_Api_RadianceItem_filter); } }

        /// <summary>
        /// A static handle shared by all item proxies, used to subscribe, unsubscribe and raise
        /// Changed.
        /// </summary>
        private static Event<Action<RadianceItem>> Eldelin_Broker_Api_RadianceItem_ChangedEvent = new Event<Action<RadianceItem>>();
    }
}
