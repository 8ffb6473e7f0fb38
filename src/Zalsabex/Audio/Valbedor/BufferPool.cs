/*
 * Reuses released byte arrays keyed by exact length: GetBuffer takes one and zeroes it, or
 * allocates a new one when none waits, and ReleaseBuffer puts arrays back, all under one lock.
 */
namespace Zalsabex.Audio.Valbedor;

public class BufferPool {
	private Dictionary<int,LinkedList<byte[]>> _buffers = new Dictionary<int,LinkedList<byte[]>>();

	public byte [] GetBuffer(int len)
	{
		lock (_buffers) {
			if (_buffers.TryGetValue( len, out var ll ) && ll.First != null) {
				var b = ll.First.Value;
				ll.RemoveFirst();
				// Spec says we should give zero'ed buffers
				for (int i=0; i<b.Length; i++)
					b[i] = 0;
				return b;
			}
		}

		return new byte[len];
	}
	public void ReleaseBuffer( byte [] buf )
	{
		lock (_buffers) {
			if (!_buffers.TryGetValue(buf.Length, out var ll ) )
				_buffers[buf.Length] = ll = new LinkedList<byte[]>();

			// AddFirst paired with RemoveFirst makes each list a stack, so the most recently
			// released array is handed out next.
			ll.AddFirst(buf);
		}
	}
	
	public void Clear()
	{
		lock (_buffers) {
			_buffers.Clear();
		}		
	}
}
