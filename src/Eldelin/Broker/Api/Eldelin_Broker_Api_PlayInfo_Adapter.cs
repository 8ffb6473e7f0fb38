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
	/// Object type adapter for the PlayInfo type 
	/// </summary>
	public class Eldelin_Broker_Api_PlayInfo_Adapter : ITypeAdapter
	{
		/// <summary>
		/// Remoting context given to each PlayInfo proxy this adapter creates.
		/// </summary>
		IRemotingContext			 _cx;		

		///<summary>
		/// Construct an adapter instance bound to the supploed remoting context 
		/// </summary>
		/// <param name='cx'>Remoting context to use</param>
		public Eldelin_Broker_Api_PlayInfo_Adapter(IRemotingContext cx)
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
			Eldelin_Broker_Api_PlayInfo_Proxy proxy = new Eldelin_Broker_Api_PlayInfo_Proxy(_cx, oid);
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
			Eldelin_Broker_Api_PlayInfo_Proxy visible = (Eldelin_Broker_Api_PlayInfo_Proxy) obj;
			// Advances pos past the properties the mapping describes.
			visible.Populate(props, initial, r, ref pos);
		}

		/// <summary>
		/// Serialize an instance of the type to a stream
		/// </summary>
		/// <param name='obj'>Object to serialize</param>
		/// <param name='stream'>Output stream</param>
		public void Serialize(object obj, Stream stream)
		{
			PlayInfo visible = (PlayInfo) obj;
			// The last played time is written only when it has a value; null is signalled by the
			// tag's absence.
			if (visible.LastPlayedTime.HasValue)
			{
				RemotingUtils.WriteFlexInt(1, stream);
				// The optional writer is used even though the value is known to be present here.
				RemotingUtils.WriteOptionalDateTime(visible.LastPlayedTime, stream);
			}
			// A play count of zero is omitted, so a reader must treat a missing tag 2 as zero.
			if (visible.PlayCount != 0)
			{
				// Tag 2 is fixed for PlayCount and must match the reader.
				RemotingUtils.WriteFlexInt(2, stream);
				RemotingUtils.WriteInteger(visible.PlayCount, stream);
			}
			// Tag 0 ends the field list.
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
			PlayInfo visible = (PlayInfo) obj;

			// PlayInfo has no remote methods, so any method id is refused.
			switch(methodid)
			{
				default:

					   throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString ());
			}
		}
	}
}
