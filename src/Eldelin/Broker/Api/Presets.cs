/*
 * Client-side proxies for four remote broker objects: a single equalizer preset and a single DSP
 * preset, each holding a name, plus a collection type for each that holds a list of presets and
 * offers Delete, Rename and Save. Every proxy keeps a remoting context and an object id, and its
 * backing fields are filled by Populate from a byte buffer of property entries that ends at a zero
 * index. Calls to Populate with initial false clear every field first, so a property missing from
 * an update ends as null; the two single-preset proxies then raise their Changed event. Getters
 * read through the SharedObject base's Read. Collection methods post work that serializes the
 * arguments, calls a numbered remote method on this object id, and posts the outcome back to the
 * caller's client context.
 */
using Zalsabex.Broker;
using System;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using Eldelin.Concurrency;

namespace Eldelin.Broker.Api
{
    public class Eldelin_Broker_Api_ParametricEqualizerPreset_Proxy : SharedObject<Eldelin_Broker_Api_ParametricEqualizerPreset_Proxy, RemotingThread>, IReferenceTypeProxy, ParametricEqualizerPreset
    {
        /// <summary>
        /// Declared static, so this one Event object is what every instance of this proxy hands to
        /// AddHandler, RemoveHandler and FireEvent; each firing passes the proxy being updated as
        /// the argument.
        /// </summary>
        static Event<Action<ParametricEqualizerPreset>> Eldelin_Broker_Api_ParametricEqualizerPreset_ChangedEvent = new Event<Action<ParametricEqualizerPreset>>();

        /// <summary>
        /// Context and id are fixed at construction; the id is what IReferenceTypeProxy.ObjectId
        /// reports.
        /// </summary>
        private readonly IRemotingContext _cx;
        private readonly long             _oid;
        #pragma warning disable 414 // disable "field never used" warning
        /// <summary>
        /// Stays null until Populate reads the entry whose mapping has LocalId 1, and goes back to
        /// null at the start of every later update.
        /// </summary>
        private string _backing__Eldelin_Broker_Api_ParametricEqualizerPreset_name;
        #pragma warning restore 414

        internal Eldelin_Broker_Api_ParametricEqualizerPreset_Proxy(IRemotingContext cx, long oid)
        {
            _cx  = cx;
            _oid = oid;
        }

        /// <summary>
        /// MemberwiseClone is a shallow copy, so the clone shares the same context, id and
        /// referenced objects; only the field slots themselves are duplicated.
        /// </summary>
        protected override Eldelin_Broker_Api_ParametricEqualizerPreset_Proxy Copy()
        {
            var copy = (Eldelin_Broker_Api_ParametricEqualizerPreset_Proxy)MemberwiseClone();
            return copy;
        }

        IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
        long IReferenceTypeProxy.             ObjectId  { get { return _oid; } }

        /// <summary>
        /// Clears the only backing field so that an update starts from an empty state rather than
        /// merging with earlier values.
        /// </summary>
        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_ParametricEqualizerPreset_name = null;
        }

        /// <summary>
        /// Reads entries from r starting at pos and advances pos past them; props maps each wire
        /// index to a PropertyMapping. For example, a buffer holding index 3, then a string, then
        /// 0, with props[3].LocalId equal to 1, sets the name and stops after the zero.
        /// </summary>
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            // The first fill skips WriteBarrier and Reset; only later updates clear the fields
            // before reading.
            if(!initial)
            {
                WriteBarrier(false);
                Reset();
            }

            int index;
            // A zero index ends the loop, so props[0] is never looked up; any other index must lie
            // within props.
            while((index = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                var p = props[index];
                switch (p.LocalId)
                {
                    // name
                    case 1: _backing__Eldelin_Broker_Api_ParametricEqualizerPreset_name = RemotingUtils.ReadString(r, ref pos);
                        break;
                    // Entries with an unrecognized LocalId are still consumed by Skip, which keeps
                    // pos lined up with the next entry.
                    default: p.Skip(r, ref pos); break;
                }
            }

            // The event fires only after the whole buffer has been read, so handlers see every
            // field of the update, and it is never raised for the first fill.
            if (!initial)
            {
                FireEvent(Eldelin_Broker_Api_ParametricEqualizerPreset_ChangedEvent, h => h((ParametricEqualizerPreset) this));
            }
        }

