/// <summary>
/// Mirrors one remote filter object, named by a context and object id, as a local read-only
/// snapshot kept in backing fields. The remoting layer calls Populate with encoded property
/// records. Populate decodes each known property into its field, skips unknown ones and, on
/// updates, raises Changed. Property getters read those fields through the base class's Read.
/// SetEnabled is queued through the base Post, encoded and sent with CallMethod, and its result is
/// posted back to the caller's context.
/// </summary>
public class Eldelin_Broker_Api_PEQFilter_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQFilter_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.PEQFilter
{
    internal Eldelin_Broker_Api_PEQFilter_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }
    
    /// <summary>
    /// MemberwiseClone makes a shallow copy, so the clone shares the same context, object id and
    /// nested proxy references rather than duplicating them.
    /// </summary>
    protected override Eldelin_Broker_Api_PEQFilter_Proxy Copy()
    {
        Eldelin_Broker_Api_PEQFilter_Proxy r = (Eldelin_Broker_Api_PEQFilter_Proxy) MemberwiseClone();
        return r;
    }
        
	/// <summary>
	/// Static, so one Event instance serves every filter proxy; AddHandler, RemoveHandler and
	/// FireEvent receive it together with this instance.
	/// </summary>
	private static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.PEQFilter>> Eldelin_Broker_Api_PEQFilter_ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.PEQFilter>>();
	/// <summary>
	/// Passed to FireEvent so each handler receives this proxy as the changed filter.
	/// </summary>
	private void InvokeChangedHandler(System.Action<Zalsabex.Broker.Api.PEQFilter> h) => h(this);

	Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
	{
		get
		{
			return this._cx;
		}
	}

	long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
	{
		get
		{
			return this._oid;
		}
	}
	
	/// <summary>
	/// The context and id are fixed at construction and passed on every CallMethod, so a proxy
	/// always addresses the same remote object.
	/// </summary>
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	
	private readonly long _oid;
    
    /// <summary>
    /// Returns every property to its type default: false for the flag, null for the object
    /// references.
    /// </summary>
    internal void Reset()
    {
	    _backing__Eldelin_Broker_Api_PEQFilter_isenabled = false;
	    _backing__Eldelin_Broker_Api_PEQFilter_parametricequalizer = default(Zalsabex.Broker.Api.PEQParametricEqualizer);
	    _backing__Eldelin_Broker_Api_PEQFilter_delay = default(Zalsabex.Broker.Api.PEQDelay);
	    _backing__Eldelin_Broker_Api_PEQFilter_sos = default(Zalsabex.Broker.Api.PEQSOS);
	    _backing__Eldelin_Broker_Api_PEQFilter_remix = default(Zalsabex.Broker.Api.PEQRemix);
	    _backing__Eldelin_Broker_Api_PEQFilter_gain = default(Zalsabex.Broker.Api.PEQGain);
	    _backing__Eldelin_Broker_Api_PEQFilter_invertphase = default(Zalsabex.Broker.Api.PEQInvertPhase);
	    _backing__Eldelin_Broker_Api_PEQFilter_mute = default(Zalsabex.Broker.Api.PEQMute);
    }
    
    /// <summary>
    /// props maps a wire index to a PropertyMapping; r is the encoded buffer and pos advances past
    /// everything consumed, so the caller can keep reading after this object.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
	    // An update clears all fields first, so any property the update does not repeat ends up at
	    // its default rather than keeping its old value.
	    if(!initial)
	    {
		    WriteBarrier(false);
		    Reset();
	    }
	    int n;
	    // Records repeat until a zero index, so an update holding no records leaves every field
	    // reset and still fires Changed.
	    while((n = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
	    {
		    // The wire index is not the local id; for example, wire index 5 may map to local id 3,
		    // and the switch then stores the delay.
		    var p = props[n];

		    switch(p.LocalId)
		    {
		    case 1: _backing__Eldelin_Broker_Api_PEQFilter_isenabled = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
		    case 2: _backing__Eldelin_Broker_Api_PEQFilter_parametricequalizer = (Zalsabex.Broker.Api.PEQParametricEqualizer) _cx.GetObject(r, ref pos); break;
		    case 3: _backing__Eldelin_Broker_Api_PEQFilter_delay = (Zalsabex.Broker.Api.PEQDelay) _cx.GetObject(r, ref pos); break;
		    case 4: _backing__Eldelin_Broker_Api_PEQFilter_sos = (Zalsabex.Broker.Api.PEQSOS) _cx.GetObject(r, ref pos); break;
		    case 5: _backing__Eldelin_Broker_Api_PEQFilter_remix = (Zalsabex.Broker.Api.PEQRemix) _cx.GetObject(r, ref pos); break;
		    case 6: _backing__Eldelin_Broker_Api_PEQFilter_gain = (Zalsabex.Broker.Api.PEQGain) _cx.GetObject(r, ref pos); break;
		    case 7: _backing__Eldelin_Broker_Api_PEQFilter_invertphase = (Zalsabex.Broker.Api.PEQInvertPhase) _cx.GetObject(r, ref pos); break;
		    case 8: _backing__Eldelin_Broker_Api_PEQFilter_mute = (Zalsabex.Broker.Api.PEQMute) _cx.GetObject(r, ref pos); break;
		    // Properties with no local field are still consumed through Skip, so pos stays aligned
		    // for the next record.
		    default: p.Skip(r, ref pos); break;
		    }
	    }

	    // The first population raises no event; only later updates notify handlers.
	    if(!initial)
		    FireEvent(Eldelin_Broker_Api_PEQFilter_ChangedEvent, InvokeChangedHandler);
	}	

	/// <summary>
	/// This proxy handles no event ids, so every notification throws MissingEventException carrying
	/// the id.
	/// </summary>
	void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		switch(eid)
		{
		default: throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: "+eid);
		}
	}

	event System.Action<Zalsabex.Broker.Api.PEQFilter> Zalsabex.Broker.Api.PEQFilter.Changed
	{ 
		add { AddHandler(Eldelin_Broker_Api_PEQFilter_ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_PEQFilter_ChangedEvent, value); }
	}

	/// <summary>
	/// The work runs inside Post; clientcx is the caller's context, where the result callback is
	/// posted back.
	/// </summary>
	void Zalsabex.Broker.Api.PEQFilter.SetEnabled(bool enabled, Base.ResultCallback cb_result)
	{
		Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQFilter_Proxy, Zalsabex.Broker.RemotingThread>
		.Post(clientcx =>
		{
			using(var s_params = new System.IO.MemoryStream())
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(enabled, s_params);
				_cx.CallMethod(_oid, 393, s_params.ToArray(), result =>
				{
					// A null callback drops the outcome silently; otherwise the raw result is
					// wrapped in a Base.Result on the caller's context.
					if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				});
			}
		});
	}

				
	
	/// <summary>
	/// Each getter reads its backing field through the base Read rather than directly.
	/// </summary>
	bool Zalsabex.Broker.Api.PEQFilter.IsEnabled
	{
		get { return Read(x => x._backing__Eldelin_Broker_Api_PEQFilter_isenabled); }
	}
	
	
	Zalsabex.Broker.Api.PEQParametricEqualizer Zalsabex.Broker.Api.PEQFilter.ParametricEqualizer
	{
		get { return Read(x => x._backing__Eldelin_Broker_Api_PEQFilter_parametricequalizer); }
	}
	
	
	Zalsabex.Broker.Api.PEQDelay Zalsabex.Broker.Api.PEQFilter.Delay
	{
		get { return Read(x => x._backing__Eldelin_Broker_Api_PEQFilter_delay); }
	}
	
	
	Zalsabex.Broker.Api.PEQSOS Zalsabex.Broker.Api.PEQFilter.SOS
	{
		get { return Read(x => x._backing__Eldelin_Broker_Api_PEQFilter_sos); }
	}
	
	
	Zalsabex.Broker.Api.PEQRemix Zalsabex.Broker.Api.PEQFilter.Remix
	{
		get { return Read(x => x._backing__Eldelin_Broker_Api_PEQFilter_remix); }
	}
	
	
	Zalsabex.Broker.Api.PEQGain Zalsabex.Broker.Api.PEQFilter.Gain
	{
		get { return Read(x => x._backing__Eldelin_Broker_Api_PEQFilter_gain); }
	}
	
	
	Zalsabex.Broker.Api.PEQInvertPhase Zalsabex.Broker.Api.PEQFilter.InvertPhase
	{
		get { return Read(x => x._backing__Eldelin_Broker_Api_PEQFilter_invertphase); }
	}
	
	
	Zalsabex.Broker.Api.PEQMute Zalsabex.Broker.Api.PEQFilter.Mute
	{
		get { return Read(x => x._backing__Eldelin_Broker_Api_PEQFilter_mute); }
	}
	
	

			
	/// <summary>
	/// Set only by Populate and Reset; they stay at defaults until the first Populate.
	/// </summary>
	private bool _backing__Eldelin_Broker_Api_PEQFilter_isenabled;
			
	private Zalsabex.Broker.Api.PEQParametricEqualizer _backing__Eldelin_Broker_Api_PEQFilter_parametricequalizer;
			
	private Zalsabex.Broker.Api.PEQDelay _backing__Eldelin_Broker_Api_PEQFilter_delay;
			
	private Zalsabex.Broker.Api.PEQSOS _backing__Eldelin_Broker_Api_PEQFilter_sos;
			
	private Zalsabex.Broker.Api.PEQRemix _backing__Eldelin_Broker_Api_PEQFilter_remix;
			
	private Zalsabex.Broker.Api.PEQGain _backing__Eldelin_Broker_Api_PEQFilter_gain;
			
	private Zalsabex.Broker.Api.PEQInvertPhase _backing__Eldelin_Broker_Api_PEQFilter_invertphase;
			
	private Zalsabex.Broker.Api.PEQMute _backing__Eldelin_Broker_Api_PEQFilter_mute;
}
/// <summary>
/// Mirrors a remote filter item holding a filter list, a show-all-channels flag and a list of type
/// names, using the same Populate, Reset and Changed pattern as the filter proxy, and adds methods
/// to reorder, remove and add filters.
/// </summary>
public class Eldelin_Broker_Api_PEQItem_Proxy : Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQItem_Proxy, Zalsabex.Broker.RemotingThread>, Zalsabex.Broker.Remoting.IReferenceTypeProxy, Zalsabex.Broker.Api.PEQItem
{
    internal Eldelin_Broker_Api_PEQItem_Proxy(Zalsabex.Broker.Remoting.IRemotingContext cx, long oid)
    {
        _cx = cx;
        _oid = oid;
    }
    
