/*
 * Converts a SyncSpec to and from a stream of tagged fields ended by a zero tag: tag 1 holds a
 * list of SyncTrackSpec and tag 2 a list of SyncPlaylistSpec. Each list is written as a length
 * prefix, an element count and the elements as nested objects through the shared remoting context,
 * and is read back the same way. A null list is left off the wire, while an empty one is sent with
 * count 0 and comes back as an empty list.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.Collections.Generic;
using System.IO;

		public class Eldelin_Broker_Api_SyncSpec_Adapter : ITypeAdapter
		{
			private readonly IRemotingContext _cx;

			public Eldelin_Broker_Api_SyncSpec_Adapter( IRemotingContext cx )
			{
				_cx = cx;
			}

			public object Create(long oid)
			{
				var rslt = new Zalsabex.Broker.Api.SyncSpec();
				return rslt;
			}

			public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
			{
				var target = (Zalsabex.Broker.Api.SyncSpec)obj;
				int localid;
				while ((localid = RemotingUtils.ReadFlexInt( r, ref pos)) != 0) {
					PropertyMapping p = props[localid];
					switch( p.LocalId ) {
						case 1: {
							int count;
							int length;
							// Reads past the length prefix produced by Serialize's
							// Begin/EndLengthPrefix pair, then reads the count. A negative count
							// is rejected as invalid data.
							length = RemotingUtils.ReadInteger( r, ref pos );
							count = RemotingUtils.ReadInteger( r, ref pos );
							if( count < 0 )
								throw new InvalidDataException( "Negative element count" );
							// Math.Min against the remaining bytes bounds the capacity: count 10
							// with 4 bytes left reserves 4, so a bogus count can't force a large
							// allocation.
							target.Tracks = new List<Zalsabex.Broker.Api.SyncTrackSpec>(Math.Min(count, r.Length - pos));
							for( int i = 0; i < count; ++i ) {
								var tmp = (Zalsabex.Broker.Api.SyncTrackSpec)this._cx.GetObject(r, ref pos);
								target.Tracks.Add(tmp);
							}
							break;
						}
						case 2: {
							int count;
							int length;
							length = RemotingUtils.ReadInteger( r, ref pos );
							count = RemotingUtils.ReadInteger( r, ref pos );
							if( count < 0 )
								throw new InvalidDataException( "Negative element count" );
							target.Playlists = new List<Zalsabex.Broker.Api.SyncPlaylistSpec>(Math.Min(count, r.Length - pos));
							for( int i = 0; i < count; ++i ) {
								var tmp = (Zalsabex.Broker.Api.SyncPlaylistSpec)this._cx.GetObject(r, ref pos);
								target.Playlists.Add(tmp);
							}
							break;
						}
						default:
							p.Skip(r, ref pos);
							break;
					}
				}
			}
			public void Serialize( object obj, Stream stream)
			{
				var target = (Zalsabex.Broker.Api.SyncSpec)obj;
				if( target.Tracks != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(1, stream);
					// The marker from BeginLengthPrefix is handed to EndLengthPrefix once the
					// count and every element are written. Populate reads that prefix back first.
					var p = RemotingUtils.BeginLengthPrefix( stream );
					RemotingUtils.WriteInteger( target.Tracks.Count, stream );
					foreach( var tmp in target.Tracks) {
						this._cx.PutObject(tmp, stream, false);
					}
					RemotingUtils.EndLengthPrefix( stream, p );
				}
				if( target.Playlists != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(2, stream);
					var p = RemotingUtils.BeginLengthPrefix( stream );
					RemotingUtils.WriteInteger( target.Playlists.Count, stream );
					foreach( var tmp in target.Playlists) {
						this._cx.PutObject(tmp, stream, false);
					}
					RemotingUtils.EndLengthPrefix( stream, p );
				}
				// write end tag
				RemotingUtils.WriteFlexInt(0, stream);
			}

			public void Bind(object obj)
			{ }

			public void Unbind(object obj)
			{ }

			public void Call(
				object obj,
				int methodid,
				byte[] args, ref int pos,
				ResultCallback<byte[]> cb_result )
			{
				cb_result(Base.Status.NotSupported);
				return;
			}
		}
