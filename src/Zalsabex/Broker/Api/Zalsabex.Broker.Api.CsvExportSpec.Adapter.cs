/*
 * Converts CsvExportSpec, two flags, to and from the remoting key/value list ending in key 0.
 * Create supplies an empty instance for Populate, and Serialize writes it out. Bind, Unbind and
 * Call carry no behaviour beyond refusing calls.
 */
using System.IO;
using System.Linq;
using Zalsabex.Broker.Remoting;
using Base;

namespace Zalsabex.Broker.Api
{
	public class Zalsabex_Broker_Api_CsvExportSpec_Adapter : ITypeAdapter
	{
		private readonly IRemotingContext _cx;

		public Zalsabex_Broker_Api_CsvExportSpec_Adapter( IRemotingContext cx )
		{
			_cx = cx;
		}

		public object Create( long oid )
		{
			return new Zalsabex.Broker.Api.CsvExportSpec();
		}

		/// <summary>
		/// Loops until key 0. Each key indexes props, and unknown LocalIds are skipped through
		/// their mapping.
		/// </summary>
		public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
		{
			var h = (Zalsabex.Broker.Api.CsvExportSpec)obj;
			int k;
			while (( k = RemotingUtils.ReadFlexInt( r, ref pos ) ) != 0)
			{
				var p = props[k];
				switch (p.LocalId)
				{
				case 1:
					h.Tracks = RemotingUtils.ReadBoolean( r, ref pos );
					break;
				case 2:
					h.Albums = RemotingUtils.ReadBoolean( r, ref pos );
					break;
				default:
					p.Skip( r, ref pos );
					break;
				}
			}
		}

		/// <summary>
		/// Only true flags are written. Example: Tracks true and Albums false produce key 1, true,
		/// then 0. On reading, Albums stays false because its key never appears.
		/// </summary>
		public void Serialize( object obj, Stream stream )
		{
			var h = (Zalsabex.Broker.Api.CsvExportSpec)obj;
			if (h.Tracks)
			{
				RemotingUtils.WriteFlexInt( 1, stream );
				RemotingUtils.WriteBoolean( h.Tracks, stream );
			}

			if (h.Albums)
			{
				RemotingUtils.WriteFlexInt( 2, stream );
				RemotingUtils.WriteBoolean( h.Albums, stream );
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
