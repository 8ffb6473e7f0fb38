/*
 * Converts AutocompleteParameters to and from the remoting byte format as a tagged list: each
 * member that is set goes out as a flex-int key followed by its value, and a key of 0 ends the
 * list. Create gives an empty instance for Populate to fill from a buffer, and Serialize is the
 * writing side. The type carries data only, so Bind and Unbind do nothing and remote calls are
 * refused.
 */
using System;
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	public class Zalsabex_Broker_Api_AutocompleteParameters_Adapter : ITypeAdapter
	{
		private readonly IRemotingContext _cx;

		public Zalsabex_Broker_Api_AutocompleteParameters_Adapter( IRemotingContext cx )
		{
			_cx = cx;
		}

		public object Create( long oid )
		{
			return new Zalsabex.Broker.Api.AutocompleteParameters();
		}

		/// <summary>
		/// Reads keys until the 0 terminator. A wire key is an index into props, and that mapping's
		/// LocalId picks the member. Unknown ids are skipped by their mapping so pos stays on the
		/// next key. Members not in the stream keep their current value on obj.
		/// </summary>
		public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
		{
			var h = (Zalsabex.Broker.Api.AutocompleteParameters)obj;
			int k;
			while (( k = RemotingUtils.ReadFlexInt( r, ref pos ) ) != 0)
			{
				var p = props[k];
				switch (p.LocalId)
				{
				case 1:
					h.ProfileId = RemotingUtils.ReadSooid( r, ref pos );
					break;
				case 2:
					h.Terms = RemotingUtils.ReadString( r, ref pos );
					break;
				case 3:
					h.MaxCount = RemotingUtils.ReadInteger( r, ref pos );
					break;
				case 4:
					h.IncludeHidden = RemotingUtils.ReadBoolean( r, ref pos );
					break;
				case 5:
					h.CancelKey = RemotingUtils.ReadString( r, ref pos );
					break;
				case 6:
					h.RequestTimeoutInMs = RemotingUtils.ReadInteger( r, ref pos );
					break;
				default:
					p.Skip( r, ref pos );
					break;
				}
			}
		}

		/// <summary>
		/// Members at their default (default Sooid, null, 0, false) are left out. Example: Terms
		/// "ab", MaxCount 10 and the rest default give key 2, "ab", key 3, 10, then 0.
		/// </summary>
		public void Serialize( object obj, Stream stream )
		{
			var h = (Zalsabex.Broker.Api.AutocompleteParameters)obj;
			if ( h.ProfileId != default(Sooid) )
			{
				RemotingUtils.WriteFlexInt( 1, stream );
				RemotingUtils.WriteSooid( h.ProfileId, stream );
			}

			if ( h.Terms != null )
			{
				RemotingUtils.WriteFlexInt( 2, stream );
				RemotingUtils.WriteString( h.Terms, stream );
			}

			if ( h.MaxCount != default(System.Int32) )
			{
				RemotingUtils.WriteFlexInt( 3, stream );
				RemotingUtils.WriteInteger( h.MaxCount, stream );
			}

			if ( h.IncludeHidden )
			{
				RemotingUtils.WriteFlexInt( 4, stream );
				RemotingUtils.WriteBoolean( h.IncludeHidden, stream );
			}

			if ( h.CancelKey != null )
			{
				RemotingUtils.WriteFlexInt( 5, stream );
				RemotingUtils.WriteString( h.CancelKey, stream );
			}

			if ( h.RequestTimeoutInMs != default(System.Int32) )
			{
				RemotingUtils.WriteFlexInt( 6, stream );
				RemotingUtils.WriteInteger( h.RequestTimeoutInMs, stream );
			}

			RemotingUtils.WriteFlexInt( 0, stream );
		}

		public void Bind( object obj )
		{
		}

		public void Unbind( object obj )
		{
		}

		/// <summary>
		/// Answers NotSupported for any method id without reading args.
		/// </summary>
		public void Call( object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result )
		{
			cb_result(Status.NotSupported);
		}
	}
}
