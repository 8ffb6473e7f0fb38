/*
 * Converts a TrackSyncInfo to and from a stream of tagged fields ended by a zero tag: longs (1, 2,
 * 6), a string (3), a message (4), signature bytes (7) and two lists of nested objects,
 * ImageSyncInfo (5) and MetadataSyncInfo (8). Each list is framed by a length prefix and a count,
 * and its elements go through the shared remoting context as nested objects. Serialize skips zero
 * longs and null references, and Populate fills whatever tags arrive, in any order.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.Collections.Generic;
using System.IO;

		public class Eldelin_Broker_Api_TrackSyncInfo_Adapter : ITypeAdapter
		{
			private readonly IRemotingContext _cx;

			public Eldelin_Broker_Api_TrackSyncInfo_Adapter( IRemotingContext cx )
			{
				_cx = cx;
			}

			public object Create(long oid)
			{
				var rslt = new Zalsabex.Broker.Api.TrackSyncInfo();
				return rslt;
			}

			public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
			{
				var target = (Zalsabex.Broker.Api.TrackSyncInfo)obj;
				int localid;
				// The loop ends only on the zero tag. Every case must advance pos past its value,
				// or the next tag read would land inside data.
				while ((localid = RemotingUtils.ReadFlexInt( r, ref pos)) != 0) {
					PropertyMapping p = props[localid];
					switch( p.LocalId ) {
						case 1: {
							target.TrackId = RemotingUtils.ReadLong( r, ref pos );
							break;
						}
						case 2: {
							target.Timestamp = RemotingUtils.ReadLong( r, ref pos );
							break;
						}
						case 3: {
							target.RemoteUrlPath = RemotingUtils.ReadString( r, ref pos );
							break;
						}
						case 4: {
							target.LocalTrack = RemotingUtils.ReadMessage( r, ref pos );
							break;
						}
						case 5: {
							int count;
							int length;
							// The length prefix comes before the count and is read past. A
							// negative count throws InvalidDataException before any list is
							// allocated.
							length = RemotingUtils.ReadInteger( r, ref pos );
							count = RemotingUtils.ReadInteger( r, ref pos );
							if( count < 0 )
								throw new InvalidDataException( "Negative element count" );
							// Capacity is min(count, remaining bytes): count 3 with 200 bytes left
							// reserves 3, and count 5000 with 200 bytes left reserves 200.
							target.LocalImages = new List<Zalsabex.Broker.Api.ImageSyncInfo>(Math.Min(count, r.Length - pos));
							for( int i = 0; i < count; ++i ) {
								var tmp = (Zalsabex.Broker.Api.ImageSyncInfo)this._cx.GetObject(r, ref pos);
								target.LocalImages.Add(tmp);
							}
							break;
						}
						case 6: {
							target.ModificationTime = RemotingUtils.ReadLong( r, ref pos );
							break;
						}
						case 7: {
							target.Signature = RemotingUtils.ReadByteArray( r, ref pos );
							break;
						}
						case 8: {
							int count;
							int length;
							length = RemotingUtils.ReadInteger( r, ref pos );
							count = RemotingUtils.ReadInteger( r, ref pos );
							if( count < 0 )
								throw new InvalidDataException( "Negative element count" );
							// Same framing as LocalImages. A repeated tag 8 replaces the list
							// rather than appending to it, because a new list is assigned each
							// time.
							target.Metadata = new List<Zalsabex.Broker.Api.MetadataSyncInfo>(Math.Min(count, r.Length - pos));
							for( int i = 0; i < count; ++i ) {
								var tmp = (Zalsabex.Broker.Api.MetadataSyncInfo)this._cx.GetObject(r, ref pos);
								target.Metadata.Add(tmp);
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
				var target = (Zalsabex.Broker.Api.TrackSyncInfo)obj;
				// A TrackId, Timestamp or ModificationTime of 0 is not written, so the reader
				// leaves that property as the fresh object has it.
				if( target.TrackId != 0) {
					// write start tag
					RemotingUtils.WriteFlexInt(1, stream);
					RemotingUtils.WriteLong( target.TrackId, stream );
				}
				if( target.Timestamp != 0) {
					// write start tag
					RemotingUtils.WriteFlexInt(2, stream);
					RemotingUtils.WriteLong( target.Timestamp, stream );
				}
				if( target.RemoteUrlPath != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(3, stream);
					RemotingUtils.WriteString( target.RemoteUrlPath, stream );
				}
				if( target.LocalTrack != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(4, stream);
					RemotingUtils.WriteMessage( target.LocalTrack, stream );
				}
				// An empty list still writes tag 5, the prefix and count 0, so the reader gets an
				// empty list rather than null.
				if( target.LocalImages != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(5, stream);
					var p = RemotingUtils.BeginLengthPrefix( stream );
					RemotingUtils.WriteInteger( target.LocalImages.Count, stream );
					foreach( var tmp in target.LocalImages) {
						this._cx.PutObject(tmp, stream, false);
					}
					RemotingUtils.EndLengthPrefix( stream, p );
				}
				if( target.ModificationTime != 0) {
					// write start tag
					RemotingUtils.WriteFlexInt(6, stream);
					RemotingUtils.WriteLong( target.ModificationTime, stream );
				}
				if( target.Signature != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(7, stream);
					RemotingUtils.WriteByteArray( target.Signature, stream );
				}
				if( target.Metadata != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(8, stream);
					var p = RemotingUtils.BeginLengthPrefix( stream );
					RemotingUtils.WriteInteger( target.Metadata.Count, stream );
					foreach( var tmp in target.Metadata) {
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
				// No remote methods exist here: every call is answered NotSupported through the
				// callback.
				cb_result(Base.Status.NotSupported);
				return;
			}
		}