        /// <summary>
        /// This type defines no remote events, so every event id, including zero, ends in
        /// MissingEventException.
        /// </summary>
        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            switch(eid)
            {
                default: throw new MissingEventException("unknown event id: " + eid);
            }
        }

        event Action<ParametricEqualizerPreset> ParametricEqualizerPreset.Changed 
        {                                                        
            add    { AddHandler(Eldelin_Broker_Api_ParametricEqualizerPreset_ChangedEvent, value); }
            remove { RemoveHandler(Eldelin_Broker_Api_ParametricEqualizerPreset_ChangedEvent, value); }
        }

        /// <summary>
        /// Returns null before the first Populate and after any update that leaves the name out.
        /// </summary>
        string ParametricEqualizerPreset.Name     { get { return Read(self => self._backing__Eldelin_Broker_Api_ParametricEqualizerPreset_name);     } }

    }
}

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Same Populate and Reset pattern as the single preset proxy, with one list property; it adds
    /// three remote calls that each take a preset or config proxy as their first argument.
    /// </summary>
    public class Eldelin_Broker_Api_ParametricEqualizerPresets_Proxy : SharedObject<Eldelin_Broker_Api_ParametricEqualizerPresets_Proxy, RemotingThread>, IReferenceTypeProxy, ParametricEqualizerPresets
    {
        private readonly IRemotingContext _cx;
        private readonly long             _oid;
        #pragma warning disable 414 // disable "field never used" warning
        /// <summary>
        /// Holds the list object that the remoting context resolves from the buffer, rather than a
        /// value decoded inline.
        /// </summary>
        private DataList<ParametricEqualizerPreset> _backing__Eldelin_Broker_Api_ParametricEqualizerPresets_presets;
        #pragma warning restore 414

        internal Eldelin_Broker_Api_ParametricEqualizerPresets_Proxy(IRemotingContext cx, long oid)
        {
            _cx  = cx;
            _oid = oid;
        }

        protected override Eldelin_Broker_Api_ParametricEqualizerPresets_Proxy Copy()
        {
            var copy = (Eldelin_Broker_Api_ParametricEqualizerPresets_Proxy)MemberwiseClone();
            return copy;
        }

        IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
        long IReferenceTypeProxy.             ObjectId  { get { return _oid; } }

        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_ParametricEqualizerPresets_presets = null;
        }

        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            if(!initial)
            {
                WriteBarrier(false);
                Reset();
            }

            int index;
            while((index = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                var p = props[index];
                // The cast to DataList of presets throws InvalidCastException if GetObject yields
                // a different type for this entry.
                switch (p.LocalId)
                {
                    // presets
                    case 1: _backing__Eldelin_Broker_Api_ParametricEqualizerPresets_presets = (DataList<ParametricEqualizerPreset>)_cx.GetObject(r, ref pos);
                        break;
                    default: p.Skip(r, ref pos); break;
                }
            }

            // Left empty: this type has no Changed event, so an update to the list raises nothing
            // here.
            if (!initial)
            {
            }
        }

        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            switch(eid)
            {
                default: throw new MissingEventException("unknown event id: " + eid);
            }
        }

        /// <summary>
        /// Nothing is sent until the posted delegate runs; the preset goes out as an object
        /// reference through PutObject, and the call uses remote method number 337 on this object's
        /// id.
        /// </summary>
        void ParametricEqualizerPresets.Delete(ParametricEqualizerPreset preset, ResultCallback cb_result)                  
        {
            Post(delegate(ClientContext clientcx) 
            {
                using(MemoryStream stream = new MemoryStream())
                {
                    // parm: preset : self
                    _cx.PutObject(preset, stream, false);


                    _cx.CallMethod(_oid, 337, stream.ToArray(), delegate(Base.Result<byte[]> result)
                    {
                        // A null callback means the outcome is dropped; otherwise the byte result
                        // is wrapped in a Base.Result and delivered through the client context's
                        // Post rather than on the thread that completed the call.
                        if(cb_result != null) 
                            clientcx.Post(delegate() 
                            {
                                cb_result(new Base.Result(result));
                            });
                    } );
                }
            });
        }
        /// <summary>
        /// Arguments are written preset first, then the string, and the remote side reads them in
        /// that order; method number 338.
        /// </summary>
        void ParametricEqualizerPresets.Rename(ParametricEqualizerPreset preset, string new_name, ResultCallback cb_result)                  
        {
            Post(delegate(ClientContext clientcx) 
            {
                using(MemoryStream stream = new MemoryStream())
                {
                    // parm: preset : self
                    _cx.PutObject(preset, stream, false);
                    // parm: new_name: System.String
                    RemotingUtils.WriteString(new_name, stream);

                    _cx.CallMethod(_oid, 338, stream.ToArray(), delegate(Base.Result<byte[]> result)
                    {
                        if(cb_result != null) 
                            clientcx.Post(delegate() 
                            {
                                cb_result(new Base.Result(result));
                            });
                    } );
                }
            });
        }
        /// <summary>
        /// Takes a config object and a name, written in that order, and calls method number 339;
        /// the callback path matches Delete.
        /// </summary>
        void ParametricEqualizerPresets.Save(ParametricEqualizerConfig container, string name, ResultCallback cb_result)                  
        {
            Post(delegate(ClientContext clientcx) 
            {
                using(MemoryStream stream = new MemoryStream())
                {
                    // parm: container : self
                    _cx.PutObject(container, stream, false);
                    // parm: name: System.String
                    RemotingUtils.WriteString(name, stream);

                    _cx.CallMethod(_oid, 339, stream.ToArray(), delegate(Base.Result<byte[]> result)
                    {
                        if(cb_result != null) 
                            clientcx.Post(delegate() 
                            {
                                cb_result(new Base.Result(result));
                            });
                    } );
                }
            });
        }

        /// <summary>
        /// Returns null until Populate has read the list entry, and again after an update that
        /// omits it.
        /// </summary>
        DataList<ParametricEqualizerPreset> ParametricEqualizerPresets.Presets     { get { return Read(self => self._backing__Eldelin_Broker_Api_ParametricEqualizerPresets_presets);     } }

    }
}

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// Mirrors the equalizer preset proxy for a DSP preset: a name field filled by Populate, a
    /// static Changed event raised after each later update, and no remote events.
    /// </summary>
    public class Eldelin_Broker_Api_DspPreset_Proxy : SharedObject<Eldelin_Broker_Api_DspPreset_Proxy, RemotingThread>, IReferenceTypeProxy, DspPreset
    {
        /// <summary>
        /// Static like the equalizer event, so all DSP preset proxies share this Event object.
        /// </summary>
        static Event<Action<DspPreset>> Eldelin_Broker_Api_DspPreset_ChangedEvent = new Event<Action<DspPreset>>();

        private readonly IRemotingContext _cx;
        private readonly long             _oid;
        #pragma warning disable 414 // disable "field never used" warning
        /// <summary>
        /// Null until an entry with LocalId 1 is read, and cleared again at the start of each later
        /// update.
        /// </summary>
        private string _backing__Eldelin_Broker_Api_DspPreset_name;
        #pragma warning restore 414

        internal Eldelin_Broker_Api_DspPreset_Proxy(IRemotingContext cx, long oid)
        {
            _cx  = cx;
            _oid = oid;
        }

        /// <summary>
        /// Shallow copy through MemberwiseClone; the clone shares the context, the id and the name
        /// string.
        /// </summary>
        protected override Eldelin_Broker_Api_DspPreset_Proxy Copy()
        {
            var copy = (Eldelin_Broker_Api_DspPreset_Proxy)MemberwiseClone();
            return copy;
        }

        IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
        long IReferenceTypeProxy.             ObjectId  { get { return _oid; } }

        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_DspPreset_name = null;
        }

        /// <summary>
        /// Same decoding loop as the equalizer preset: entries until a zero index, unknown local
        /// ids skipped with Skip, and clearing only when initial is false.
        /// </summary>
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            if(!initial)
            {
                WriteBarrier(false);
                Reset();
            }

            int index;
            // The index is read before each entry, so a buffer that begins with zero leaves every
            // field as it was, which is null right after Reset.
            while((index = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                var p = props[index];
                switch (p.LocalId)
                {
                    // name
                    case 1: _backing__Eldelin_Broker_Api_DspPreset_name = RemotingUtils.ReadString(r, ref pos);
                        break;
                    default: p.Skip(r, ref pos); break;
                }
            }

            // Raised only for updates, after all entries are read, with this proxy cast to
            // DspPreset as the argument.
            if (!initial)
            {
                FireEvent(Eldelin_Broker_Api_DspPreset_ChangedEvent, h => h((DspPreset) this));
            }
        }

        /// <summary>
        /// No event ids are handled, so any notification for this object throws.
        /// </summary>
        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            switch(eid)
            {
                default: throw new MissingEventException("unknown event id: " + eid);
            }
        }

        event Action<DspPreset> DspPreset.Changed 
        {                                                        
            add    { AddHandler(Eldelin_Broker_Api_DspPreset_ChangedEvent, value); }
            remove { RemoveHandler(Eldelin_Broker_Api_DspPreset_ChangedEvent, value); }
        }

        /// <summary>
        /// Read through the base class; null before the first fill or when an update omits the
        /// name.
        /// </summary>
        string DspPreset.Name     { get { return Read(self => self._backing__Eldelin_Broker_Api_DspPreset_name);     } }

    }
}

