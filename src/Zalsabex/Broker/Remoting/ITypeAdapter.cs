/*
 * Declares a per-type adapter: it creates an object for an id, fills it from state bytes, binds or
 * unbinds it, serializes it and invokes methods by id.
 */
using System.IO;
using Base;

namespace Zalsabex.Broker.Remoting
{
	public interface ITypeAdapter
	{
		object Create(long oid);
		void Populate(PropertyMapping[] props, object obj, bool initial, byte[] state, ref int pos);
		void Bind(object obj);
		void Unbind(object obj);
		void Serialize(object obj, Stream stream);
		void Call(object obj, int methodid, byte[] args, ref int pos, ResultCallback<byte[]> cb_result);
	}
}
