/*
 * Mirrors one remote object that has a single decibel gain, which Populate decodes from property
 * records and GainDb serves through the base class's Read. The constructor stores the context and
 * object id, which the remoting layer reads back through Context and ObjectId. The proxy defines
 * no events.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_HeadroomGainSignalPathElement_Proxy :
        Eldelin.Concurrency.SharedObject< Eldelin_Broker_Api_HeadroomGainSignalPathElement_Proxy, RemotingThread >,
        Zalsabex.Broker.Remoting.IReferenceTypeProxy,
        Zalsabex.Broker.Api.HeadroomGainSignalPathElement
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        private readonly long _oid;
        /// <summary>
        /// Stays at 0 until a record with LocalId 1 sets it, and Reset returns it to 0.
        /// </summary>
        private double _backing__Eldelin_Broker_Api_HeadroomGainSignalPathElement_gaindb;

        internal Eldelin_Broker_Api_HeadroomGainSignalPathElement_Proxy( Zalsabex.Broker.Remoting.IRemotingContext cx, long oid )
        {
            _cx = cx;
            _oid = oid;
            return;
        }


        /// <summary>
        /// The shallow copy shares the context reference and keeps the object id and gain
        /// unchanged.
        /// </summary>
        protected override Eldelin_Broker_Api_HeadroomGainSignalPathElement_Proxy Copy()
        {
            Eldelin_Broker_Api_HeadroomGainSignalPathElement_Proxy h =
                ( Eldelin_Broker_Api_HeadroomGainSignalPathElement_Proxy ) MemberwiseClone();

            return h;
        }


        Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
        {
            get { return _cx; }
        }


        long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
        {
            get { return _oid; }
        }


        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_HeadroomGainSignalPathElement_gaindb = 0;
            return;
        }


        /// <summary>
        /// Reads index-then-value records until an index of 0 and leaves pos after it.
        /// props[h].LocalId maps the wire index to the local field. If h is 2 and props[2].LocalId
        /// is 1, the next bytes are read as a double gain. An out-of-range h throws.
        /// </summary>
        internal void Populate
            (
            Zalsabex.Broker.Remoting.PropertyMapping[] props,
            bool initial,
            byte[] r,
            ref int pos
            )
        {
            // The field is reset before a refresh, so a record that lacks the gain leaves it at 0
            // rather than at its previous value.
            if( !initial )
            {
                WriteBarrier( false );
                Reset();
            }

            int h;

            while( ( h = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt( r, ref pos ) ) != 0 )
            {
                Zalsabex.Broker.Remoting.PropertyMapping p = props[ h ];

                switch( p.LocalId )
                {
                    case 1: // gaindb

                        _backing__Eldelin_Broker_Api_HeadroomGainSignalPathElement_gaindb =
                            Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble( r, ref pos );

                        break;

                    default:

                        // Skip consumes a value this proxy has no field for, so the next loop pass
                        // starts at an index.
                        p.Skip( r, ref pos );
                        break;
                }
            }

            return;
        }


        void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent
            (
            int eid,
            byte[] r,
            ref int pos
            )
        {
            // No event ids are defined, so every notification throws MissingEventException naming
            // the id.
            switch( eid )
            {
                default:
                    throw new Zalsabex.Broker.Remoting.MissingEventException
                        (
                        "unknown event id: " + eid
                        );
            }
        }


        double Zalsabex.Broker.Api.HeadroomGainSignalPathElement.GainDb
        {
            get
            {
                return Read< double >
                    (
                    delegate( Eldelin_Broker_Api_HeadroomGainSignalPathElement_Proxy self )
                        {
                            return self._backing__Eldelin_Broker_Api_HeadroomGainSignalPathElement_gaindb;
                        }
                    );
            }
        }
    }
}
