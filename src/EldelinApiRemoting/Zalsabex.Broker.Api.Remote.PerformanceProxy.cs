/*
 * Keeps a client-side copy of a remote performance object's fields, identified by a remoting
 * context and a remote object id. Populate decodes a byte buffer of key-tagged values into the
 * private backing fields. For an update rather than an initial load, it first calls WriteBarrier
 * and Reset, and afterwards fires the PerformanceLite Changed event. Every interface property
 * getter reads its backing field through the base class's Read, passing a selector over the
 * instance. NotifyEvent accepts no event ids.
 */
using System;
using System.Linq;
using Eldelin.Concurrency;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

/// <summary>
/// The backing fields are assigned only in Reset and Populate; every exposed property is a
/// read-only explicit interface member.
/// </summary>
public class Eldelin_Broker_Api_Performance_Proxy : SharedObject<Eldelin_Broker_Api_Performance_Proxy,Zalsabex.Broker.RemotingThread> , IReferenceTypeProxy, Performance, PerformanceLite, PerformanceBase, FavoriteLite
{
	/// <summary>
	/// Resolves nested object references while decoding and is handed out through
	/// IReferenceTypeProxy.Context.
	/// </summary>
	readonly IRemotingContext _cx;
	readonly long _oid;

	/// <summary>
	/// One backing field per interface property; Populate maps LocalId 1 through 16 onto them in
	/// the order they are declared here.
	/// </summary>
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Track> _backing__Eldelin_Broker_Api_Performance_tracks;
	double? _backing__Eldelin_Broker_Api_Performance_popularity;
	Zalsabex.Broker.Api.WorkLite _backing__Eldelin_Broker_Api_PerformanceLite_work;
	int? _backing__Eldelin_Broker_Api_PerformanceLite_lengthseconds;
	bool _backing__Eldelin_Broker_Api_PerformanceLite_isexportsupported;
	int _backing__Eldelin_Broker_Api_PerformanceLite_trackcount;
	bool _backing__Eldelin_Broker_Api_PerformanceLite_ishidden;
	bool? _backing__Eldelin_Broker_Api_PerformanceLite_iscomplete;
	bool _backing__Eldelin_Broker_Api_PerformanceLite_ispick;
	string _backing__Eldelin_Broker_Api_PerformanceLite_location;
	Zalsabex.NullDate _backing__Eldelin_Broker_Api_PerformanceLite_startdate;
	Zalsabex.NullDate _backing__Eldelin_Broker_Api_PerformanceLite_enddate;
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Credit> _backing__Eldelin_Broker_Api_PerformanceLite_credits;
	long _backing__Eldelin_Broker_Api_PerformanceBase_performanceid;
	Zalsabex.Broker.Api.Broker _backing__Eldelin_Broker_Api_PerformanceBase_broker;
	Zalsabex.Broker.Api.MediaSource _backing__Eldelin_Broker_Api_PerformanceBase_source;

	/// <summary>
	/// The backing fields keep their type defaults until Populate runs.
	/// </summary>
	internal Eldelin_Broker_Api_Performance_Proxy( IRemotingContext cx, long oid ) { _cx = cx; _oid = oid; }