    /// <summary>
    /// A shallow clone that shares the context and the DataList references with the original.
    /// </summary>
    protected override Eldelin_Broker_Api_PEQItem_Proxy Copy()
    {
        Eldelin_Broker_Api_PEQItem_Proxy r = (Eldelin_Broker_Api_PEQItem_Proxy) MemberwiseClone();
        return r;
    }
        
	/// <summary>
	/// One static Event serves all item proxies; FireEvent passes this instance to each handler
	/// through InvokeChangedHandler.
	/// </summary>
	private static Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.PEQItem>> Eldelin_Broker_Api_PEQItem_ChangedEvent = new Eldelin.Concurrency.Event<System.Action<Zalsabex.Broker.Api.PEQItem>>();
	private void InvokeChangedHandler(System.Action<Zalsabex.Broker.Api.PEQItem> h) => h(this);

	Zalsabex.Broker.Remoting.IRemotingContext Zalsabex.Broker.Remoting.IReferenceTypeProxy.Context
	{
		get
		{
			return this._cx;
		}
	}

	long Zalsabex.Broker.Remoting.IReferenceTypeProxy.ObjectId
	{
		get
		{
			return this._oid;
		}
	}
	
	private readonly Zalsabex.Broker.Remoting.IRemotingContext _cx;
	
