/*
 * Fills an array sized to the stream's Length, looping because Read may return fewer bytes; an
 * early end throws.
 */
namespace Zendazo.Runtime
{
	public static class Extensions
	{
		public static byte[] ReadToEnd(this System.IO.Stream s)
		{
			var buffer = new byte[s.Length];
			int left = buffer.Length;
			while (left > 0)
			{
				int n = s.Read(buffer, buffer.Length - left, left);
				if (n <= 0) throw new System.IO.IOException($"short read");
				left -= n;
			}
			return buffer;
		}
	}
}
