/*
 * Converts integer literals to and from bytes. TryParse writes the parsed int through
 * BinaryMessageUtils into a new array, or returns false with a null array on unparsable text.
 * Instantiate and PrettyPrint decode the int at off.
 */
using System.IO;
using System.Linq;
using Zendazo.Runtime;
using Zendazo;

namespace QuameRio
{
	[ZendazoCustomValue(typeof(int))]
	public class IntCustomValue : ICustomValue
	{
		public bool TryParse(string text, out byte[] bs)
		{
			if (Zendazo.Runtime.Utils.TryParseInt(text, out int i))
			{
				var ms = new System.IO.MemoryStream();
				Messaging.BinaryMessageUtils.WriteInteger(i, ms);
				bs = ms.ToArray();
				return true;
			}
			bs = null;
			return false;
		}
		
		public object Instantiate(byte[] bs, int off, int count)
		{
			return Messaging.BinaryMessageUtils.ReadInteger(bs, ref off);
		}
		
		public string PrettyPrint(byte[] bs, int off, int count)
		{
			var i = Messaging.BinaryMessageUtils.ReadInteger(bs, ref off);
			return $"{i}";
		}
	}
}
