using System;
using System.IO;
using System.Security.Cryptography;

using Pri.LongPath;

namespace Base.IO;

public static class FileSignature {
	public static byte[] Get(string path) {
		try {
			// The timestamp is taken before and after reading. A write during the hash gives null
			// rather than a signature of mixed content.
			var lastWriteTimeUtc = new LongPathFileInfo(path).LastWriteTimeUtc;

			byte[] result;
			using(var s = LongPathFile.Open(path,FileMode.Open,FileAccess.Read,FileShare.ReadWrite))
				result = Get(s);
			// if the file has changed since we last wrote it we will have signature mismatches causing it to be requed. 
			if (lastWriteTimeUtc != new LongPathFileInfo(path).LastWriteTimeUtc)
				return null;
			return result;
		} catch {
			return null;
		}
	}

	public static byte[] Get(ByteBuffer data) {
		try {
			using var s = new MemoryStream(data.Data, 0, data.Length);
			return Get(s);
		} catch {
			return null;
		}
	}

	public static byte[] Get(byte[] data) {
		try {
			using var s = new MemoryStream(data);
			return Get(s);
		} catch {
			return null;
		}
	}

	/// <summary>
	/// Files under 96 KB are hashed whole; larger ones hash three 32 KB blocks from the start,
	/// middle and end. The 8-byte length is always appended so equal samples of different sizes
	/// still differ.
	/// </summary>
	public static byte[] Get(Stream s) {
		var c = 32768; // blocksize of portion to check
		var size = s.Length;
		ByteBuffer b;
		int offset, n;

		// Example: a 100,000-byte file has size >= 98,304, so it reads offsets 0, 50,000 and
		// 67,232, each 32,768 bytes.
		if (size < (3 * c)) {
			b = ByteBuffer.Get(size + 8);
			offset = 0;
			n = 0;
			s.Seek(0,SeekOrigin.Begin);
			while (n != size) {
				// Read may return fewer bytes than asked, so it loops until the whole region is
				// filled. A zero return means the stream ended early, and then no signature is
				// made.
				int r = s.Read(b.Data, offset + n, (int)size - n);
				if (r == 0)	// To cope with the impossible
					return null;
				n += r;
			}
			offset = (int)size;
		} else {
			b = ByteBuffer.Get(c * 3 + 8);
			offset = 0;
			n = 0;
			s.Seek(0,SeekOrigin.Begin);
			do {
				int r = s.Read(b.Data, offset + n, c - n);
				if (r == 0)	// To cope with the impossible
					return null;
				n += r;
			} while (n != c);
			offset = c;

			n = 0;
			s.Seek(size / 2,SeekOrigin.Begin);
			do {
				int r = s.Read(b.Data, offset + n, c - n);
				if (r == 0)	// To cope with the impossible
					return null;
				n += r;
			} while (n != c);
			offset = c * 2;

			n = 0;
			// The tail block may overlap the middle block when size is close to 3*c. That is
			// harmless because each block is read on its own.
			s.Seek(0 - c,SeekOrigin.End);
			do {
				int r = s.Read(b.Data, offset + n, c - n);
				if (r == 0)	// To cope with the impossible
					return null;
				n += r;
			} while (n != c);
			offset = c * 3;
		}

		// The length goes right after the sampled bytes, so it is part of what gets hashed.
		Array.Copy(BitConverter.GetBytes(size), 0, b.Data, offset, 8);
		// The hash covers the whole span of the buffer, so that span is assumed to equal offset +
		// 8 bytes.
		var result = SHA1.HashData(b.AsSpan());
		b.Release();
		return result;
	}
}
