/*
 * Declares the remoting context: it registers type descriptors, reads objects from state bytes and
 * writes them to streams, and gives property mappings. It also routes events and state changes,
 * and sends method calls by object id, with or without a result callback.
 */
using System;
using System.IO;
using Base;
using Base.IO;

namespace Zalsabex.Broker.Remoting
{
	public interface IRemotingContext
	{
		void RegisterType(TypeDescriptor tdesc);
		object GetObject(byte[] state, ref int pos);
		void PutObject(object o, Stream stream, bool inline = false);
		PropertyMapping[] GetPropertyMapping(TypeDescriptor tdesc);
        void NotifyEvent(object o, int eid, byte[] args);
		void DispatchEvent(Action dispatch);
		void NotifyStateChange(object o);
		void CallMethod(long objectid, int methodid, byte[] args, ResultCallback<byte[]> cb_result);
		void CallMethod(long objectid, int methodid, byte[] args);
	}
}