	private readonly long _oid;
    
    /// <summary>
    /// Drops both list references to null and the flag to false before an update is applied.
    /// </summary>
    internal void Reset()
    {
	    _backing__Eldelin_Broker_Api_PEQItem_filters = default(Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQFilter>);
	    _backing__Eldelin_Broker_Api_PEQItem_showallchannels = false;
	    _backing__Eldelin_Broker_Api_PEQItem_addfiltertypes = default(Zalsabex.Broker.Api.DataList<string>);
    }
    
    /// <summary>
    /// Same decode loop as the filter proxy: local id 1 is the filter list, 2 the flag and 3 the
    /// type names; unknown ids are skipped.
    /// </summary>
    internal void Populate(Zalsabex.Broker.Remoting.PropertyMapping[] props, bool initial, byte[] r, ref int pos)
    {
	    if(!initial)
	    {
		    // Clears the fields before an update, so a property missing from it goes back to its
		    // default.
		    WriteBarrier(false);
		    Reset();
	    }
	    int n;
	    // A zero index ends the list of records.
	    while((n = Zalsabex.Broker.Remoting.RemotingUtils.ReadFlexInt(r, ref pos)) != 0)
	    {
		    var p = props[n];

		    switch(p.LocalId)
		    {
		    case 1: _backing__Eldelin_Broker_Api_PEQItem_filters = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQFilter>) _cx.GetObject(r, ref pos); break;
		    case 2: _backing__Eldelin_Broker_Api_PEQItem_showallchannels = Zalsabex.Broker.Remoting.RemotingUtils.ReadBoolean(r, ref pos); break;
		    case 3: _backing__Eldelin_Broker_Api_PEQItem_addfiltertypes = (Zalsabex.Broker.Api.DataList<string>) _cx.GetObject(r, ref pos); break;
		    default: p.Skip(r, ref pos); break;
		    }
	    }

