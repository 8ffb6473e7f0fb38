/*
 * Exposes a Work object to a remoting context: it makes proxies by object id, fills proxies from
 * received bytes, serializes a Work as a tagged field list, forwards two of its events, and runs
 * one remote method. Serialize walks the fields of Work, then WorkLite, then WorkBase, writing a
 * flex-int tag from 1 to 35 before each present value and a closing tag 0. Bind and Unbind attach
 * and detach the same two event handlers, which send notifications through the shared context.
 * Call reads its arguments from the byte array in a fixed order and answers through a callback
 * when the underlying call completes.
 */
using Base;
using Zalsabex.Broker.Remoting;
using Zalsabex.Broker.Api;
using MusicDb;
using System;
using System.Linq;

public class Eldelin_Broker_Api_Work_Adapter : ITypeAdapter {
	/// <summary>
	/// Shared remoting context used by every member: it builds proxies, encodes nested objects with
	/// PutObject, decodes them with GetObject and carries event notifications.
	/// </summary>
	readonly IRemotingContext _cx;

	public Eldelin_Broker_Api_Work_Adapter( IRemotingContext cx ) {
		this._cx = cx;
	}

	/// <summary>
	/// Creates a proxy bound to this adapter's context and the given object id; it does not read or
	/// write any data itself.
	/// </summary>
	public object Create( long oid ) {
		return new Eldelin_Broker_Api_Work_Proxy( _cx, oid );
	}

