/*
 * Mirrors one remote object that holds a gain in decibels and three strings (subtype, value and
 * display mode). The remoting layer creates it with a context and object id, then feeds encoded
 * property records to Populate, which decodes each record into the matching local field. The four
 * interface getters each fetch one field through the base class's Read, passing a delegate that
 * reads from the instance it is given. NotifyEvent accepts no event ids. Populate's non-initial
 * calls clear every field first, so each refresh replaces the whole state rather than patching it.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker;
namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_DigitalVolumeSignalPathElement_Proxy :
        Eldelin.Concurrency.SharedObject< Eldelin_Broker_Api_DigitalVolumeSignalPathElement_Proxy, RemotingThread >,
        Zalsabex.Broker.Remoting.IReferenceTypeProxy,
        Zalsabex.Broker.Api.DigitalVolumeSignalPathElement
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        private readonly long _oid;
        /// <summary>
        /// The gain is 0 and the three strings are null until their records arrive, both after
        /// construction and after Reset.
        /// </summary>
        private double _backing__Eldelin_Broker_Api_DigitalVolumeSignalPathElement_gaindb;
        private string _backing__Eldelin_Broker_Api_DigitalVolumeSignalPathElement_subtype;
        private string _backing__Eldelin_Broker_Api_DigitalVolumeSignalPathElement_value;
        private string _backing__Eldelin_Broker_Api_DigitalVolumeSignalPathElement_displaymode;

        internal Eldelin_Broker_Api_DigitalVolumeSignalPathElement_Proxy( Zalsabex.Broker.Remoting.IRemotingContext cx, long oid )
        {
            _cx = cx;
            _oid = oid;
            return;
        }


        /// <summary>
        /// The copy is shallow, so string references are shared, which is harmless because strings
        /// are immutable. The context reference is shared as well.
        /// </summary>
        protected override Eldelin_Broker_Api_DigitalVolumeSignalPathElement_Proxy Copy()
        {
            Eldelin_Broker_Api_DigitalVolumeSignalPathElement_Proxy h =
                ( Eldelin_Broker_Api_DigitalVolumeSignalPathElement_Proxy ) MemberwiseClone();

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
        /// Restores the same values the fields hold right after construction: 0 for the gain and
        /// null for each string. This is why a refresh and a first fill start from the same state.
        /// </summary>
        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_DigitalVolumeSignalPathElement_gaindb = 0;
            _backing__Eldelin_Broker_Api_DigitalVolumeSignalPathElement_subtype = null;
            _backing__Eldelin_Broker_Api_DigitalVolumeSignalPathElement_value = null;
            _backing__Eldelin_Broker_Api_DigitalVolumeSignalPathElement_displaymode = null;
            return;
        }


        /// <summary>
        /// Loops over records until a flex int of 0 and leaves pos just after it. Each nonzero
        /// index h is looked up in props, and the mapping's LocalId, not h itself, picks the field.
        /// For example, the sequence 5, then a string, then 0 fills value when props[5].LocalId is
        /// 3, and the other three fields stay at their defaults. An index beyond props throws.
        /// </summary>
        internal void Populate
            (
            Zalsabex.Broker.Remoting.PropertyMapping[] props,
            bool initial,
            byte[] r,
            ref int pos
            )
        {
            // Only a refresh clears the fields. On the initial fill they still hold their
            // construction defaults, which equal what Reset sets.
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

                        _backing__Eldelin_Broker_Api_DigitalVolumeSignalPathElement_gaindb =
                            Zalsabex.Broker.Remoting.RemotingUtils.ReadDouble( r, ref pos );

                        break;

                    case 2: // subtype

                        _backing__Eldelin_Broker_Api_DigitalVolumeSignalPathElement_subtype =
                            Zalsabex.Broker.Remoting.RemotingUtils.ReadString( r, ref pos );

                        break;

                    case 3: // value

                        _backing__Eldelin_Broker_Api_DigitalVolumeSignalPathElement_value =
                            Zalsabex.Broker.Remoting.RemotingUtils.ReadString( r, ref pos );

                        break;

                    case 4: // displaymode

                        _backing__Eldelin_Broker_Api_DigitalVolumeSignalPathElement_displaymode =
                            Zalsabex.Broker.Remoting.RemotingUtils.ReadString( r, ref pos );

                        break;

                    default:

                        // Unknown properties are skipped by their mapping so that reading stays
                        // aligned with the next index.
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
            // With no cases besides default, any event id throws, and pos is not advanced.
            switch( eid )
            {
                default:
                    throw new Zalsabex.Broker.Remoting.MissingEventException
                        (
                        "unknown event id: " + eid
                        );
            }
        }


        double Zalsabex.Broker.Api.DigitalVolumeSignalPathElement.GainDb
        {
            get
            {
                return Read< double >
                    (
                    delegate( Eldelin_Broker_Api_DigitalVolumeSignalPathElement_Proxy self )
                        {
                            return self._backing__Eldelin_Broker_Api_DigitalVolumeSignalPathElement_gaindb;
                        }
                    );
            }
        }


        string Zalsabex.Broker.Api.DigitalVolumeSignalPathElement.SubType
        {
            get
            {
                return Read< string >
                    (
                    delegate( Eldelin_Broker_Api_DigitalVolumeSignalPathElement_Proxy self )
                        {
                            return self._backing__Eldelin_Broker_Api_DigitalVolumeSignalPathElement_subtype;
                        }
                    );
            }
        }


        /// <summary>
        /// Returns null if no value record has arrived since construction or the last refresh.
        /// </summary>
        string Zalsabex.Broker.Api.DigitalVolumeSignalPathElement.Value
        {
            get
            {
                return Read< string >
                    (
                    delegate( Eldelin_Broker_Api_DigitalVolumeSignalPathElement_Proxy self )
                        {
                            return self._backing__Eldelin_Broker_Api_DigitalVolumeSignalPathElement_value;
                        }
                    );
            }
        }


        string Zalsabex.Broker.Api.DigitalVolumeSignalPathElement.DisplayMode
        {
            get
            {
                return Read< string >
                    (
                    delegate( Eldelin_Broker_Api_DigitalVolumeSignalPathElement_Proxy self )
                        {
                            return self._backing__Eldelin_Broker_Api_DigitalVolumeSignalPathElement_displaymode;
                        }
                    );
            }
        }
    }
}
