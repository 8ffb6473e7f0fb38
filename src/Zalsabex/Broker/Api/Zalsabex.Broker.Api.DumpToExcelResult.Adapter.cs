/*
 * Converts DumpToExcelResult, file bytes plus an extension, to and from the remoting key/value
 * list that ends with key 0. Create gives the empty instance that Populate fills, and Serialize
 * writes it back. The type holds data only, so calls on it are refused.
 */
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	public class Zalsabex_Broker_Api_DumpToExcelResult_Adapter : ITypeAdapter
	{
		private readonly IRemotingContext _cx;

		public Zalsabex_Broker_Api_DumpToExcelResult_Adapter( IRemotingContext cx )
		{
			_cx = cx;
		}

		public object Create( long oid )
		{
			return new Zalsabex.Broker.Api.DumpToExcelResult();
		}

		/// <summary>
		/// Reads until key 0, mapping each key through props to a LocalId. Unknown ids are skipped
		/// so later keys still parse.
		/// </summary>
		public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
		{
			var h = (Zalsabex.Broker.Api.DumpToExcelResult)obj;
			int k;
			while (( k = RemotingUtils.ReadFlexInt( r, ref pos ) ) != 0)
			{
				var p = props[k];
				switch (p.LocalId)
				{
				case 1:
					h.Data = RemotingUtils.ReadByteArray( r, ref pos );
					break;
				case 2:
					h.FileExtension = RemotingUtils.ReadString( r, ref pos );
					break;
				default:
					p.Skip( r, ref pos );
					break;
				}
			}
		}

		/// <summary>
		/// Null members are omitted. An empty but non-null Data array is still written under key 1,
		/// so it reads back as empty rather than null.
		/// </summary>
		public void Serialize( object obj, Stream stream )
		{
			var h = (Zalsabex.Broker.Api.DumpToExcelResult)obj;
			if ( h.Data != null )
			{
				RemotingUtils.WriteFlexInt( 1, stream );
				RemotingUtils.WriteByteArray( h.Data, stream );
			}

			if ( h.FileExtension != null )
			{
				RemotingUtils.WriteFlexInt( 2, stream );
				RemotingUtils.WriteString( h.FileExtension, stream );
			}

			RemotingUtils.WriteFlexInt( 0, stream );
		}

		public void Bind( object obj )
		{
		}

		public void Unbind( object obj )
		{
		}

		public void Call( object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result )
		{
			cb_result(Status.NotSupported);
		}
	}
}
