/*
 * Mirrors the state of one remote object, identified by the context `_cx` and the id `_oid`.
 * `Populate` decodes a byte buffer of keyed property values into the backing fields, and the
 * interface getters return those fields through `Read`. The two interface methods post calls with
 * method ids 845 and 846 to the same object. On any non-initial `Populate`, all fields are first
 * reset, and `Changed` handlers run after decoding.
 */
#pragma warning disable 618,612,436,168,219,664
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
namespace Eldelin.Broker.Api {
    using System;
    using RBase = Zalsabex.Broker.RemotingThread;
    using RProxy = Zalsabex.Broker.Remoting.IReferenceTypeProxy;
    using FlexInt = Zalsabex.Broker.Remoting.RemotingUtils;
    public class Eldelin_Broker_Api_PlaylistImproverHelper_Proxy : Concurrency.SharedObject<Eldelin_Broker_Api_PlaylistImproverHelper_Proxy,RBase>, RProxy, Zalsabex.Broker.Api.PlaylistImproverHelper {
        readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        readonly long _oid;
        internal Eldelin_Broker_Api_PlaylistImproverHelper_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
            _cx= cx;
            _oid = oid;
        }
        /// <summary>
        /// `MemberwiseClone` makes a shallow copy, so the clone shares `_cx` and the same
        /// `PlaylistImprover` references, not copies of them.
        /// </summary>
        protected override Eldelin_Broker_Api_PlaylistImproverHelper_Proxy Copy() { var h = (Eldelin_Broker_Api_PlaylistImproverHelper_Proxy)MemberwiseClone(); return h; }
        Zalsabex.Broker.Remoting.IRemotingContext RProxy.Context { get { return _cx; } }
        long RProxy.ObjectId { get { return _oid; } }	
        int _backing__Eldelin_Broker_Api_PlaylistImproverHelper_notificationbadgecount;
        PlaylistImprover _backing__Eldelin_Broker_Api_PlaylistImproverHelper_matchunavailable;
        PlaylistImprover _backing__Eldelin_Broker_Api_PlaylistImproverHelper_upgradequality;
        PlaylistImprover _backing__Eldelin_Broker_Api_PlaylistImproverHelper_removeduplicates;
        PlaylistImprover _backing__Eldelin_Broker_Api_PlaylistImproverHelper_matchtolibrary;
        bool _backing__Eldelin_Broker_Api_PlaylistImproverHelper_isloading;
        int _backing__Eldelin_Broker_Api_PlaylistImproverHelper_sequencenumber;
        
