/*
 * Converts double literals to and from bytes. TryParse writes the parsed number through
 * BinaryMessageUtils into a new array, or returns false with a null array. Instantiate and
 * PrettyPrint decode the number starting at off.
 */
using System.IO;
using System.Linq;
using Zendazo.Runtime;
using Zendazo;

namespace QuameRio
{
	[ZendazoCustomValue(typeof(double))]
	public class DoubleCustomValue : ICustomValue
	{
		public bool TryParse(string text, out byte[] bs)
		{
			if (Zendazo.Runtime.Utils.TryParseDouble(text, out double d))
			{
				var ms = new System.IO.MemoryStream();
				Messaging.BinaryMessageUtils.WriteDouble(d, ms);
				bs = ms.ToArray();
				return true;
			}
			bs = null;
			return false;
		}
		
		public object Instantiate(byte[] bs, int off, int count)
		{
			// off is a by-value copy, so advancing it here leaves the caller's offset unchanged.
			return Messaging.BinaryMessageUtils.ReadDouble(bs, ref off);
		}
		
		public string PrettyPrint(byte[] bs, int off, int count)
		{
			var d = Messaging.BinaryMessageUtils.ReadDouble(bs, ref off);
			return $"{d}";
		}
	}
}
