/*
 * Mirrors one remote object that refers to two other remote objects, an audio device and a server
 * audio device. Populate resolves each reference through the remoting context's GetObject and
 * stores the resulting interface locally, and the two getters return the stored references through
 * the base class's Read. The context and object id are fixed at construction and returned to the
 * remoting layer through the explicit interface members. No events are handled.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_RaatSignalPathElement_Proxy :
        Eldelin.Concurrency.SharedObject< Eldelin_Broker_Api_RaatSignalPathElement_Proxy, RemotingThread >,
        Zalsabex.Broker.Remoting.IReferenceTypeProxy,
        Zalsabex.Broker.Api.RaatSignalPathElement
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        private readonly long _oid;
        /// <summary>
        /// Both references are null until their records arrive, and they return to null on Reset.
        /// </summary>
        private Zalsabex.Broker.Api.RaatAudioDevice _backing__Eldelin_Broker_Api_RaatSignalPathElement_device;
        private Zalsabex.Broker.Api.RaatServerAudioDevice _backing__Eldelin_Broker_Api_RaatSignalPathElement_raatserverdevice;

        internal Eldelin_Broker_Api_RaatSignalPathElement_Proxy( Zalsabex.Broker.Remoting.IRemotingContext cx, long oid )
        {
            _cx = cx;
            _oid = oid;
            return;
        }


        /// <summary>
        /// The shallow copy shares the two device references and the context with the original,
        /// rather than cloning the referenced objects.
        /// </summary>
        protected override Eldelin_Broker_Api_RaatSignalPathElement_Proxy Copy()
        {
            Eldelin_Broker_Api_RaatSignalPathElement_Proxy h =
                ( Eldelin_Broker_Api_RaatSignalPathElement_Proxy ) MemberwiseClone();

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
        /// Clears both references so a refresh that omits one leaves it null.
        /// </summary>
        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_RaatSignalPathElement_device = null;
            _backing__Eldelin_Broker_Api_RaatSignalPathElement_raatserverdevice = null;
            return;
        }


        /// <summary>
        /// Walks index-then-value records until an index of 0 and leaves pos after it.
        /// props[h].LocalId picks the field for index h. For example, an index whose mapping has
        /// LocalId 2 makes the context decode an object reference from r, which is stored as the
        /// server device. An index outside props throws.
        /// </summary>
        internal void Populate
            (
            Zalsabex.Broker.Remoting.PropertyMapping[] props,
            bool initial,
            byte[] r,
            ref int pos
            )
        {
            // The initial fill skips the reset because both fields are still null from
            // construction.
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
                    case 1: // device

                        // GetObject reads the reference from r and advances pos. The cast throws
                        // InvalidCastException if the object doesn't implement RaatAudioDevice,
                        // and a null result stays null.
                        _backing__Eldelin_Broker_Api_RaatSignalPathElement_device =
                            ( Zalsabex.Broker.Api.RaatAudioDevice )
                            _cx.GetObject( r, ref pos );

                        break;

                    case 2: // raatserverdevice

                        _backing__Eldelin_Broker_Api_RaatSignalPathElement_raatserverdevice =
                            ( Zalsabex.Broker.Api.RaatServerAudioDevice )
                            _cx.GetObject( r, ref pos );

                        break;

                    default:

                        // Skipping unmapped properties keeps pos on the boundary of the next
                        // record.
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
            // No event ids are handled, so MissingEventException is thrown for every id.
            switch( eid )
            {
                default:
                    throw new Zalsabex.Broker.Remoting.MissingEventException
                        (
                        "unknown event id: " + eid
                        );
            }
        }


        Zalsabex.Broker.Api.RaatAudioDevice Zalsabex.Broker.Api.RaatSignalPathElement.Device
        {
            get
            {
                return Read< Zalsabex.Broker.Api.RaatAudioDevice >
                    (
                    delegate( Eldelin_Broker_Api_RaatSignalPathElement_Proxy self )
                        {
                            return self._backing__Eldelin_Broker_Api_RaatSignalPathElement_device;
                        }
                    );
            }
        }


        Zalsabex.Broker.Api.RaatServerAudioDevice Zalsabex.Broker.Api.RaatSignalPathElement.RaatServerDevice
        {
            get
            {
                return Read< Zalsabex.Broker.Api.RaatServerAudioDevice >
                    (
                    delegate( Eldelin_Broker_Api_RaatSignalPathElement_Proxy self )
                        {
                            return self._backing__Eldelin_Broker_Api_RaatSignalPathElement_raatserverdevice;
                        }
                    );
            }
        }
    }
}
