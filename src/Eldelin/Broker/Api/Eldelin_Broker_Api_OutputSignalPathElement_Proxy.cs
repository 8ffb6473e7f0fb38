/*
 * Mirrors one remote object that carries an output type enum and two strings (model and subtype).
 * The remoting layer builds it from a context and object id and fills it by passing encoded
 * property records to Populate, which decodes each value by its mapped LocalId. The three getters
 * return those fields through the base class's Read. A non-initial Populate first resets all
 * fields, so each update is a full replacement. Any event notification throws because no event ids
 * are handled.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_OutputSignalPathElement_Proxy :
        Eldelin.Concurrency.SharedObject< Eldelin_Broker_Api_OutputSignalPathElement_Proxy, RemotingThread >,
        Zalsabex.Broker.Remoting.IReferenceTypeProxy,
        Zalsabex.Broker.Api.OutputSignalPathElement
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        private readonly long _oid;
        /// <summary>
        /// Holds the enum value 0 after construction and after Reset, whether or not the enum names
        /// a member with that value.
        /// </summary>
        private Zalsabex.Broker.Api.OutputSignalPathElementType _backing__Eldelin_Broker_Api_OutputSignalPathElement_outputtype;
        private string _backing__Eldelin_Broker_Api_OutputSignalPathElement_model;
        private string _backing__Eldelin_Broker_Api_OutputSignalPathElement_subtype;

        internal Eldelin_Broker_Api_OutputSignalPathElement_Proxy( Zalsabex.Broker.Remoting.IRemotingContext cx, long oid )
        {
            _cx = cx;
            _oid = oid;
            return;
        }


        /// <summary>
        /// MemberwiseClone copies the enum by value and shares the string and context references.
        /// </summary>
        protected override Eldelin_Broker_Api_OutputSignalPathElement_Proxy Copy()
        {
            Eldelin_Broker_Api_OutputSignalPathElement_Proxy h =
                ( Eldelin_Broker_Api_OutputSignalPathElement_Proxy ) MemberwiseClone();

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
        /// Sets the enum to 0 and both strings to null, matching the fields' state right after
        /// construction.
        /// </summary>
        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_OutputSignalPathElement_outputtype = 0;
            _backing__Eldelin_Broker_Api_OutputSignalPathElement_model = null;
            _backing__Eldelin_Broker_Api_OutputSignalPathElement_subtype = null;
            return;
        }


        /// <summary>
        /// Reads records until ReadFlexInt returns 0, leaving pos just after that terminator. Each
        /// index h selects props[h], and its LocalId chooses the field. For example, index 4 with
        /// props[4].LocalId equal to 1 reads an integer, say 2, which is stored as output type 2.
        /// An index outside props throws.
        /// </summary>
        internal void Populate
            (
            Zalsabex.Broker.Remoting.PropertyMapping[] props,
            bool initial,
            byte[] r,
            ref int pos
            )
        {
            // A refresh clears the fields first, so properties missing from this record read as 0
            // or null afterwards.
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
                    case 1: // outputtype

                        // Casting an integer to an enum doesn't check it against the defined
                        // members, so an unnamed value from the wire is stored as is.
                        _backing__Eldelin_Broker_Api_OutputSignalPathElement_outputtype =
                            ( Zalsabex.Broker.Api.OutputSignalPathElementType )
                            Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger( r, ref pos );

                        break;

                    case 2: // model

                        _backing__Eldelin_Broker_Api_OutputSignalPathElement_model =
                            Zalsabex.Broker.Remoting.RemotingUtils.ReadString( r, ref pos );

                        break;

                    case 3: // subtype

                        _backing__Eldelin_Broker_Api_OutputSignalPathElement_subtype =
                            Zalsabex.Broker.Remoting.RemotingUtils.ReadString( r, ref pos );

                        break;

                    default:

                        // Values for properties with no local field are skipped so that the next
                        // read starts at an index.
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
            // Any event id, known or not, throws MissingEventException without reading from r.
            switch( eid )
            {
                default:
                    throw new Zalsabex.Broker.Remoting.MissingEventException
                        (
                        "unknown event id: " + eid
                        );
            }
        }


        Zalsabex.Broker.Api.OutputSignalPathElementType Zalsabex.Broker.Api.OutputSignalPathElement.OutputType
        {
            get
            {
                return Read< Zalsabex.Broker.Api.OutputSignalPathElementType >
                    (
                    delegate( Eldelin_Broker_Api_OutputSignalPathElement_Proxy self )
                        {
                            return self._backing__Eldelin_Broker_Api_OutputSignalPathElement_outputtype;
                        }
                    );
            }
        }


        string Zalsabex.Broker.Api.OutputSignalPathElement.Model
        {
            get
            {
                return Read< string >
                    (
                    delegate( Eldelin_Broker_Api_OutputSignalPathElement_Proxy self )
                        {
                            return self._backing__Eldelin_Broker_Api_OutputSignalPathElement_model;
                        }
                    );
            }
        }


        string Zalsabex.Broker.Api.OutputSignalPathElement.SubType
        {
            get
            {
                return Read< string >
                    (
                    delegate( Eldelin_Broker_Api_OutputSignalPathElement_Proxy self )
                        {
                            return self._backing__Eldelin_Broker_Api_OutputSignalPathElement_subtype;
                        }
                    );
            }
        }
    }
}
