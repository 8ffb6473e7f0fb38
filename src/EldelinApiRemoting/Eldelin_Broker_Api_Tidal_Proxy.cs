using System.Runtime.CompilerServices;
using System;
using Zalsabex.Broker.Api;
using System.Collections.Generic;
using Zalsabex.Broker;
using System.IO;
using Zalsabex.Broker.Remoting;
using Base;
using Eldelin.Concurrency;
using System.Linq;

/// <summary>
/// The class passes itself and RemotingThread as SharedObject's type arguments. It implements
/// IReferenceTypeProxy and Tidal explicitly, so its properties, event and methods can only be
/// reached through a reference typed as one of those interfaces, not through the class type. The
/// class is not partial, so every path that writes the backing fields is shown here.
/// </summary>
public class Eldelin_Broker_Api_Tidal_Proxy : global::Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_Tidal_Proxy, global::Zalsabex.Broker.RemotingThread>, global::Zalsabex.Broker.Remoting.IReferenceTypeProxy, global::Zalsabex.Broker.Api.Tidal {
    /// <summary>
    /// The one context used for this proxy. CallMethod sends requests through it, PutObject writes
    /// object arguments into requests, and GetObject turns reply bytes and the
    /// AvailableDesiredStreamFormat property back into objects. It is set only in the constructor,
    /// and clones made by Copy share the same reference.
    /// </summary>
    global::Zalsabex.Broker.Remoting.IRemotingContext _cx;
    /// <summary>
    /// The object id passed as the first argument of every CallMethod, so every request from this
    /// proxy, and from any clone of it, addresses the same remote object. It is also exposed
    /// through IReferenceTypeProxy.ObjectId.
    /// </summary>
    long _oid;
    
    /// <summary>
    /// The constructor only stores the context and id; it reads no properties. Until Populate runs,
    /// each backing field holds its CLR default (default enum, null, false or 0). These are exactly
    /// the values Reset assigns, so a fresh proxy and a just-reset one look the same to the
    /// getters.
    /// </summary>
    internal Eldelin_Broker_Api_Tidal_Proxy(global::Zalsabex.Broker.Remoting.IRemotingContext cx, long oid) {
        this._cx = cx;
        this._oid = oid;
    }
    
    /// <summary>
    /// MemberwiseClone makes a shallow copy. The clone shares _cx and _oid and refers to the same
    /// Username string and the same AvailableDesiredStreamFormat list object; the backing field
    /// values are copied as they stand at that moment. The cast succeeds because MemberwiseClone
    /// returns an object of this same runtime type.
    /// </summary>
    protected override global::Eldelin_Broker_Api_Tidal_Proxy Copy() {
        global::Eldelin_Broker_Api_Tidal_Proxy h = (global::Eldelin_Broker_Api_Tidal_Proxy) this.MemberwiseClone();
        return h;
    }
    
    /// <summary>
    /// Returns the stored context unchanged. IReferenceTypeProxy callers get the same instance that
    /// the methods below use for CallMethod, PutObject and GetObject.
    /// </summary>
    global::Zalsabex.Broker.Remoting.IRemotingContext global::Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context {
        get { return _cx; }
    }
    
    /// <summary>
    /// Returns the id given to the constructor. It is the same value every outgoing call passes to
    /// CallMethod.
    /// </summary>
    long global::Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId {
        get { return _oid; }
    }
    
    
    /// <summary>
    /// Cached property values. Each of these eleven fields is written by exactly one LocalId case
    /// in Populate, numbered 1 to 11 in the order the fields are declared here. The fields are
    /// written by no other code than Populate and Reset, and the getters read them only through
    /// Read.
    /// </summary>
    global::Zalsabex.Broker.Api.LoginStatus _backing__LoginStatus;
    string _backing__Username;
    bool _backing__SupportsDesiredStreamFormat;
    /// <summary>
    /// This is the only backing field decoded with _cx.GetObject instead of a primitive reader. It
    /// holds an object reference that may be null, either before the first Populate that carries
    /// LocalId 4 or after a later update that omits it.
    /// </summary>
    global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.TidalStreamFormat> _backing__AvailableDesiredStreamFormat;
    global::Zalsabex.Broker.Api.TidalStreamFormat _backing__DesiredStreamFormat;
    bool _backing__SupportsGetWorkLites;
    bool _backing__SupportsMasters;
    bool _backing__SupportsGenreBrowsing;
    bool _backing__TidalMaxEnabled;
    int _backing__FavoritesLimitBump;
    TidalFavoriteItemType _backing__FavoritesLimitItemType;
    
