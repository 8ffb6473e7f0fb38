/*
 * Converts CsvExportHandle, a relative path and a byte length, to and from the remoting key/value
 * list that ends with key 0. Populate fills a fresh instance from Create, and Serialize writes the
 * members in key order.
 */
using System;
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	public class Zalsabex_Broker_Api_CsvExportHandle_Adapter : ITypeAdapter
	{
		private readonly IRemotingContext _cx;

		public Zalsabex_Broker_Api_CsvExportHandle_Adapter( IRemotingContext cx )
		{
			_cx = cx;
		}

		public object Create( long oid )
		{
			return new Zalsabex.Broker.Api.CsvExportHandle();
		}

		/// <summary>
		/// Keys index props, and LocalId selects the member. Unknown ids are skipped so the read
		/// position stays aligned. Missing keys leave the member untouched.
		/// </summary>
		public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
		{
			var h = (Zalsabex.Broker.Api.CsvExportHandle)obj;
			int k;
			while (( k = RemotingUtils.ReadFlexInt( r, ref pos ) ) != 0)
			{
				var p = props[k];
				switch (p.LocalId)
				{
				case 1:
					h.RelativePath = RemotingUtils.ReadString( r, ref pos );
					break;
				case 2:
					h.ByteLength = RemotingUtils.ReadLong( r, ref pos );
					break;
				default:
					p.Skip( r, ref pos );
					break;
				}
			}
		}

		/// <summary>
		/// A null path or a length of 0 is not written. A zero-length export therefore reads back
		/// as 0 only because a new instance starts at 0.
		/// </summary>
		public void Serialize( object obj, Stream stream )
		{
			var h = (Zalsabex.Broker.Api.CsvExportHandle)obj;
			if ( h.RelativePath != null )
			{
				RemotingUtils.WriteFlexInt( 1, stream );
				RemotingUtils.WriteString( h.RelativePath, stream );
			}

			if ( h.ByteLength != default(System.Int64) )
			{
				RemotingUtils.WriteFlexInt( 2, stream );
				RemotingUtils.WriteLong( h.ByteLength, stream );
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
		/// No remote methods exist, so every call gets NotSupported.
		/// </summary>
		public void Call( object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result )
		{
			cb_result(Status.NotSupported);
		}
	}
}
