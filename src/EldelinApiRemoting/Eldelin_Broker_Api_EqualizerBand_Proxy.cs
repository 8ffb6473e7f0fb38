/*
 * Holds a client-side copy of a remote equalizer band and exposes it through the EqualizerBand
 * interface. Four doubles live in local fields: Populate fills them from a byte buffer, and the
 * property getters return them through Read. Populate reads property ids until it meets a zero and
 * maps each one through the supplied PropertyMapping table to a local slot. On every update after
 * the first it clears the fields beforehand and raises Changed afterwards. SetGainDb leaves the
 * local fields alone and sends the value as remote method 385 on the object id given at
 * construction.
 */
using System;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Json;

using Base;
using Base;
using Eldelin;
using Eldelin.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Zalsabex.Broker;
using Eldelin.Concurrency;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;

#region Zalsabex.Broker.Api.EqualizerBand proxy

public class Eldelin_Broker_Api_EqualizerBand_Proxy : SharedObject<Eldelin_Broker_Api_EqualizerBand_Proxy, RemotingThread>, IReferenceTypeProxy, EqualizerBand {
	readonly IRemotingContext _cx;
	readonly long _oid;

	internal Eldelin_Broker_Api_EqualizerBand_Proxy( IRemotingContext cx, long oid ) { _cx = cx; _oid = oid; }

	protected override Eldelin_Broker_Api_EqualizerBand_Proxy Copy() { return (Eldelin_Broker_Api_EqualizerBand_Proxy)MemberwiseClone(); }
	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }

	// backing storage
	private double _backing__Eldelin_Broker_Api_EqualizerBand_frequency;
	private double _backing__Eldelin_Broker_Api_EqualizerBand_mingaindb;
	private double _backing__Eldelin_Broker_Api_EqualizerBand_maxgaindb;
	private double _backing__Eldelin_Broker_Api_EqualizerBand_gaindb;
	/// <summary>
	/// Sets every field back to zero. A value that a later update leaves out therefore reads as 0
	/// rather than keeping its previous value.
	/// </summary>
	internal void Reset() {
		_backing__Eldelin_Broker_Api_EqualizerBand_frequency = default(double);
		_backing__Eldelin_Broker_Api_EqualizerBand_mingaindb = default(double);
		_backing__Eldelin_Broker_Api_EqualizerBand_maxgaindb = default(double);
		_backing__Eldelin_Broker_Api_EqualizerBand_gaindb = default(double);
	}

	// serialization
	internal void Populate( PropertyMapping[] props, bool initial, byte[] r, ref int pos ) {
		// Only a non-initial fill calls WriteBarrier and clears the fields; the first fill writes
		// straight into the fresh fields.
		if ( ! initial ) { WriteBarrier( false ); Reset(); }
		int plid;
		// An id of 0 ends the list. Any other id indexes props directly, so an id outside the
		// array's range throws IndexOutOfRangeException.
		while ( ( plid = RemotingUtils.ReadFlexInt( r, ref pos ) ) != 0 ) {
			var p = props[plid];
			switch ( p.LocalId ) {
				case 1: _backing__Eldelin_Broker_Api_EqualizerBand_frequency = RemotingUtils.ReadDouble( r, ref pos ); break;
				case 2: _backing__Eldelin_Broker_Api_EqualizerBand_mingaindb = RemotingUtils.ReadDouble( r, ref pos ); break;
				case 3: _backing__Eldelin_Broker_Api_EqualizerBand_maxgaindb = RemotingUtils.ReadDouble( r, ref pos ); break;
				case 4: _backing__Eldelin_Broker_Api_EqualizerBand_gaindb = RemotingUtils.ReadDouble( r, ref pos ); break;
				// A property this proxy has no field for is skipped through its mapping, so pos
				// lands on the next id.
				default: p.Skip( r, ref pos ); break;

			}
		}
		// The event is raised only once the whole list has been read, so handlers see every field
		// of the update.
		if ( ! initial ) FireEvent( Eldelin_Broker_Api_EqualizerBand_ChangedEvent, h => h( this ) );
	}
	void IReferenceTypeProxy.NotifyEvent( int eid, byte[] r, ref int pos ) {
		switch ( eid ) {
			default:
				// This type declares no remote events, so every id ends up here and throws.
				throw new MissingEventException( "unknown event id: " + eid );
		}
	}

	// events
	private static Event<Action<EqualizerBand>> Eldelin_Broker_Api_EqualizerBand_ChangedEvent = new Event<Action<EqualizerBand>>();
	event Action<EqualizerBand> EqualizerBand.Changed {
		add { AddHandler( Eldelin_Broker_Api_EqualizerBand_ChangedEvent, value ); }
		remove { RemoveHandler( Eldelin_Broker_Api_EqualizerBand_ChangedEvent, value ); }
	}

	// methods
	void EqualizerBand.SetGainDb( double gain_db, ResultCallback cb_result ) {
		Post( clientcx => {
			using ( var ms = new MemoryStream() ) {
				RemotingUtils.WriteDouble( gain_db, ms );
				// The callback is optional, and when given it is posted to clientcx instead of
				// being called inside CallMethod's completion.
				_cx.CallMethod( _oid, 385, ms.ToArray(), result => { if ( cb_result != null ) clientcx.Post( () => cb_result( new Result( result ) ) ); } );
			}
		} );
	}

	// properties
	double EqualizerBand.Frequency { get { return Read( self => self._backing__Eldelin_Broker_Api_EqualizerBand_frequency ); } }
	double EqualizerBand.MinGainDb { get { return Read( self => self._backing__Eldelin_Broker_Api_EqualizerBand_mingaindb ); } }
	double EqualizerBand.MaxGainDb { get { return Read( self => self._backing__Eldelin_Broker_Api_EqualizerBand_maxgaindb ); } }
	double EqualizerBand.GainDb { get { return Read( self => self._backing__Eldelin_Broker_Api_EqualizerBand_gaindb ); } }
}
#endregion
