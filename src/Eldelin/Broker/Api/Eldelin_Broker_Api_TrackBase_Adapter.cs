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
	/// Object type adapter for the TrackBase type 
	/// </summary>
	public class Eldelin_Broker_Api_TrackBase_Adapter : ITypeAdapter
	{
		/// <summary>
		/// Remoting context handed to each created proxy and used to write the broker reference.
		/// </summary>
		IRemotingContext			 _cx;		

		///<summary>
		/// Construct an adapter instance bound to the supploed remoting context 
		/// </summary>
		/// <param name='cx'>Remoting context to use</param>
		public Eldelin_Broker_Api_TrackBase_Adapter(IRemotingContext cx)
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
			// The proxy keeps the server-allocated oid so later population and calls refer to the
			// same server object.
			Eldelin_Broker_Api_TrackBase_Proxy proxy = new Eldelin_Broker_Api_TrackBase_Proxy(_cx, oid);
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
			Eldelin_Broker_Api_TrackBase_Proxy visible = (Eldelin_Broker_Api_TrackBase_Proxy) obj;
			// Reads advance pos, so the caller's position ends after this object's data.
			visible.Populate(props, initial, r, ref pos);
		}

		/// <summary>
		/// Serialize an instance of the type to a stream
		/// </summary>
		/// <param name='obj'>Object to serialize</param>
		/// <param name='stream'>Output stream</param>
		public void Serialize(object obj, Stream stream)
		{
			TrackBase visible = (TrackBase) obj;
			// Only non-zero values are written; a TrackId of zero is indistinguishable from an
			// absent one on the wire.
			if (visible.TrackId != 0)
			{
				// Tags 1 to 3 identify the fields and must match what the reader expects.
				RemotingUtils.WriteFlexInt(1, stream);
				RemotingUtils.WriteLong(visible.TrackId, stream);
			}
			if (visible.Broker != null)
			{
				RemotingUtils.WriteFlexInt(2, stream);
				// Only a non-null broker is written, as a reference rather than a copy of its
				// fields.
				_cx.PutObject(visible.Broker, stream, false);
			}
			// The enum is written as an int, and its zero-valued member is omitted as the default.
			if ((int)visible.Source != 0)
			{
				RemotingUtils.WriteFlexInt(3, stream);
				RemotingUtils.WriteInteger((int)visible.Source, stream);
			}
			// Tag 0 marks the end of this object's fields.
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
			TrackBase visible = (TrackBase) obj;

			// This type has no remote methods, so any method id ends in the default branch.
			switch(methodid)
			{
				default:

					   throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString ());
			}
		}
	}
}
