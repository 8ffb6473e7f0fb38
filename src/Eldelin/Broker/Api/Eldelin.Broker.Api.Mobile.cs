/*
 * Mirrors one remote object on the client as a proxy, which the IRemotingContext and object id
 * given at construction identify. Populate decodes property updates from a byte buffer into cached
 * backing fields. The typed getters return those fields through the base class's Read.
 * SetCurrentPort and VerifyPortForward are sent as remote calls with fixed numeric method ids, and
 * their results are posted back to the caller's ClientContext. After every non-initial update,
 * Populate raises the Changed event from the static event key declared at the end of the class.
 */
#pragma warning disable 436,1684
namespace Eldelin.Broker.Api
{
    using System;
    using Base;
    using Eldelin.Concurrency;
    using Zalsabex.Broker.Remoting;
    using System.IO;
    public class Eldelin_Broker_Api_Mobile_Proxy : SharedObject<Eldelin_Broker_Api_Mobile_Proxy,Zalsabex.Broker.RemotingThread>, IReferenceTypeProxy, Zalsabex.Broker.Api.Mobile
    {
        /// <summary>
        /// The context and object id are set once. Copies made by Copy share them and so still
        /// address the same remote object. Both are passed to every CallMethod.
        /// </summary>
        readonly IRemotingContext _cx;
        readonly long _oid;
        /// <summary>
        /// Each backing field below is written only by Populate and Reset. Callers see them only
        /// through the Read-based getters.
        /// </summary>
        bool _backing__Eldelin_Broker_Api_Mobile_issupported;
        Zalsabex.Broker.Api.RemoteAccessStatus _backing__Eldelin_Broker_Api_Mobile_remoteaccessstatus;
        Zalsabex.Broker.Api.PortSelectMode _backing__Eldelin_Broker_Api_Mobile_portselectmode;
        string _backing__Eldelin_Broker_Api_Mobile_localipaddress;
        string _backing__Eldelin_Broker_Api_Mobile_physicaladdress;
        string _backing__Eldelin_Broker_Api_Mobile_externalipaddress;
        string _backing__Eldelin_Broker_Api_Mobile_externalipv6address;
        string _backing__Eldelin_Broker_Api_Mobile_routerexternalipaddress;
        string _backing__Eldelin_Broker_Api_Mobile_reasonfornotready;
        bool _backing__Eldelin_Broker_Api_Mobile_routersupportsupnp;
        bool _backing__Eldelin_Broker_Api_Mobile_routersupportsnatpmp;
        bool _backing__Eldelin_Broker_Api_Mobile_routersupportspcp;
        /// <summary>
        /// Null after Reset and until an update carries property 13. It is the only optional value
        /// in the cache.
        /// </summary>
        int? _backing__Eldelin_Broker_Api_Mobile_currentport;
        Zalsabex.Broker.Api.TailscaleStatus _backing__Eldelin_Broker_Api_Mobile_tailscalestatus;
        internal Eldelin_Broker_Api_Mobile_Proxy(IRemotingContext cx, long oid)
        {
            _cx = cx;
            _oid = oid;
        }
        /// <summary>
        /// MemberwiseClone makes a shallow copy. The clone holds the same _cx reference and _oid
        /// and the same string references, with no further adjustment.
        /// </summary>
        protected override Eldelin_Broker_Api_Mobile_Proxy Copy()
        {
            Eldelin_Broker_Api_Mobile_Proxy h = (Eldelin_Broker_Api_Mobile_Proxy)MemberwiseClone();
            
            return h;
        }
        IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
        {
            get
            {
                return _cx;
            }
        }
        long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
        {
            get
            {
                return _oid;
            }
        }
        /// <summary>
        /// Puts every cached field back to its type default: false, null, and the enum member whose
        /// value is 0. Any property an update leaves out then reads as default instead of keeping
        /// its earlier value.
        /// </summary>
        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_Mobile_issupported = false;
            _backing__Eldelin_Broker_Api_Mobile_remoteaccessstatus = 0;
            _backing__Eldelin_Broker_Api_Mobile_portselectmode = 0;
            _backing__Eldelin_Broker_Api_Mobile_localipaddress = null;
            _backing__Eldelin_Broker_Api_Mobile_physicaladdress = null;
            _backing__Eldelin_Broker_Api_Mobile_externalipaddress = null;
            _backing__Eldelin_Broker_Api_Mobile_externalipv6address = null;
            _backing__Eldelin_Broker_Api_Mobile_routerexternalipaddress = null;
            _backing__Eldelin_Broker_Api_Mobile_reasonfornotready = null;
            _backing__Eldelin_Broker_Api_Mobile_routersupportsupnp = false;
            _backing__Eldelin_Broker_Api_Mobile_routersupportsnatpmp = false;
            _backing__Eldelin_Broker_Api_Mobile_routersupportspcp = false;
            _backing__Eldelin_Broker_Api_Mobile_currentport = default(int?);
            _backing__Eldelin_Broker_Api_Mobile_tailscalestatus = default;
        }
        /// <summary>
        /// props maps wire indexes to PropertyMapping entries. r is the message buffer, and pos is
        /// advanced past everything consumed, so the caller can keep reading after the terminator.
        /// initial marks the first fill, which skips the reset and the event.
        /// </summary>
        internal void Populate(PropertyMapping[] props, Boolean initial, Byte[] r, ref int pos)
        {
            if (!initial)
            {
                // Called before any field is cleared or overwritten by this update, and only on
                // non-initial updates.
                WriteBarrier(false);
                Reset();
            }
            int i;
            // Each entry is a flex-int index followed by its value, and index 0 ends the list, so
            // props[0] is never looked up. Example: the entries 1, a boolean, 13, an optional
            // integer, then 0 set IsSupported and CurrentPort and stop the loop.
            while ((i = RemotingUtils.ReadFlexInt(r,ref pos)) != 0)
            {
                // The index is used directly. A value past the end of props throws
                // IndexOutOfRangeException and leaves the update half applied.
                PropertyMapping p = props[i];
                // The switch uses the mapping's LocalId, not the wire index. The sender's
                // numbering can differ from the ids 1 to 14 used here.
                switch (p.LocalId)
                {
                case 1:
                    _backing__Eldelin_Broker_Api_Mobile_issupported = RemotingUtils.ReadBoolean(r,ref pos);
                    break;
                case 2:
                    // Enums travel as plain integers and are cast without a range check.
                    _backing__Eldelin_Broker_Api_Mobile_remoteaccessstatus = (Zalsabex.Broker.Api.RemoteAccessStatus) RemotingUtils.ReadInteger(r,ref pos);
                    break;
                case 3:
                    _backing__Eldelin_Broker_Api_Mobile_portselectmode = (Zalsabex.Broker.Api.PortSelectMode) RemotingUtils.ReadInteger(r,ref pos);
                    break;
                case 4:
                    _backing__Eldelin_Broker_Api_Mobile_localipaddress = RemotingUtils.ReadString(r,ref pos);
                    break;
                case 5:
                    _backing__Eldelin_Broker_Api_Mobile_physicaladdress = RemotingUtils.ReadString(r,ref pos);
                    break;
                case 6:
                    _backing__Eldelin_Broker_Api_Mobile_externalipaddress = RemotingUtils.ReadString(r,ref pos);
                    break;
                case 7:
                    _backing__Eldelin_Broker_Api_Mobile_externalipv6address = RemotingUtils.ReadString(r,ref pos);
                    break;
                case 8:
                    _backing__Eldelin_Broker_Api_Mobile_routerexternalipaddress = RemotingUtils.ReadString(r,ref pos);
                    break;
                case 9:
                    _backing__Eldelin_Broker_Api_Mobile_reasonfornotready = RemotingUtils.ReadString(r,ref pos);
                    break;
                case 10:
                    _backing__Eldelin_Broker_Api_Mobile_routersupportsupnp = RemotingUtils.ReadBoolean(r,ref pos);
                    break;
                case 11:
                    _backing__Eldelin_Broker_Api_Mobile_routersupportsnatpmp = RemotingUtils.ReadBoolean(r,ref pos);
                    break;
                case 12:
                    _backing__Eldelin_Broker_Api_Mobile_routersupportspcp = RemotingUtils.ReadBoolean(r,ref pos);
                    break;
                case 13:
                    // ReadOptionalInteger is the one reader that can give null. It matches
                    // WriteOptionalInteger in SetCurrentPort.
                    _backing__Eldelin_Broker_Api_Mobile_currentport = RemotingUtils.ReadOptionalInteger(r,ref pos);
                    break;
                case 14:
                    _backing__Eldelin_Broker_Api_Mobile_tailscalestatus = (Zalsabex.Broker.Api.TailscaleStatus)RemotingUtils.ReadInteger(r, ref pos);
                    break;
                // An unrecognised LocalId still has its value consumed by Skip. This keeps pos on
                // the next index instead of misreading the value bytes as one.
                default:
                    p.Skip(r,ref pos);
                    break;
                }
            }
            // The event fires once, after the whole list is read, so handlers see the complete new
            // state. The initial fill raises nothing.
            if (!initial)
            {
                FireEvent(Eldelin_Broker_Api_Mobile_ChangedEvent, h => h(this));
            }
        }
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            switch (eid)
            {
            default:
                throw new MissingEventException("unknown event id: " + eid);
            }
        }
        /// <summary>
        /// Handlers are stored by the base class under the static
        /// Eldelin_Broker_Api_Mobile_ChangedEvent key, the same key FireEvent in Populate uses.
        /// </summary>
        event Action<Zalsabex.Broker.Api.Mobile> Zalsabex.Broker.Api.Mobile.Changed
        {
            add
            {
                 base.AddHandler(Eldelin_Broker_Api_Mobile_ChangedEvent,value);
            }
            remove
            {
                 base.RemoveHandler(Eldelin_Broker_Api_Mobile_ChangedEvent,value);
            }
        }
        /// <summary>
        /// Only the value is serialized, as an optional integer, and sent as method 768. The cached
        /// CurrentPort is not touched here; it changes only when a later Populate brings property
        /// 13.
        /// </summary>
        void Zalsabex.Broker.Api.Mobile.SetCurrentPort(int? value, ResultCallback cb_result)
        {
            Post((ClientContext clientcx) =>
            {
                using (MemoryStream os = new MemoryStream())
                {
                    RemotingUtils.WriteOptionalInteger(value,os);
                    // The completion wraps the Result<byte[]> into a plain Result and posts it to
                    // clientcx. If cb_result is null, the result is dropped.
                    _cx.CallMethod(_oid,768,os.ToArray(), (Base.Result<byte[]> result) =>
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                    });
                }
            });
        }
        /// <summary>
        /// Same pattern as SetCurrentPort, but with method id 769. The stream is never written, so
        /// ToArray sends a zero-length payload.
        /// </summary>
        void Zalsabex.Broker.Api.Mobile.VerifyPortForward(ResultCallback cb_result)
        {
            Post((ClientContext clientcx) =>
            {
                using (MemoryStream os = new MemoryStream())
                {
                    _cx.CallMethod(_oid,769,os.ToArray(), (Base.Result<byte[]> result) =>
                    {
                        if (cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
                    });
                }
            });
        }
        bool Zalsabex.Broker.Api.Mobile.IsSupported
        {
            get
            {
                // Each getter passes a selector over self to Read and does not touch the field
                // directly.
                return Read(self => self._backing__Eldelin_Broker_Api_Mobile_issupported);
            }
        }
        Zalsabex.Broker.Api.RemoteAccessStatus Zalsabex.Broker.Api.Mobile.RemoteAccessStatus
        {
            get
            {
                return Read(self => self._backing__Eldelin_Broker_Api_Mobile_remoteaccessstatus);
            }
        }
        Zalsabex.Broker.Api.PortSelectMode Zalsabex.Broker.Api.Mobile.PortSelectMode
        {
            get
            {
                return Read(self => self._backing__Eldelin_Broker_Api_Mobile_portselectmode);
            }
        }
        string Zalsabex.Broker.Api.Mobile.LocalIPAddress
        {
            get
            {
                return Read(self => self._backing__Eldelin_Broker_Api_Mobile_localipaddress);
            }
        }
        string Zalsabex.Broker.Api.Mobile.PhysicalAddress
        {
            get
            {
                return Read(self => self._backing__Eldelin_Broker_Api_Mobile_physicaladdress);
            }
        }
        string Zalsabex.Broker.Api.Mobile.ExternalIPAddress
        {
            get
            {
                return Read(self => self._backing__Eldelin_Broker_Api_Mobile_externalipaddress);
            }
        }
        string Zalsabex.Broker.Api.Mobile.ExternalIPv6Address
        {
            get
            {
                return Read(self => self._backing__Eldelin_Broker_Api_Mobile_externalipv6address);
            }
        }
        string Zalsabex.Broker.Api.Mobile.RouterExternalIPAddress
        {
            get
            {
                return Read(self => self._backing__Eldelin_Broker_Api_Mobile_routerexternalipaddress);
            }
        }
        string Zalsabex.Broker.Api.Mobile.ReasonForNotReady
        {
            get
            {
                return Read(self => self._backing__Eldelin_Broker_Api_Mobile_reasonfornotready);
            }
        }
        bool Zalsabex.Broker.Api.Mobile.RouterSupportsUPnP
        {
            get
            {
                return Read(self => self._backing__Eldelin_Broker_Api_Mobile_routersupportsupnp);
            }
        }
        bool Zalsabex.Broker.Api.Mobile.RouterSupportsNatPmp
        {
            get
            {
                return Read(self => self._backing__Eldelin_Broker_Api_Mobile_routersupportsnatpmp);
            }
        }
        bool Zalsabex.Broker.Api.Mobile.RouterSupportsPCP
        {
            get
            {
                return Read(self => self._backing__Eldelin_Broker_Api_Mobile_routersupportspcp);
            }
        }
        int? Zalsabex.Broker.Api.Mobile.CurrentPort
        {
            get
            {
                // Returns null whenever the last reset or update supplied no port.
                return Read(self => self._backing__Eldelin_Broker_Api_Mobile_currentport);
            }
        }

        Zalsabex.Broker.Api.TailscaleStatus Zalsabex.Broker.Api.Mobile.TailscaleStatus
        {
            // Same Read pattern as the other getters. It holds the Reset default until property 14
            // arrives.
            get { return Read(self => self._backing__Eldelin_Broker_Api_Mobile_tailscalestatus); }
        }
        /// <summary>
        /// One static key shared by all instances. AddHandler, RemoveHandler and FireEvent are each
        /// given it together with the instance they run on.
        /// </summary>
        static Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.Mobile>> Eldelin_Broker_Api_Mobile_ChangedEvent = new Eldelin.Concurrency.Event<Action<Zalsabex.Broker.Api.Mobile>>();
    }
}
#pragma warning restore 436,1684
