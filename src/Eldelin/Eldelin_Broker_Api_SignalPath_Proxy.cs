/*
 * Keeps a local copy of one remote signal path's state, tied to a remoting context and an object
 * id, and refreshes it from a byte buffer. Populate decodes indexed property records into the
 * private backing fields. For an update, as opposed to the first fill, it first calls WriteBarrier
 * and Reset, and it fires Changed once every record has been read. Each interface property getter
 * returns its backing field through the inherited Read helper. Warnings 108 (member hides an
 * inherited member) and 162 (unreachable code) are turned off for the whole file and restored at
 * its end.
 */
#pragma warning disable 108
#pragma warning disable 162
namespace Eldelin
{
    using global::System;
    using global::System.Threading.Tasks;

    using global::System.Collections.Generic;
    using global::Eldelin.Concurrency;
    using global::Zalsabex.Broker.Remoting;
    using global::Messaging;

    public class Eldelin_Broker_Api_SignalPath_Proxy : SharedObject<Eldelin_Broker_Api_SignalPath_Proxy, Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.SignalPath
    {
        /// <summary>
        /// _cx and _oid come back unchanged through IReferenceTypeProxy.Context and ObjectId, and
        /// _cx also resolves the elements list object while Populate runs.
        /// </summary>
        private readonly IRemotingContext _cx;
        private readonly long _oid;

        internal
        Eldelin_Broker_Api_SignalPath_Proxy(IRemotingContext cx, long oid)
        {
            _cx = cx;
            _oid = oid;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone holds the same _cx, the same _oid and
        /// the same elements list reference as the source.
        /// </summary>
        protected override Eldelin_Broker_Api_SignalPath_Proxy Copy()
        {
            var rv = (Eldelin_Broker_Api_SignalPath_Proxy)MemberwiseClone();
            return rv;
        }

        IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }

        long IReferenceTypeProxy.ObjectId { get { return _oid; } }

        #region _backing

        private Zalsabex.Broker.Api.SignalPathQuality _backing__Eldelin_Broker_Api_SignalPath_quality;
        private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SignalPathElement> _backing__Eldelin_Broker_Api_SignalPath_elements;
        private double? _backing__Eldelin_Broker_Api_SignalPath_processingspeed;
        private bool _backing__Eldelin_Broker_Api_SignalPath_isclipping;
        private int _backing__Eldelin_Broker_Api_SignalPath_dropoutcount;
        private double _backing__Eldelin_Broker_Api_SignalPath_dropoutseconds;

