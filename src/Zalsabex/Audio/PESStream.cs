/*
 * Turns a stream of MPEG PES packets into the concatenated payloads of audio and video packets
 * (stream ids 0xC0–0xEF), dropping all other packets. One packet at a time is held in _packet, and
 * its payload is drained across Read calls.
 */
using System;
using System.IO;
using System.Linq;
using Base;

namespace Zalsabex.Audio {
    public class PESStream : Stream {
		readonly       Stream _stream;
		private int    _packetpos;
		private int    _packetlen;
		/// <summary>
		/// Sized for a 6-byte header plus the largest 16-bit packet length, 65535.
		/// </summary>
		private byte[] _packet = new byte[65542];

		public PESStream(Stream stream) {
			_stream = stream;
		}

		public override int Read(byte[] buffer, int offset, int left) {
			int i = 0;
			while (left > 0) {
				if (_packetpos == _packetlen) {
					// If fewer bytes arrive than asked for, the read ends with what was copied so
					// far.
					if (6 != _stream.ReadFull(_packet, 0, 6)) {
						return i;
					} else {
						int length     = (_packet[4] << 8) | _packet[5];
						var stream_id  = _packet[3];
						if (length != _stream.ReadFull(_packet, 6, length))
							return i;
						if (stream_id <192 || stream_id > 239)
							continue;
						// Byte 8 is the optional-header length, so the payload starts after the 9
						// fixed bytes plus that length; packets whose header would run past their
						// end are dropped.
						int headerLen  = _packet[8];
						if (9 + headerLen > length + 6)
							continue;
						_packetpos     = 9 + headerLen;
						_packetlen     = length + 6;
					}
				}
				int nToCopy = Math.Min(left, _packetlen - _packetpos);
				System.Buffer.BlockCopy(_packet, _packetpos, buffer, offset, nToCopy);
				left      -= nToCopy;
				offset    += nToCopy;
				_packetpos+= nToCopy;
				i         += nToCopy;
			}
			return i;
		}

		public override void Close() {
			try {
				_stream.Close();
			}
			finally {
				base.Close();
			}
		}
		public override bool CanRead  => true;
		public override void Write(byte[] buffer, int offset, int count) {
			throw new NotSupportedException();
		}

		public override void SetLength(long value) {
			throw new NotSupportedException();
		}

		public override bool CanSeek  => false;
		public override bool CanWrite => false;
		public override void Flush() { }
		public override long Length    => throw new NotSupportedException();
		public override long Position 
		{ 
			get => throw new NotSupportedException();
			set => throw new NotSupportedException();
		}

		public override long Seek(long offset, SeekOrigin origin) {
			throw new NotSupportedException();
		}
	}
}
