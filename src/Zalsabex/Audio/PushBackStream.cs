using System;
using System.IO;

namespace Zalsabex.Audio
{
    /// <summary>
    /// Read-only stream that lets a reader put bytes it has read back in front of the rest, so a
    /// header can be sniffed and then read again by the decoder.
    /// </summary>
    public class PushBackStream : Stream
    {
        private readonly Stream _inner;
        private byte[] _pushed = Array.Empty<byte>();
        private int _pushedpos;

        public PushBackStream(Stream inner)
        {
            _inner = inner;
        }

        /// <summary>
        /// The bytes come back before anything pushed back earlier and not yet read again.
        /// </summary>
        public void PushBack(byte[] buffer, int offset, int count)
        {
            int left = _pushed.Length - _pushedpos;
            var b = new byte[count + left];
            Buffer.BlockCopy(buffer, offset, b, 0, count);
            Buffer.BlockCopy(_pushed, _pushedpos, b, count, left);
            _pushed = b;
            _pushedpos = 0;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int left = _pushed.Length - _pushedpos;
            if (left > 0)
            {
                int n = Math.Min(left, count);
                Buffer.BlockCopy(_pushed, _pushedpos, buffer, offset, n);
                _pushedpos += n;
                return n;
            }
            return _inner.Read(buffer, offset, count);
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => false;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
        public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
    }
}
