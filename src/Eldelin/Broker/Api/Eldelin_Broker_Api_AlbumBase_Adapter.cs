using System;
using System.IO;

using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex;

namespace Eldelin.Broker.Api
{
	///<summary>
	/// Object type adapter for the AlbumBase type 
	/// </summary>
	public class Eldelin_Broker_Api_AlbumBase_Adapter : ITypeAdapter
	{
		/// <summary>
		/// Remoting context shared with created proxies and used for nested object references.
		/// </summary>
		IRemotingContext			 _cx;		

		///<summary>
		/// Construct an adapter instance bound to the supploed remoting context 
		/// </summary>
		/// <param name='cx'>Remoting context to use</param>
		public Eldelin_Broker_Api_AlbumBase_Adapter(IRemotingContext cx)
		{
			_cx = cx;
		}

		/// <summary>
		/// Create a proxy instance for the specified object identifier
		/// </summary>
		/// <param name='oid'>Object identifier previously allocated by the server</param>
		/// <returns>Adapter created proxy</returns>
		public object Create(Int64 oid)
		{
			// Wraps the server-allocated oid in a local proxy; no server data is read until
			// Populate.
			Eldelin_Broker_Api_AlbumBase_Proxy proxy = new Eldelin_Broker_Api_AlbumBase_Proxy(_cx, oid);
			return proxy;
		}

		/// <summary>
		/// Populate properties of a proxy according to the supplied property mapping
		/// </summary>
		/// <param name='props'>Mapping information for the object</param>
		/// <param name='obj'>Object to populate</param>
		/// <param name='initial'>Whether this is the initial population of the proxy</param>
		/// <param name='r'>Byte buffer containing marshalled object data</param>
		/// <param name='pos'>Current position in the buffer</param>
		public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
		{
			Eldelin_Broker_Api_AlbumBase_Proxy visible = (Eldelin_Broker_Api_AlbumBase_Proxy) obj;
			// pos is passed by reference so parsing continues after this object's properties.
			visible.Populate(props, initial, r, ref pos);
		}

		/// <summary>
		/// Serialize an instance of the type to a stream
		/// </summary>
		/// <param name='obj'>Object to serialize</param>
		/// <param name='stream'>Output stream</param>
		public void Serialize(object obj, Stream stream)
		{
			AlbumBase visible = (AlbumBase) obj;
			// A zero AlbumId is treated as unset and not written.
			if (visible.AlbumId != 0)
			{
				// Field tags 1, 2 and 3 are part of the wire format and must not be renumbered.
				RemotingUtils.WriteFlexInt(1, stream);
				RemotingUtils.WriteLong(visible.AlbumId, stream);
			}
			if (visible.Broker != null)
			{
				RemotingUtils.WriteFlexInt(2, stream);
				// The broker is written as an object reference via the context, only when
				// non-null.
				_cx.PutObject(visible.Broker, stream, false);
			}
			// Source goes out as its integer value, skipped when it is the zero member.
			if ((int)visible.Source != 0)
			{
				RemotingUtils.WriteFlexInt(3, stream);
				RemotingUtils.WriteInteger((int)visible.Source, stream);
			}
			// Tag 0 closes the field list.
			RemotingUtils.WriteFlexInt(0, stream);
		}

		/// <summary>
		/// Bind an object instance ready for active use
		/// </summary>
		/// <param name='obj'>Object to bind</param>
		public void Bind(object obj)
		{
		}

		/// <summary>
		/// Unbind an object instance
		/// </summary>
		/// <param name='obj'>Object to unbind</param>
		public void Unbind(object obj)
		{
		}

		/// <summary>
		/// Make a remote call on the specifed object
		/// </summary>
		/// <param name='obj'>Object on which to invoke the call</param>
		/// <param name='methodid'>Identifier for the method, i.e its position in the validated method table.</param>
		/// <param name='r'>Buffer of request parameters</param>
		/// <param name='pos'>Position within the buffer</param>
		/// <param name='cb_result'>Callback to be called with the result/error</param>
		public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
		{
			AlbumBase visible = (AlbumBase) obj;

			// No remote methods are defined for this type; every id is rejected.
			switch(methodid)
			{
				default:

					   throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString ());
			}
		}
	}
}
