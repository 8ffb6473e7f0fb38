/*
 * Mirrors a remote object with no properties of its own. Populate still walks each property record
 * and skips it, so the read position ends up past the terminator as the caller expects. The
 * context and object id set at construction are the only state.
 */
namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_UnknownSignalPathElement_Proxy :
        Eldelin.Concurrency.SharedObject< Eldelin_Broker_Api_UnknownSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread >,
        Zalsabex.Broker.Remoting.IReferenceTypeProxy,
        Zalsabex.Broker.Api.UnknownSignalPathElement
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        private readonly long _oid;

        internal Eldelin_Broker_Api_UnknownSignalPathElement_Proxy( Zalsabex.Broker.Remoting.IRemotingContext cx, long oid )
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


        Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
        {
            get { return _cx; }
        }


        long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
        {
            get { return _oid; }
        }


        /// <summary>
        /// There are no fields to clear, so a refresh has nothing to reset.
        /// </summary>
        internal void Reset()
        {
            return;
        }


        /// <summary>
        /// Every record falls to the default branch and is skipped, ending after the 0 index. If h
        /// is 7, props[7] skips its value and the loop reads the next index. An h outside props
        /// throws.
        /// </summary>
        internal void Populate
            (
            Zalsabex.Broker.Remoting.PropertyMapping[] props,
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

            while( ( h = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt( r, ref pos ) ) != 0 )
            {
                Zalsabex.Broker.Remoting.PropertyMapping p = props[ h ];

                switch( p.LocalId )
                {
                    default:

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
                    // Any event id throws, because this type handles none.
                    throw new Zalsabex.Broker.Remoting.MissingEventException
                        (
                        "unknown event id: " + eid
                        );
            }
        }
    }
}
