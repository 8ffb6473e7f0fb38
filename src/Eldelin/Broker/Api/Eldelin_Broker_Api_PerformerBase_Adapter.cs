/*
 * Marshals PerformerBase objects for the remoting layer. Create wraps a server-allocated id in a
 * proxy bound to the stored context, Populate hands buffer decoding to that proxy, and Serialize
 * writes the object as tagged fields ended by a 0 tag. No remote methods are exposed, and Bind and
 * Unbind do nothing.
 */
using System;
using System.IO;

using Base;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Api;
using Zalsabex.Broker.Remoting;
using Zalsabex;

namespace Eldelin.Broker.Api
{
	public class Eldelin_Broker_Api_PerformerBase_Adapter : ITypeAdapter
	{
		IRemotingContext			 _cx;		

		public Eldelin_Broker_Api_PerformerBase_Adapter(IRemotingContext cx)
		{
			_cx = cx;
		}

		public object Create(Int64 oid)
		{
			Eldelin_Broker_Api_PerformerBase_Proxy proxy = new Eldelin_Broker_Api_PerformerBase_Proxy(_cx, oid);
			return proxy;
		}

		public void Populate(PropertyMapping[] props, object obj, bool initial, byte[] r, ref int pos)
		{
			Eldelin_Broker_Api_PerformerBase_Proxy visible = (Eldelin_Broker_Api_PerformerBase_Proxy) obj;
			visible.Populate(props, initial, r, ref pos);
		}

		public void Serialize(object obj, Stream stream)
		{
			PerformerBase visible = (PerformerBase) obj;
			// A field is written as its tag then its value only when it differs from its default,
			// so a PerformerBase with id 0, no Broker and Source 0 serializes to just the 0
			// terminator.
			if (visible.PerformerId != 0)
			{
				RemotingUtils.WriteFlexInt(1, stream);
				RemotingUtils.WriteLong(visible.PerformerId, stream);
			}
			if (visible.Broker != null)
			{
				RemotingUtils.WriteFlexInt(2, stream);
				_cx.PutObject(visible.Broker, stream, false);
			}
			if ((int)visible.Source != 0)
			{
				RemotingUtils.WriteFlexInt(3, stream);
				RemotingUtils.WriteInteger((int)visible.Source, stream);
			}
			RemotingUtils.WriteFlexInt(0, stream);
		}

		public void Bind(object obj)
		{
		}

		public void Unbind(object obj)
		{
		}

		public void Call(object obj, int methodid, byte[] r, ref int pos, ResultCallback<byte[]> cb_result)
		{
			PerformerBase visible = (PerformerBase) obj;

			// No method id is handled, so every call throws before the callback is used.
			switch(methodid)
			{
				default:

					   throw new Zalsabex.Broker.Remoting.MissingMethodException("unknown method id: " + methodid.ToString ());
			}
		}
	}
}
