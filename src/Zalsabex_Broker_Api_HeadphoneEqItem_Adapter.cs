/*
 * Connects one remoted object type to the broker's remoting layer. It creates proxies for remote
 * object ids, fills those proxies from received property bytes, writes local instances as tagged
 * fields, and dispatches incoming calls by numeric method id. Nested objects go through the shared
 * remoting context. Each dispatched method answers asynchronously through a callback, which is
 * turned into a byte-array result.
 */
using System;
using System.Buffers.Binary;
using System.IO;
using System;
using Zalsabex;
using Zalsabex.Broker;
using Zalsabex.Broker.Remoting;

public class Zalsabex_Broker_Api_HeadphoneEqItem_Adapter : ITypeAdapter
	{
		private readonly IRemotingContext _cx;

		public Zalsabex_Broker_Api_HeadphoneEqItem_Adapter( IRemotingContext cx )
		{
			_cx = cx;
		}

		///
		/// ITypeAdapter
		///

		public object Create( long oid )
		{
			// The proxy keeps the context and the id so it can refer to the remote object, but no
			// property data is read here.
			return new Eldelin_Broker_Api_HeadphoneEqItem_Proxy( _cx, oid );
		}

		public void Populate( PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos )
		{
			var h = (Eldelin_Broker_Api_HeadphoneEqItem_Proxy) obj;
			h.Populate( props, initial, r, ref pos );
		}

		public void Serialize( object obj, Stream stream )
		{
			var h = (Zalsabex.Broker.Api.HeadphoneEqItem) obj;

			// Each non-null field is written as its tag and then its value, and null fields are
			// left out. With only BaseUrl and LoadStatus set, the stream holds 5, the string, 7,
			// the string and then 0.
			if( h.Vendors                   != null ) { RemotingUtils.WriteFlexInt(  1, stream ); _cx.PutObject( h.Vendors                  ,stream,false); }
			if( h.Products                  != null ) { RemotingUtils.WriteFlexInt(  2, stream ); _cx.PutObject( h.Products                 ,stream,false); }
			if( h.SelectedPreset            != null ) { RemotingUtils.WriteFlexInt(  3, stream ); _cx.PutObject( h.SelectedPreset           ,stream,false); }
			if( h.UpdatedPreset             != null ) { RemotingUtils.WriteFlexInt(  4, stream ); _cx.PutObject( h.UpdatedPreset            ,stream,false); }
			if( h.BaseUrl                   != null ) { RemotingUtils.WriteFlexInt(  5, stream ); RemotingUtils.WriteString( h.BaseUrl      ,stream    ); }
			if( h.CustomUrl                 != null ) { RemotingUtils.WriteFlexInt(  6, stream ); RemotingUtils.WriteString( h.CustomUrl    ,stream    ); }
			if( h.LoadStatus                != null ) { RemotingUtils.WriteFlexInt(  7, stream ); RemotingUtils.WriteString( h.LoadStatus   ,stream    ); }
			// A zero tag ends the list, so a reader can tell where the object stops even when some
			// tags are missing.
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
			Zalsabex.Broker.Api.HeadphoneEqItem h = (Zalsabex.Broker.Api.HeadphoneEqItem) obj;
			// Each case reads its arguments from r, starting at pos and moving pos past them.
			switch( methodid )
			{
				case 446:
				{
					var x = (Zalsabex.Broker.Api.OHDPreset) _cx.GetObject(r,ref pos);
					h.SetPreset(
						x,
						delegate( Base.Result result )
						{
							if (result.IsSuccess)
							{
								// A success has no return value, so it is sent as empty bytes. A
								// failure is passed on, wrapped as a byte-array result.
								cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
							}
							else
							{
								cb_result(new Base.Result<byte[]>(result));
							}
						}
					);
				}
				break;
				case 447:
				{
					var x = RemotingUtils.ReadString(r,ref pos);
					h.ExportToParametricEQ(
						x,
						delegate( Base.Result result )
						{
							if (result.IsSuccess)
							{
								cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
							}
							else
							{
								cb_result(new Base.Result<byte[]>(result));
							}
						}
					);
				}
				break;
				case 448:
				{
					// This method takes no argument, so pos is left where it was.
					h.Load(
						delegate( Base.Result result )
						{
							if (result.IsSuccess)
							{
								cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
							}
							else
							{
								cb_result(new Base.Result<byte[]>(result));
							}
						}
					);
				}
				break;
				case 449:
				{
					var x = RemotingUtils.ReadString(r,ref pos);
					h.SetCustomUrl(
						x,
						delegate( Base.Result result )
						{
							if (result.IsSuccess)
							{
								cb_result(new Base.Result<byte[]>(RemotingUtils.EmptyBytes));
							}
							else
							{
								cb_result(new Base.Result<byte[]>(result));
							}
						}
					);
				}
				break;
				default:
					throw new Zalsabex.Broker.Remoting.MissingMethodException( "unknown method id: " + methodid.ToString() );
			}
		}
	}
