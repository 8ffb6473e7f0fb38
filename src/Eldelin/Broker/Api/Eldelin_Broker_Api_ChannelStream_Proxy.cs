/*
 * Keeps a client-side copy of a remote stream object's five values and answers the ChannelStream
 * interface from that copy. Populate decodes index/value pairs from a byte buffer into the backing
 * fields. On an update it first calls the base WriteBarrier, clears every field with Reset,
 * refills from the buffer and then fires Changed to the handlers registered under the static event
 * key. The getters hand each field to the base Read helper. The context and object id given at
 * construction are exposed through IReferenceTypeProxy and never change.
 */
namespace Eldelin.Broker.Api
{
    using Eldelin.Broker;
    using Zalsabex.Broker;
    using Zalsabex.Broker;
    using Zalsabex.Broker;
    using Zalsabex.Broker.Api;
    using Zalsabex.Broker.Remoting;
    using Eldelin.Concurrency;
    using System;

    public class Eldelin_Broker_Api_ChannelStream_Proxy : 
        SharedObject<Eldelin_Broker_Api_ChannelStream_Proxy, RemotingThread>, 
        ChannelStream, IReferenceTypeProxy
    {
        /// <summary>
        /// Static, so one Event instance is the key for every proxy of this type; AddHandler,
        /// RemoveHandler and FireEvent all receive this same object.
        /// </summary>
        private static Event<Action<ChannelStream>> Eldelin_Broker_Api_ChannelStream_ChangedEvent = 
            new Event<Action<ChannelStream>>();

        private readonly IRemotingContext _cx;
        // 1
        private Sooid _backing__Eldelin_Broker_Api_ChannelStream_streamid;
        // 2
        private string _backing__Eldelin_Broker_Api_ChannelStream_format;
        // 3
        private string _backing__Eldelin_Broker_Api_ChannelStream_url;
        // 4
        private bool _backing__Eldelin_Broker_Api_ChannelStream_isavailable;
        // 5
        private bool _backing__Eldelin_Broker_Api_ChannelStream_isdefault;
        private readonly long _oid;

        internal Eldelin_Broker_Api_ChannelStream_Proxy(IRemotingContext cx, long oid)
        {
            this._cx = cx;
            this._oid = oid;
        }

        protected override Eldelin_Broker_Api_ChannelStream_Proxy Copy()
        {
            // MemberwiseClone is a shallow copy: the clone shares the context, the object id and
            // the same string references.
            Eldelin_Broker_Api_ChannelStream_Proxy proxy = (Eldelin_Broker_Api_ChannelStream_Proxy) base.MemberwiseClone();
            return proxy;
        }

        IRemotingContext IReferenceTypeProxy.Context
        {
            get
            {
                return this._cx;
            }
        }

        long IReferenceTypeProxy.ObjectId
        {
            get
            {
                return this._oid;
            }
        }

        /// <summary>
        /// Clears all five values, so an update that omits a value leaves it at its default instead
        /// of keeping the old one.
        /// </summary>
        internal void Reset()
        {
            this._backing__Eldelin_Broker_Api_ChannelStream_streamid = default(Sooid);
            this._backing__Eldelin_Broker_Api_ChannelStream_format = null;
            this._backing__Eldelin_Broker_Api_ChannelStream_url = null;
            this._backing__Eldelin_Broker_Api_ChannelStream_isavailable = false;
            this._backing__Eldelin_Broker_Api_ChannelStream_isdefault = false;
        }

        /// <summary>
        /// props maps wire indexes to local ids, and pos is advanced past everything read, ending
        /// just after the terminating zero.
        /// </summary>
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            // Only an update runs WriteBarrier and Reset before any field is touched; a first fill
            // skips both and raises no event.
            if (!initial)
            {
                base.WriteBarrier(false);
                this.Reset();
            }
            int idx;
            // Index 0 ends the list, so props[0] is never looked up. For example, a buffer holding
            // the index whose mapping has LocalId 2, then a string, then 0 sets only the format;
            // on an update the other four stay as Reset left them.
            while ((idx = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                PropertyMapping mapping = props[idx];
                switch (mapping.LocalId)
                {
                    case 1:
                        this._backing__Eldelin_Broker_Api_ChannelStream_streamid = RemotingUtils.ReadSooid(r, ref pos);
                        break;

                    case 2:
                        this._backing__Eldelin_Broker_Api_ChannelStream_format = RemotingUtils.ReadString(r, ref pos);
                        break;

                    case 3:
                        this._backing__Eldelin_Broker_Api_ChannelStream_url = RemotingUtils.ReadString(r, ref pos);
                        break;

                    case 4:
                        this._backing__Eldelin_Broker_Api_ChannelStream_isavailable = RemotingUtils.ReadBoolean(r, ref pos);
                        break;

                    case 5:
                        this._backing__Eldelin_Broker_Api_ChannelStream_isdefault = RemotingUtils.ReadBoolean(r, ref pos);
                        break;

                    // Unknown ids go to the mapping's Skip, which takes pos by ref so reading can
                    // go on with the next index.
                    default:
                        mapping.Skip(r, ref pos);
                        break;
                }
            }
            // Changed is raised only on updates, after every value from the buffer has been
            // stored.
            if (!initial)
            {
                base.FireEvent<Action<ChannelStream>>(Eldelin_Broker_Api_ChannelStream_ChangedEvent, delegate (Action<ChannelStream> h) {
                    h((ChannelStream) this);
                });
            }
        }

        /// <summary>
        /// No event id is handled: every call throws MissingEventException, and Changed is raised
        /// from Populate instead.
        /// </summary>
        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            int num;
            switch ((num = eid))
            {
                default:
                {
                    throw new MissingEventException("unknown event id: " + eid);
                }
            }
        }

        event Action<ChannelStream> ChannelStream.Changed
        {
            add
            {
                base.AddHandler<Action<ChannelStream>>(Eldelin_Broker_Api_ChannelStream_ChangedEvent, value);
            }
            remove
            {
                base.RemoveHandler<Action<ChannelStream>>(Eldelin_Broker_Api_ChannelStream_ChangedEvent, value);
            }
        }

        Sooid ChannelStream.StreamId
        {
            get
            {
                // Each of the five getters passes a selector to the base Read rather than
                // returning the field itself.
                return base.Read<Sooid>(self => self._backing__Eldelin_Broker_Api_ChannelStream_streamid);
            }
        }

        string ChannelStream.Format
        {
            get
            {
                return base.Read<string>(self => self._backing__Eldelin_Broker_Api_ChannelStream_format);
            }
        }

        string ChannelStream.Url
        {
            get
            {
                return base.Read<string>(self => self._backing__Eldelin_Broker_Api_ChannelStream_url);
            }
        }

        bool ChannelStream.IsAvailable
        {
            get
            {
                return base.Read<bool>(self => self._backing__Eldelin_Broker_Api_ChannelStream_isavailable);
            }
        }

        bool ChannelStream.IsDefault
        {
            get
            {
                return base.Read<bool>(self => self._backing__Eldelin_Broker_Api_ChannelStream_isdefault);
            }
        }
    }
}