	    // Handlers hear only of later updates, never the first population.
	    if(!initial)
		    FireEvent(Eldelin_Broker_Api_PEQItem_ChangedEvent, InvokeChangedHandler);
	}	

	/// <summary>
	/// No events are defined for items, so any id is rejected with MissingEventException.
	/// </summary>
	void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent(int eid, byte[] r, ref int pos)
	{
		switch(eid)
		{
		default: throw new Zalsabex.Broker.Remoting.MissingEventException("unknown event id: "+eid);
		}
	}

	event System.Action<Zalsabex.Broker.Api.PEQItem> Zalsabex.Broker.Api.PEQItem.Changed
	{ 
		add { AddHandler(Eldelin_Broker_Api_PEQItem_ChangedEvent, value); }
		remove { RemoveHandler(Eldelin_Broker_Api_PEQItem_ChangedEvent, value); }
	}

	/// <summary>
	/// The filters are read when the posted work runs, not at the call, so the caller should not
	/// change the list in the meantime.
	/// </summary>
	void Zalsabex.Broker.Api.PEQItem.ReorderFilters(System.Collections.Generic.IList<Zalsabex.Broker.Api.PEQFilter> filters, Base.ResultCallback cb_result)
	{
		Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQItem_Proxy, Zalsabex.Broker.RemotingThread>
		.Post(clientcx =>
		{
			using(var s_params = new System.IO.MemoryStream())
			{
				// Marks where the length goes so EndLengthPrefix can fill in the byte length once
				// the count and objects are written.
				var lenpos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(s_params);
				// The count precedes the objects; for three filters the payload is the length,
				// then 3, then three object references.
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(filters.Count, s_params);
				
				foreach(var v in filters)
				{
					// Each filter is written by reference through the context, not as a copy of
					// its fields.
					_cx.PutObject(v, s_params, false);
				}
				
				Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(s_params, lenpos);
				_cx.CallMethod(_oid, 389, s_params.ToArray(), result =>
				{
					if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				});
			}
		});
	}

	/// <summary>
	/// Encoded the same way as ReorderFilters (length prefix, count, references); only the method
	/// id sent with CallMethod differs.
	/// </summary>
	void Zalsabex.Broker.Api.PEQItem.RemoveFilters(System.Collections.Generic.IList<Zalsabex.Broker.Api.PEQFilter> filters, Base.ResultCallback cb_result)
	{
		Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQItem_Proxy, Zalsabex.Broker.RemotingThread>
		.Post(clientcx =>
		{
			using(var s_params = new System.IO.MemoryStream())
			{
				var lenpos = Zalsabex.Broker.Remoting.RemotingUtils.BeginLengthPrefix(s_params);
				Zalsabex.Broker.Remoting.RemotingUtils.WriteInteger(filters.Count, s_params);
				
				foreach(var v in filters)
				{
					_cx.PutObject(v, s_params, false);
				}
				
				Zalsabex.Broker.Remoting.RemotingUtils.EndLengthPrefix(s_params, lenpos);
				_cx.CallMethod(_oid, 390, s_params.ToArray(), result =>
				{
					if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				});
			}
		});
	}

	/// <summary>
	/// A single boolean parameter; the callback receives only success or failure.
	/// </summary>
	void Zalsabex.Broker.Api.PEQItem.SetShowAllChannels(bool showallchannels, Base.ResultCallback cb_result)
	{
		Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQItem_Proxy, Zalsabex.Broker.RemotingThread>
		.Post(clientcx =>
		{
			using(var s_params = new System.IO.MemoryStream())
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteBoolean(showallchannels, s_params);
				_cx.CallMethod(_oid, 391, s_params.ToArray(), result =>
				{
					if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result(result)));
				});
			}
		});
	}

	/// <summary>
	/// The type name is written as a string; the reply carries the new filter, decoded before the
	/// callback runs.
	/// </summary>
	void Zalsabex.Broker.Api.PEQItem.AddFilter(string filter_type, Base.ResultCallback<Zalsabex.Broker.Api.PEQFilter> cb_result)
	{
		Eldelin.Concurrency.SharedObject<Eldelin_Broker_Api_PEQItem_Proxy, Zalsabex.Broker.RemotingThread>
		.Post(clientcx =>
		{
			using(var s_params = new System.IO.MemoryStream())
			{
				Zalsabex.Broker.Remoting.RemotingUtils.WriteString(filter_type, s_params);
				_cx.CallMethod(_oid, 392, s_params.ToArray(), result =>
				{
					// Only a successful reply holds a value to decode.
					if(result.IsSuccess)
					{
						// The reply buffer holds just the returned object, so decoding starts at
						// offset zero.
						int pos = 0;
						byte[] r = result.Value;
						// GetObject resolves the reference through the context, and the cast
						// yields a PEQFilter.
						var ret = (Zalsabex.Broker.Api.PEQFilter) _cx.GetObject(r, ref pos);
						if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PEQFilter>(ret)));
					}
					else
					{
						// On failure, the original result is wrapped so the caller sees the
						// failure and no filter.
						if(cb_result != null) clientcx.Post(() => cb_result(new Base.Result<Zalsabex.Broker.Api.PEQFilter>(result)));
					}
				});
			}
		});
	}

			
	
	/// <summary>
	/// Returns whatever list the last Populate stored; it is null before the first Populate or
	/// after an update that omits it.
	/// </summary>
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQFilter> Zalsabex.Broker.Api.PEQItem.Filters
	{
		get { return Read(x => x._backing__Eldelin_Broker_Api_PEQItem_filters); }
	}
	
	
	bool Zalsabex.Broker.Api.PEQItem.ShowAllChannels
	{
		get { return Read(x => x._backing__Eldelin_Broker_Api_PEQItem_showallchannels); }
	}
	
	
	Zalsabex.Broker.Api.DataList<string> Zalsabex.Broker.Api.PEQItem.AddFilterTypes
	{
		get { return Read(x => x._backing__Eldelin_Broker_Api_PEQItem_addfiltertypes); }
	}
	
	

			
	/// <summary>
	/// Written only by Populate and Reset; read through the explicit interface getters.
	/// </summary>
	private Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.PEQFilter> _backing__Eldelin_Broker_Api_PEQItem_filters;
			
	private bool _backing__Eldelin_Broker_Api_PEQItem_showallchannels;
			
	private Zalsabex.Broker.Api.DataList<string> _backing__Eldelin_Broker_Api_PEQItem_addfiltertypes;
}
