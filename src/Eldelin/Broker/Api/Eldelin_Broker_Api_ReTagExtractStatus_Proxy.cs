/*
 * Mirrors a status object whose four values (total and completed item counts, plus initializing
 * and working flags) arrive as an encoded byte stream. Populate decodes (property id, value) pairs
 * into private fields. The explicit interface getters return those fields through Read. Changed is
 * raised after each non-initial update. The constructor only records a context and object id,
 * which the IReferenceTypeProxy members hand back. No wire events are handled: NotifyEvent rejects
 * every id.
 */
using Zalsabex.Broker;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using System;
using ReTagExtractStatus = Zalsabex.Broker.Api.ReTagExtractStatus;

namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_ReTagExtractStatus_Proxy :
        SharedObject<Eldelin_Broker_Api_ReTagExtractStatus_Proxy, RemotingThread>,
        IReferenceTypeProxy,
        ReTagExtractStatus
    {
        /// <summary>
        /// Set once in the constructor and readonly, so every copy made by Copy keeps the same
        /// context and object id.
        /// </summary>
        private readonly IRemotingContext _cx; 
        private readonly long _oid; 
        /// <summary>
        /// Written only by Populate and Reset and read by the getters; the four fields match
        /// LocalId cases 1 to 4 in Populate, in declaration order.
        /// </summary>
        private int _backing__Eldelin_Broker_Api_BackgroundStatusWithProgress_totalitems;
        private int _backing__Eldelin_Broker_Api_BackgroundStatusWithProgress_completeditems;
        private bool _backing__Eldelin_Broker_Api_BackgroundStatus_isinitializing;
        private bool _backing__Eldelin_Broker_Api_BackgroundStatus_isworking;

        internal Eldelin_Broker_Api_ReTagExtractStatus_Proxy (IRemotingContext cx, long oid)
        {
            _cx = cx;
            _oid = oid;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the context reference, the id and all four
        /// current values carry over unchanged.
        /// </summary>
        protected override Eldelin_Broker_Api_ReTagExtractStatus_Proxy Copy ()
        {
            var that = (Eldelin_Broker_Api_ReTagExtractStatus_Proxy) MemberwiseClone ();
            return that;
        }

        IRemotingContext IReferenceTypeProxy.Context
        {
            get { return _cx; }
        }

        long IReferenceTypeProxy.ObjectId
        {
            get { return _oid; }
        }

        /// <summary>
        /// Puts every value back to 0 or false; Populate calls this before decoding a non-initial
        /// update.
        /// </summary>
        internal void Reset ()
        {
            _backing__Eldelin_Broker_Api_BackgroundStatusWithProgress_totalitems = default(int); 
            _backing__Eldelin_Broker_Api_BackgroundStatusWithProgress_completeditems = default(int); 
            _backing__Eldelin_Broker_Api_BackgroundStatus_isinitializing = default(bool); 
            _backing__Eldelin_Broker_Api_BackgroundStatus_isworking = default(bool); 
        }

        /// <summary>
        /// Each read advances pos, so on return pos points just past the zero id that ends the
        /// property list.
        /// </summary>
        internal void Populate (PropertyMapping [] props, bool initial, byte [] r, ref int pos)
        {
            if (! initial)
            {
                // Since we aren't using locks, and our properties are value types, make sure we write our
                // values at the same time so we don't observe (say) totalitems from one update and
                // completeditems from a different update.  This is important on 32-bit.
                WriteBarrier (false);
                // Clearing first makes an update replace the whole state. If the stream carries
                // only completeditems = 5, totalitems reads 0 afterwards rather than keeping its
                // old value.
                Reset (); 
            }

            int pid;

            // Property ids are read until a zero id ends the list. The wire id indexes props, and
            // the mapping's LocalId, not the wire id, selects the field.
            while ((pid = RemotingUtils.ReadFlexInt (r, ref pos)) != 0)
            {
                var prop = props [pid];
                switch (prop.LocalId)
                {
                    case 1:         // totalitems
                        _backing__Eldelin_Broker_Api_BackgroundStatusWithProgress_totalitems = RemotingUtils.ReadInteger (r, ref pos);  
                        break;
                    case 2:         // completeditems
                        _backing__Eldelin_Broker_Api_BackgroundStatusWithProgress_completeditems = RemotingUtils.ReadInteger (r, ref pos);  
                        break;
                    case 3:         // isinitializing
                        _backing__Eldelin_Broker_Api_BackgroundStatus_isinitializing = RemotingUtils.ReadBoolean (r, ref pos);  
                        break;
                    case 4:         // isworking
                        _backing__Eldelin_Broker_Api_BackgroundStatus_isworking = RemotingUtils.ReadBoolean (r, ref pos);  
                        break;
                    default:
                        // Unknown properties are stepped over so pos stays aligned and later
                        // properties in the same stream still decode.
                        prop.Skip (r, ref pos);
                        break;
                }
            }

            // fire events for updated properties
            if (! initial)
            {
                // Raised once per non-initial update, whichever properties it held, and handlers
                // receive this proxy; the initial fill raises nothing.
                FireEvent (Eldelin_Broker_Api_BackgroundStatus_ChangedEvent, h => h (this)); 
            }
        }


        /// <summary>
        /// Static, so one Event object serves every instance of this class; AddHandler,
        /// RemoveHandler and FireEvent each receive it along with the call on a particular
        /// instance.
        /// </summary>
        private static Event<Action<BackgroundStatus>> Eldelin_Broker_Api_BackgroundStatus_ChangedEvent = new Event<Action<BackgroundStatus>>(); 

        void IReferenceTypeProxy.NotifyEvent (int eid, byte [] r, ref int pos)
        {
            switch (eid)
            {
                default:
                    // This type defines no wire events, so any id reaching here throws; Changed is
                    // raised from Populate instead.
                    throw new MissingEventException ("unknown event id: " + eid); 
            }
        }

        event Action<BackgroundStatus> BackgroundStatus.Changed
        {
            add
            {
                AddHandler (Eldelin_Broker_Api_BackgroundStatus_ChangedEvent, value);
            }
            remove
            {
                RemoveHandler (Eldelin_Broker_Api_BackgroundStatus_ChangedEvent, value);
            }
        }

        int BackgroundStatusWithProgress.TotalItems
        {
            get
            {
                // Each getter passes a selector to Read instead of returning the field directly;
                // before any property arrives the value is 0 or false.
                return Read(self => self._backing__Eldelin_Broker_Api_BackgroundStatusWithProgress_totalitems);
            }
        }

        int BackgroundStatusWithProgress.CompletedItems
        {
            get
            {
                return Read(self => self._backing__Eldelin_Broker_Api_BackgroundStatusWithProgress_completeditems);
            }
        }

        bool BackgroundStatus.IsInitializing
        {
            get
            {
                return Read(self => self._backing__Eldelin_Broker_Api_BackgroundStatus_isinitializing);
            }
        }

        bool BackgroundStatus.IsWorking
        {
            get
            {
                return Read(self => self._backing__Eldelin_Broker_Api_BackgroundStatus_isworking);
            }
        }

    }
}
