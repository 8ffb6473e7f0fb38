/*
 * Converts a TranslateShareLinkResponse to and from a stream of tagged fields ended by a zero tag:
 * optional album, track and artist ids (1–3), an optional priority (4) and a status string (5).
 * Serialize writes each field only when it is non-null, and Populate reads the fields back in any
 * order. A null field on the sending side is simply absent from the stream.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System.IO;

		public class Eldelin_Broker_Api_TranslateShareLinkResponse_Adapter : ITypeAdapter
		{
			private readonly IRemotingContext _cx;

			public Eldelin_Broker_Api_TranslateShareLinkResponse_Adapter( IRemotingContext cx )
			{
				_cx = cx;
			}

			public object Create(long oid)
			{
				var rslt = new Zalsabex.Broker.Api.TranslateShareLinkResponse();
				return rslt;
			}

			public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
			{
				var target = (Zalsabex.Broker.Api.TranslateShareLinkResponse)obj;
				int localid;
				// props is indexed by the wire id, but the mapping's LocalId selects the case.
				// Mappings not handled here skip their value to keep pos aligned.
				while ((localid = RemotingUtils.ReadFlexInt( r, ref pos)) != 0) {
					PropertyMapping p = props[localid];
					switch( p.LocalId ) {
						case 1: {
							target.AlbumId = RemotingUtils.ReadOptionalLong( r, ref pos );
							break;
						}
						case 2: {
							target.TrackId = RemotingUtils.ReadOptionalLong( r, ref pos );
							break;
						}
						case 3: {
							target.ArtistId = RemotingUtils.ReadOptionalLong( r, ref pos );
							break;
						}
						case 4: {
							target.ResolvePriority = RemotingUtils.ReadOptionalInteger( r, ref pos );
							break;
						}
						case 5: {
							target.ResolveStatus = RemotingUtils.ReadString( r, ref pos );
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
				var target = (Zalsabex.Broker.Api.TranslateShareLinkResponse)obj;
				if( target.AlbumId != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(1, stream);
					RemotingUtils.WriteOptionalLong( target.AlbumId, stream );
				}
				if( target.TrackId != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(2, stream);
					RemotingUtils.WriteOptionalLong( target.TrackId, stream );
				}
				if( target.ArtistId != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(3, stream);
					RemotingUtils.WriteOptionalLong( target.ArtistId, stream );
				}
				// ResolvePriority uses the optional-integer writer to match ReadOptionalInteger in
				// case 4. The null check means only set priorities reach the stream.
				if( target.ResolvePriority != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(4, stream);
					RemotingUtils.WriteOptionalInteger( target.ResolvePriority, stream );
				}
				if( target.ResolveStatus != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(5, stream);
					RemotingUtils.WriteString( target.ResolveStatus, stream );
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
				// Answers NotSupported for any methodid without touching args or pos.
				cb_result(Base.Status.NotSupported);
				return;
			}
		}
