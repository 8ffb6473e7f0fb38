namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Proxy for an element type the client has no fields for. Every field is skipped, and only
    /// identity is kept.
    /// </summary>
    public class Eldelin_Broker_Api_UnknownSignalPathElement_Proxy :
        Eldelin.Concurrency.SharedObject< Eldelin_Broker_Api_UnknownSignalPathElement_Proxy, RemotingThread >,
        Eldelin.Broker.Remoting.IReferenceTypeProxy,
        Eldelin.Broker.Api.UnknownSignalPathElement
    {
        private readonly Eldelin.Broker.Remoting.IRemotingContext _cx;
        private readonly long _oid;

        internal Eldelin_Broker_Api_UnknownSignalPathElement_Proxy( Eldelin.Broker.Remoting.IRemotingContext cx, long oid )
        {
            _cx = cx;
            _oid = oid;
            return;
        }


        protected override Eldelin_Broker_Api_UnknownSignalPathElement_Proxy Copy()
        {
            Eldelin_Broker_Api_UnknownSignalPathElement_Proxy h =
                ( Eldelin_Broker_Api_UnknownSignalPathElement_Proxy ) MemberwiseClone();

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


        /// <summary>
        /// There are no fields to clear, but Reset keeps the same Populate shape as the other
        /// elements.
        /// </summary>
        internal void Reset()
        {
            return;
        }


        internal void Populate
            (
            Eldelin.Broker.Remoting.PropertyMapping[] props,
            bool initial,
            byte[] r,
            ref int pos
            )
        {
            // The barrier is still raised on non-initial updates even though no state changes.
            if( !initial )
            {
                WriteBarrier( false );
                Reset();
            }

            int h;

            // The stream must still be walked to its zero tag so that pos ends past this element's
            // data.
            while( ( h = Eldelin.Broker.Remoting.RemotingUtils.ReadFlexInt( r, ref pos ) ) != 0 )
            {
                Eldelin.Broker.Remoting.PropertyMapping p = props[ h ];

                switch( p.LocalId )
                {
                    default:

                        // Every field is skipped, because this element keeps no properties.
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
                    // No events are defined for this element, so any id throws.
                    throw new Eldelin.Broker.Remoting.MissingEventException
                        (
                        "unknown event id: " + eid
                        );
            }
        }
    }
}
