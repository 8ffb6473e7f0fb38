/*
 * Client-side proxies mirror remote signal-path element objects, one class per element kind. Each
 * exposes its element interface through read-only properties backed by private fields, and keeps
 * the remoting context and object id it was built with. Field values arrive only through Populate,
 * which walks a zero-terminated list of wire ids in a byte buffer, resolves each through a
 * PropertyMapping array, and either decodes the value into a field or skips it. On an update
 * (initial false) Reset first clears every field, so a property missing from the update reads back
 * as its default. None of these proxies accepts events, and property getters go through the
 * SharedObject base's Read.
 */
using System;
using System.Linq;
using System.Collections.Concurrent;

using Zalsabex.Broker.Api;

using Eldelin.Concurrency;

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Proxy for an element carrying a single DsdEncapsulateMethod value. The context and object id
    /// are fixed at construction, while the method field is rewritten by each Populate call.
    /// </summary>
    public class Eldelin_Broker_Api_DsdEncapsulateSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_DsdEncapsulateSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DsdEncapsulateSignalPathElement
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        private readonly Int64 _oid;
        /// <summary>
        /// Holds the last decoded method value. It is the enum's zero value until a Populate pass
        /// supplies local id 0x01, and it returns to that value on every later update.
        /// </summary>
        private Zalsabex.Broker.Api.DsdEncapsulateMethod _backing__Eldelin_Broker_Api_DsdEncapsulateSignalPathElement_method;

        /// <summary>
        /// Internal, so proxies are created only from within this assembly. No property values are
        /// set here, so every backing field keeps its default until Populate runs with initial set
        /// to true.
        /// </summary>
        internal Eldelin_Broker_Api_DsdEncapsulateSignalPathElement_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, Int64 oid)
        {
            _cx = cx;
            _oid = oid;
        }

        protected override Eldelin_Broker_Api_DsdEncapsulateSignalPathElement_Proxy Copy()
        {
            // MemberwiseClone copies each field shallowly, so the clone shares the same remoting
            // context object and carries the same object id and current property values.
            Eldelin_Broker_Api_DsdEncapsulateSignalPathElement_Proxy h = (Eldelin_Broker_Api_DsdEncapsulateSignalPathElement_Proxy)this.MemberwiseClone();
            return h;
        }

        /// <summary>
        /// Explicit interface implementations, so Context and ObjectId are reachable only through
        /// an IReferenceTypeProxy reference, not through the proxy's own type.
        /// </summary>
        Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
        {
    		get
    		{
    			return _cx;
    		}
        }

        Int64 Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
        {
    		get
    		{
    			return _oid;
    		}
        }

        internal void Reset()
        {
            // Clearing to default means a property the next update leaves out reads back as the
            // enum's zero value, not the previous value.
            _backing__Eldelin_Broker_Api_DsdEncapsulateSignalPathElement_method = default(Zalsabex.Broker.Api.DsdEncapsulateMethod);
        }

        internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            int localId;

            // An initial pass skips the reset because a new proxy's fields already hold defaults.
            // An update calls the base WriteBarrier before any field is cleared or written, then
            // clears all fields before decoding.
            if (!initial) { WriteBarrier(); Reset(); }

            // The buffer holds a flex-encoded wire id followed by its value, repeated until id 0.
            // Each reader advances pos by ref, so after the loop pos sits just past the
            // terminating 0. For example, the sequence id 1, value, 0 sets the method and stops.
            while((localId = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                // The wire id indexes props, and the mapping's LocalId, not the wire id, selects
                // the field. A wire id at or past props.Length throws IndexOutOfRangeException.
                Zalsabex.Broker.Remoting.PropertyMapping pm = props[localId];

                switch(pm.LocalId)
            	{
            	    case 0x01:
            	    {
            	        // Casting an integer to an enum in C# does not check that the value names
            	        // a defined member, so any integer in the stream is stored as is.
            	        _backing__Eldelin_Broker_Api_DsdEncapsulateSignalPathElement_method = (Zalsabex.Broker.Api.DsdEncapsulateMethod)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            		    break;
            	    }
            	    // Unknown properties are still consumed through the mapping's Skip so pos
            	    // lands on the next wire id. Without that step the loop would read value bytes
            	    // as an id.
            	    default: pm.Skip(r, ref pos); break;
            	}
            }
        }

        void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            // No event ids are handled, so every call throws. For eid 7 the message reads "unknown
            // event id: 7".
            switch(eid)
            {
            	default: throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
            }
        }

        Zalsabex.Broker.Api.DsdEncapsulateMethod Zalsabex.Broker.Api.DsdEncapsulateSignalPathElement.Method
        {
            get 
            {
                // Reads through the base class's Read, with a lambda selecting the field, rather
                // than returning the field directly, so access follows the shared-object base's
                // rules.
                return Read(c => c._backing__Eldelin_Broker_Api_DsdEncapsulateSignalPathElement_method);
            }
        }
    }

    /// <summary>
    /// Proxy for an element with four properties: two integer rates, a filter-type string and an
    /// algorithm enum. They map to local ids 0x01 through 0x04 in that order.
    /// </summary>
    public class Eldelin_Broker_Api_SampleRateConversionSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_SampleRateConversionSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.SampleRateConversionSignalPathElement
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        private readonly Int64 _oid;
        private Int32 _backing__Eldelin_Broker_Api_SampleRateConversionSignalPathElement_fromsamplerate;
        private Int32 _backing__Eldelin_Broker_Api_SampleRateConversionSignalPathElement_tosamplerate;
        /// <summary>
        /// Null until local id 0x03 arrives, and set back to null by Reset on each update, so
        /// SRCFilterType can return null.
        /// </summary>
        private String _backing__Eldelin_Broker_Api_SampleRateConversionSignalPathElement_srcfiltertype;
        private Zalsabex.Broker.Api.SampleRateConversionAlgorithm _backing__Eldelin_Broker_Api_SampleRateConversionSignalPathElement_algorithm;

        internal Eldelin_Broker_Api_SampleRateConversionSignalPathElement_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, Int64 oid)
        {
            _cx = cx;
            _oid = oid;
        }

        protected override Eldelin_Broker_Api_SampleRateConversionSignalPathElement_Proxy Copy()
        {
            // Shallow copy: the filter-type string is shared by reference between the original and
            // the clone, which causes no interference because .NET strings are immutable.
            Eldelin_Broker_Api_SampleRateConversionSignalPathElement_Proxy h = (Eldelin_Broker_Api_SampleRateConversionSignalPathElement_Proxy)this.MemberwiseClone();
            return h;
        }

        Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
        {
    		get
    		{
    			return _cx;
    		}
        }

        Int64 Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
        {
    		get
    		{
    			return _oid;
    		}
        }

        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_SampleRateConversionSignalPathElement_fromsamplerate = default(Int32);
            _backing__Eldelin_Broker_Api_SampleRateConversionSignalPathElement_tosamplerate = default(Int32);
            // default(String) is null, not an empty string.
            _backing__Eldelin_Broker_Api_SampleRateConversionSignalPathElement_srcfiltertype = default(String);
            _backing__Eldelin_Broker_Api_SampleRateConversionSignalPathElement_algorithm = default(Zalsabex.Broker.Api.SampleRateConversionAlgorithm);
        }

        internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            int localId;

            // Because of this reset, an update carrying only 0x01 leaves ToSampleRate at 0,
            // SRCFilterType null and Algorithm at the enum's zero value.
            if (!initial) { WriteBarrier(); Reset(); }

            while((localId = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                // Cases are keyed by local id, and wire ids can differ because props maps one to
                // the other. For example, if props[5].LocalId is 0x03, wire id 5 decodes a string
                // into the filter-type field.
                Zalsabex.Broker.Remoting.PropertyMapping pm = props[localId];

                switch(pm.LocalId)
            	{
            	    case 0x01:
            	    {
            	        _backing__Eldelin_Broker_Api_SampleRateConversionSignalPathElement_fromsamplerate = (Int32)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            		    break;
            	    }
            	    case 0x02:
            	    {
            	        _backing__Eldelin_Broker_Api_SampleRateConversionSignalPathElement_tosamplerate = (Int32)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            		    break;
            	    }
            	    case 0x03:
            	    {
            	        // The only property in these proxies decoded with ReadString rather than
            	        // ReadInteger. Like the other readers it advances pos by ref.
            	        _backing__Eldelin_Broker_Api_SampleRateConversionSignalPathElement_srcfiltertype = (String)Zalsabex.Broker.Remoting.RemotingUtils.ReadString(r, ref pos);
            		    break;
            	    }
            	    case 0x04:
            	    {
            	        // As with the other enum property, the cast does not check that the
            	        // integer names a defined algorithm.
            	        _backing__Eldelin_Broker_Api_SampleRateConversionSignalPathElement_algorithm = (Zalsabex.Broker.Api.SampleRateConversionAlgorithm)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            		    break;
            	    }
            	    default: pm.Skip(r, ref pos); break;
            	}
            }
        }

        void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            switch(eid)
            {
            	// This element declares no events, so any event id throws MissingEventException.
            	default: throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
            }
        }

        Int32 Zalsabex.Broker.Api.SampleRateConversionSignalPathElement.FromSampleRate
        {
            get 
            {
                // Both rate getters return 0 when their property was absent from the latest
                // populate pass.
                return Read(c => c._backing__Eldelin_Broker_Api_SampleRateConversionSignalPathElement_fromsamplerate);
            }
        }

        Int32 Zalsabex.Broker.Api.SampleRateConversionSignalPathElement.ToSampleRate
        {
            get 
            {
                return Read(c => c._backing__Eldelin_Broker_Api_SampleRateConversionSignalPathElement_tosamplerate);
            }
        }

        String Zalsabex.Broker.Api.SampleRateConversionSignalPathElement.SRCFilterType
        {
            get 
            {
                // Returns null when local id 0x03 was absent from the latest populate pass.
                return Read(c => c._backing__Eldelin_Broker_Api_SampleRateConversionSignalPathElement_srcfiltertype);
            }
        }

        Zalsabex.Broker.Api.SampleRateConversionAlgorithm Zalsabex.Broker.Api.SampleRateConversionSignalPathElement.Algorithm
        {
            get 
            {
                return Read(c => c._backing__Eldelin_Broker_Api_SampleRateConversionSignalPathElement_algorithm);
            }
        }
    }

    /// <summary>
    /// Proxy holding only a from rate and a to rate at local ids 0x01 and 0x02. Its layout and
    /// update rules match the sample-rate proxy above, without the string and enum properties.
    /// </summary>
    public class Eldelin_Broker_Api_DsdSampleRateConversionSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_DsdSampleRateConversionSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.DsdSampleRateConversionSignalPathElement
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        private readonly Int64 _oid;
        private Int32 _backing__Eldelin_Broker_Api_DsdSampleRateConversionSignalPathElement_fromsamplerate;
        private Int32 _backing__Eldelin_Broker_Api_DsdSampleRateConversionSignalPathElement_tosamplerate;

        internal Eldelin_Broker_Api_DsdSampleRateConversionSignalPathElement_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, Int64 oid)
        {
            _cx = cx;
            _oid = oid;
        }

        protected override Eldelin_Broker_Api_DsdSampleRateConversionSignalPathElement_Proxy Copy()
        {
            Eldelin_Broker_Api_DsdSampleRateConversionSignalPathElement_Proxy h = (Eldelin_Broker_Api_DsdSampleRateConversionSignalPathElement_Proxy)this.MemberwiseClone();
            return h;
        }

        Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
        {
    		get
    		{
    			return _cx;
    		}
        }

        Int64 Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
        {
    		get
    		{
    			return _oid;
    		}
        }

        internal void Reset()
        {
            // Both rates return to 0 on each update, before the new values are decoded.
            _backing__Eldelin_Broker_Api_DsdSampleRateConversionSignalPathElement_fromsamplerate = default(Int32);
            _backing__Eldelin_Broker_Api_DsdSampleRateConversionSignalPathElement_tosamplerate = default(Int32);
        }

        internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            int localId;

            // For example, an update whose stream holds only a wire id mapped to 0x02, its value
            // and then 0 leaves FromSampleRate at 0 after this reset.
            if (!initial) { WriteBarrier(); Reset(); }

            while((localId = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                // Wire id 0 never reaches this lookup because it ends the loop, so props[0] is not
                // read here.
                Zalsabex.Broker.Remoting.PropertyMapping pm = props[localId];

                switch(pm.LocalId)
            	{
            	    case 0x01:
            	    {
            	        _backing__Eldelin_Broker_Api_DsdSampleRateConversionSignalPathElement_fromsamplerate = (Int32)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            		    break;
            	    }
            	    case 0x02:
            	    {
            	        _backing__Eldelin_Broker_Api_DsdSampleRateConversionSignalPathElement_tosamplerate = (Int32)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            		    break;
            	    }
            	    // Unmapped local ids are skipped rather than rejected, so a stream may carry
            	    // properties this proxy does not store.
            	    default: pm.Skip(r, ref pos); break;
            	}
            }
        }

        void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            switch(eid)
            {
            	// Throws for every event id because this element declares none.
            	default: throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
            }
        }

        Int32 Zalsabex.Broker.Api.DsdSampleRateConversionSignalPathElement.FromSampleRate
        {
            get 
            {
                // Returns 0 until a populate pass supplies local id 0x01.
                return Read(c => c._backing__Eldelin_Broker_Api_DsdSampleRateConversionSignalPathElement_fromsamplerate);
            }
        }

        Int32 Zalsabex.Broker.Api.DsdSampleRateConversionSignalPathElement.ToSampleRate
        {
            get 
            {
                return Read(c => c._backing__Eldelin_Broker_Api_DsdSampleRateConversionSignalPathElement_tosamplerate);
            }
        }
    }

    /// <summary>
    /// Proxy for an element exposing a from and to bits-per-sample pair at local ids 0x01 and 0x02.
    /// </summary>
    public class Eldelin_Broker_Api_MQBRestoreSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_MQBRestoreSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.MQBRestoreSignalPathElement
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        private readonly Int64 _oid;
        private Int32 _backing__Eldelin_Broker_Api_MQBRestoreSignalPathElement_frombitspersample;
        private Int32 _backing__Eldelin_Broker_Api_MQBRestoreSignalPathElement_tobitspersample;

        internal Eldelin_Broker_Api_MQBRestoreSignalPathElement_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, Int64 oid)
        {
            _cx = cx;
            _oid = oid;
        }

        protected override Eldelin_Broker_Api_MQBRestoreSignalPathElement_Proxy Copy()
        {
            Eldelin_Broker_Api_MQBRestoreSignalPathElement_Proxy h = (Eldelin_Broker_Api_MQBRestoreSignalPathElement_Proxy)this.MemberwiseClone();
            return h;
        }

        Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
        {
    		get
    		{
    			return _cx;
    		}
        }

        Int64 Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
        {
    		get
    		{
    			return _oid;
    		}
        }

        internal void Reset()
        {
            // Zeroing here lets an update that omits a bit depth surface 0 rather than a stale
            // value.
            _backing__Eldelin_Broker_Api_MQBRestoreSignalPathElement_frombitspersample = default(Int32);
            _backing__Eldelin_Broker_Api_MQBRestoreSignalPathElement_tobitspersample = default(Int32);
        }

        internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            int localId;

            // The barrier runs before Reset so that it precedes every field write in the pass,
            // including the clearing.
            if (!initial) { WriteBarrier(); Reset(); }

            while((localId = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                // The lookup fails with IndexOutOfRangeException if the stream's wire id exceeds
                // the mapping array passed in.
                Zalsabex.Broker.Remoting.PropertyMapping pm = props[localId];

                switch(pm.LocalId)
            	{
            	    case 0x01:
            	    {
            	        // The decoded integer is cast to Int32 before being stored.
            	        _backing__Eldelin_Broker_Api_MQBRestoreSignalPathElement_frombitspersample = (Int32)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            		    break;
            	    }
            	    case 0x02:
            	    {
            	        _backing__Eldelin_Broker_Api_MQBRestoreSignalPathElement_tobitspersample = (Int32)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            		    break;
            	    }
            	    default: pm.Skip(r, ref pos); break;
            	}
            }
        }

        void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            switch(eid)
            {
            	// Any event id throws; no case exists for this element.
            	default: throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
            }
        }

        Int32 Zalsabex.Broker.Api.MQBRestoreSignalPathElement.FromBitsPerSample
        {
            get 
            {
                // Returns 0 until local id 0x01 arrives, and again after any update that omits it.
                return Read(c => c._backing__Eldelin_Broker_Api_MQBRestoreSignalPathElement_frombitspersample);
            }
        }

        Int32 Zalsabex.Broker.Api.MQBRestoreSignalPathElement.ToBitsPerSample
        {
            get 
            {
                return Read(c => c._backing__Eldelin_Broker_Api_MQBRestoreSignalPathElement_tobitspersample);
            }
        }
    }

    /// <summary>
    /// Proxy for an element with no properties of its own. It carries only the context and object
    /// id, and adds no interface members here.
    /// </summary>
    public class Eldelin_Broker_Api_MQBPreserveSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_MQBPreserveSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.MQBPreserveSignalPathElement
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        private readonly Int64 _oid;

        internal Eldelin_Broker_Api_MQBPreserveSignalPathElement_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, Int64 oid)
        {
            _cx = cx;
            _oid = oid;
        }

        protected override Eldelin_Broker_Api_MQBPreserveSignalPathElement_Proxy Copy()
        {
            Eldelin_Broker_Api_MQBPreserveSignalPathElement_Proxy h = (Eldelin_Broker_Api_MQBPreserveSignalPathElement_Proxy)this.MemberwiseClone();
            return h;
        }

        Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
        {
    		get
    		{
    			return _cx;
    		}
        }

        Int64 Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
        {
    		get
    		{
    			return _oid;
    		}
        }

        /// <summary>
        /// Empty because the class has no backing fields; Populate still calls it on updates.
        /// </summary>
        internal void Reset()
        {
        }

        internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            int localId;

            // On updates, WriteBarrier still runs even though no field is written afterwards.
            if (!initial) { WriteBarrier(); Reset(); }

            // With no cases, every listed property is skipped. The loop must still run so pos
            // moves past all of them to the terminating 0, leaving the caller's position correct.
            while((localId = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                Zalsabex.Broker.Remoting.PropertyMapping pm = props[localId];

                switch(pm.LocalId)
            	{
            	    // The switch has only this default, so each mapping's Skip consumes its value
            	    // bytes.
            	    default: pm.Skip(r, ref pos); break;
            	}
            }
        }

        void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            switch(eid)
            {
            	// Any event id throws; no event ids are handled.
            	default: throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
            }
        }
    }

    /// <summary>
    /// Proxy exposing a from and to bits-per-sample pair at local ids 0x01 and 0x02, with the same
    /// field layout and populate flow as the restore proxy above.
    /// </summary>
    public class Eldelin_Broker_Api_TruncateSignalPathElement_Proxy : SharedObject<Eldelin_Broker_Api_TruncateSignalPathElement_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.TruncateSignalPathElement
    {
        private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
        private readonly Int64 _oid;
        private Int32 _backing__Eldelin_Broker_Api_TruncateSignalPathElement_frombitspersample;
        private Int32 _backing__Eldelin_Broker_Api_TruncateSignalPathElement_tobitspersample;

        internal Eldelin_Broker_Api_TruncateSignalPathElement_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, Int64 oid)
        {
            _cx = cx;
            _oid = oid;
        }

        protected override Eldelin_Broker_Api_TruncateSignalPathElement_Proxy Copy()
        {
            Eldelin_Broker_Api_TruncateSignalPathElement_Proxy h = (Eldelin_Broker_Api_TruncateSignalPathElement_Proxy)this.MemberwiseClone();
            return h;
        }

        Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
        {
    		get
    		{
    			return _cx;
    		}
        }

        Int64 Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
        {
    		get
    		{
    			return _oid;
    		}
        }

        internal void Reset()
        {
            // Both bit depths return to 0 before an update decodes new values.
            _backing__Eldelin_Broker_Api_TruncateSignalPathElement_frombitspersample = default(Int32);
            _backing__Eldelin_Broker_Api_TruncateSignalPathElement_tobitspersample = default(Int32);
        }

        internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            int localId;

            // On an initial pass the fields are left as constructed, at 0, and are then filled
            // from the stream.
            if (!initial) { WriteBarrier(); Reset(); }

            while((localId = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                Zalsabex.Broker.Remoting.PropertyMapping pm = props[localId];

                switch(pm.LocalId)
            	{
            	    case 0x01:
            	    {
            	        // Converted with an Int32 cast after ReadInteger, as for every integer
            	        // property in these proxies.
            	        _backing__Eldelin_Broker_Api_TruncateSignalPathElement_frombitspersample = (Int32)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            		    break;
            	    }
            	    case 0x02:
            	    {
            	        _backing__Eldelin_Broker_Api_TruncateSignalPathElement_tobitspersample = (Int32)Zalsabex.Broker.Remoting.RemotingUtils.ReadInteger(r, ref pos);
            		    break;
            	    }
            	    // Skip keeps pos aligned when the stream carries a property with no matching
            	    // case.
            	    default: pm.Skip(r, ref pos); break;
            	}
            }
        }

        void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            switch(eid)
            {
            	// Every call throws, naming the id in the message.
            	default: throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: " + eid);
            }
        }

        Int32 Zalsabex.Broker.Api.TruncateSignalPathElement.FromBitsPerSample
        {
            get 
            {
                // Returns 0 when local id 0x01 was absent from the latest populate pass.
                return Read(c => c._backing__Eldelin_Broker_Api_TruncateSignalPathElement_frombitspersample);
            }
        }

        Int32 Zalsabex.Broker.Api.TruncateSignalPathElement.ToBitsPerSample
        {
            get 
            {
                // Returns 0 when local id 0x02 was absent from the latest populate pass.
                return Read(c => c._backing__Eldelin_Broker_Api_TruncateSignalPathElement_tobitspersample);
            }
        }
    }
}
