namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Proxy for an analog volume stage with a single gain in decibels.
    /// </summary>
    public class Eldelin_Broker_Api_AnalogVolumeSignalPathElement_Proxy :
        Eldelin.Concurrency.SharedObject< Eldelin_Broker_Api_AnalogVolumeSignalPathElement_Proxy, RemotingThread >,
        Eldelin.Broker.Remoting.IReferenceTypeProxy,
        Eldelin.Broker.Api.AnalogVolumeSignalPathElement
    {
        private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
        private readonly long _oid;
        private double _backing__Eldelin_Broker_Api_AnalogVolumeSignalPathElement_gaindb;

        internal Eldelin_Broker_Api_AnalogVolumeSignalPathElement_Proxy( Eldelin.Broker.Remoting.IRemotingContext cx, long oid )
        {
            _cx = cx;
            _oid = oid;
            return;
        }


        protected override Eldelin_Broker_Api_AnalogVolumeSignalPathElement_Proxy Copy()
        {
            Eldelin_Broker_Api_AnalogVolumeSignalPathElement_Proxy h =
                ( Eldelin_Broker_Api_AnalogVolumeSignalPathElement_Proxy ) MemberwiseClone();

            return h;
        }


        Eldelin.Broker.Remoting.IRemotingContext Eldelin.Broker.Remoting.IReferenceTypeProxy.Context
        {
            get { return _cx; }
        }


        long Eldelin.Broker.Remoting.IReferenceTypeProxy.ObjectId
        {
            get { return _oid; }
        }


        internal void Reset()
        {
            // A missing gain reads as 0 after a non-initial update, which cannot be told apart
            // from an actual 0 dB value.
            _backing__Eldelin_Broker_Api_AnalogVolumeSignalPathElement_gaindb = 0;
            return;
        }


        /// <summary>
        /// Clears and rereads the gain on non-initial updates, and only after the write barrier is
        /// raised.
        /// </summary>
        internal void Populate
            (
            Eldelin.Broker.Remoting.PropertyMapping[] props,
            bool initial,
            byte[] r,
            ref int pos
            )
        {
            if( !initial )
            {
                WriteBarrier( false );
                Reset();
            }

            int h;

            // The loop ends at tag zero. Other tags index props, and an out-of-range tag throws.
            while( ( h = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt( r, ref pos ) ) != 0 )
            {
                Eldelin.Broker.Remoting.PropertyMapping p = props[ h ];

                switch( p.LocalId )
                {
                    case 1: // gaindb

                        _backing__Eldelin_Broker_Api_AnalogVolumeSignalPathElement_gaindb =
                            Eldelin.Broker.Remoting.RemotingUtils.ReadDouble( r, ref pos );

                        break;

                    default:

                        // Unknown fields are skipped so that the next tag is read from the right
                        // offset.
                        p.Skip( r, ref pos );
                        break;
                }
            }

            return;
        }


        void Eldelin.Broker.Remoting.IReferenceTypeProxy.NotifyEvent
            (
            int eid,
            byte[] r,
            ref int pos
            )
        {
            switch( eid )
            {
                default:
                    // This type defines no events, so any id is rejected.
                    throw new Eldelin.Broker.Remoting.MissingEventException
                        (
                        "unknown event id: " + eid
                        );
            }
        }


        double Eldelin.Broker.Api.AnalogVolumeSignalPathElement.GainDb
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
