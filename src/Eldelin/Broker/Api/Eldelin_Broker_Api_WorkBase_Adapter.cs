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
	/// Object type adapter for the WorkBase type 
	/// </summary>
	public class Eldelin_Broker_Api_WorkBase_Adapter : ITypeAdapter
	{
		/// <summary>
		/// Remoting context shared by every proxy this adapter creates and used to write nested
		/// object references during serialization.
		/// </summary>
		IRemotingContext			 _cx;		

		///<summary>
		/// Construct an adapter instance bound to the supploed remoting context 
		/// </summary>
		/// <param name='cx'>Remoting context to use</param>
		public Eldelin_Broker_Api_WorkBase_Adapter(IRemotingContext cx)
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
			Eldelin_Broker_Api_WorkBase_Proxy proxy = new Eldelin_Broker_Api_WorkBase_Proxy(_cx, oid);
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
			Eldelin_Broker_Api_WorkBase_Proxy visible = (Eldelin_Broker_Api_WorkBase_Proxy) obj;
			visible.Populate(props, initial, r, ref pos);
		}

		/// <summary>
		/// Serialize an instance of the type to a stream
		/// </summary>
		/// <param name='obj'>Object to serialize</param>
		/// <param name='stream'>Output stream</param>
		public void Serialize(object obj, Stream stream)
		{
			WorkBase visible = (WorkBase) obj;
			// A zero WorkId is treated as unset and omitted, so the reader cannot tell an explicit
			// zero from an absent id.
			if (visible.WorkId != 0)
			{
				// Each written field is a tag from 1 upward followed by its value; tag numbers
				// must stay stable because the reader matches on them.
				RemotingUtils.WriteFlexInt(1, stream);
				RemotingUtils.WriteLong(visible.WorkId, stream);
			}
			if (visible.Broker != null)
			{
				RemotingUtils.WriteFlexInt(2, stream);
				// The broker is written as an object reference through the context rather than
				// inline, and only when non-null.
				_cx.PutObject(visible.Broker, stream, false);
			}
			// Source is an enum sent as its integer value; the member with value zero is never
			// written.
			if ((int)visible.Source != 0)
			{
				RemotingUtils.WriteFlexInt(3, stream);
				RemotingUtils.WriteInteger((int)visible.Source, stream);
			}
			// Tag 0 ends the field list, so no field may ever use tag 0.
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
			WorkBase visible = (WorkBase) obj;

			// No remote methods exist for this type, so every method id is rejected.
			switch(methodid)
			{
				default:

					   // Throwing here means the result callback is never invoked for an unknown
					   // id.
					   throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString ());
			}
		}
	}
}