	/// <summary>
	/// MemberwiseClone is shallow, so the clone shares the context and every reference-typed field,
	/// such as the track and credit lists, the work and the broker, with the original.
	/// </summary>
	protected override Eldelin_Broker_Api_Performance_Proxy Copy()
	{
		var clone = (Eldelin_Broker_Api_Performance_Proxy)MemberwiseClone();

		return clone;
	}

	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }

	/// <summary>
	/// Every backing field returns to its type default, with Source going to enum value 0, so a
	/// field missing from an update ends up cleared instead of keeping a stale value.
	/// </summary>
	internal void Reset()
	{
		_backing__Eldelin_Broker_Api_Performance_tracks = null;
		_backing__Eldelin_Broker_Api_Performance_popularity = null;
		_backing__Eldelin_Broker_Api_PerformanceLite_work = null;
		_backing__Eldelin_Broker_Api_PerformanceLite_lengthseconds = null;
		_backing__Eldelin_Broker_Api_PerformanceLite_isexportsupported = false;
		_backing__Eldelin_Broker_Api_PerformanceLite_trackcount = 0;
		_backing__Eldelin_Broker_Api_PerformanceLite_ishidden = false;
		_backing__Eldelin_Broker_Api_PerformanceLite_iscomplete = null;
		_backing__Eldelin_Broker_Api_PerformanceLite_ispick = false;
		_backing__Eldelin_Broker_Api_PerformanceLite_location = null;
		_backing__Eldelin_Broker_Api_PerformanceLite_startdate = null;
		_backing__Eldelin_Broker_Api_PerformanceLite_enddate = null;
		_backing__Eldelin_Broker_Api_PerformanceLite_credits = null;
		_backing__Eldelin_Broker_Api_PerformanceBase_performanceid = 0;
		_backing__Eldelin_Broker_Api_PerformanceBase_broker = null;
		_backing__Eldelin_Broker_Api_PerformanceBase_source = 0;
	}

	/// <summary>
	/// Reads keys with ReadFlexInt until a key of 0 and uses each key to index props, whose LocalId
	/// picks the field to decode; pos advances by ref, so the caller resumes just past the
	/// terminating 0. For example, keys 6 then 0 set only the track count, and after an update
	/// every other field stays at its reset default.
	/// </summary>
	internal void Populate( PropertyMapping[] props, bool initial, byte[] r, ref int pos )
	{
		// On an initial load the fields already hold constructor defaults, so the barrier, the
		// reset and the Changed event are all skipped.
		if( !initial )
		{
			// Called before Reset, so both the clearing and the decoded writes that follow come
			// after the barrier.
			WriteBarrier( false );

			Reset();
		}

		int key; while( (key = RemotingUtils.ReadFlexInt( r, ref pos )) != 0 )
		{
			// A key at or beyond props.Length throws IndexOutOfRangeException, because arrays are
			// bounds-checked.
			var p = props[ key ];

			switch( p.LocalId )
			{
				// Nested objects come from the context's GetObject and are cast to the field's
				// type, so a mismatched object throws InvalidCastException.
				case 1: _backing__Eldelin_Broker_Api_Performance_tracks = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Track>)_cx.GetObject( r, ref pos ); break;
				case 2: _backing__Eldelin_Broker_Api_Performance_popularity = RemotingUtils.ReadOptionalDouble( r, ref pos ); break;
				case 3: _backing__Eldelin_Broker_Api_PerformanceLite_work = (Zalsabex.Broker.Api.WorkLite)_cx.GetObject( r, ref pos ); break;
				case 4: _backing__Eldelin_Broker_Api_PerformanceLite_lengthseconds = RemotingUtils.ReadOptionalInteger( r, ref pos ); break;
				case 5: _backing__Eldelin_Broker_Api_PerformanceLite_isexportsupported = RemotingUtils.ReadBoolean( r, ref pos ); break;
				case 6: _backing__Eldelin_Broker_Api_PerformanceLite_trackcount = RemotingUtils.ReadInteger( r, ref pos ); break;
				case 7: _backing__Eldelin_Broker_Api_PerformanceLite_ishidden = RemotingUtils.ReadBoolean( r, ref pos ); break;
				case 8: _backing__Eldelin_Broker_Api_PerformanceLite_iscomplete = RemotingUtils.ReadOptionalBoolean( r, ref pos ); break;
				case 9: _backing__Eldelin_Broker_Api_PerformanceLite_ispick = RemotingUtils.ReadBoolean( r, ref pos ); break;
				case 10: _backing__Eldelin_Broker_Api_PerformanceLite_location = RemotingUtils.ReadString( r, ref pos ); break;
				// A leading integer is read and discarded before the NullDate custom reader
				// decodes the value; case 12 follows the same shape.
				case 11: RemotingUtils.ReadInteger( r, ref pos ); _backing__Eldelin_Broker_Api_PerformanceLite_startdate = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read( r, ref pos ); break;
				case 12: RemotingUtils.ReadInteger( r, ref pos ); _backing__Eldelin_Broker_Api_PerformanceLite_enddate = ((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).Read( r, ref pos ); break;
				case 13: _backing__Eldelin_Broker_Api_PerformanceLite_credits = (Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Credit>)_cx.GetObject( r, ref pos ); break;
				case 14: _backing__Eldelin_Broker_Api_PerformanceBase_performanceid = RemotingUtils.ReadLong( r, ref pos ); break;
				case 15: _backing__Eldelin_Broker_Api_PerformanceBase_broker = (Zalsabex.Broker.Api.Broker)_cx.GetObject( r, ref pos ); break;
				// The decoded integer is cast straight to MediaSource, so the field holds whatever
				// numeric value was on the wire.
				case 16: _backing__Eldelin_Broker_Api_PerformanceBase_source = (MediaSource)RemotingUtils.ReadInteger( r, ref pos ); break;

				// Any other LocalId is consumed through the mapping's Skip, which keeps pos lined
				// up with the next key.
				default: p.Skip( r, ref pos ); break;
			}
		}

		if( !initial )
		{
			// Fired only after every field has been written, so handlers receiving this proxy see
			// the complete updated state.
			FireEvent<Action<PerformanceLite>>( Eldelin_Broker_Api_PerformanceLite_ChangedEvent, h => h( this ) );
		}
	}

	/// <summary>
	/// Static, so a single Event object is shared by every proxy instance.
	/// </summary>
	static Eldelin.Concurrency.Event<Action<PerformanceLite>> Eldelin_Broker_Api_PerformanceLite_ChangedEvent = new Eldelin.Concurrency.Event<Action<PerformanceLite>>();
	/// <summary>
	/// The switch has no cases, so every event id throws MissingEventException carrying that id,
	/// and r and pos are never read.
	/// </summary>
	void Zalsabex.Broker.Remoting.IReferenceTypeProxy.NotifyEvent( int eid, byte[] r, ref int pos )
	{
		switch( eid )
		{
			default: throw new MissingEventException( "unknown event id: " + eid );
		}
	}

	/// <summary>
	/// The event is exposed only through the PerformanceLite interface and routes subscriptions to
	/// the base class's handler list for the shared static event.
	/// </summary>
	event Action<PerformanceLite> PerformanceLite.Changed
	{
		add { AddHandler( Eldelin_Broker_Api_PerformanceLite_ChangedEvent, value ); } 
		remove { RemoveHandler( Eldelin_Broker_Api_PerformanceLite_ChangedEvent, value ); }
	}

	/// <summary>
	/// Each getter hands Read a selector rather than returning the field directly, so every access
	/// goes through the base class.
	/// </summary>
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Track> Zalsabex.Broker.Api.Performance.Tracks { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Track>>( self=>self._backing__Eldelin_Broker_Api_Performance_tracks ); } }
	double? Zalsabex.Broker.Api.Performance.Popularity { get { return Read<double?>( self=>self._backing__Eldelin_Broker_Api_Performance_popularity ); } }
	Zalsabex.Broker.Api.WorkLite Zalsabex.Broker.Api.PerformanceLite.Work { get { return Read<Zalsabex.Broker.Api.WorkLite>( self=>self._backing__Eldelin_Broker_Api_PerformanceLite_work ); } }
	int? Zalsabex.Broker.Api.PerformanceLite.LengthSeconds { get { return Read<int?>( self=>self._backing__Eldelin_Broker_Api_PerformanceLite_lengthseconds ); } }
	bool Zalsabex.Broker.Api.PerformanceLite.IsExportSupported { get { return Read<bool>( self=>self._backing__Eldelin_Broker_Api_PerformanceLite_isexportsupported ); } }
	int Zalsabex.Broker.Api.PerformanceLite.TrackCount { get { return Read<int>( self=>self._backing__Eldelin_Broker_Api_PerformanceLite_trackcount ); } }
	bool Zalsabex.Broker.Api.PerformanceLite.IsHidden { get { return Read<bool>( self=>self._backing__Eldelin_Broker_Api_PerformanceLite_ishidden ); } }
	bool? Zalsabex.Broker.Api.PerformanceLite.IsComplete { get { return Read<bool?>( self=>self._backing__Eldelin_Broker_Api_PerformanceLite_iscomplete ); } }
	bool Zalsabex.Broker.Api.PerformanceLite.IsPick { get { return Read<bool>( self=>self._backing__Eldelin_Broker_Api_PerformanceLite_ispick ); } }
	string Zalsabex.Broker.Api.PerformanceLite.Location { get { return Read<string>( self=>self._backing__Eldelin_Broker_Api_PerformanceLite_location ); } }
	Zalsabex.NullDate Zalsabex.Broker.Api.PerformanceLite.StartDate { get { return Read<Zalsabex.NullDate>( self=>self._backing__Eldelin_Broker_Api_PerformanceLite_startdate ); } }
	Zalsabex.NullDate Zalsabex.Broker.Api.PerformanceLite.EndDate { get { return Read<Zalsabex.NullDate>( self=>self._backing__Eldelin_Broker_Api_PerformanceLite_enddate ); } }
	Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Credit> Zalsabex.Broker.Api.PerformanceLite.Credits { get { return Read<Zalsabex.Broker.Api.DataList<Zalsabex.Broker.Api.Credit>>( self=>self._backing__Eldelin_Broker_Api_PerformanceLite_credits ); } }
	long Zalsabex.Broker.Api.PerformanceBase.PerformanceId { get { return Read<long>( self=>self._backing__Eldelin_Broker_Api_PerformanceBase_performanceid ); } }
	Zalsabex.Broker.Api.Broker Zalsabex.Broker.Api.PerformanceBase.Broker { get { return Read<Zalsabex.Broker.Api.Broker>( self=>self._backing__Eldelin_Broker_Api_PerformanceBase_broker ); } }
	Zalsabex.Broker.Api.MediaSource Zalsabex.Broker.Api.PerformanceBase.Source { get { return Read<Zalsabex.Broker.Api.MediaSource>( self=>self._backing__Eldelin_Broker_Api_PerformanceBase_source ); } }
}