        /// <summary>
        /// Restores every backing field to its default, so a property missing from an update buffer
        /// reads as 0, null or false rather than keeping its old value.
        /// </summary>
        internal void Reset() {
            _backing__Eldelin_Broker_Api_PlaylistImproverHelper_notificationbadgecount = 0;
            _backing__Eldelin_Broker_Api_PlaylistImproverHelper_matchunavailable = default(PlaylistImprover);
            _backing__Eldelin_Broker_Api_PlaylistImproverHelper_upgradequality = default(PlaylistImprover);
            _backing__Eldelin_Broker_Api_PlaylistImproverHelper_removeduplicates = default(PlaylistImprover);
            _backing__Eldelin_Broker_Api_PlaylistImproverHelper_matchtolibrary = default(PlaylistImprover);
            _backing__Eldelin_Broker_Api_PlaylistImproverHelper_isloading = false;
            _backing__Eldelin_Broker_Api_PlaylistImproverHelper_sequencenumber = 0;
        }
        /// <summary>
        /// `pos` is advanced past everything consumed, so the caller can keep reading the same
        /// buffer. `props` maps each wire key to a mapping whose `LocalId` picks the field.
        /// </summary>
        internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
            // The initial fill skips the reset and the change event. Later fills call
            // `WriteBarrier(false)` before `Reset`, so fields are cleared before new values are
            // written.
            if ( ! initial ) { WriteBarrier( false ); Reset(); }
            // A key of 0 ends the list. For keys 3, 7 and then 0, the loop reads `props[3]` and
            // its value, then `props[7]` and its value, and stops.
            int k; while( (k = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0 ) {
                var p = props[k];
                switch( p.LocalId ) {
                    case  1: _backing__Eldelin_Broker_Api_PlaylistImproverHelper_notificationbadgecount = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
                    // The next object is read from the buffer by the context and cast to
                    // `PlaylistImprover`.
                    case  2: _backing__Eldelin_Broker_Api_PlaylistImproverHelper_matchunavailable = (PlaylistImprover) _cx.GetObject(r, ref pos); break;
                    case  3: _backing__Eldelin_Broker_Api_PlaylistImproverHelper_upgradequality = (PlaylistImprover) _cx.GetObject(r, ref pos); break;
                    case  4: _backing__Eldelin_Broker_Api_PlaylistImproverHelper_removeduplicates = (PlaylistImprover) _cx.GetObject(r, ref pos); break;
                    case  5: _backing__Eldelin_Broker_Api_PlaylistImproverHelper_matchtolibrary = (PlaylistImprover) _cx.GetObject(r, ref pos); break;
                    case  6: _backing__Eldelin_Broker_Api_PlaylistImproverHelper_isloading = (bool)Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break; 
                    case  7: _backing__Eldelin_Broker_Api_PlaylistImproverHelper_sequencenumber = Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos); break;
                    // Unrecognised local ids are skipped by their mapping, which keeps `pos`
                    // aligned for the next key.
                    default: p.Skip(r, ref pos); break;
                }
            }
            // The handlers run only after the whole buffer has been decoded, so they see every
            // updated field at once.
            if ( ! initial ) FireEvent<Action<PlaylistImproverHelper>>( Eldelin_Broker_Api_PlaylistImproverHelper_ChangedEvent, h => h(this) );
        }
        void RProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
            switch( eid ) {
                // Every event id throws, because the only event, `Changed`, is raised locally from
                // `Populate`.
                default: throw new Zalsabex.Broker.Remoting.MissingEventException( "unknown event id: " + eid );
            }
        }
        
        
        /// <summary>
        /// This field is static, so a single `Event` instance serves every proxy of this type.
        /// `AddHandler`, `RemoveHandler` and `FireEvent` all receive it.
        /// </summary>
        static Concurrency.Event<Action<PlaylistImproverHelper>> Eldelin_Broker_Api_PlaylistImproverHelper_ChangedEvent = new Concurrency.Event<Action<PlaylistImproverHelper>>();
        event Action<PlaylistImproverHelper> PlaylistImproverHelper.Changed {
            add { AddHandler<Action<Zalsabex.Broker.Api.PlaylistImproverHelper>>(Eldelin_Broker_Api_PlaylistImproverHelper_ChangedEvent, value); }
            remove { RemoveHandler<Action<Zalsabex.Broker.Api.PlaylistImproverHelper>>(Eldelin_Broker_Api_PlaylistImproverHelper_ChangedEvent, value); }
        }
        void PlaylistImproverHelper.MarkAllImprovementsSeen() {
            // The call is handed to `Post` instead of being sent inline on the calling thread.
            Post( clientcx => {
                using( System.IO.MemoryStream h = new System.IO.MemoryStream() ) {
                    // Nothing is written to the stream, so method 845 is called with an empty byte
                    // array.
                    _cx.CallMethod( _oid, 845, h.ToArray());
                }
            } );
        }
        void PlaylistImproverHelper.Refresh(string reason) {
            Post( clientcx => {
                using( System.IO.MemoryStream h = new System.IO.MemoryStream() ) {
                    // `reason` is the only argument, encoded into the payload with
                    // `FlexInt.WriteString` before method 846 is called.
                    FlexInt.WriteString(reason, h);
                    _cx.CallMethod( _oid, 846, h.ToArray());
                }
            } );
        }
        
        /// <summary>
        /// Each getter passes a selector to `Read` instead of returning the field directly, so
        /// every value is fetched through the base class.
        /// </summary>
        int PlaylistImproverHelper.NotificationBadgeCount { get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistImproverHelper_notificationbadgecount); } }
        PlaylistImprover PlaylistImproverHelper.MatchUnavailable { get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistImproverHelper_matchunavailable); } }
        PlaylistImprover PlaylistImproverHelper.UpgradeQuality { get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistImproverHelper_upgradequality); } }
        PlaylistImprover PlaylistImproverHelper.RemoveDuplicates { get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistImproverHelper_removeduplicates); } }
        PlaylistImprover PlaylistImproverHelper.MatchToLibrary { get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistImproverHelper_matchtolibrary); } }
        bool PlaylistImproverHelper.IsLoading { get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistImproverHelper_isloading); } }
        int PlaylistImproverHelper.SequenceNumber { get { return Read(self => self._backing__Eldelin_Broker_Api_PlaylistImproverHelper_sequencenumber); } }
    }
}
#pragma warning restore 618,612,436,168,219,664
