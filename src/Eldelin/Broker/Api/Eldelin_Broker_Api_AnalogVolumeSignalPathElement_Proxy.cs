/*
 * Mirrors one remote object that holds a single gain value in decibels, kept in a local field and
 * returned by the interface getter. The remoting layer builds it with a context and object id and
 * then calls Populate with encoded property records to fill or refresh the field. GainDb reads
 * that field through the base class's Read. No event ids are handled: NotifyEvent throws for every
 * one.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_AnalogVolumeSignalPathElement_Proxy :
        Eldelin.Concurrency.SharedObject< Eldelin_Broker_Api_AnalogVolumeSignalPathElement_Proxy, RemotingThread >,
        Zalsabex.Broker.Remoting.IReferenceTypeProxy,
        Zalsabex.Broker.Api.AnalogVolumeSignalPathElement
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        private readonly long _oid;
        /// <summary>
        /// Holds 0 until a record with LocalId 1 is read, and goes back to 0 on every Reset.
        /// </summary>
        private double _backing__Eldelin_Broker_Api_AnalogVolumeSignalPathElement_gaindb;

        internal Eldelin_Broker_Api_AnalogVolumeSignalPathElement_Proxy( Zalsabex.Broker.Remoting.IRemotingContext cx, long oid )
        {
            _cx = cx;
            _oid = oid;
            return;
        }


        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone shares the same context reference and
        /// has the same object id and gain.
        /// </summary>
        protected override Eldelin_Broker_Api_AnalogVolumeSignalPathElement_Proxy Copy()
        {
            Eldelin_Broker_Api_AnalogVolumeSignalPathElement_Proxy h =
                ( Eldelin_Broker_Api_AnalogVolumeSignalPathElement_Proxy ) MemberwiseClone();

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
            _backing__Eldelin_Broker_Api_AnalogVolumeSignalPathElement_gaindb = 0;
            return;
        }


        /// <summary>
        /// Reads records from r starting at pos until ReadFlexInt returns 0, and leaves pos just
        /// past that 0 for the caller. Each nonzero h indexes props, and the mapping's LocalId
        /// picks the field. For example, if h is 3 and props[3].LocalId is 1, a double is read into
        /// the gain. An h outside props throws.
        /// </summary>
        internal void Populate
            (
            Zalsabex.Broker.Remoting.PropertyMapping[] props,
            bool initial,
            byte[] r,
            ref int pos
            )
        {
            // A refresh clears the field first, so a gain missing from the record reads 0
            // afterwards instead of keeping the old value.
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

                        _backing__Eldelin_Broker_Api_AnalogVolumeSignalPathElement_gaindb =
                            Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble( r, ref pos );

                        break;

                    default:

                        // Properties this proxy doesn't keep are stepped over, so pos lands on the
                        // next record's index.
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
            switch( eid )
            {
                default:
                    throw new Zalsabex.Broker.Remoting.MissingEventException
                        (
                        "unknown event id: " + eid
                        );
            }
        }


        double Zalsabex.Broker.Api.AnalogVolumeSignalPathElement.GainDb
        {
            get
            {
                return Read< double >
                    (
                    delegate( Eldelin_Broker_Api_AnalogVolumeSignalPathElement_Proxy self )
                        {
                            return self._backing__Eldelin_Broker_Api_AnalogVolumeSignalPathElement_gaindb;
                        }
                    );
            }
        }
    }
}
