/*
 * Converts a MetadataSyncInfo to and from a stream of tagged fields ended by a zero tag: media id
 * (1), metadata and overlay messages (2, 3) and a list of ImageSyncInfo objects (4), each written
 * only when set. The list is framed by a length prefix and a count. Each of its elements is
 * written and read as a nested object through the shared remoting context.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.Collections.Generic;
using System.IO;

		public class Eldelin_Broker_Api_MetadataSyncInfo_Adapter : ITypeAdapter
		{
			private readonly IRemotingContext _cx;

			public Eldelin_Broker_Api_MetadataSyncInfo_Adapter( IRemotingContext cx )
			{
				_cx = cx;
			}

			public object Create(long oid)
			{
				var rslt = new Zalsabex.Broker.Api.MetadataSyncInfo();
				return rslt;
			}

			public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
			{
				var target = (Zalsabex.Broker.Api.MetadataSyncInfo)obj;
				int localid;
				// Reads tags until the zero end tag. Fields may arrive in any order, and a field
				// seen twice keeps its last value.
				while ((localid = RemotingUtils.ReadFlexInt( r, ref pos)) != 0) {
					PropertyMapping p = props[localid];
					switch( p.LocalId ) {
						case 1: {
							target.MediaId = RemotingUtils.ReadSooid( r, ref pos );
							break;
						}
						case 2: {
							target.Metadata = RemotingUtils.ReadMessage( r, ref pos );
							break;
						}
						case 3: {
							target.Overlay = RemotingUtils.ReadMessage( r, ref pos );
							break;
						}
						case 4: {
							int count;
							int length;
							// The length prefix that Serialize fills in through BeginLengthPrefix
							// and EndLengthPrefix comes first. It is read past here so pos lands
							// on the element count.
							length = RemotingUtils.ReadInteger( r, ref pos );
							count = RemotingUtils.ReadInteger( r, ref pos );
							if( count < 0 )
								throw new InvalidDataException( "Negative element count" );
							// Capacity is capped by the bytes left, so a huge count from the wire
							// can't preallocate a huge list: count 1,000,000 with 50 bytes left
							// reserves 50 slots, while the loop still asks for count elements.
							target.Images = new List<Zalsabex.Broker.Api.ImageSyncInfo>(Math.Min(count, r.Length - pos));
							for( int i = 0; i < count; ++i ) {
								var tmp = (Zalsabex.Broker.Api.ImageSyncInfo)this._cx.GetObject(r, ref pos);
								target.Images.Add(tmp);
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
				var target = (Zalsabex.Broker.Api.MetadataSyncInfo)obj;
				if( target.MediaId != default(Sooid)) {
					// write start tag
					RemotingUtils.WriteFlexInt(1, stream);
					RemotingUtils.WriteSooid( target.MediaId, stream );
				}
				if( target.Metadata != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(2, stream);
					RemotingUtils.WriteMessage( target.Metadata, stream );
				}
				if( target.Overlay != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(3, stream);
					RemotingUtils.WriteMessage( target.Overlay, stream );
				}
				if( target.Images != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(4, stream);
					var p = RemotingUtils.BeginLengthPrefix( stream );
					RemotingUtils.WriteInteger( target.Images.Count, stream );
					foreach( var tmp in target.Images) {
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
