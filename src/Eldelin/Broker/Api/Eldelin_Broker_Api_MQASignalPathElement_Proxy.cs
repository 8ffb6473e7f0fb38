/*
 * Client-side proxy for a remote object, identified by a remoting context and a 64-bit object id,
 * that keeps a local copy of six signal-path properties. Populate decodes those properties from a
 * byte buffer into backing fields, and the interface getters return them through the base class's
 * Read helper. Copy returns a shallow memberwise clone when the base class asks for one. The type
 * declares no events, so every event notification is rejected.
 */
using Zalsabex.Broker.Api;
using Zalsabex.Broker;
using System;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_MQASignalPathElement_Proxy
        : SharedObject<Eldelin_Broker_Api_MQASignalPathElement_Proxy, RemotingThread>,
          IReferenceTypeProxy,
          MQASignalPathElement
    {
        /// <summary>
        /// The context and object id are fixed at construction and are exposed only through the
        /// explicit IReferenceTypeProxy members.
        /// </summary>
        private readonly IRemotingContext _cx;
        private readonly long             _oid;

        /// <summary>
        /// Each cached value starts as null and is null again after Reset, so a property that the
        /// latest update did not send reads as null.
        /// </summary>
        private String _backing__Eldelin_Broker_Api_MQASignalPathElement_subtype;
        private String _backing__Eldelin_Broker_Api_MQASignalPathElement_lightstate;
        private String _backing__Eldelin_Broker_Api_MQASignalPathElement_originalsamplerate;
        private Int32? _backing__Eldelin_Broker_Api_MQASignalPathElement_outputsamplerate;
        private Int32? _backing__Eldelin_Broker_Api_MQASignalPathElement_outputbitspersample;
        private Boolean? _backing__Eldelin_Broker_Api_MQASignalPathElement_outputhasmqasignalling;

        internal Eldelin_Broker_Api_MQASignalPathElement_Proxy
            (IRemotingContext cx, 
             Int64            oid)
        {
            _cx = cx;
            _oid = oid;
        }

        protected override Eldelin_Broker_Api_MQASignalPathElement_Proxy Copy()
        {
            // MemberwiseClone is shallow, so the clone shares _cx and the same string references
            // as the source.
            var h = (Eldelin_Broker_Api_MQASignalPathElement_Proxy) MemberwiseClone();
            return h;
        }

        IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
        Int64 IReferenceTypeProxy.ObjectId { get { return _oid; } }

        /// <summary>
        /// Clears all six cached values. Populate calls this only for non-initial updates.
        /// </summary>
        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_MQASignalPathElement_subtype = null;
            _backing__Eldelin_Broker_Api_MQASignalPathElement_lightstate = null;
            _backing__Eldelin_Broker_Api_MQASignalPathElement_originalsamplerate = null;
            _backing__Eldelin_Broker_Api_MQASignalPathElement_outputsamplerate = null;
            _backing__Eldelin_Broker_Api_MQASignalPathElement_outputbitspersample = null;
            _backing__Eldelin_Broker_Api_MQASignalPathElement_outputhasmqasignalling = null;
        }

        internal void Populate
            (PropertyMapping[] props, 
             Boolean           initial,
             Byte[]            r, 
             ref Int32         pos)
        {
            // On the initial fill the fields are still null from construction, so the barrier and
            // reset are skipped. Later updates replace the whole snapshot instead of merging into
            // it.
            if (!initial) {
                WriteBarrier(false);
                Reset();
            }

            Int32 pid;
            // The stream is a list of flex-int property ids ending with 0, and each id is an index
            // into props. For example, the sequence 4, value, 0 sets only the output sample rate
            // through ReadOptionalInteger, then stops. An id at or beyond props.Length throws when
            // props is indexed.
            while (0 != (pid = RemotingUtils.ReadFlexInt(r, ref pos))) {
                var p = props[pid];
                switch (p.LocalId) {
                    case 1:
                        _backing__Eldelin_Broker_Api_MQASignalPathElement_subtype = (String) RemotingUtils.ReadString
                            (r, ref pos);
                        break;
                    case 2:
                        _backing__Eldelin_Broker_Api_MQASignalPathElement_lightstate = (String) RemotingUtils.ReadString
                            (r, ref pos);
                        break;
                    case 3:
                        _backing__Eldelin_Broker_Api_MQASignalPathElement_originalsamplerate = (String) RemotingUtils.ReadString
                            (r, ref pos);
                        break;
                    case 4:
                        _backing__Eldelin_Broker_Api_MQASignalPathElement_outputsamplerate = (Int32?) RemotingUtils.ReadOptionalInteger
                            (r, ref pos);
                        break;
                    case 5:
                        _backing__Eldelin_Broker_Api_MQASignalPathElement_outputbitspersample = (Int32?) RemotingUtils.ReadOptionalInteger
                            (r, ref pos);
                        break;
                    case 6:
                        _backing__Eldelin_Broker_Api_MQASignalPathElement_outputhasmqasignalling = (Boolean?) RemotingUtils.ReadOptionalBoolean
                            (r, ref pos);
                        break;
                    // An unrecognised LocalId is still read past with Skip, so pos stays aligned
                    // for the properties that follow.
                    default:
                        p.Skip(r, ref pos);
                        break;
                }
            }
        }

        /// <summary>
        /// No event ids are declared, so any eid raises MissingEventException, and pos is left
        /// unread.
        /// </summary>
        void IReferenceTypeProxy.NotifyEvent(Int32 eid, Byte[] r, ref Int32 pos)
        {
            switch (eid)
            {
                default:
                    throw new MissingEventException("unknown event id: " + eid);
            }
        }

        /// <summary>
        /// Each getter reads its field through Read with a lambda over the instance rather than
        /// returning the field directly.
        /// </summary>
        String MQASignalPathElement.Subtype
        { 
            get { return Read(v => v._backing__Eldelin_Broker_Api_MQASignalPathElement_subtype); }
        }

        String MQASignalPathElement.LightState
        { 
            get { return Read(v => v._backing__Eldelin_Broker_Api_MQASignalPathElement_lightstate); }
        }

        String MQASignalPathElement.OriginalSampleRate
        { 
            get { return Read(v => v._backing__Eldelin_Broker_Api_MQASignalPathElement_originalsamplerate); }
        }

        Int32? MQASignalPathElement.OutputSampleRate
        { 
            get { return Read(v => v._backing__Eldelin_Broker_Api_MQASignalPathElement_outputsamplerate); }
        }

        Int32? MQASignalPathElement.OutputBitsPerSample
        { 
            get { return Read(v => v._backing__Eldelin_Broker_Api_MQASignalPathElement_outputbitspersample); }
        }

        Boolean? MQASignalPathElement.OutputHasMQASignalling
        { 
            get { return Read(v => v._backing__Eldelin_Broker_Api_MQASignalPathElement_outputhasmqasignalling); }
        }
    }
}