namespace Eldelin.Broker.Api
{
    /// <summary>
    /// DSP counterpart of the equalizer preset collection, with the same list handling and the same
    /// call pattern, using remote method numbers 334 to 336.
    /// </summary>
    public class Eldelin_Broker_Api_DspPresets_Proxy : SharedObject<Eldelin_Broker_Api_DspPresets_Proxy, RemotingThread>, IReferenceTypeProxy, DspPresets
    {
        private readonly IRemotingContext _cx;
        private readonly long             _oid;
        #pragma warning disable 414 // disable "field never used" warning
        /// <summary>
        /// The list comes from the remoting context's GetObject and is cast to a list of DspPreset.
        /// </summary>
        private DataList<DspPreset> _backing__Eldelin_Broker_Api_DspPresets_presets;
        #pragma warning restore 414

        internal Eldelin_Broker_Api_DspPresets_Proxy(IRemotingContext cx, long oid)
        {
            _cx  = cx;
            _oid = oid;
        }

        protected override Eldelin_Broker_Api_DspPresets_Proxy Copy()
        {
            var copy = (Eldelin_Broker_Api_DspPresets_Proxy)MemberwiseClone();
            return copy;
        }

        IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
        long IReferenceTypeProxy.             ObjectId  { get { return _oid; } }

