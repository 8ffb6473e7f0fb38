/*
 * Client-side proxies for two remote objects. Each proxy keeps an IRemotingContext and an object
 * id, caches property values in private fields, fills those fields by decoding a byte buffer in
 * Populate, and returns them through interface getters wrapped in Read. Populate reads flex-int
 * property indices until it reaches a zero. It maps each index through the PropertyMapping table
 * to a local id, then decodes the matching value or skips it. On a non-initial Populate, both
 * proxies call WriteBarrier(false) and Reset first, and the import-location proxy then raises its
 * Changed event. Neither proxy accepts remote events: NotifyEvent throws for every id.
 */
namespace Eldelin.Broker.Api
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Eldelin.Broker;
    using Zalsabex.Broker;
    using Zalsabex.Broker;
    using Zalsabex.Broker;
    using Zalsabex.Broker.Api;
    using Zalsabex.Broker.Remoting;
    using Eldelin;
    using Eldelin.Concurrency;

    /// <summary>
    /// Read-only proxy for the remote storage configuration, addressed by the context and object id
    /// passed at construction.
    /// </summary>
    public class Eldelin_Broker_Api_StorageConfig_Proxy : SharedObject<Eldelin_Broker_Api_StorageConfig_Proxy, RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.StorageConfig {
        private readonly IRemotingContext _cx;
        private readonly long _oid;
        /// <summary>
        /// Cached property values: null, false or 0 until Populate sets them, and again after
        /// Reset.
        /// </summary>
        private Zalsabex.Broker.Api.FileSystemEntry _backing__Eldelin_Broker_Api_StorageConfig_location;
        private IList<string> _backing__Eldelin_Broker_Api_StorageConfig_ignorepatterns;
        private bool _backing__Eldelin_Broker_Api_StorageConfig_ignoreitunes;
        private bool _backing__Eldelin_Broker_Api_StorageConfig_ignoreplaylists;
        private int _backing__Eldelin_Broker_Api_StorageConfig_rescandelay;
        private bool _backing__Eldelin_Broker_Api_StorageConfig_respectbgworkschedule;
        internal Eldelin_Broker_Api_StorageConfig_Proxy(IRemotingContext cx, long oid)
        {
            _cx = cx;
            _oid = oid;
        }
        /// <summary>
        /// MemberwiseClone is shallow, so a copy shares the same FileSystemEntry and ignore-pattern
        /// list references as the original.
        /// </summary>
        protected override Eldelin_Broker_Api_StorageConfig_Proxy Copy()
        {
            Eldelin_Broker_Api_StorageConfig_Proxy r = (Eldelin_Broker_Api_StorageConfig_Proxy)MemberwiseClone();
            return r;
        }
        IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
        long IReferenceTypeProxy.ObjectId { get { return _oid; } }
        /// <summary>
        /// Restores every cached field to its default so that an update that omits a property
        /// leaves it empty rather than stale.
        /// </summary>
        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_StorageConfig_location = null;
            _backing__Eldelin_Broker_Api_StorageConfig_ignorepatterns = null;
            _backing__Eldelin_Broker_Api_StorageConfig_ignoreitunes = false;
            _backing__Eldelin_Broker_Api_StorageConfig_ignoreplaylists = false;
            _backing__Eldelin_Broker_Api_StorageConfig_rescandelay = 0;
            _backing__Eldelin_Broker_Api_StorageConfig_respectbgworkschedule = false;
        }
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            // An initial load fills a fresh proxy. A later update first calls WriteBarrier(false)
            // and then clears all fields, so only properties present in this buffer end up set.
            if (!initial)
            {
                WriteBarrier(false);
                Reset();
            }
            int v;
            // Index 0 ends the property list. Nonzero indices select entries in props, so the
            // remote numbering may differ from the local case numbers.
            while ((v = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                // For example, if the buffer holds index v whose mapping has LocalId 5, followed
                // by an integer and then 0, only the rescan delay is set and the loop stops.
                PropertyMapping p = props[v];
                switch(p.LocalId)
                {
                    case 1:
                        // The location is decoded by the context, which advances pos past the
                        // object reference.
                        _backing__Eldelin_Broker_Api_StorageConfig_location = (Zalsabex.Broker.Api.FileSystemEntry)_cx.GetObject(r, ref pos);
                        break;
                    case 2:
                        // The first integer is read and discarded. The second is the element count
                        // n, followed by n strings. For example, a count of 2 followed by "a" and
                        // "b" yields a two-item list; a count of 0 yields an empty list rather
                        // than null.
                        RemotingUtils.ReadInteger(r, ref pos);
                        {
                            int n = RemotingUtils.ReadInteger(r, ref pos);
                            _backing__Eldelin_Broker_Api_StorageConfig_ignorepatterns = new List<string>(n);
                            for (int i = 0; i < n; ++i)
                            {
                                string e = RemotingUtils.ReadString(r, ref pos);
                                _backing__Eldelin_Broker_Api_StorageConfig_ignorepatterns.Add(e);
                            }
                            break;
                        }
                    case 3:
                        _backing__Eldelin_Broker_Api_StorageConfig_ignoreitunes = RemotingUtils.ReadBoolean(r, ref pos);
                        break;
                    case 4:
                        _backing__Eldelin_Broker_Api_StorageConfig_ignoreplaylists = RemotingUtils.ReadBoolean(r, ref pos);
                        break;
                    case 5:
                        _backing__Eldelin_Broker_Api_StorageConfig_rescandelay = RemotingUtils.ReadInteger(r, ref pos);
                        break;
                    case 6:
                        _backing__Eldelin_Broker_Api_StorageConfig_respectbgworkschedule = RemotingUtils.ReadBoolean(r, ref pos);
                        break;
                    default:
                        // Unrecognised local ids are skipped by their mapping so that pos stays
                        // aligned for the next index.
                        p.Skip(r, ref pos);
                        break;
                }
            }
            if (!initial)
            {
            }
        }
        /// <summary>
        /// This type defines no events, so every event id ends in MissingEventException naming that
        /// id.
        /// </summary>
        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            switch(eid)
            {
                default:
                    throw new MissingEventException("unknown event id: " + eid);
            }
        }

        /// <summary>
        /// Each getter reads its cached field through Read, returning whatever the last Populate or
        /// Reset left there.
        /// </summary>
        Zalsabex.Broker.Api.FileSystemEntry StorageConfig.Location { get { return Read(me => me._backing__Eldelin_Broker_Api_StorageConfig_location); } }
        IList<string> StorageConfig.IgnorePatterns { get { return Read(me => me._backing__Eldelin_Broker_Api_StorageConfig_ignorepatterns); } }
        bool StorageConfig.IgnoreItunes { get { return Read(me => me._backing__Eldelin_Broker_Api_StorageConfig_ignoreitunes); } }
        bool StorageConfig.IgnorePlaylists { get { return Read(me => me._backing__Eldelin_Broker_Api_StorageConfig_ignoreplaylists); } }
        int StorageConfig.RescanDelay { get { return Read(me => me._backing__Eldelin_Broker_Api_StorageConfig_rescandelay); } }
        bool StorageConfig.RespectBgWorkSchedule { get { return Read(me => me._backing__Eldelin_Broker_Api_StorageConfig_respectbgworkschedule); } }
    }

    /// <summary>
    /// Read-only proxy for a remote import location's two space figures, which also raises Changed
    /// after each non-initial update.
    /// </summary>
    public class Eldelin_Broker_Api_ImportLocationInfo_Proxy : SharedObject<Eldelin_Broker_Api_ImportLocationInfo_Proxy, RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.ImportLocationInfo {
        private readonly IRemotingContext _cx;
        private readonly long _oid;
        /// <summary>
        /// Both values are 0 until populated and after Reset.
        /// </summary>
        private int _backing__Eldelin_Broker_Api_ImportLocationInfo_totalspacemb;
        private int _backing__Eldelin_Broker_Api_ImportLocationInfo_freespacemb;
        internal Eldelin_Broker_Api_ImportLocationInfo_Proxy(IRemotingContext cx, long oid)
        {
            _cx = cx;
            _oid = oid;
        }
        protected override Eldelin_Broker_Api_ImportLocationInfo_Proxy Copy()
        {
            Eldelin_Broker_Api_ImportLocationInfo_Proxy r = (Eldelin_Broker_Api_ImportLocationInfo_Proxy)MemberwiseClone();
            return r;
        }
        IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
        long IReferenceTypeProxy.ObjectId { get { return _oid; } }
        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_ImportLocationInfo_totalspacemb = 0;
            _backing__Eldelin_Broker_Api_ImportLocationInfo_freespacemb = 0;
        }
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            // Same update protocol as the storage-config proxy: a non-initial call clears both
            // values before decoding, so a value missing from the buffer reads as 0.
            if (!initial)
            {
                WriteBarrier(false);
                Reset();
            }
            int v;
            while ((v = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                PropertyMapping p = props[v];
                switch(p.LocalId)
                {
                    case 1:
                        // For example, an update carrying only the index mapped to LocalId 2 sets
                        // the second value and leaves the first at 0 after the reset.
                        _backing__Eldelin_Broker_Api_ImportLocationInfo_totalspacemb = RemotingUtils.ReadInteger(r, ref pos);
                        break;
                    case 2:
                        _backing__Eldelin_Broker_Api_ImportLocationInfo_freespacemb = RemotingUtils.ReadInteger(r, ref pos);
                        break;
                    default:
                        p.Skip(r, ref pos);
                        break;
                }
            }
            // Changed fires only for later updates, after all fields are decoded, so handlers see
            // the new values; the initial load raises nothing.
            if (!initial)
            {
                FireEvent(Eldelin_Broker_Api_ImportLocationInfo_ChangedEvent, h => h((Zalsabex.Broker.Api.ImportLocationInfo)this));
            }
        }
        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            switch(eid)
            {
                default:
                    throw new MissingEventException("unknown event id: " + eid);
            }
        }
        /// <summary>
        /// Subscriptions are registered under the static Event object, which serves as the key for
        /// this event.
        /// </summary>
        event Action<Zalsabex.Broker.Api.ImportLocationInfo> Zalsabex.Broker.Api.ImportLocationInfo.Changed { add { AddHandler(Eldelin_Broker_Api_ImportLocationInfo_ChangedEvent, value); } remove { RemoveHandler(Eldelin_Broker_Api_ImportLocationInfo_ChangedEvent, value); } }
        private void Eldelin_Broker_Api_ImportLocationInfo_OnChanged(Action<Zalsabex.Broker.Api.ImportLocationInfo> h) { h((Zalsabex.Broker.Api.ImportLocationInfo)this); }

        /// <summary>
        /// A single static instance shared by all proxies of this type; AddHandler, RemoveHandler
        /// and FireEvent all use it to identify Changed.
        /// </summary>
        private static Event<Action<Zalsabex.Broker.Api.ImportLocationInfo>> Eldelin_Broker_Api_ImportLocationInfo_ChangedEvent = new Event<Action<Zalsabex.Broker.Api.ImportLocationInfo>>();
        /// <summary>
        /// Getters return the cached integers through Read, as the storage-config getters do.
        /// </summary>
        int Zalsabex.Broker.Api.ImportLocationInfo.TotalSpaceMb { get { return Read(me => me._backing__Eldelin_Broker_Api_ImportLocationInfo_totalspacemb); } }
        int Zalsabex.Broker.Api.ImportLocationInfo.FreeSpaceMb { get { return Read(me => me._backing__Eldelin_Broker_Api_ImportLocationInfo_freespacemb); } }
    }

}
