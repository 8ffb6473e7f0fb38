using System.IO;

namespace Base;

/// <summary>
/// A growable in-memory stream whose content is handed on as a ByteBuffer without a copy. The
/// stream holds one reference to Buffer and drops it when disposed, so a caller that keeps the
/// buffer past the stream takes its own reference with Buffer.Retain().
/// </summary>
public class ByteBufferStream : MemoryStream
{
    ByteBuffer _buffer;

    /// <summary>
    /// The bytes written so far.
    /// </summary>
    public ByteBuffer Buffer
    {
        get
        {
            if (_buffer == null || _buffer.Data != GetBuffer() || _buffer.Length != (int) Length)
            {
                _buffer?.Release();
                _buffer = ByteBuffer.Wrap(GetBuffer(), (int) Length);
            }
            return _buffer;
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _buffer?.Release();
            _buffer = null;
        }
        base.Dispose(disposing);
    }
}