	/// <summary>
	/// The cast throws InvalidCastException unless obj is a proxy of this type, such as one made by
	/// Create; the proxy's own Populate moves pos past the bytes it consumes.
	/// </summary>
	public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos ) {
		var h = (Eldelin_Broker_Api_Work_Proxy)obj;
		 h.Populate( props, initial, r, ref pos );
	}

	/// <summary>
	/// Each field is written as a tag and then its value, and only when it is non-null, true or
	/// non-default, so a reader must treat a missing tag as the default. For example, a Work with
	/// only Title set and WorkId 5 is written as tag 10, the string, tag 33, the long, then tag 0.
	/// </summary>
	public void Serialize( object obj, System.IO.Stream stream ) {
		var h = (Zalsabex.Broker.Api.Work)obj;
		if (h.AvailableSources != null) {
			RemotingUtils.WriteFlexInt( 1, stream );
			_cx.PutObject( h.AvailableSources, stream, false );
		}
		// Booleans are written only when true, so false and absent look the same on the wire.
		if (h.IsLoading) {
			RemotingUtils.WriteFlexInt( 2, stream );
			RemotingUtils.WriteBoolean( h.IsLoading, stream );
		}
		if (h.Parts != null) {
			RemotingUtils.WriteFlexInt( 3, stream );
			_cx.PutObject( h.Parts, stream, false );
		}
		if (h.IsAvailable) {
			RemotingUtils.WriteFlexInt( 4, stream );
			RemotingUtils.WriteBoolean( h.IsAvailable, stream );
		}
		if (h.SourceWorkIds != null) {
			RemotingUtils.WriteFlexInt( 5, stream );
			_cx.PutObject( h.SourceWorkIds, stream, false );
		}
		if (h.ExternalWorkId != null) {
			RemotingUtils.WriteFlexInt( 6, stream );
			RemotingUtils.WriteOptionalSooid( h.ExternalWorkId, stream );
		}
		if (h.PersistentWorkId != null) {
			RemotingUtils.WriteFlexInt( 7, stream );
			_cx.PutObject( h.PersistentWorkId, stream, false );
		}
		// The casts read members declared on the base types: tags 8 to 32 come from WorkLite and
		// tags 33 to 35 from WorkBase.
		if (((Zalsabex.Broker.Api.WorkLite)h).ZalsabexWorkId != null) {
			RemotingUtils.WriteFlexInt( 8, stream );
			RemotingUtils.WriteOptionalLong( ((Zalsabex.Broker.Api.WorkLite)h).ZalsabexWorkId, stream );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).Composers != null) {
			RemotingUtils.WriteFlexInt( 9, stream );
			_cx.PutObject( ((Zalsabex.Broker.Api.WorkLite)h).Composers, stream, false );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).Title != null) {
			RemotingUtils.WriteFlexInt( 10, stream );
			RemotingUtils.WriteString( ((Zalsabex.Broker.Api.WorkLite)h).Title, stream );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).SortKey != null) {
			RemotingUtils.WriteFlexInt( 11, stream );
			RemotingUtils.WriteString( ((Zalsabex.Broker.Api.WorkLite)h).SortKey, stream );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).FilterKey != null) {
			RemotingUtils.WriteFlexInt( 12, stream );
			RemotingUtils.WriteString( ((Zalsabex.Broker.Api.WorkLite)h).FilterKey, stream );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).Period != null) {
			RemotingUtils.WriteFlexInt( 13, stream );
			RemotingUtils.WriteString( ((Zalsabex.Broker.Api.WorkLite)h).Period, stream );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).CompositionStartDate != null) {
			RemotingUtils.WriteFlexInt( 14, stream );
			// The custom NullDate writer's output sits between BeginLengthPrefix and
			// EndLengthPrefix, which share the returned position, so the two calls must stay
			// paired around WriteTo.
			var pos = RemotingUtils.BeginLengthPrefix( stream );
			((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo( ((Zalsabex.Broker.Api.WorkLite)h).CompositionStartDate, stream );
			RemotingUtils.EndLengthPrefix( stream, pos );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).CompositionEndDate != null) {
			RemotingUtils.WriteFlexInt( 15, stream );
			var pos = RemotingUtils.BeginLengthPrefix( stream );
			((ICustomValue<Zalsabex.NullDate>)CustomValues.Eldelin_Broker_Api_NullDate_CustomValue).WriteTo( ((Zalsabex.Broker.Api.WorkLite)h).CompositionEndDate, stream );
			RemotingUtils.EndLengthPrefix( stream, pos );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).Description != null) {
			RemotingUtils.WriteFlexInt( 16, stream );
			_cx.PutObject( ((Zalsabex.Broker.Api.WorkLite)h).Description, stream, false );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).Images != null) {
			RemotingUtils.WriteFlexInt( 17, stream );
			_cx.PutObject( ((Zalsabex.Broker.Api.WorkLite)h).Images, stream, false );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).Instrumentation != null) {
			RemotingUtils.WriteFlexInt( 18, stream );
			_cx.PutObject( ((Zalsabex.Broker.Api.WorkLite)h).Instrumentation, stream, false );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).Form != null) {
			RemotingUtils.WriteFlexInt( 19, stream );
			RemotingUtils.WriteString( ((Zalsabex.Broker.Api.WorkLite)h).Form, stream );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).PerformanceCount != null) {
			RemotingUtils.WriteFlexInt( 20, stream );
			RemotingUtils.WriteOptionalInteger( ((Zalsabex.Broker.Api.WorkLite)h).PerformanceCount, stream );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).PerformanceCountIncludingHidden != null) {
			RemotingUtils.WriteFlexInt( 21, stream );
			RemotingUtils.WriteOptionalInteger( ((Zalsabex.Broker.Api.WorkLite)h).PerformanceCountIncludingHidden, stream );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).HasWorkLevelMetadata) {
			RemotingUtils.WriteFlexInt( 22, stream );
			RemotingUtils.WriteBoolean( ((Zalsabex.Broker.Api.WorkLite)h).HasWorkLevelMetadata, stream );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).IsWorkInteresting) {
			RemotingUtils.WriteFlexInt( 23, stream );
			RemotingUtils.WriteBoolean( ((Zalsabex.Broker.Api.WorkLite)h).IsWorkInteresting, stream );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).IsFavorite != null) {
			RemotingUtils.WriteFlexInt( 24, stream );
			// The three ProfileData flags share one custom writer, and each is framed by its own
			// length prefix in the same way as the dates.
			var pos = RemotingUtils.BeginLengthPrefix( stream );
			((ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo( ((Zalsabex.Broker.Api.WorkLite)h).IsFavorite, stream );
			RemotingUtils.EndLengthPrefix( stream, pos );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).IsBanned != null) {
			RemotingUtils.WriteFlexInt( 25, stream );
			var pos = RemotingUtils.BeginLengthPrefix( stream );
			((ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo( ((Zalsabex.Broker.Api.WorkLite)h).IsBanned, stream );
			RemotingUtils.EndLengthPrefix( stream, pos );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).IsListenLater != null) {
			RemotingUtils.WriteFlexInt( 26, stream );
			var pos = RemotingUtils.BeginLengthPrefix( stream );
			((ICustomValue<Zalsabex.Broker.Api.ProfileData<bool>>)CustomValues.Eldelin_Broker_Api_ProfileData_bool_CustomValue).WriteTo( ((Zalsabex.Broker.Api.WorkLite)h).IsListenLater, stream );
			RemotingUtils.EndLengthPrefix( stream, pos );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).IsExportSupported) {
			RemotingUtils.WriteFlexInt( 27, stream );
			RemotingUtils.WriteBoolean( ((Zalsabex.Broker.Api.WorkLite)h).IsExportSupported, stream );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).CatalogNumbers != null) {
			RemotingUtils.WriteFlexInt( 28, stream );
			_cx.PutObject( ((Zalsabex.Broker.Api.WorkLite)h).CatalogNumbers, stream, false );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).Tags != null) {
			RemotingUtils.WriteFlexInt( 29, stream );
			_cx.PutObject( ((Zalsabex.Broker.Api.WorkLite)h).Tags, stream, false );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).LengthSeconds != null) {
			RemotingUtils.WriteFlexInt( 30, stream );
			RemotingUtils.WriteOptionalInteger( ((Zalsabex.Broker.Api.WorkLite)h).LengthSeconds, stream );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).IsHidden) {
			RemotingUtils.WriteFlexInt( 31, stream );
			RemotingUtils.WriteBoolean( ((Zalsabex.Broker.Api.WorkLite)h).IsHidden, stream );
		}
		if (((Zalsabex.Broker.Api.WorkLite)h).Popularity != null) {
			RemotingUtils.WriteFlexInt( 32, stream );
			RemotingUtils.WriteOptionalDouble( ((Zalsabex.Broker.Api.WorkLite)h).Popularity, stream );
		}
		// A WorkId of zero is skipped, so zero and an unset id cannot be told apart after
		// transfer.
		if (((Zalsabex.Broker.Api.WorkBase)h).WorkId != default(long)) {
			RemotingUtils.WriteFlexInt( 33, stream );
			RemotingUtils.WriteLong( ((Zalsabex.Broker.Api.WorkBase)h).WorkId, stream );
		}
		if (((Zalsabex.Broker.Api.WorkBase)h).Broker != null) {
			RemotingUtils.WriteFlexInt( 34, stream );
			_cx.PutObject( ((Zalsabex.Broker.Api.WorkBase)h).Broker, stream, false );
		}
		// The MediaSource enum is sent as its integer value and is skipped when it equals the
		// enum's default.
		if (((Zalsabex.Broker.Api.WorkBase)h).Source != default(Zalsabex.Broker.Api.MediaSource)) {
			RemotingUtils.WriteFlexInt( 35, stream );
			RemotingUtils.WriteInteger( (int)((Zalsabex.Broker.Api.WorkBase)h).Source, stream );
		}
		// Tag 0 ends the field list and is written even when no field was present, so an empty
		// Work still produces a single terminator.
		RemotingUtils.WriteFlexInt( 0, stream );
	}

	/// <summary>
	/// The same object must later be passed to Unbind to detach these handlers.
	/// </summary>
	public void Bind( object obj ) {
		var h = (Zalsabex.Broker.Api.Work)obj;
		h.Deleted += ev_Deleted;
		h.AvailableSourcesChanged += ev_AvailableSourcesChanged;
	}

	public void Unbind( object obj ) {
		var h = (Zalsabex.Broker.Api.Work)obj;
		h.Deleted -= ev_Deleted;
		h.AvailableSourcesChanged -= ev_AvailableSourcesChanged;
	}

	/// <summary>
	/// Forwards Deleted as event id 126: the WorkBase argument is encoded through the context into
	/// a byte payload, and the Work argument names the object that raised the event.
	/// </summary>
	public void ev_Deleted( Zalsabex.Broker.Api.Work arg1, Zalsabex.Broker.Api.WorkBase arg2 ) {
		using (var stream = new System.IO.MemoryStream()) {
			_cx.PutObject( arg2, stream, false );
			_cx.NotifyEvent( arg1, 126, stream.ToArray() );
		}
	}

	/// <summary>
	/// Forwards AvailableSourcesChanged as event id 127 with an empty payload, because the event
	/// carries nothing beyond the sender.
	/// </summary>
	public void ev_AvailableSourcesChanged( Zalsabex.Broker.Api.Work obj ) {
		_cx.NotifyEvent( obj, 127, RemotingUtils.EmptyBytes );
	}

	/// <summary>
	/// Dispatches on the method id. Arguments are read from r in sequence, and each read advances
	/// pos. The result reaches cb_result only from inside the completion callback, so it may arrive
	/// after Call returns.
	/// </summary>
	public void Call( object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result ) {
		var h = (Zalsabex.Broker.Api.Work)obj;
		int v = methodid;
		switch (v) {
			// Method 784 calls GetPerformances. Its four arguments are read as a sooid, two
			// integers cast to enums, and a context-decoded criteria object, and the sender must
			// have written them in that order.
			case 784: {
				var p_1 = RemotingUtils.ReadSooid( r, ref pos );
				var p_2 = (Zalsabex.Broker.Api.MediaSource)RemotingUtils.ReadInteger( r, ref pos );
				var p_3 = (Zalsabex.Broker.Api.GetPerformancesMode)RemotingUtils.ReadInteger( r, ref pos );
				var p_4 = (Zalsabex.Broker.Api.WorkPerformanceQueryCriteria)_cx.GetObject( r, ref pos );
				h.GetPerformances( p_1, p_2, p_3, p_4, result=>{
					if (result.IsSuccess) {
						using (var stream = new System.IO.MemoryStream()) {
							// On success the returned value is encoded with the context and sent
							// back as bytes.
							_cx.PutObject( result.Value, stream, false );
							cb_result( new Result<byte[]>( stream.ToArray() ) );
						}
					} else {
						// On failure the original result is wrapped, so its error passes to the
						// caller without a value.
						cb_result( new Result<byte[]>( result ) );
					}
				});
				break;
			}
			// Unknown method ids throw instead of invoking the callback, so the caller learns of
			// them through the exception.
			default:throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: "+ methodid );
		}
	}
}
