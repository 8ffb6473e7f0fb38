/*
 * Connects a remoted profile type to the broker's remoting layer. Create wraps a remote object id
 * in a proxy, Populate passes received property bytes to that proxy, and Serialize writes a local
 * instance. The type exposes no callable methods.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System;
using Zalsabex;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_SonarworksSRProfile_Adapter : ITypeAdapter
	{
		private readonly IRemotingContext _cx;

		public Zalsabex_Broker_Api_SonarworksSRProfile_Adapter( IRemotingContext cx )
		{
			_cx = cx;
		}

		///
		/// ITypeAdapter
		///

		public object Create( long oid )
		{
			return new Eldelin_Broker_Api_SonarworksSRProfile_Proxy( _cx, oid );
		}

		public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
		{
			var h = (Eldelin_Broker_Api_SonarworksSRProfile_Proxy) obj;
			h.Populate( props, initial, r, ref pos );
		}

		public void Serialize( object obj, Stream stream )
		{
			var h = (Zalsabex.Broker.Api.SonarworksSRProfile) obj;

			// Name is the only field and is written under tag 1. The closing 0 is written either
			// way, so a null Name gives just 0.
			if( h.Name                      != null ) { RemotingUtils.WriteFlexInt(  1, stream ); RemotingUtils.WriteString( h.Name         ,stream    ); }
			RemotingUtils.WriteFlexInt( 0, stream );
		}

		public void Bind( object obj )
		{
		}

		public void Unbind( object obj )
		{
		}

		public void Call( object obj, Int32 methodid, byte[] r, ref int pos, Base.ResultCallback<byte[]> cb_result )
		{
			Zalsabex.Broker.Api.SonarworksSRProfile h = (Zalsabex.Broker.Api.SonarworksSRProfile) obj;
			// No method id is handled, so every call throws MissingMethodException with that id.
			switch( methodid )
			{
				default:
					throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid.ToString() );
			}
		}
	}