        internal void Reset()
        {
            _backing__Eldelin_Broker_Api_DspPresets_presets = null;
        }

        /// <summary>
        /// Clears the list on each later update, so an update without the list entry leaves Presets
        /// null.
        /// </summary>
        internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos)
        {
            if(!initial)
            {
                WriteBarrier(false);
                Reset();
            }

            int index;
            while((index = RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
            {
                var p = props[index];
                switch (p.LocalId)
                {
                    // presets
                    case 1: _backing__Eldelin_Broker_Api_DspPresets_presets = (DataList<DspPreset>)_cx.GetObject(r, ref pos);
                        break;
                    default: p.Skip(r, ref pos); break;
                }
            }

            // Left empty because this collection type declares no Changed event.
            if (!initial)
            {
            }
        }

        void IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
        {
            switch(eid)
            {
                default: throw new MissingEventException("unknown event id: " + eid);
            }
        }

        /// <summary>
        /// Serializes only the preset reference and calls method 334; a null callback drops the
        /// result.
        /// </summary>
        void DspPresets.Delete(DspPreset preset, ResultCallback cb_result)                  
        {
            Post(delegate(ClientContext clientcx) 
            {
                using(MemoryStream stream = new MemoryStream())
                {
                    // parm: preset : self
                    _cx.PutObject(preset, stream, false);


                    _cx.CallMethod(_oid, 334, stream.ToArray(), delegate(Base.Result<byte[]> result)
                    {
                        if(cb_result != null) 
                            clientcx.Post(delegate() 
                            {
                                cb_result(new Base.Result(result));
                            });
                    } );
                }
            });
        }
        /// <summary>
        /// Writes the preset, then the new name, and calls method 335, in the argument order the
        /// remote side expects.
        /// </summary>
        void DspPresets.Rename(DspPreset preset, string new_name, ResultCallback cb_result)                  
        {
            Post(delegate(ClientContext clientcx) 
            {
                using(MemoryStream stream = new MemoryStream())
                {
                    // parm: preset : self
                    _cx.PutObject(preset, stream, false);
                    // parm: new_name: System.String
                    RemotingUtils.WriteString(new_name, stream);

                    _cx.CallMethod(_oid, 335, stream.ToArray(), delegate(Base.Result<byte[]> result)
                    {
                        if(cb_result != null) 
                            clientcx.Post(delegate() 
                            {
                                cb_result(new Base.Result(result));
                            });
                    } );
                }
            });
        }
        /// <summary>
        /// Writes the config, then the name, and calls method 336; the result is delivered through
        /// the client context if a callback was given.
        /// </summary>
        void DspPresets.Save(DspConfig config, string name, ResultCallback cb_result)                  
        {
            Post(delegate(ClientContext clientcx) 
            {
                using(MemoryStream stream = new MemoryStream())
                {
                    // parm: config : self
                    _cx.PutObject(config, stream, false);
                    // parm: name: System.String
                    RemotingUtils.WriteString(name, stream);

                    _cx.CallMethod(_oid, 336, stream.ToArray(), delegate(Base.Result<byte[]> result)
                    {
                        if(cb_result != null) 
                            clientcx.Post(delegate() 
                            {
                                cb_result(new Base.Result(result));
                            });
                    } );
                }
            });
        }

        /// <summary>
        /// Null until Populate reads the list entry.
        /// </summary>
        DataList<DspPreset> DspPresets.Presets     { get { return Read(self => self._backing__Eldelin_Broker_Api_DspPresets_presets);     } }

    }
} // Eldelin.Broker.Api
