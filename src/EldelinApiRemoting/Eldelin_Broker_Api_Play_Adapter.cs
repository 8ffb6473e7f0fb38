/*
 * Converts a Play record to and from a stream of tagged fields, tags 1 to 10, ended by a zero tag.
 * Serialize writes a field only when it differs from its type's default (Sooid, Guid, zero
 * seconds, DateTime) or, for the nullable ids and signature bytes, when it is non-null. Populate
 * reads the tags back in any order into a fresh object from Create, leaving any omitted field as
 * that object has it.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System;
using System.IO;

		public class Eldelin_Broker_Api_Play_Adapter : ITypeAdapter
		{
			private readonly IRemotingContext _cx;

			public Eldelin_Broker_Api_Play_Adapter( IRemotingContext cx )
			{
				_cx = cx;
			}

			public object Create(long oid)
			{
				var rslt = new Zalsabex.Broker.Api.Play();
				return rslt;
			}

			public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
			{
				var target = (Zalsabex.Broker.Api.Play)obj;
				int localid;
				// A zero tag ends the record. A non-zero tag is used as an index into props, so it
				// must fall within that array or the access throws.
				while ((localid = RemotingUtils.ReadFlexInt( r, ref pos)) != 0) {
					PropertyMapping p = props[localid];
					switch( p.LocalId ) {
						case 1: {
							target.ZoneId = RemotingUtils.ReadSooid( r, ref pos );
							break;
						}
						case 2: {
							target.ProfileId = RemotingUtils.ReadGuid( r, ref pos );
							break;
						}
						case 3: {
							target.Seconds = RemotingUtils.ReadInteger( r, ref pos );
							break;
						}
						case 4: {
							target.Time = RemotingUtils.ReadDateTime( r, ref pos );
							break;
						}
						case 5: {
							target.BrokerId = RemotingUtils.ReadGuid( r, ref pos );
							break;
						}
						case 6: {
							target.MediaId = RemotingUtils.ReadOptionalLong( r, ref pos );
							break;
						}
						case 7: {
							target.MetadataId = RemotingUtils.ReadOptionalLong( r, ref pos );
							break;
						}
						case 8: {
							target.ContentId = RemotingUtils.ReadOptionalLong( r, ref pos );
							break;
						}
						case 9: {
							target.LibraryId = RemotingUtils.ReadOptionalLong( r, ref pos );
							break;
						}
						case 10: {
							target.FileSignature = RemotingUtils.ReadByteArray( r, ref pos );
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
				var target = (Zalsabex.Broker.Api.Play)obj;
				// Default-valued fields are left off the wire, so the reader can't tell a default
				// from an absent field: Seconds = 0 writes nothing for tag 3, and Populate then
				// never touches Seconds.
				if( target.ZoneId != default(Sooid)) {
					// write start tag
					RemotingUtils.WriteFlexInt(1, stream);
					RemotingUtils.WriteSooid( target.ZoneId, stream );
				}
				if( target.ProfileId != default(Guid)) {
					// write start tag
					RemotingUtils.WriteFlexInt(2, stream);
					RemotingUtils.WriteGuid( target.ProfileId, stream );
				}
				if( target.Seconds != 0) {
					// write start tag
					RemotingUtils.WriteFlexInt(3, stream);
					RemotingUtils.WriteInteger( target.Seconds, stream );
				}
				if( target.Time != default(DateTime)) {
					// write start tag
					RemotingUtils.WriteFlexInt(4, stream);
					RemotingUtils.WriteDateTime( target.Time, stream );
				}
				if( target.BrokerId != default(Guid)) {
					// write start tag
					RemotingUtils.WriteFlexInt(5, stream);
					RemotingUtils.WriteGuid( target.BrokerId, stream );
				}
				// Nullable ids are written only when they hold a value. WriteOptionalLong pairs
				// with ReadOptionalLong in cases 6 to 9 of Populate.
				if( target.MediaId != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(6, stream);
					RemotingUtils.WriteOptionalLong( target.MediaId, stream );
				}
				if( target.MetadataId != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(7, stream);
					RemotingUtils.WriteOptionalLong( target.MetadataId, stream );
				}
				if( target.ContentId != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(8, stream);
					RemotingUtils.WriteOptionalLong( target.ContentId, stream );
				}
				if( target.LibraryId != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(9, stream);
					RemotingUtils.WriteOptionalLong( target.LibraryId, stream );
				}
				if( target.FileSignature != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(10, stream);
					RemotingUtils.WriteByteArray( target.FileSignature, stream );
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
				// Play exposes no remote methods. Every call, whatever its methodid, is answered
				// NotSupported through the callback without reading args, so pos is left
				// unchanged.
				cb_result(Base.Status.NotSupported);
				return;
			}
		}
