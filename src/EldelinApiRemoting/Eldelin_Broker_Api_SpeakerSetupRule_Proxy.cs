/*
 * Holds a client-side copy of a remote speaker setup rule: a channel reference, gain, distance,
 * computed delay and a phase flag. The property getters return these values through Read. Populate
 * decodes a zero-terminated list of property ids from a byte buffer. It resolves the channel
 * through the remoting context and reads the other values as doubles and a boolean. Three setters
 * each serialise their single argument and send it as remote method 386, 387 or 388 on this
 * object's id. None of the setters touches the local copy, so a changed value shows up only when a
 * later Populate arrives and raises Changed.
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

#region Zalsabex.Broker.Api.SpeakerSetupRule proxy

public class Eldelin_Broker_Api_SpeakerSetupRule_Proxy : SharedObject<Eldelin_Broker_Api_SpeakerSetupRule_Proxy, RemotingThread>, IReferenceTypeProxy, SpeakerSetupRule {
	readonly IRemotingContext _cx;
	readonly long _oid;

	internal Eldelin_Broker_Api_SpeakerSetupRule_Proxy( IRemotingContext cx, long oid ) { _cx = cx; _oid = oid; }

	protected override Eldelin_Broker_Api_SpeakerSetupRule_Proxy Copy() { return (Eldelin_Broker_Api_SpeakerSetupRule_Proxy)MemberwiseClone(); }
	IRemotingContext IReferenceTypeProxy.Context { get { return _cx; } }
	long IReferenceTypeProxy.ObjectId { get { return _oid; } }

	// backing storage
	private DspChannel _backing__Eldelin_Broker_Api_SpeakerSetupRule_channel;
	private double _backing__Eldelin_Broker_Api_SpeakerSetupRule_gaindb;
	private double _backing__Eldelin_Broker_Api_SpeakerSetupRule_distancecm;
	private double _backing__Eldelin_Broker_Api_SpeakerSetupRule_computeddelayms;
	private bool _backing__Eldelin_Broker_Api_SpeakerSetupRule_invertphase;
	/// <summary>
	/// The channel goes back to null and the numbers and flag to their defaults. After an update
	/// that omits the channel, Channel therefore returns null.
	/// </summary>
	internal void Reset() {
		_backing__Eldelin_Broker_Api_SpeakerSetupRule_channel = null;
		_backing__Eldelin_Broker_Api_SpeakerSetupRule_gaindb = default(double);
		_backing__Eldelin_Broker_Api_SpeakerSetupRule_distancecm = default(double);
		_backing__Eldelin_Broker_Api_SpeakerSetupRule_computeddelayms = default(double);
		_backing__Eldelin_Broker_Api_SpeakerSetupRule_invertphase = default(bool);
	}

	// serialization
	internal void Populate( PropertyMapping[] props, bool initial, byte[] r, ref int pos ) {
		// As with the first fill, the barrier and the clearing happen only on later updates,
		// before any field is rewritten.
		if ( ! initial ) { WriteBarrier( false ); Reset(); }
		int plid;
		while ( ( plid = RemotingUtils.ReadFlexInt( r, ref pos ) ) != 0 ) {
			var p = props[plid];
			switch ( p.LocalId ) {
				// The channel arrives as an object reference resolved by the context, not as
				// inline values. The cast throws if the reference resolves to an object that is
				// not a DspChannel.
				case 1: _backing__Eldelin_Broker_Api_SpeakerSetupRule_channel = (DspChannel)_cx.GetObject( r, ref pos ); break;
				case 2: _backing__Eldelin_Broker_Api_SpeakerSetupRule_gaindb = RemotingUtils.ReadDouble( r, ref pos ); break;
				case 3: _backing__Eldelin_Broker_Api_SpeakerSetupRule_distancecm = RemotingUtils.ReadDouble( r, ref pos ); break;
				// ComputedDelayMs has no setter in this proxy, so this read is the only way it
				// changes.
				case 4: _backing__Eldelin_Broker_Api_SpeakerSetupRule_computeddelayms = RemotingUtils.ReadDouble( r, ref pos ); break;
				case 5: _backing__Eldelin_Broker_Api_SpeakerSetupRule_invertphase = RemotingUtils.ReadBoolean( r, ref pos ); break;
				// Unknown properties are consumed by their mapping's Skip, which keeps pos aligned
				// for the ids that follow.
				default: p.Skip( r, ref pos ); break;

			}
		}
		// Changed fires after all fields are decoded, and only for updates, not for the initial
		// fill.
		if ( ! initial ) FireEvent( Eldelin_Broker_Api_SpeakerSetupRule_ChangedEvent, h => h( this ) );
	}
	void IReferenceTypeProxy.NotifyEvent( int eid, byte[] r, ref int pos ) {
		switch ( eid ) {
			default:
				// No event ids are defined for this type, so any notification throws
				// MissingEventException.
				throw new MissingEventException( "unknown event id: " + eid );
		}
	}

	// events
	private static Event<Action<SpeakerSetupRule>> Eldelin_Broker_Api_SpeakerSetupRule_ChangedEvent = new Event<Action<SpeakerSetupRule>>();
	event Action<SpeakerSetupRule> SpeakerSetupRule.Changed {
		add { AddHandler( Eldelin_Broker_Api_SpeakerSetupRule_ChangedEvent, value ); }
		remove { RemoveHandler( Eldelin_Broker_Api_SpeakerSetupRule_ChangedEvent, value ); }
	}

	// methods
	void SpeakerSetupRule.SetGainDb( double gain_db, ResultCallback cb_result ) {
		Post( clientcx => {
			using ( var ms = new MemoryStream() ) {
				RemotingUtils.WriteDouble( gain_db, ms );
				// cb_result may be null; when it is given, the wrapped Result is delivered by
				// posting to clientcx.
				_cx.CallMethod( _oid, 386, ms.ToArray(), result => { if ( cb_result != null ) clientcx.Post( () => cb_result( new Result( result ) ) ); } );
			}
		} );
	}
	/// <summary>
	/// The argument name distnace is the one used in this signature.
	/// </summary>
	void SpeakerSetupRule.SetDistanceCm( double distnace, ResultCallback cb_result ) {
		Post( clientcx => {
			using ( var ms = new MemoryStream() ) {
				// The payload is just the argument, written as one double, and method id 387 is
				// the only thing that picks the remote operation.
				RemotingUtils.WriteDouble( distnace, ms );
				_cx.CallMethod( _oid, 387, ms.ToArray(), result => { if ( cb_result != null ) clientcx.Post( () => cb_result( new Result( result ) ) ); } );
			}
		} );
	}
	void SpeakerSetupRule.SetInvertPhase( bool enable, ResultCallback cb_result ) {
		Post( clientcx => {
			using ( var ms = new MemoryStream() ) {
				// This setter's payload is a single boolean instead of a double.
				RemotingUtils.WriteBoolean( enable, ms );
				_cx.CallMethod( _oid, 388, ms.ToArray(), result => { if ( cb_result != null ) clientcx.Post( () => cb_result( new Result( result ) ) ); } );
			}
		} );
	}

	// properties
	DspChannel SpeakerSetupRule.Channel { get { return Read( self => self._backing__Eldelin_Broker_Api_SpeakerSetupRule_channel ); } }
	double SpeakerSetupRule.GainDb { get { return Read( self => self._backing__Eldelin_Broker_Api_SpeakerSetupRule_gaindb ); } }
	double SpeakerSetupRule.DistanceCm { get { return Read( self => self._backing__Eldelin_Broker_Api_SpeakerSetupRule_distancecm ); } }
	double SpeakerSetupRule.ComputedDelayMs { get { return Read( self => self._backing__Eldelin_Broker_Api_SpeakerSetupRule_computeddelayms ); } }
	bool SpeakerSetupRule.InvertPhase { get { return Read( self => self._backing__Eldelin_Broker_Api_SpeakerSetupRule_invertphase ); } }
}
#endregion
