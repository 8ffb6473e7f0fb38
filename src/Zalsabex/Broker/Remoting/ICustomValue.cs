/*
 * Writes a T to a stream and reads it back from bytes, advancing pos.
 */
using System.IO;

namespace Zalsabex.Broker.Remoting
{
	public interface ICustomValue<T>
	{
		void WriteTo(T obj, Stream s);
		T Read(byte[] r, ref int pos);
	}
}
