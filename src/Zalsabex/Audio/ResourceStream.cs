/*
 * A stream wrapper that XORs every byte with a repeating pad, selected by the byte's absolute
 * position in the inner stream. Reading and writing apply the same transform, so data written
 * through it reads back unchanged. Seek, length, position and the capability flags pass straight
 * through. Disposing it closes the inner stream.
 */
namespace Zalsabex.Audio;

using System.IO;
using Base;

public class ResourceStream : Stream
{
	private readonly Stream _s;
	/// <summary>
	/// The pad index is the stream position modulo its length, so a transform depends only on where
	/// a byte sits in the stream, not on how calls split the data.
	/// </summary>
	private static readonly byte[] Pad = new byte[] {
	0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 // placeholder key
	};

	public ResourceStream(Stream s)
	{
		_s = s;
	}

	public override bool CanRead
	{
		get
		{
			return _s.CanRead;
		}
	}

	public override bool CanSeek
	{
		get
		{
			return _s.CanSeek;
		}
	}

	public override bool CanWrite
	{
		get
		{
			return _s.CanWrite;
		}
	}

	public override void Flush()
	{
		_s.Flush();
	}

	public override long Length
	{
		get
		{
			return _s.Length;
		}
	}

	public override long Position
	{
		get
		{
			return _s.Position;
		}
		set
		{
			_s.Position = (int)value;
		}
	}

	public override int Read(byte[] buffer, int offset, int count)
	{
		// Position is captured before the read, so the first byte returned gets the pad entry for
		// its own offset.
		int pos = (int)Position;
		int n = _s.Read(buffer, offset, count);

		// Only the n bytes actually read are transformed; the rest of the caller's buffer is left
		// as it was.
		for (int c = 0; c < n; c++)
		{
			buffer[offset + c] = (byte)(Pad[pos % Pad.Length] ^ buffer[offset + c]);
			++pos;
		}

		return n;
	}

	public override void Write(byte[] buffer, int offset, int count)
	{
		// The caller's buffer is never modified: the transformed bytes go into a temporary buffer
		// that is released after the write.
		ByteBuffer encbuf = ByteBuffer.Get(buffer.Length);
		int pos = (int)Position;

		for (int c = 0; c < count; c++)
		{
			encbuf.Data[c] = (byte)(buffer[c + offset] ^ Pad[pos % Pad.Length]);
			++pos;
		}

		_s.Write(encbuf.Data, 0, count);
		encbuf.Release();
	}

	public override long Seek(long offset, SeekOrigin origin)
	{
		return _s.Seek(offset, origin);
	}

	public override void SetLength(long value)
	{
		_s.SetLength(value);
	}

    protected override void Dispose(bool disposing)
    {
        // Closing the wrapper always closes the wrapped stream, so the wrapper owns it.
        _s.Close();
    }
}
