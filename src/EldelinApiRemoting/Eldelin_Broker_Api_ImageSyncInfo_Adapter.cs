/*
 * Converts an ImageSyncInfo to and from a stream of tagged fields ended by a zero tag. Serialize
 * writes tag 1 for the nested Image, passed through the shared remoting context, and tag 2 for the
 * Hash bytes, skipping whichever is null. Populate reads the tags in any order into the object
 * Create returns, so an absent field is left as that object has it.
 */
using Base;
using Zalsabex.Broker.Remoting;
using System.IO;

		public class Eldelin_Broker_Api_ImageSyncInfo_Adapter : ITypeAdapter
		{
			private readonly IRemotingContext _cx;

			public Eldelin_Broker_Api_ImageSyncInfo_Adapter( IRemotingContext cx )
			{
				_cx = cx;
			}

			public object Create(long oid)
			{
				var rslt = new Zalsabex.Broker.Api.ImageSyncInfo();
				return rslt;
			}

			public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
			{
				var target = (Zalsabex.Broker.Api.ImageSyncInfo)obj;
				int localid;
				while ((localid = RemotingUtils.ReadFlexInt( r, ref pos)) != 0) {
					// The wire id indexes props, but the mapping's LocalId picks the case. Ids not
					// handled here are skipped by the mapping so pos stays aligned.
					PropertyMapping p = props[localid];
					switch( p.LocalId ) {
						case 1: {
							var tmp = (Zalsabex.Broker.Api.Image)this._cx.GetObject(r, ref pos);
							target.Image = tmp;
							break;
						}
						case 2: {
							target.Hash = RemotingUtils.ReadByteArray( r, ref pos );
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
				var target = (Zalsabex.Broker.Api.ImageSyncInfo)obj;
				if( target.Image != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(1, stream);
					_cx.PutObject(target.Image, stream, false);
				}
				if( target.Hash != null) {
					// write start tag
					RemotingUtils.WriteFlexInt(2, stream);
					RemotingUtils.WriteByteArray( target.Hash, stream );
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
