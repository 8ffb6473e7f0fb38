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
	/// Object type adapter for the AlbumFormat type 
	/// </summary>
	public class Eldelin_Broker_Api_AlbumFormat_Adapter : ITypeAdapter
	{
		/// <summary>
		/// Remoting context given to each AlbumFormat proxy.
		/// </summary>
		IRemotingContext			 _cx;		

		///<summary>
		/// Construct an adapter instance bound to the supploed remoting context 
		/// </summary>
		/// <param name='cx'>Remoting context to use</param>
		public Eldelin_Broker_Api_AlbumFormat_Adapter(IRemotingContext cx)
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
			Eldelin_Broker_Api_AlbumFormat_Proxy proxy = new Eldelin_Broker_Api_AlbumFormat_Proxy(_cx, oid);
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
			Eldelin_Broker_Api_AlbumFormat_Proxy visible = (Eldelin_Broker_Api_AlbumFormat_Proxy) obj;
			// Populating advances the shared buffer position past this object.
			visible.Populate(props, initial, r, ref pos);
		}

		/// <summary>
		/// Serialize an instance of the type to a stream
		/// </summary>
		/// <param name='obj'>Object to serialize</param>
		/// <param name='stream'>Output stream</param>
		public void Serialize(object obj, Stream stream)
		{
			AlbumFormat visible = (AlbumFormat) obj;
			// Flags are written only when true; false is the default and produces no tag.
			if (visible.IsMixed)
			{
				RemotingUtils.WriteFlexInt(1, stream);
				RemotingUtils.WriteBoolean(visible.IsMixed, stream);
			}
			if (visible.IsStreaming)
			{
				RemotingUtils.WriteFlexInt(2, stream);
				RemotingUtils.WriteBoolean(visible.IsStreaming, stream);
			}
			// Format is an optional enum converted to a nullable int before writing.
			if (visible.Format.HasValue)
			{
				RemotingUtils.WriteFlexInt(3, stream);
				// The null branch cannot occur inside this check, so the written value is always
				// present.
				RemotingUtils.WriteOptionalInteger(visible.Format.HasValue ? (int?)visible.Format.Value : null, stream);
			}
			// Each optional number is written only when it has a value, so absent fields cost no
			// bytes.
			if (visible.SampleRate.HasValue)
			{
				RemotingUtils.WriteFlexInt(4, stream);
				RemotingUtils.WriteOptionalInteger(visible.SampleRate, stream);
			}
			if (visible.BitsPerSample.HasValue)
			{
				RemotingUtils.WriteFlexInt(5, stream);
				RemotingUtils.WriteOptionalInteger(visible.BitsPerSample, stream);
			}
			if (visible.Channels.HasValue)
			{
				RemotingUtils.WriteFlexInt(6, stream);
				RemotingUtils.WriteOptionalInteger(visible.Channels, stream);
			}
			// Tags 4 to 8 are fixed per field; reordering the writes is harmless but renumbering
			// breaks the reader.
			if (visible.MQASampleRate.HasValue)
			{
				RemotingUtils.WriteFlexInt(7, stream);
				RemotingUtils.WriteOptionalInteger(visible.MQASampleRate, stream);
			}
			if (visible.LossyBitRate.HasValue)
			{
				RemotingUtils.WriteFlexInt(8, stream);
				RemotingUtils.WriteOptionalInteger(visible.LossyBitRate, stream);
			}
			// Strings are skipped only when null; an empty string is still written.
			if (visible.ChannelLayout != null)
			{
				RemotingUtils.WriteFlexInt(9, stream);
				RemotingUtils.WriteString(visible.ChannelLayout, stream);
			}
			if (visible.FormatString != null)
			{
				RemotingUtils.WriteFlexInt(10, stream);
				RemotingUtils.WriteString(visible.FormatString, stream);
			}
			// Tag 0 terminates the list, so fields use tags 1 to 10 only.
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
			AlbumFormat visible = (AlbumFormat) obj;

			// No remote methods exist for AlbumFormat; every method id throws.
			switch(methodid)
			{
				default:

					   throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString ());
			}
		}
	}
}
