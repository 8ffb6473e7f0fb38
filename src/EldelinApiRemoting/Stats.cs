/*
 * Two client-side proxy classes that mirror remote profile statistics and listening-history
 * objects. Each holds a remoting context and a remote object id. Each fills its cached fields from
 * a binary property stream in Populate. It exposes those fields through its interface getters, and
 * it forwards method calls as numbered remote calls. Updates after the first one clear every
 * field, decode the new values, and then raise a Changed event that is shared by all instances of
 * the class.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;
using Eldelin.Concurrency;
using Zalsabex.Broker.Api;
using Base;


/// <summary>
/// Proxy for a remote profile-statistics object; all state is a local snapshot refreshed only
/// through Populate, and the getters never contact the remote side.
/// </summary>
public class Eldelin_Broker_Api_ProfileStats_Proxy : SharedObject<Eldelin_Broker_Api_ProfileStats_Proxy,RemotingThread>, IReferenceTypeProxy, global::Zalsabex.Broker.Api.ProfileStats {
    /// <summary>
    /// Static, so one event registry serves every instance of this proxy class; handlers receive
    /// the specific instance that changed.
    /// </summary>
    private static Event<Action<global::Zalsabex.Broker.Api.ProfileStats>> Eldelin_Broker_Api_ProfileStats_ChangedEvent = new Event<Action<global::Zalsabex.Broker.Api.ProfileStats>>();
    /// <summary>
    /// Context and object id are fixed at construction and together address the remote object in
    /// every outgoing call.
    /// </summary>
    private readonly IRemotingContext _cx;
    private readonly Int64 _oid;
    /// <summary>
    /// Snapshot fields written only by Populate and Reset; DataList fields hold whatever object the
    /// context decodes and stay null until a populate sets them.
    /// </summary>
    private bool _backing__Eldelin_Broker_Api_ProfileStats_isprofileempty;
    private string _backing__Eldelin_Broker_Api_ProfileStats_period;
    private global::Zalsabex.Broker.Api.DataList<String> _backing__Eldelin_Broker_Api_ProfileStats_validperiods;
    private global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.PerformerLite>> _backing__Eldelin_Broker_Api_ProfileStats_topperformers;
    private Int32 _backing__Eldelin_Broker_Api_ProfileStats_maxperformerplaytimeminutes;
    private global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.AlbumLite>> _backing__Eldelin_Broker_Api_ProfileStats_topalbums;
    private Int32 _backing__Eldelin_Broker_Api_ProfileStats_maxalbumplaytimeminutes;
    private global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.BrowserGenre>> _backing__Eldelin_Broker_Api_ProfileStats_genres;

    internal Eldelin_Broker_Api_ProfileStats_Proxy(IRemotingContext cx, Int64 oid) {
        _cx = cx;
        _oid = oid;
    }

    /// <summary>
    /// MemberwiseClone is a shallow copy, so a clone shares the same DataList instances and the
    /// same context as the original.
    /// </summary>
    protected override Eldelin_Broker_Api_ProfileStats_Proxy Copy() {
        var clone = (Eldelin_Broker_Api_ProfileStats_Proxy)base.MemberwiseClone ();
        return clone;
    }

    IRemotingContext IReferenceTypeProxy. Context { get { return _cx; } }
    Int64 IReferenceTypeProxy. ObjectId { get { return _oid; } }

    /// <summary>
    /// Puts every cached field back to its type default (false, null or 0) so a non-initial
    /// populate starts from an empty snapshot.
    /// </summary>
    internal void Reset() {
	    _backing__Eldelin_Broker_Api_ProfileStats_isprofileempty = default(bool);
	    _backing__Eldelin_Broker_Api_ProfileStats_period = default(string);
	    _backing__Eldelin_Broker_Api_ProfileStats_validperiods = default(global::Zalsabex.Broker.Api.DataList<String>);
	    _backing__Eldelin_Broker_Api_ProfileStats_topperformers = default(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.PerformerLite>>);
	    _backing__Eldelin_Broker_Api_ProfileStats_maxperformerplaytimeminutes = default(Int32);
	    _backing__Eldelin_Broker_Api_ProfileStats_topalbums = default(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.AlbumLite>>);
	    _backing__Eldelin_Broker_Api_ProfileStats_maxalbumplaytimeminutes = default(Int32);
	    _backing__Eldelin_Broker_Api_ProfileStats_genres = default(global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.BrowserGenre>>);
    }

    /// <summary>
    /// Reads pairs of property id and value from r, starting at pos, until an id of 0 is read; pos
    /// is left just past that terminator so the caller can continue decoding.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref Int32 pos) {
        // On updates, the write barrier comes before Reset so the clearing and the new values
        // count as one write; a property absent from the update therefore reads as its default
        // afterwards, e.g. an update carrying only period leaves MaxAlbumPlayTimeMinutes at 0.
        if(!initial) {
        	base.WriteBarrier(false);
	        Reset();
	    }
	    int id;
        // Zero is the terminator, so a wire id of 0 never reaches the props lookup and a stream
        // that is only a 0 changes nothing beyond the reset.
        while((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            // The wire id indexes the mapping table, and LocalId chooses the field, so the
            // sender's numbering can differ from the case numbers below.
            var m = props[id]; 
            switch(m.LocalId) {
            	case 1:
            		// isprofileempty
            		_backing__Eldelin_Broker_Api_ProfileStats_isprofileempty = RemotingUtils.ReadBoolean(r, ref pos);
            		break;
            	case 2:
            		// period
			        _backing__Eldelin_Broker_Api_ProfileStats_period = RemotingUtils.ReadString(r, ref pos);
            		break;
            	case 3:
            		// validperiods
			        _backing__Eldelin_Broker_Api_ProfileStats_validperiods = (global::Zalsabex.Broker.Api.DataList<String>)_cx.GetObject(r, ref pos);
            		break;
            	case 4:
            		// topperformers
			        _backing__Eldelin_Broker_Api_ProfileStats_topperformers = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.PerformerLite>>)_cx.GetObject(r, ref pos);
            		break;
            	case 5:
            		// maxperformerplaytimeminutes
			        _backing__Eldelin_Broker_Api_ProfileStats_maxperformerplaytimeminutes = RemotingUtils.ReadInteger(r, ref pos);
            		break;
            	case 6:
            		// topalbums
			        _backing__Eldelin_Broker_Api_ProfileStats_topalbums = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.AlbumLite>>)_cx.GetObject(r, ref pos);
            		break;
            	case 7:
            		// maxalbumplaytimeminutes
			        _backing__Eldelin_Broker_Api_ProfileStats_maxalbumplaytimeminutes = RemotingUtils.ReadInteger(r, ref pos);
            		break;
            	case 8:
            		// genres
			        _backing__Eldelin_Broker_Api_ProfileStats_genres = (global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.BrowserGenre>>)_cx.GetObject(r, ref pos);
            		break;
            	// Properties this proxy has no case for are skipped by their mapping, which
            	// advances pos so the following ids stay aligned.
            	default:
                    m.Skip(r, ref pos);
                    break;
            }
        }
	    // Only updates notify listeners; the initial fill runs without raising Changed.
	    if(!initial) {
		    base.FireEvent(Eldelin_Broker_Api_ProfileStats_ChangedEvent, h => h(this));
	    }
    }

    /// <summary>
    /// This type declares no remote events, so every incoming event id ends in
    /// MissingEventException.
    /// </summary>
    void IReferenceTypeProxy. NotifyEvent(int eid, byte[] r, ref Int32 pos) {
        switch(eid) {
            default: throw new MissingEventException("unknown event id: " + eid);
        }
    }

    /// <summary>
    /// Subscriptions go to the static registry through the base class, so add and remove affect
    /// that shared registry rather than a per-instance list.
    /// </summary>
    event Action<global::Zalsabex.Broker.Api.ProfileStats> global::Zalsabex.Broker.Api.ProfileStats. Changed {
		add { base.AddHandler(Eldelin_Broker_Api_ProfileStats_ChangedEvent, value); }
		remove { base.RemoveHandler(Eldelin_Broker_Api_ProfileStats_ChangedEvent, value); }
	}
  

    /// <summary>
    /// Fire-and-forget: the call is posted, sends remote method 774 with no arguments and registers
    /// no result callback.
    /// </summary>
    void global::Zalsabex.Broker.Api.ProfileStats. Discard() {
        Post((clientcx) => {
            using(var memstrm = new MemoryStream()) {
                // Nothing is written to the stream, so the payload is an empty byte array.
                _cx.CallMethod(_oid, 774, memstrm.ToArray());
            }
        });
    }
    /// <summary>
    /// Each getter returns the current snapshot value through the base Read helper; before any
    /// populate the values are the field defaults.
    /// </summary>
    bool global::Zalsabex.Broker.Api.ProfileStats. IsProfileEmpty { get { return Read(self => self._backing__Eldelin_Broker_Api_ProfileStats_isprofileempty); } }
    string global::Zalsabex.Broker.Api.ProfileStats. Period { get { return Read(self => self._backing__Eldelin_Broker_Api_ProfileStats_period); } }
    global::Zalsabex.Broker.Api.DataList<String> global::Zalsabex.Broker.Api.ProfileStats. ValidPeriods { get { return Read(self => self._backing__Eldelin_Broker_Api_ProfileStats_validperiods); } }
    global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.PerformerLite>> global::Zalsabex.Broker.Api.ProfileStats. TopPerformers { get { return Read(self => self._backing__Eldelin_Broker_Api_ProfileStats_topperformers); } }
    int global::Zalsabex.Broker.Api.ProfileStats. MaxPerformerPlayTimeMinutes { get { return Read(self => self._backing__Eldelin_Broker_Api_ProfileStats_maxperformerplaytimeminutes); } }
    global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.AlbumLite>> global::Zalsabex.Broker.Api.ProfileStats. TopAlbums { get { return Read(self => self._backing__Eldelin_Broker_Api_ProfileStats_topalbums); } }
    int global::Zalsabex.Broker.Api.ProfileStats. MaxAlbumPlayTimeMinutes { get { return Read(self => self._backing__Eldelin_Broker_Api_ProfileStats_maxalbumplaytimeminutes); } }
    global::Zalsabex.Broker.Api.DataList<global::Zalsabex.Broker.Api.HistogramItem<global::Zalsabex.Broker.Api.BrowserGenre>> global::Zalsabex.Broker.Api.ProfileStats. Genres { get { return Read(self => self._backing__Eldelin_Broker_Api_ProfileStats_genres); } }
}
/// <summary>
/// Proxy for a remote listening-history object, built like the statistics proxy but adding a remote
/// query for per-day details.
/// </summary>
public class Eldelin_Broker_Api_ProfileListening_Proxy : SharedObject<Eldelin_Broker_Api_ProfileListening_Proxy,RemotingThread>, IReferenceTypeProxy, global::Zalsabex.Broker.Api.ProfileListening {
    /// <summary>
    /// Shared by every listening proxy instance, like the statistics proxy's event.
    /// </summary>
    private static Event<Action<global::Zalsabex.Broker.Api.ProfileListening>> Eldelin_Broker_Api_ProfileListening_ChangedEvent = new Event<Action<global::Zalsabex.Broker.Api.ProfileListening>>();
    private readonly IRemotingContext _cx;
    private readonly Int64 _oid;
    /// <summary>
    /// Per-day and per-week lists and their dates arrive as decoded objects; the totals and maxima
    /// are plain integers.
    /// </summary>
    private global::Zalsabex.Broker.Api.DataList<Int32> _backing__Eldelin_Broker_Api_ProfileListening_dailyplaytimeminutes;
    private global::Zalsabex.Broker.Api.DataList<DateTime> _backing__Eldelin_Broker_Api_ProfileListening_dates;
    private global::Zalsabex.Broker.Api.DataList<Int32> _backing__Eldelin_Broker_Api_ProfileListening_weeklyplaytimeminutes;
    private Int32 _backing__Eldelin_Broker_Api_ProfileListening_totalplaytimeminutes;
    private Int32 _backing__Eldelin_Broker_Api_ProfileListening_maxdailyplaytimeminutes;
    private Int32 _backing__Eldelin_Broker_Api_ProfileListening_maxweeklyplaytimeminutes;

    internal Eldelin_Broker_Api_ProfileListening_Proxy(IRemotingContext cx, Int64 oid) {
        _cx = cx;
        _oid = oid;
    }

    protected override Eldelin_Broker_Api_ProfileListening_Proxy Copy() {
        var clone = (Eldelin_Broker_Api_ProfileListening_Proxy)base.MemberwiseClone ();
        return clone;
    }

    IRemotingContext IReferenceTypeProxy. Context { get { return _cx; } }
    Int64 IReferenceTypeProxy. ObjectId { get { return _oid; } }

    internal void Reset() {
	    _backing__Eldelin_Broker_Api_ProfileListening_dailyplaytimeminutes = default(global::Zalsabex.Broker.Api.DataList<Int32>);
	    _backing__Eldelin_Broker_Api_ProfileListening_dates = default(global::Zalsabex.Broker.Api.DataList<DateTime>);
	    _backing__Eldelin_Broker_Api_ProfileListening_weeklyplaytimeminutes = default(global::Zalsabex.Broker.Api.DataList<Int32>);
	    _backing__Eldelin_Broker_Api_ProfileListening_totalplaytimeminutes = default(Int32);
	    _backing__Eldelin_Broker_Api_ProfileListening_maxdailyplaytimeminutes = default(Int32);
	    _backing__Eldelin_Broker_Api_ProfileListening_maxweeklyplaytimeminutes = default(Int32);
    }

    /// <summary>
    /// Same stream format and reset-then-fire rule as the statistics proxy, but LocalId 1 to 6 map
    /// to the listening fields.
    /// </summary>
    internal void Populate(PropertyMapping[] props, bool initial, byte[] r, ref Int32 pos) {
        if(!initial) {
        	base.WriteBarrier(false);
	        Reset();
	    }
	    int id;
        while((id = RemotingUtils.ReadFlexInt(r, ref pos)) != 0) {
            var m = props[id]; 
            switch(m.LocalId) {
            	case 1:
            		// dailyplaytimeminutes
			        _backing__Eldelin_Broker_Api_ProfileListening_dailyplaytimeminutes = (global::Zalsabex.Broker.Api.DataList<Int32>)_cx.GetObject(r, ref pos);
            		break;
            	case 2:
            		// dates
			        _backing__Eldelin_Broker_Api_ProfileListening_dates = (global::Zalsabex.Broker.Api.DataList<DateTime>)_cx.GetObject(r, ref pos);
            		break;
            	case 3:
            		// weeklyplaytimeminutes
			        _backing__Eldelin_Broker_Api_ProfileListening_weeklyplaytimeminutes = (global::Zalsabex.Broker.Api.DataList<Int32>)_cx.GetObject(r, ref pos);
            		break;
            	case 4:
            		// totalplaytimeminutes
			        _backing__Eldelin_Broker_Api_ProfileListening_totalplaytimeminutes = RemotingUtils.ReadInteger(r, ref pos);
            		break;
            	case 5:
            		// maxdailyplaytimeminutes
			        _backing__Eldelin_Broker_Api_ProfileListening_maxdailyplaytimeminutes = RemotingUtils.ReadInteger(r, ref pos);
            		break;
            	case 6:
            		// maxweeklyplaytimeminutes
			        _backing__Eldelin_Broker_Api_ProfileListening_maxweeklyplaytimeminutes = RemotingUtils.ReadInteger(r, ref pos);
            		break;
            	default:
                    m.Skip(r, ref pos);
                    break;
            }
        }
	    if(!initial) {
		    base.FireEvent(Eldelin_Broker_Api_ProfileListening_ChangedEvent, h => h(this));
	    }
    }

    /// <summary>
    /// No remote events are defined here either, so any event id throws.
    /// </summary>
    void IReferenceTypeProxy. NotifyEvent(int eid, byte[] r, ref Int32 pos) {
        switch(eid) {
            default: throw new MissingEventException("unknown event id: " + eid);
        }
    }

    event Action<global::Zalsabex.Broker.Api.ProfileListening> global::Zalsabex.Broker.Api.ProfileListening. Changed {
		add { base.AddHandler(Eldelin_Broker_Api_ProfileListening_ChangedEvent, value); }
		remove { base.RemoveHandler(Eldelin_Broker_Api_ProfileListening_ChangedEvent, value); }
	}
    /// <summary>
    /// Requests details for a range of day indexes; the result is not cached in this proxy and
    /// reaches the caller only through cb_result.
    /// </summary>
    void global::Zalsabex.Broker.Api.ProfileListening. GetDetails(Int32 firstdayidx, Int32 lastdayidx, ResultCallback<global::Zalsabex.Broker.Api.ProfileListeningDetails> cb_result) {
        Post((clientcx) => {
            using(var memstrm = new MemoryStream()) {
                // Arguments are written in a fixed order (first day, then last day), which the
                // remote method 772 reads positionally.
                RemotingUtils.WriteInteger(firstdayidx, memstrm);
                RemotingUtils.WriteInteger(lastdayidx, memstrm);
                // The response lambda runs when the remote call completes and turns the raw reply
                // into a typed Result.
                _cx.CallMethod(_oid, 772, memstrm.ToArray(), (result) => {
	                if(result.IsSuccess) {
		                	// The reply buffer holds only the returned object, so decoding starts
		                	// at offset 0.
		                	var pos = (Int32)0;
		                	var r = result.Value;
		                    var ret = (global::Zalsabex.Broker.Api.ProfileListeningDetails)_cx.GetObject(r, ref pos);
			                // Delivery goes back through clientcx rather than direct invocation;
			                // with a null cb_result the reply is still decoded but dropped.
			                if(cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.ProfileListeningDetails>(ret)) );
	                } else {
		                // On failure the original result is wrapped, so the callback gets the
		                // failure instead of a value.
		                if(cb_result != null) clientcx.Post(() => cb_result(new Result<global::Zalsabex.Broker.Api.ProfileListeningDetails>(result)) );
	                }
                });
            }
        });
    }
    /// <summary>
    /// Same fire-and-forget pattern as the statistics Discard, but with remote method 773.
    /// </summary>
    void global::Zalsabex.Broker.Api.ProfileListening. Discard() {
        Post((clientcx) => {
            using(var memstrm = new MemoryStream()) {
                _cx.CallMethod(_oid, 773, memstrm.ToArray());
            }
        });
    }
    /// <summary>
    /// Snapshot getters; the values change only when Populate runs, and each update raises Changed
    /// once after all fields are read.
    /// </summary>
    global::Zalsabex.Broker.Api.DataList<Int32> global::Zalsabex.Broker.Api.ProfileListening. DailyPlayTimeMinutes { get { return Read(self => self._backing__Eldelin_Broker_Api_ProfileListening_dailyplaytimeminutes); } }
    global::Zalsabex.Broker.Api.DataList<DateTime> global::Zalsabex.Broker.Api.ProfileListening. Dates { get { return Read(self => self._backing__Eldelin_Broker_Api_ProfileListening_dates); } }
    global::Zalsabex.Broker.Api.DataList<Int32> global::Zalsabex.Broker.Api.ProfileListening. WeeklyPlayTimeMinutes { get { return Read(self => self._backing__Eldelin_Broker_Api_ProfileListening_weeklyplaytimeminutes); } }
    int global::Zalsabex.Broker.Api.ProfileListening. TotalPlayTimeMinutes { get { return Read(self => self._backing__Eldelin_Broker_Api_ProfileListening_totalplaytimeminutes); } }
    int global::Zalsabex.Broker.Api.ProfileListening. MaxDailyPlayTimeMinutes { get { return Read(self => self._backing__Eldelin_Broker_Api_ProfileListening_maxdailyplaytimeminutes); } }
    int global::Zalsabex.Broker.Api.ProfileListening. MaxWeeklyPlayTimeMinutes { get { return Read(self => self._backing__Eldelin_Broker_Api_ProfileListening_maxweeklyplaytimeminutes); } }
}