    /// <summary>
    /// Puts every field back to the value it had right after construction. Populate calls this
    /// before reading a non-initial update, so a property missing from that update reads as its
    /// default instead of keeping its previous value.
    /// </summary>
    internal void Reset() {
        _backing__LoginStatus = default(global::Zalsabex.Broker.Api.LoginStatus);
        _backing__Username = null;
        _backing__SupportsDesiredStreamFormat = false;
        _backing__AvailableDesiredStreamFormat = null;
        _backing__DesiredStreamFormat = default(global::Zalsabex.Broker.Api.TidalStreamFormat);
        _backing__SupportsGetWorkLites = false;
        _backing__SupportsMasters = false;
        _backing__SupportsGenreBrowsing = false;
        _backing__TidalMaxEnabled = false;
        _backing__FavoritesLimitBump = 0;
        _backing__FavoritesLimitItemType = default;
    }
    
    /// <summary>
    /// props maps each property id read from the buffer to a PropertyMapping, and its LocalId picks
    /// the field. initial is true for the first fill, which skips both the clear and the Changed
    /// event. r is the buffer and pos the read cursor. pos is advanced past every value and past
    /// the terminating zero id, so the caller can keep reading r after this returns.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref int pos) {
        // Calls WriteBarrier(false) and then Reset before any field is assigned, so the update
        // starts from an empty state. For example, if the previous state had Username set and this
        // update only carries LoginStatus, Username reads as null afterward.
        if (!initial) {
            WriteBarrier(false);
            Reset();
        }
        // Each pass reads one flex-int property id, and a zero id ends the loop, so zero is never
        // a property id. The id indexes props directly. props must therefore have an entry at
        // every id the peer sends; an id of props.Length or more throws IndexOutOfRangeException.
        for (int propid; (propid = RemotingUtils.ReadFlexInt(r, ref pos)) != 0; ) {
            PropertyMapping pm = props[propid];
            // The switch tests LocalId, not the id read from the buffer, so the numbering in the
            // buffer can differ from the local one. For example, if props[7].LocalId is 2, the
            // string read at that point is stored in Username.
            switch(pm.LocalId) {
            case 1:
                // The enum is carried as a plain integer and cast without any range check, so an
                // integer with no named LoginStatus member is stored as it is.
                this._backing__LoginStatus = (global::Zalsabex.Broker.Api.LoginStatus) RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 2:
                // The string is read as it arrives, and null is also possible for this field after
                // Reset.
                this._backing__Username = RemotingUtils.ReadString(r, ref pos);
                break;
            case 3:
                this._backing__SupportsDesiredStreamFormat = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 4:
                // GetObject advances pos past the whole encoded object. The cast then expects
                // exactly a DataList of TidalStreamFormat, and an object of another type throws
                // InvalidCastException.
                this._backing__AvailableDesiredStreamFormat = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.TidalStreamFormat>) _cx.GetObject(r, ref pos);
                break;
            case 5:
                // This is the same integer encoding that SetDesiredStreamFormat writes for its
                // target, so a value sent there comes back in this form when an update carries it.
                this._backing__DesiredStreamFormat = (global::Zalsabex.Broker.Api.TidalStreamFormat) RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 6:
                this._backing__SupportsGetWorkLites = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 7:
                this._backing__SupportsMasters = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 8:
                this._backing__SupportsGenreBrowsing = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 9:
                this._backing__TidalMaxEnabled = RemotingUtils.ReadBoolean(r, ref pos);
                break;
            case 10:
                // The integer is stored without a cast. This is the only int-typed property in the
                // set.
                this._backing__FavoritesLimitBump = RemotingUtils.ReadInteger(r, ref pos);
                break;
            case 11:
                this._backing__FavoritesLimitItemType = (TidalFavoriteItemType)RemotingUtils.ReadInteger(r, ref pos);
                break;
            // A LocalId outside 1 to 11 is consumed by pm.Skip, which moves pos past its value.
            // Without this, the next ReadFlexInt would start inside that value and read the wrong
            // id for the rest of the buffer.
            default:
                pm.Skip(r, ref pos);
                break;
            }
        }
        // Changed is raised once, after the terminator, so handlers see the full new state rather
        // than a half-updated one. The initial fill raises nothing. Each handler receives this
        // proxy, typed as Tidal.
        if (!initial) FireEvent(ChangedEvent, ch => ch(this));
    }
    
    /// <summary>
    /// The switch has no cases, so every eid reaches the throw. For example, eid 5 produces
    /// MissingEventException with the message "unknown event id: 5". pos is left unchanged.
    /// </summary>
    void global::Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos) {
        switch(eid) {
        }
        throw new MissingEventException("unknown event id: " + eid);
    }
    
    /// <summary>
    /// The field is static, so one Event object serves every instance of this class. AddHandler,
    /// RemoveHandler and FireEvent are each given this alongside it, and that is how the calls
    /// below reach it from a specific proxy.
    /// </summary>
    static global::Eldelin.Concurrency.Event<Action<global::Zalsabex.Broker.Api.Tidal>> ChangedEvent = new global::Eldelin.Concurrency.Event<Action<global::Zalsabex.Broker.Api.Tidal>>();
    /// <summary>
    /// Each of the eleven getters follows this shape: it hands Read a lambda that selects one
    /// backing field, rather than returning the field directly. A getter never contacts the remote
    /// object; it returns whatever the last Populate or Reset left.
    /// </summary>
    global::Zalsabex.Broker.Api.LoginStatus global::Zalsabex.Broker.Api.Tidal.LoginStatus { get {
        return this.Read(self => self._backing__LoginStatus);
    } }
    
    string global::Zalsabex.Broker.Api.Tidal.Username { get {
        return this.Read(self => self._backing__Username);
    } }
    
    bool global::Zalsabex.Broker.Api.Tidal.SupportsDesiredStreamFormat { get {
        return this.Read(self => self._backing__SupportsDesiredStreamFormat);
    } }
    
    /// <summary>
    /// Returns the list reference held in the field, not a copy.
    /// </summary>
    global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.TidalStreamFormat> global::Zalsabex.Broker.Api.Tidal.AvailableDesiredStreamFormat { get {
        return this.Read(self => self._backing__AvailableDesiredStreamFormat);
    } }
    
    /// <summary>
    /// Calling SetDesiredStreamFormat does not change this value. The field changes only when a
    /// later Populate carries LocalId 5.
    /// </summary>
    global::Zalsabex.Broker.Api.TidalStreamFormat global::Zalsabex.Broker.Api.Tidal.DesiredStreamFormat { get {
        return this.Read(self => self._backing__DesiredStreamFormat);
    } }
    
    bool global::Zalsabex.Broker.Api.Tidal.SupportsGetWorkLites { get {
        return this.Read(self => self._backing__SupportsGetWorkLites);
    } }
    
    bool global::Zalsabex.Broker.Api.Tidal.SupportsMasters { get {
        return this.Read(self => self._backing__SupportsMasters);
    } }
    
    bool global::Zalsabex.Broker.Api.Tidal.SupportsGenreBrowsing { get {
        return this.Read(self => self._backing__SupportsGenreBrowsing);
    } }
    
    bool global::Zalsabex.Broker.Api.Tidal.TidalMaxEnabled { get {
        return this.Read(self => self._backing__TidalMaxEnabled);
    } }
    
    int global::Zalsabex.Broker.Api.Tidal.FavoritesLimitBump { get {
        return this.Read(self => self._backing__FavoritesLimitBump);
    } }
    
    global::Zalsabex.Broker.Api.TidalFavoriteItemType global::Zalsabex.Broker.Api.Tidal.FavoritesLimitItemType { get {
        return this.Read(self => self._backing__FavoritesLimitItemType);
    } }
    
    /// <summary>
    /// Adding and removing handlers go through AddHandler and RemoveHandler with the shared static
    /// ChangedEvent. Handlers added here are the ones Populate's FireEvent invokes after a
    /// non-initial update.
    /// </summary>
    event System.Action<global::Zalsabex.Broker.Api.Tidal> global::Zalsabex.Broker.Api.Tidal.Changed {
        add {
            this.AddHandler(ChangedEvent, value);
        }
        remove {
            this.RemoveHandler(ChangedEvent, value);
        }
    }
    
    /// <summary>
    /// This method sends a single request and expects a reply without parsing it. One boolean is
    /// written, and whatever result the context returns, success or failure, is wrapped by new
    /// Result(result) with no IsSuccess check. If cb_result is null, the request is still sent and
    /// nothing is posted back.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.SetDisabled(bool disabled, global::Base.ResultCallback cb_result) {
        // Post receives the whole marshalling step as a delegate and supplies clientcx to it. The
        // reply callback captures that clientcx, so the caller's cb_result is delivered through
        // clientcx.Post instead of being invoked from inside CallMethod's callback.
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        // ToArray copies the bytes written so far into a new array. Disposing the stream at the
        // end of the using block therefore does not affect the array already handed to CallMethod.
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteBoolean(disabled, __k_);
        	// Method ids run from 984 to 1028, one per method and rising in declaration order, and
        	// each method always sends the same id. Changing an id or reordering the bytes written
        	// before this call changes what the request carries.
        	_cx.CallMethod(_oid, 984, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => { if (cb_result != null) clientcx.Post(() => cb_result(new Result(result))); }));
        
        
        }
        });
    }
    
    /// <summary>
    /// This method writes a single string and expects a single object in the reply. Its reply
    /// handling has two branches that the lookups for one performer, album or work repeat.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.StartOauth(string user_language, global::Base.ResultCallback<global::Zalsabex.Broker.Api.OauthTransactionFinisher> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteString(user_language, __k_);
        	// new Result(...) is built inside the posted lambda, so it is created when clientcx
        	// runs the action, not when the reply arrives. __ret_ is decoded before posting.
        	_cx.CallMethod(_oid, 985, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			// Decoding starts at offset 0 of the reply bytes, and GetObject reads one
        			// object. The explicit cast throws InvalidCastException if that object is not
        			// an OauthTransactionFinisher, while a null reference passes through the cast
        			// unchanged.
        			var __ret_ = (OauthTransactionFinisher) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<OauthTransactionFinisher>(__ret_)));
        		}
        		else {
        			// On failure the reply bytes are not read. Result<OauthTransactionFinisher> is
        			// built from the failed byte[] result, so whatever it carries reaches the
        			// caller in the typed result.
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<OauthTransactionFinisher>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// No arguments are written, so __k_.ToArray() yields a zero-length array. The reply is handled
    /// like SetDisabled's, wrapped without inspection.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.RetryOauth(global::Base.ResultCallback cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	
        	_cx.CallMethod(_oid, 986, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => { if (cb_result != null) clientcx.Post(() => cb_result(new Result(result))); }));
        
        
        }
        });
    }
    
    /// <summary>
    /// This uses the CallMethod overload with no callback. The caller gets no completion, result or
    /// failure, and nothing is posted to clientcx. ClearLogin, SyncLibrary, SyncPlaylists and
    /// ClearUserFeedCache have this same shape.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.PollOauth() {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => {
        using(MemoryStream __k_ = new MemoryStream()) {
        	
        	// The empty stream still produces a zero-length argument array. The only thing that
        	// differs between these no-reply calls is the method id.
        	_cx.CallMethod(_oid, 987, __k_.ToArray());
        }
        });
    }
    
    void global::Zalsabex.Broker.Api.Tidal.ClearLogin() {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => {
        using(MemoryStream __k_ = new MemoryStream()) {
        	
        	// Clearing the login does not touch the cached LoginStatus or Username here. Those
        	// change only when a Populate carrying them arrives.
        	_cx.CallMethod(_oid, 988, __k_.ToArray());
        }
        });
    }
    
    void global::Zalsabex.Broker.Api.Tidal.SyncLibrary() {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => {
        using(MemoryStream __k_ = new MemoryStream()) {
        	
        	// Like the other no-reply calls, this returns as soon as the request has been handed
        	// to CallMethod. Any completion of the sync can only be seen through later property
        	// updates or other calls.
        	_cx.CallMethod(_oid, 989, __k_.ToArray());
        }
        });
    }
    
    void global::Zalsabex.Broker.Api.Tidal.SyncPlaylists() {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => {
        using(MemoryStream __k_ = new MemoryStream()) {
        	
        	_cx.CallMethod(_oid, 990, __k_.ToArray());
        }
        });
    }
    
    void global::Zalsabex.Broker.Api.Tidal.ClearUserFeedCache() {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => {
        using(MemoryStream __k_ = new MemoryStream()) {
        	
        	// Sends the no-argument request with id 991 and no callback.
        	_cx.CallMethod(_oid, 991, __k_.ToArray());
        }
        });
    }
    
    /// <summary>
    /// The enum is written as its int value, the same integer form Populate reads for LocalId 5.
    /// For example, a target whose value is 2 goes out as the integer 2. The cached
    /// DesiredStreamFormat stays as it is until an update reports the new value.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.SetDesiredStreamFormat(global::Zalsabex.Broker.Api.TidalStreamFormat target, global::Base.ResultCallback cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger((int) target, __k_);
        	// The reply is wrapped without inspection, as in SetDisabled.
        	_cx.CallMethod(_oid, 992, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => { if (cb_result != null) clientcx.Post(() => cb_result(new Result(result))); }));
        
        
        }
        });
    }
    
    /// <summary>
    /// The id is written with WriteLong. The reply is decoded as a single Performer with the same
    /// two branches as StartOauth.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetPerformer(long performerid, global::Base.ResultCallback<global::Zalsabex.Broker.Api.Performer> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteLong(performerid, __k_);
        	_cx.CallMethod(_oid, 993, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (Performer) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<Performer>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<Performer>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// Writes the album id as a long and expects one Album object back, with a failure forwarded
    /// undecoded.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetAlbum(long albumid, global::Base.ResultCallback<global::Zalsabex.Broker.Api.Album> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteLong(albumid, __k_);
        	_cx.CallMethod(_oid, 994, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (Album) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<Album>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<Album>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// Writes the work id as a long and expects one Work object back, decoded and posted as in
    /// GetAlbum.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetWork(long workid, global::Base.ResultCallback<global::Zalsabex.Broker.Api.Work> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteLong(workid, __k_);
        	_cx.CallMethod(_oid, 995, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (Work) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<Work>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<Work>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// This is the only method that sends a collection. The count and the ids are wrapped between
    /// BeginLengthPrefix and EndLengthPrefix, and the reply is a framed list read element by
    /// element.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetWorkLites(IEnumerable<long> workids, global::Base.ResultCallback<IList<global::Zalsabex.Broker.Api.WorkLite>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	{ int __pos_ = RemotingUtils.BeginLengthPrefix(__k_);
        	// workids is enumerated twice, once by Count() and once by foreach. It must yield the
        	// same items both times, or the count written will not match the number of longs that
        	// follow. A null workids makes Count() throw ArgumentNullException inside the delegate
        	// given to Post.
        	RemotingUtils.WriteInteger(workids.Count(), __k_);
        	foreach (var ret in workids) { RemotingUtils.WriteLong(ret, __k_); }
        	// The position from BeginLengthPrefix is passed back once the count and every long
        	// have been written, so the prefix covers that whole block.
        	RemotingUtils.EndLengthPrefix(__k_, __pos_);
        	_cx.CallMethod(_oid, 996, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			// The first integer of the reply is read and discarded. Only the second, the
        			// element count, drives the loop.
        			RemotingUtils.ReadInteger(__r_, ref pos);
        			int sz = RemotingUtils.ReadInteger(__r_, ref pos);
        			// sz is used as the initial capacity. A negative sz makes the List constructor
        			// throw ArgumentOutOfRangeException. A zero sz skips the loop and delivers an
        			// empty list.
        			var __ret_ = new List<Zalsabex.Broker.Api.WorkLite>(sz);
        			// The loop stops when i equals sz, and each GetObject advances pos past one
        			// object. For example, with sz 3, the loop reads three WorkLite objects in
        			// reply order and adds them at indexes 0, 1 and 2.
        			for (int i = 0; i != sz; ++i) {
        				var ret = (Zalsabex.Broker.Api.WorkLite) _cx.GetObject(__r_, ref pos);
        				__ret_.Add(ret); }
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.WorkLite>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<Zalsabex.Broker.Api.WorkLite>>(result))); }}));
        }
        }
        });
    }
    
    /// <summary>
    /// This is the paged shape: offset and then count are written as two integers, in that order.
    /// The reply is one PartialList object decoded by a single GetObject, not a framed list read
    /// element by element. The other methods taking offset and count below follow it, differing in
    /// id and element type.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetPromotions(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.TidalPromotion>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	// The values are written without any range check, and negative or zero values are sent
        	// as they are.
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 997, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TidalPromotion>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TidalPromotion>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TidalPromotion>>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// These paged Playlist methods differ only in their method id: GetNewPlaylists through
    /// GetEssentialPlaylists (998 to 1003), 1010 to 1012, 1025 and 1026.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetNewPlaylists(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.Playlist>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 998, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// Paged Playlist request with id 999; the reply is handled exactly as in GetNewPlaylists.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetRecommendedPlaylists(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.Playlist>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 999, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// Paged Playlist request with id 1000, with the same offset, count and PartialList handling.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetExclusivePlaylists(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.Playlist>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1000, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(result))); }}));
        
        }
        });
    }
    
    void global::Zalsabex.Broker.Api.Tidal.GetMastersPlaylists(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.Playlist>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1001, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(result))); }}));
        
        }
        });
    }
    
    void global::Zalsabex.Broker.Api.Tidal.GetPopularPlaylists(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.Playlist>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1002, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(result))); }}));
        
        }
        });
    }
    
    void global::Zalsabex.Broker.Api.Tidal.GetEssentialPlaylists(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.Playlist>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1003, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// Same paged shape, but the reply is cast to a PartialList of AlbumLite. The cast throws
    /// InvalidCastException if the decoded object has a different element type.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetNewAlbums(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.AlbumLite>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1004, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>>(result))); }}));
        
        }
        });
    }
    
    void global::Zalsabex.Broker.Api.Tidal.GetRecommendedAlbums(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.AlbumLite>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1005, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>>(result))); }}));
        
        }
        });
    }
    
    void global::Zalsabex.Broker.Api.Tidal.GetTopAlbums(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.AlbumLite>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1006, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// Paged request whose reply is a PartialList of TrackLite. The track variants use ids 1007 to
    /// 1009, 1014 and 1017.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetNewTracks(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.TrackLite>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1007, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TrackLite>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TrackLite>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TrackLite>>(result))); }}));
        
        }
        });
    }
    
    void global::Zalsabex.Broker.Api.Tidal.GetRecommendedTracks(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.TrackLite>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1008, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TrackLite>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TrackLite>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TrackLite>>(result))); }}));
        
        }
        });
    }
    
    void global::Zalsabex.Broker.Api.Tidal.GetTopTracks(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.TrackLite>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1009, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TrackLite>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TrackLite>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TrackLite>>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// Paged Playlist request with id 1010, shaped exactly like GetNewPlaylists.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetHiResHeadphoneClassicsPlaylists(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.Playlist>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1010, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(result))); }}));
        
        }
        });
    }
    
    void global::Zalsabex.Broker.Api.Tidal.GetRecentlyUpdatedPlaylists(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.Playlist>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1011, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(result))); }}));
        
        }
        });
    }
    
    void global::Zalsabex.Broker.Api.Tidal.GetForgottenFavoritePlaylists(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.Playlist>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1012, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// The AlbumLite variants without a genre argument use ids 1004 to 1006, 1013, 1015 and 1018.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetRisingAlbums(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.AlbumLite>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1013, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>>(result))); }}));
        
        }
        });
    }
    
    void global::Zalsabex.Broker.Api.Tidal.GetRisingTracks(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.TrackLite>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1014, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TrackLite>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TrackLite>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TrackLite>>(result))); }}));
        
        }
        });
    }
    
    void global::Zalsabex.Broker.Api.Tidal.GetFavoriteAlbums(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.AlbumLite>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1015, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// This is the only request here whose reply is a PartialList of PerformerLite.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetFavoriteArtists(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.PerformerLite>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1016, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.PerformerLite>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.PerformerLite>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.PerformerLite>>(result))); }}));
        
        }
        });
    }
    
    void global::Zalsabex.Broker.Api.Tidal.GetFavoriteTracks(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.TrackLite>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1017, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TrackLite>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TrackLite>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TrackLite>>(result))); }}));
        
        }
        });
    }
    
    void global::Zalsabex.Broker.Api.Tidal.GetMastersAlbums(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.AlbumLite>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1018, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// The genre object is written with PutObject before the two paging integers. The order genre,
    /// offset, count must match what the remote method reads, or the arguments will be misread.
    /// This order is also used by GetGenreAlbums and GetGenreTracks, and GetMoodPlaylists uses it
    /// with a mood.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetGenrePlaylists(global::Zalsabex.Broker.Api.TidalGenre genre, int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.Playlist>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	// PutObject writes the object argument using the context's encoding, and the third
        	// argument is passed as false in every call here.
        	_cx.PutObject(genre, __k_, false);
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1019, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// No arguments are sent. The reply is a framed list, read like GetWorkLites's: one discarded
    /// integer, a count, then that many TidalGenre objects. The genres returned are the type that
    /// GetGenrePlaylists, GetGenreAlbums and GetGenreTracks take.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetGenres(global::Base.ResultCallback<IList<global::Zalsabex.Broker.Api.TidalGenre>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	
        	_cx.CallMethod(_oid, 1020, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			// The first integer is skipped here as well, and reading the count without it
        			// would take the wrong value as sz.
        			RemotingUtils.ReadInteger(__r_, ref pos);
        			int sz = RemotingUtils.ReadInteger(__r_, ref pos);
        			var __ret_ = new List<global::Zalsabex.Broker.Api.TidalGenre>(sz);
        			for (int i = 0; i != sz; ++i) {
        				var ret = (global::Zalsabex.Broker.Api.TidalGenre) _cx.GetObject(__r_, ref pos);
        				__ret_.Add(ret); }
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<global::Zalsabex.Broker.Api.TidalGenre>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<global::Zalsabex.Broker.Api.TidalGenre>>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// This is the genre-filtered AlbumLite page, with the genre written before offset and count.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetGenreAlbums(global::Zalsabex.Broker.Api.TidalGenre genre, int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.AlbumLite>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	_cx.PutObject(genre, __k_, false);
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1021, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.AlbumLite>>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// This is the genre-filtered TrackLite page, with its arguments in the same order as the other
    /// genre calls.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetGenreTracks(global::Zalsabex.Broker.Api.TidalGenre genre, int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.TrackLite>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	_cx.PutObject(genre, __k_, false);
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1022, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TrackLite>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TrackLite>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.TrackLite>>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// No arguments are sent. The reply is a framed list of TidalMood objects, read as in
    /// GetGenres, and each mood is of the type GetMoodPlaylists takes.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetMoods(global::Base.ResultCallback<IList<global::Zalsabex.Broker.Api.TidalMood>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	
        	_cx.CallMethod(_oid, 1023, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			// The leading integer is discarded, and only the following count sizes the
        			// list.
        			RemotingUtils.ReadInteger(__r_, ref pos);
        			int sz = RemotingUtils.ReadInteger(__r_, ref pos);
        			var __ret_ = new List<global::Zalsabex.Broker.Api.TidalMood>(sz);
        			for (int i = 0; i != sz; ++i) {
        				var ret = (global::Zalsabex.Broker.Api.TidalMood) _cx.GetObject(__r_, ref pos);
        				__ret_.Add(ret); }
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<global::Zalsabex.Broker.Api.TidalMood>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<global::Zalsabex.Broker.Api.TidalMood>>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// The mood object is written first with PutObject, followed by offset and count, as in
    /// GetGenrePlaylists.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetMoodPlaylists(global::Zalsabex.Broker.Api.TidalMood mood, int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.Playlist>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	_cx.PutObject(mood, __k_, false);
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1024, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// Paged Playlist request with id 1025, with no extra arguments.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetDailyMixes(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.Playlist>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1025, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// Paged Playlist request with id 1026, handled the same way as GetDailyMixes.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetHistoryMixes(int offset, int count, global::Base.ResultCallback<PartialList<global::Zalsabex.Broker.Api.Playlist>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteInteger(offset, __k_);
        	RemotingUtils.WriteInteger(count, __k_);
        	_cx.CallMethod(_oid, 1026, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			var __ret_ = (global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>) _cx.GetObject(__r_, ref pos);
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.PartialList<global::Zalsabex.Broker.Api.Playlist>>(result))); }}));
        
        }
        });
    }
    
    /// <summary>
    /// The performer id goes out as a long, like in GetPerformer. The reply is not paged: it is a
    /// framed list of AlbumLite objects, read with the discarded leading integer and a count, as in
    /// GetGenres.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetPerformerMainAlbumLites(long performerid, global::Base.ResultCallback<IList<global::Zalsabex.Broker.Api.AlbumLite>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	RemotingUtils.WriteLong(performerid, __k_);
        	_cx.CallMethod(_oid, 1027, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			// The first integer is skipped; the second, read next, is sz.
        			RemotingUtils.ReadInteger(__r_, ref pos);
        			int sz = RemotingUtils.ReadInteger(__r_, ref pos);
        			var __ret_ = new List<global::Zalsabex.Broker.Api.AlbumLite>(sz);
        			for (int i = 0; i != sz; ++i) {
        				// Each element is decoded and cast in turn. An element of another type
        				// throws InvalidCastException partway through, and the callback is then
        				// never posted.
        				var ret = (global::Zalsabex.Broker.Api.AlbumLite) _cx.GetObject(__r_, ref pos);
        				__ret_.Add(ret); }
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<global::Zalsabex.Broker.Api.AlbumLite>>(__ret_)));
        		}
        		else {
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<global::Zalsabex.Broker.Api.AlbumLite>>(result))); }}));
        
        }
        });
    }
    
    
    /// <summary>
    /// The playlist id is written as a Sooid. The reply is a framed list of every track, with no
    /// paging, read like GetPerformerMainAlbumLites's.
    /// </summary>
    void global::Zalsabex.Broker.Api.Tidal.GetPlaylistTrackLites(Sooid playlistid, global::Base.ResultCallback<IList<global::Zalsabex.Broker.Api.TrackLite>> cb_result) {
        SharedObject<Eldelin_Broker_Api_Tidal_Proxy, RemotingThread>.Post(clientcx => { 
        using(MemoryStream __k_ = new MemoryStream()) {
        	// This is the only argument in the class written with WriteSooid; every other id
        	// argument goes out through WriteLong.
        	RemotingUtils.WriteSooid(playlistid, __k_);
        	_cx.CallMethod(_oid, 1028, __k_.ToArray(), new Base.ResultCallback<byte[]>(result => {
        		if (result.IsSuccess) {
        			int pos = 0;
        			byte[] __r_ = result.Value;
        			// The reply framing matches GetPerformerMainAlbumLites: the leading integer is
        			// discarded, then the count is read.
        			RemotingUtils.ReadInteger(__r_, ref pos);
        			int sz = RemotingUtils.ReadInteger(__r_, ref pos);
        			// The capacity comes from the count just read, so a zero count gives an empty
        			// list and a negative one makes the List constructor throw
        			// ArgumentOutOfRangeException.
        			var __ret_ = new List<global::Zalsabex.Broker.Api.TrackLite>(sz);
        			for (int i = 0; i != sz; ++i) {
        				var ret = (global::Zalsabex.Broker.Api.TrackLite) _cx.GetObject(__r_, ref pos);
        				__ret_.Add(ret); }
        			// Decoding finishes before the post, so clientcx only builds the Result and
        			// calls cb_result. If cb_result is null, the decoded list is dropped.
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<global::Zalsabex.Broker.Api.TrackLite>>(__ret_)));
        		}
        		else {
        			// On failure the reply bytes are not read, and the failed result is carried
        			// into the typed Result as in every other list call.
        			if (cb_result != null) clientcx.Post(() => cb_result(new Result<IList<global::Zalsabex.Broker.Api.TrackLite>>(result))); }}));
        
        }
        });
    }

}
