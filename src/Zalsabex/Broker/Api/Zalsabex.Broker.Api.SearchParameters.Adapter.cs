/*
 * Converts SearchParameters to and from the remoting byte format. The format is a list of flex-int
 * keys, each followed by a value, and it ends at key 0. Create makes a blank instance for Populate
 * to fill, and Serialize writes the members in key order 1 to 8. Keys 1 to 5 and 8 mirror the
 * autocomplete parameter layout but with different numbers. IsInstantSearch and MaxTopResultCount
 * sit at 6 and 7, and the timeout moves to 8. The type carries no behaviour, so Bind and Unbind do
 * nothing and Call always refuses.
 */
using System;
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	public class Zalsabex_Broker_Api_SearchParameters_Adapter : ITypeAdapter
	{
		private readonly IRemotingContext _cx;

		public Zalsabex_Broker_Api_SearchParameters_Adapter( IRemotingContext cx )
		{
			_cx = cx;
		}

		public object Create( long oid )
		{
			return new Zalsabex.Broker.Api.SearchParameters();
		}

		/// <summary>
		/// Each wire key indexes props, and the mapping's LocalId chooses the member. Any id not
		/// handled here is skipped by its mapping, so pos lands on the next key. The loop stops at
		/// key 0. Members absent from the stream keep whatever value obj already had.
		/// </summary>
		public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
		{
			var h = (Zalsabex.Broker.Api.SearchParameters)obj;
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
					h.IsInstantSearch = RemotingUtils.ReadBoolean( r, ref pos );
					break;
				case 7:
					h.MaxTopResultCount = RemotingUtils.ReadInteger( r, ref pos );
					break;
				case 8:
					h.RequestTimeoutInMs = RemotingUtils.ReadInteger( r, ref pos );
					break;
				default:
					p.Skip( r, ref pos );
					break;
				}
			}
		}

		/// <summary>
		/// Defaults are not written: default Sooid, null strings, 0 and false. Example: Terms "x",
		/// IsInstantSearch true and MaxTopResultCount 3 give key 2, "x", key 6, true, key 7, 3,
		/// then 0. A MaxCount of 0 sends nothing.
		/// </summary>
		public void Serialize( object obj, Stream stream )
		{
			var h = (Zalsabex.Broker.Api.SearchParameters)obj;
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

			if ( h.IsInstantSearch )
			{
				RemotingUtils.WriteFlexInt( 6, stream );
				RemotingUtils.WriteBoolean( h.IsInstantSearch, stream );
			}

			if ( h.MaxTopResultCount != default(System.Int32) )
			{
				RemotingUtils.WriteFlexInt( 7, stream );
				RemotingUtils.WriteInteger( h.MaxTopResultCount, stream );
			}

			if ( h.RequestTimeoutInMs != default(System.Int32) )
			{
				RemotingUtils.WriteFlexInt( 8, stream );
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
		/// Every method id is answered with NotSupported, and args are not read.
		/// </summary>
		public void Call( object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result )
		{
			cb_result(Status.NotSupported);
		}
	}
}