        /// <summary>
        /// Sets every backing field back to its type default. Populate calls this before it applies
        /// an update, so a property the update leaves out reads as its default afterwards. For
        /// example, an update that carries only DropoutCount leaves ProcessingSpeed null and
        /// IsClipping false.
        /// </summary>
        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_SignalPath_quality = default(Zalsabex.Broker.Api.SignalPathQuality);
            _backing__Eldelin_Broker_Api_SignalPath_elements = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SignalPathElement>);
            _backing__Eldelin_Broker_Api_SignalPath_processingspeed = default(double?);
            _backing__Eldelin_Broker_Api_SignalPath_isclipping = default(bool);
            _backing__Eldelin_Broker_Api_SignalPath_dropoutcount = default;
            _backing__Eldelin_Broker_Api_SignalPath_dropoutseconds = default;
        }

        #endregion

        /// <summary>
        /// Reads property records starting at pos and moves pos past the terminating zero. When
        /// initial is true the fields are filled without a reset and no event is raised. When it is
        /// false the data replaces the whole current state.
        /// </summary>
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            if (initial == false)
            {
                // The barrier call comes before Reset, so the fields are cleared and refilled only
                // after it returns.
                WriteBarrier(false);
                Reset();
            }

            int loc;
            // Each record opens with a flex-encoded index into props, and an index of 0 ends the
            // stream. For example, if props[2].LocalId is 5, the sequence index 2, an integer,
            // then 0 sets DropoutCount and stops.
            while ((loc = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                // loc is used directly as an array index, so a value at or past props.Length
                // throws IndexOutOfRangeException.
                var pm = props[loc];
                switch (pm.LocalId)
                {
                    case 1:
                        _backing__Eldelin_Broker_Api_SignalPath_quality = (Zalsabex.Broker.Api.SignalPathQuality)RemotingUtils.ReadInteger(r, ref pos);
                        break;
                    case 2:
                        // The object fetched from the context is cast to
                        // DataList<SignalPathElement>, so any other non-null type throws
                        // InvalidCastException.
                        _backing__Eldelin_Broker_Api_SignalPath_elements = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SignalPathElement>)_cx.GetObject(r, ref pos);
                        break;
                    case 3:
                        _backing__Eldelin_Broker_Api_SignalPath_processingspeed = RemotingUtils.ReadOptionalDouble(r, ref pos);
                        break;
                    case 4:
                        _backing__Eldelin_Broker_Api_SignalPath_isclipping = RemotingUtils.ReadBoolean(r, ref pos);
                        break;
                    case 5:
                        _backing__Eldelin_Broker_Api_SignalPath_dropoutcount = RemotingUtils.ReadInteger(r, ref pos);
                        break;
                    case 6:
                        _backing__Eldelin_Broker_Api_SignalPath_dropoutseconds = RemotingUtils.ReadDouble(r, ref pos);
                        break;
                    default:
                        // A LocalId this class does not handle is passed over through its
                        // mapping's Skip, which keeps pos lined up with the next record's index.
                        pm.Skip(r, ref pos);
                        break;
                }
            }
            if (initial == false)
            {
                // This is raised only after the loop ends, so handlers see the complete new state,
                // and each handler receives this proxy.
                FireEvent<Action<Zalsabex.Broker.Api.SignalPath>>(_Eldelin_Broker_Api_SignalPath_Changed_Event_, h => h(this));
            }
        }

        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            switch (eid)
            {
                // No event ids are mapped for this type, so every notification throws
                // MissingEventException naming the id.
                default:
                    throw new MissingEventException("unknown event id: " + eid);
            }
        }

        #region events

        /// <summary>
        /// The field is static, so one Event object is shared by all proxies of this class and is
        /// passed to AddHandler and RemoveHandler together with each handler.
        /// </summary>
        private static Event<Action<Zalsabex.Broker.Api.SignalPath>> _Eldelin_Broker_Api_SignalPath_Changed_Event_ = new Event<Action<Zalsabex.Broker.Api.SignalPath>>();

        event Action<Zalsabex.Broker.Api.SignalPath> Zalsabex.Broker.Api.SignalPath.Changed
        {
            add { AddHandler(_Eldelin_Broker_Api_SignalPath_Changed_Event_, value); }
            remove { RemoveHandler(_Eldelin_Broker_Api_SignalPath_Changed_Event_, value); }
        }

        #endregion

        #region blocking properties

        Zalsabex.Broker.Api.SignalPathQuality Zalsabex.Broker.Api.SignalPath.Quality
        {
            // The lambda reads the field from the instance that Read hands it, not from this.
            get { return Read(self => self._backing__Eldelin_Broker_Api_SignalPath_quality); }
        }

        Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.SignalPathElement> Zalsabex.Broker.Api.SignalPath.Elements
        {
            get { return Read(self => self._backing__Eldelin_Broker_Api_SignalPath_elements); }
        }

        double? Zalsabex.Broker.Api.SignalPath.ProcessingSpeed
        {
            get { return Read(self => self._backing__Eldelin_Broker_Api_SignalPath_processingspeed); }
        }

        bool Zalsabex.Broker.Api.SignalPath.IsClipping
        {
            get { return Read(self => self._backing__Eldelin_Broker_Api_SignalPath_isclipping); }
        }

        int Zalsabex.Broker.Api.SignalPath.DropoutCount
        {
            get { return Read(self => self._backing__Eldelin_Broker_Api_SignalPath_dropoutcount); }
        }

        double Zalsabex.Broker.Api.SignalPath.DropoutSeconds
        {
            get { return Read(self => self._backing__Eldelin_Broker_Api_SignalPath_dropoutseconds); }
        }

        #endregion
    }
}
#pragma warning restore 162
#pragma warning restore 108
