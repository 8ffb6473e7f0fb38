/*
 * Encodes and decodes the remoting wire values. Integers and longs are big-endian base-128 varints
 * in which every byte but the last has its high bit set. Strings, arrays and messages are a varint
 * length followed by bytes, with -1 (or 0 for messages) meaning null, and nullable values are a
 * presence byte followed by the value. Floats, doubles and Guids are fixed-width raw bytes.
 * Writers append to a Stream, while readers take a byte array and a ref position that they advance
 * past what they consumed, so passing the same pos reads consecutive fields. BeginLengthPrefix and
 * EndLengthPrefix wrap a nested block in a length patched after it is written, and the Stream
 * readers at the end copy the stream's remainder into an array, run an array reader on it and
 * rewind the stream to just past the value.
 */
using System;
using System.IO;
using System.Text;
using Messaging;

namespace Zalsabex.Broker.Remoting
{
	public static class RemotingUtils
	{
		/// <summary>
		/// Shared zero-length array; Array.Empty returns one cached instance per element type, so
		/// using it allocates nothing.
		/// </summary>
		public static readonly byte[] EmptyBytes = Array.Empty<byte>();

		/// <summary>Write the length-prefixed content of a closure and go back to patch the prefix.
		/// Uses an inline byte (value 0) initially; EndLengthPrefix shifts content right only
		/// when the closure exceeds 127 bytes.</summary>
		public static int BeginLengthPrefix(this Stream s)
		{
			s.WriteByte(0); // placeholder (single byte)
			// The returned mark is the first content byte; EndLengthPrefix finds the placeholder
			// one byte before it.
			return (int)s.Position;
		}

		/// <summary>
		/// Per-thread scratch for moving long blocks. It grows to the largest block seen on that
		/// thread and is kept, and ThreadStatic gives each thread its own copy.
		/// </summary>
		[ThreadStatic] private static byte[] __lengthprefix_tmpbuf;

		/// <summary>
		/// Patches the prefix of the block running from mark to the current position. The stream
		/// must be readable and seekable, because long blocks are read back. Blocks must be closed
		/// innermost first: shifting moves every byte after mark, so a mark still open inside this
		/// block would no longer point just past its placeholder.
		/// </summary>
		public static void EndLengthPrefix(this Stream s, int mark)
		{
			int end = (int)s.Position;
			// Example: mark 10 at position 15 gives length 5, and its prefix goes into byte 9.
			int length = end - mark;
			int prefix_start = mark - 1;
			// A length up to 127 encodes in one byte, the size of the placeholder, so no content
			// moves.
			if ((uint)length <= 0x7F)
			{
				// Single-byte prefix already in place — patch it in without shifting.
				s.Position = prefix_start;
				WriteFlexInt(length, s);
				s.Position = end;
			}
			else
			{
				// Need multi-byte prefix — shift content right by (bytesNeeded - 1).
				if (__lengthprefix_tmpbuf == null || __lengthprefix_tmpbuf.Length < length)
				{
					// The buffer is replaced only when too small, so it may be longer than length;
					// only its first length bytes are used.
					__lengthprefix_tmpbuf = new byte[length];
				}
				// Example: a 200-byte block needs the prefix 0x81 0x48. The 200 bytes are copied
				// out, the prefix is written over the placeholder and the first content byte, and
				// the block is written back one byte later, which leaves the stream at end + 1.
				s.Position = mark;
				// ReadExactly throws EndOfStreamException if the stream cannot give all length
				// bytes.
				s.ReadExactly(__lengthprefix_tmpbuf, 0, length);
				s.Position = prefix_start;
				WriteFlexInt(length, s);
				// Writing the content back leaves the position at the new end, so it needs no
				// reset.
				s.Write(__lengthprefix_tmpbuf, 0, length);
			}
		}

		/// <summary>
		/// Writes 7-bit groups, most significant first, with 0x80 set on every byte but the last.
		/// Example: 300 is 0x82 0x2C, since 300 &gt;&gt; 7 is 2 and 300 &amp; 0x7F is 0x2C. The
		/// cast to uint sends negatives to the five-byte form, so -1 is 0x8F 0xFF 0xFF 0xFF 0x7F.
		/// </summary>
		public static void WriteFlexInt(this int i, Stream s)
		{
			uint u = (uint)i;
			if (u <= 0x7F)
			{
				s.WriteByte((byte)u);
			}
			else if (u <= 0x3FFF)
			{
				s.WriteByte((byte)(0x80 | (u >> 7)));
				s.WriteByte((byte)(u & 0x7F));
			}
			else if (u <= 0x1FFFFF)
			{
				s.WriteByte((byte)(0x80 | (u >> 14)));
				// The byte cast keeps only the low eight bits, so this byte carries bits 7 to 13
				// plus the flag; higher bits went out in the byte before.
				s.WriteByte((byte)(0x80 | (u >> 7)));
				s.WriteByte((byte)(u & 0x7F));
			}
			else if (u <= 0xFFFFFFF)
			{
				s.WriteByte((byte)(0x80 | (u >> 21)));
				s.WriteByte((byte)(0x80 | (u >> 14)));
				s.WriteByte((byte)(0x80 | (u >> 7)));
				s.WriteByte((byte)(u & 0x7F));
			}
			else
			{
				// Only four bits are left for the leading byte of the five-byte form, since the
				// four bytes after it carry 28.
				s.WriteByte((byte)(0x80 | (u >> 28)));
				s.WriteByte((byte)(0x80 | (u >> 21)));
				s.WriteByte((byte)(0x80 | (u >> 14)));
				s.WriteByte((byte)(0x80 | (u >> 7)));
				s.WriteByte((byte)(u & 0x7F));
			}
		}

		/// <summary>
		/// Same encoding as the Stream overload, written into buf at pos, which advances by 1 to 5.
		/// The caller must leave room for five bytes, or the index throws IndexOutOfRangeException.
		/// </summary>
		public static void WriteFlexInt(int i, byte[] buf, ref int pos)
		{
			uint u = (uint)i;
			if (u <= 0x7F)
			{
				buf[pos++] = (byte)u;
			}
			else if (u <= 0x3FFF)
			{
				buf[pos++] = (byte)(0x80 | (u >> 7));
				buf[pos++] = (byte)(u & 0x7F);
			}
			else if (u <= 0x1FFFFF)
			{
				buf[pos++] = (byte)(0x80 | (u >> 14));
				buf[pos++] = (byte)(0x80 | (u >> 7));
				buf[pos++] = (byte)(u & 0x7F);
			}
			else if (u <= 0xFFFFFFF)
			{
				buf[pos++] = (byte)(0x80 | (u >> 21));
				buf[pos++] = (byte)(0x80 | (u >> 14));
				buf[pos++] = (byte)(0x80 | (u >> 7));
				buf[pos++] = (byte)(u & 0x7F);
			}
			else
			{
				buf[pos++] = (byte)(0x80 | (u >> 28));
				buf[pos++] = (byte)(0x80 | (u >> 21));
				buf[pos++] = (byte)(0x80 | (u >> 14));
				buf[pos++] = (byte)(0x80 | (u >> 7));
				buf[pos++] = (byte)(u & 0x7F);
			}
		}

		/// <summary>
		/// Shifts in seven bits per byte until it reads one with the high bit clear. Example: 0x82
		/// 0x2C gives 2, then (2 &lt;&lt; 7) | 0x2C = 300, and pos moves by two. A buffer that ends
		/// mid-value throws IndexOutOfRangeException.
		/// </summary>
		public static int ReadFlexInt(this byte[] buf, ref int pos)
		{
			uint result = 0;
			uint b;
			do
			{
				b = buf[pos++];
				result = (result << 7) | (b & 0x7F);
			}
			while ((b & 0x80) != 0);
			// The cast back to int restores negatives: five bytes decoding to 0xFFFFFFFF give -1.
			return (int)result;
		}

		/// <summary>
		/// Same grouping as WriteFlexInt over 64 bits. Values up to 0xFFFFFFF take one to four
		/// bytes exactly as ints do. Negatives, cast to ulong, reach the last branch and take ten
		/// bytes.
		/// </summary>
		public static void WriteFlexLong(long i, Stream s)
		{
			ulong u = (ulong)i;
			if (u <= 0x7F)
			{
				s.WriteByte((byte)u);
			}
			else if (u <= 0x3FFF)
			{
				s.WriteByte((byte)(0x80 | (u >> 7)));
				s.WriteByte((byte)(u & 0x7F));
			}
			else if (u <= 0x1FFFFF)
			{
				s.WriteByte((byte)(0x80 | (u >> 14)));
				s.WriteByte((byte)(0x80 | (u >> 7)));
				s.WriteByte((byte)(u & 0x7F));
			}
			else if (u <= 0xFFFFFFF)
			{
				s.WriteByte((byte)(0x80 | (u >> 21)));
				s.WriteByte((byte)(0x80 | (u >> 14)));
				s.WriteByte((byte)(0x80 | (u >> 7)));
				s.WriteByte((byte)(u & 0x7F));
			}
			else if (u <= 0x7UL)
			{
				s.WriteByte((byte)(0x80 | (u >> 28)));
				s.WriteByte((byte)(0x80 | (u >> 21)));
				s.WriteByte((byte)(0x80 | (u >> 14)));
				s.WriteByte((byte)(0x80 | (u >> 7)));
				s.WriteByte((byte)(u & 0x7F));
			}
			else if (u <= 0x3FFUL)
			{
				s.WriteByte((byte)(0x80 | (u >> 35)));
				s.WriteByte((byte)(0x80 | (u >> 28)));
				s.WriteByte((byte)(0x80 | (u >> 21)));
				s.WriteByte((byte)(0x80 | (u >> 14)));
				s.WriteByte((byte)(0x80 | (u >> 7)));
				s.WriteByte((byte)(u & 0x7F));
			}
			else if (u <= 0x1FFFFUL)
			{
				s.WriteByte((byte)(0x80 | (u >> 42)));
				s.WriteByte((byte)(0x80 | (u >> 35)));
				s.WriteByte((byte)(0x80 | (u >> 28)));
				s.WriteByte((byte)(0x80 | (u >> 21)));
				s.WriteByte((byte)(0x80 | (u >> 14)));
				s.WriteByte((byte)(0x80 | (u >> 7)));
				s.WriteByte((byte)(u & 0x7F));
			}
			else if (u <= 0xFFFFFFUL)
			{
				s.WriteByte((byte)(0x80 | (u >> 49)));
				s.WriteByte((byte)(0x80 | (u >> 42)));
				s.WriteByte((byte)(0x80 | (u >> 35)));
				s.WriteByte((byte)(0x80 | (u >> 28)));
				s.WriteByte((byte)(0x80 | (u >> 21)));
				s.WriteByte((byte)(0x80 | (u >> 14)));
				s.WriteByte((byte)(0x80 | (u >> 7)));
				s.WriteByte((byte)(u & 0x7F));
			}
			else if (u <= 0x7FFFFFFFFFFFFFFFUL)
			{
				// Nine bytes carry 63 bits, enough for any non-negative long.
				s.WriteByte((byte)(0x80 | (u >> 56)));
				s.WriteByte((byte)(0x80 | (u >> 49)));
				s.WriteByte((byte)(0x80 | (u >> 42)));
				s.WriteByte((byte)(0x80 | (u >> 35)));
				s.WriteByte((byte)(0x80 | (u >> 28)));
				s.WriteByte((byte)(0x80 | (u >> 21)));
				s.WriteByte((byte)(0x80 | (u >> 14)));
				s.WriteByte((byte)(0x80 | (u >> 7)));
				s.WriteByte((byte)(u & 0x7F));
			}
			else
			{
				// This branch is reached only with bit 63 set, so the leading byte is always 0x81.
				s.WriteByte((byte)(0x80 | (u >> 63)));
				s.WriteByte((byte)(0x80 | (u >> 56)));
				s.WriteByte((byte)(0x80 | (u >> 49)));
				s.WriteByte((byte)(0x80 | (u >> 42)));
				s.WriteByte((byte)(0x80 | (u >> 35)));
				s.WriteByte((byte)(0x80 | (u >> 28)));
				s.WriteByte((byte)(0x80 | (u >> 21)));
				s.WriteByte((byte)(0x80 | (u >> 14)));
				s.WriteByte((byte)(0x80 | (u >> 7)));
				s.WriteByte((byte)(u & 0x7F));
			}
		}

		/// <summary>
		/// Buffer form of WriteFlexLong with the same branches; pos advances by the bytes written,
		/// up to ten.
		/// </summary>
		public static void WriteFlexLong(long i, byte[] buf, ref int pos)
		{
			ulong u = (ulong)i;
			if (u <= 0x7F)
			{
				buf[pos++] = (byte)u;
			}
			else if (u <= 0x3FFF)
			{
				buf[pos++] = (byte)(0x80 | (u >> 7));
				buf[pos++] = (byte)(u & 0x7F);
			}
			else if (u <= 0x1FFFFF)
			{
				buf[pos++] = (byte)(0x80 | (u >> 14));
				buf[pos++] = (byte)(0x80 | (u >> 7));
				buf[pos++] = (byte)(u & 0x7F);
			}
			else if (u <= 0xFFFFFFF)
			{
				buf[pos++] = (byte)(0x80 | (u >> 21));
				buf[pos++] = (byte)(0x80 | (u >> 14));
				buf[pos++] = (byte)(0x80 | (u >> 7));
				buf[pos++] = (byte)(u & 0x7F);
			}
			else if (u <= 0x7UL)
			{
				buf[pos++] = (byte)(0x80 | (u >> 28));
				buf[pos++] = (byte)(0x80 | (u >> 21));
				buf[pos++] = (byte)(0x80 | (u >> 14));
				buf[pos++] = (byte)(0x80 | (u >> 7));
				buf[pos++] = (byte)(u & 0x7F);
			}
			else if (u <= 0x3FFUL)
			{
				buf[pos++] = (byte)(0x80 | (u >> 35));
				buf[pos++] = (byte)(0x80 | (u >> 28));
				buf[pos++] = (byte)(0x80 | (u >> 21));
				buf[pos++] = (byte)(0x80 | (u >> 14));
				buf[pos++] = (byte)(0x80 | (u >> 7));
				buf[pos++] = (byte)(u & 0x7F);
			}
			else if (u <= 0x1FFFFUL)
			{
				buf[pos++] = (byte)(0x80 | (u >> 42));
				buf[pos++] = (byte)(0x80 | (u >> 35));
				buf[pos++] = (byte)(0x80 | (u >> 28));
				buf[pos++] = (byte)(0x80 | (u >> 21));
				buf[pos++] = (byte)(0x80 | (u >> 14));
				buf[pos++] = (byte)(0x80 | (u >> 7));
				buf[pos++] = (byte)(u & 0x7F);
			}
			else if (u <= 0xFFFFFFUL)
			{
				buf[pos++] = (byte)(0x80 | (u >> 49));
				buf[pos++] = (byte)(0x80 | (u >> 42));
				buf[pos++] = (byte)(0x80 | (u >> 35));
				buf[pos++] = (byte)(0x80 | (u >> 28));
				buf[pos++] = (byte)(0x80 | (u >> 21));
				buf[pos++] = (byte)(0x80 | (u >> 14));
				buf[pos++] = (byte)(0x80 | (u >> 7));
				buf[pos++] = (byte)(u & 0x7F);
			}
			else if (u <= 0x7FFFFFFFFFFFFFFFUL)
			{
				buf[pos++] = (byte)(0x80 | (u >> 56));
				buf[pos++] = (byte)(0x80 | (u >> 49));
				buf[pos++] = (byte)(0x80 | (u >> 42));
				buf[pos++] = (byte)(0x80 | (u >> 35));
				buf[pos++] = (byte)(0x80 | (u >> 28));
				buf[pos++] = (byte)(0x80 | (u >> 21));
				buf[pos++] = (byte)(0x80 | (u >> 14));
				buf[pos++] = (byte)(0x80 | (u >> 7));
				buf[pos++] = (byte)(u & 0x7F);
			}
			else
			{
				buf[pos++] = (byte)(0x80 | (u >> 63));
				buf[pos++] = (byte)(0x80 | (u >> 56));
				buf[pos++] = (byte)(0x80 | (u >> 49));
				buf[pos++] = (byte)(0x80 | (u >> 42));
				buf[pos++] = (byte)(0x80 | (u >> 35));
				buf[pos++] = (byte)(0x80 | (u >> 28));
				buf[pos++] = (byte)(0x80 | (u >> 21));
				buf[pos++] = (byte)(0x80 | (u >> 14));
				buf[pos++] = (byte)(0x80 | (u >> 7));
				buf[pos++] = (byte)(u & 0x7F);
			}
		}

		/// <summary>
		/// Works as ReadFlexInt does but over 64 bits; ten bytes starting with 0x81 rebuild bit 63,
		/// so negative longs round-trip. A buffer that ends mid-value throws
		/// IndexOutOfRangeException.
		/// </summary>
		public static long ReadFlexLong(byte[] buf, ref int pos)
		{
			ulong result = 0;
			ulong b;
			do
			{
				b = buf[pos++];
				result = (result << 7) | (b & 0x7F);
			}
			while ((b & 0x80) != 0);
			return (long)result;
		}

		/// <summary>Safe flex int decoder that checks buffer bounds and returns false when the buffer ends before the value does.</summary>
		public static bool TryReadFlexInt(byte[] buf, ref int pos, int len, out int ret)
		{
			uint result = 0;
			while (pos < len)
			{
				uint b = buf[pos++];
				result = (result << 7) | (b & 0x7F);
				if ((b & 0x80) == 0)
				{
					ret = (int)result;
					return true;
				}
			}
			ret = 0;
			return false;
		}

		/// <summary>FNV-1a hash over a byte array.</summary>
		public static long Hash(byte[] arr)
		{
			if (arr == null || arr.Length == 0)
			{
				return 0;
			}
			const ulong fnv_offset_basis = 14695981039346656037UL;
			const ulong fnv_prime = 1099511628211UL;
			ulong hash = fnv_offset_basis;
			foreach (byte b in arr)
			{
				hash = (hash ^ b) * fnv_prime;
			}
			return (long)hash;
		}

		/// <summary>
		/// Shared UTF-8 encoding for every string read and write; GetBytes emits no byte-order
		/// mark.
		/// </summary>
		private static readonly Encoding __utf8 = Encoding.UTF8;

		/// <summary>
		/// Throws before any copy when a length prefix claims more bytes than remain after pos. The
		/// test is written as len &gt; arr.Length - pos, which cannot overflow for a pos inside the
		/// array, where pos + len could.
		/// </summary>
		private static void EnsureAvailable(byte[] arr, int pos, int len)
		{
			if (len > arr.Length - pos)
			{
				throw new ArgumentOutOfRangeException(nameof(len), "Length prefix exceeds the remaining buffer.");
			}
		}

		// helpers
		public static Sooid ReadSooid(this byte[] arr, ref int pos)
		{
			// No null marker here: the length is followed directly by the id's bytes, pairing with
			// WriteSooid.
			int len = ReadInteger(arr, ref pos);
			EnsureAvailable(arr, pos, len);
			Sooid so = new Sooid(arr, pos, len);
			pos = pos + len;
			return so;
		}

		/// <summary>
		/// Any negative length reads as null, matching the -1 that WriteString writes. Zero gives
		/// an empty string without calling the decoder, and other lengths are UTF-8 byte counts.
		/// </summary>
		public static string ReadString(this byte[] arr, ref int pos)
		{
			int len = ReadInteger(arr, ref pos);
			if (len < 0)
			{
				return null;
			}
			if (len == 0)
			{
				return "";
			}
			string str = __utf8.GetString(arr, pos, len);
			pos = pos + len;
			return str;
		}

		/// <summary>
		/// Any nonzero byte is true, so the presence flags of the optional readers also accept any
		/// nonzero value.
		/// </summary>
		public static bool ReadBoolean(this byte[] arr, ref int pos)
		{
			return arr[pos++] != 0;
		}

		/// <summary>
		/// Every Integer field is a flex int; this pairs with WriteInteger.
		/// </summary>
		public static int ReadInteger(this byte[] arr, ref int pos)
		{
			return ReadFlexInt(arr, ref pos);
		}

		/// <summary>
		/// Reinterprets the bits: a ulong above long.MaxValue was written as a negative long in ten
		/// bytes and comes back unchanged.
		/// </summary>
		public static ulong ReadULong(byte[] arr, ref int pos)
		{
			return (ulong)ReadFlexLong(arr, ref pos);
		}

		public static long ReadLong(this byte[] arr, ref int pos)
		{
			return ReadFlexLong(arr, ref pos);
		}

		/// <summary>
		/// Eight raw bytes in the machine's byte order, as WriteDouble's BitConverter.GetBytes
		/// wrote them. Unlike the integers, this field is always eight bytes.
		/// </summary>
		public static double ReadDouble(byte[] arr, ref int pos)
		{
			double result = BitConverter.ToDouble(arr, pos);
			pos = pos + 8;
			return result;
		}

		/// <summary>
		/// Four raw bytes in machine order, pairing with WriteFloat.
		/// </summary>
		public static float ReadFloat(byte[] arr, ref int pos)
		{
			float result = BitConverter.ToSingle(arr, pos);
			pos = pos + 4;
			return result;
		}

		/// <summary>
		/// Length then bytes, with no null marker; WriteOptionalSooid adds the -1 for a missing id.
		/// </summary>
		public static void WriteSooid(this Sooid sooid, Stream ms)
		{
			byte[] bytes = sooid.ToByteArray();
			WriteInteger(bytes.Length, ms);
			ms.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// The length counts UTF-8 bytes, not characters: "é" is written as 2 followed by two
		/// bytes.
		/// </summary>
		public static void WriteString(this string p, Stream ms)
		{
			if (p == null)
			{
				WriteInteger(-1, ms);
				return;
			}
			byte[] bytes = __utf8.GetBytes(p);
			WriteInteger(bytes.Length, ms);
			ms.Write(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Always one byte, 1 or 0.
		/// </summary>
		public static void WriteBoolean(this bool p, Stream ms)
		{
			ms.WriteByte((byte)((p) ? 1 : 0));
		}

		public static void WriteInteger(this int p, Stream ms)
		{
			WriteFlexInt(p, ms);
		}

		/// <summary>
		/// The cast keeps the bits, so a ulong above long.MaxValue takes the ten-byte negative
		/// form.
		/// </summary>
		public static void WriteULong(ulong p, Stream ms)
		{
			WriteFlexLong((long)p, ms);
		}

		public static void WriteLong(this long p, Stream ms)
		{
			WriteFlexLong(p, ms);
		}

		/// <summary>
		/// BitConverter.GetBytes allocates a new four-byte array on each call and uses the
		/// machine's byte order.
		/// </summary>
		public static void WriteFloat(float p, Stream ms)
		{
			byte[] buf = BitConverter.GetBytes(p);
			ms.Write(buf, 0, buf.Length);
		}

		public static void WriteDouble(double p, Stream ms)
		{
			byte[] buf = BitConverter.GetBytes(p);
			ms.Write(buf, 0, buf.Length);
		}

		/// <summary>
		/// ToByteArray always gives 16 bytes, in the layout that new Guid(byte[]) in ReadGuid reads
		/// back.
		/// </summary>
		public static void WriteGuid(Guid guid, Stream ms)
		{
			byte[] buf = guid.ToByteArray();
			ms.Write(buf, 0, 16);
		}
		/// <summary>
		/// Per-thread scratch, so ReadGuid allocates once per thread. new Guid copies the bytes
		/// into the struct, so the next call may overwrite the buffer.
		/// </summary>
		[ThreadStatic] private static byte[] __guidbuf;

		public static Guid ReadGuid(byte[] r, ref int pos)
		{
			if (__guidbuf == null)
			{
				__guidbuf = new byte[16];
			}
			// Array.Copy throws ArgumentException when fewer than 16 bytes remain after pos,
			// before pos moves.
			Array.Copy(r, pos, __guidbuf, 0, 16);
			pos = pos + 16;
			return new Guid(__guidbuf);
		}

		/// <summary>
		/// Writes the same bytes as WriteString, which already writes null as -1.
		/// </summary>
		public static void WriteOptionalString(string p, Stream ms)
		{
			if (p == null)
			{
				WriteInteger(-1, ms);
				return;
			}
			WriteString(p, ms);
		}

		/// <summary>
		/// A present id is written exactly as WriteSooid writes it, length first. A missing one is
		/// only the -1 length, which ReadOptionalSooid tests for.
		/// </summary>
		public static void WriteOptionalSooid(Sooid? nullable, Stream ms)
		{
			if (nullable.HasValue)
			{
				WriteSooid(nullable.Value, ms);
				return;
			}
			WriteInteger(-1, ms);
		}

		/// <summary>
		/// One byte with three states: 0 is false, 1 is true and 2 is null. The other optional
		/// writers use a presence byte plus the value.
		/// </summary>
		public static void WriteOptionalBoolean(bool? p, Stream ms)
		{
			if (p.HasValue)
			{
				ms.WriteByte((byte)((p.Value) ? 1 : 0));
				return;
			}
			ms.WriteByte(2);
		}

		/// <summary>
		/// A presence byte, then for a value its flex int: 5 is written 0x01 0x05, and null as
		/// 0x00.
		/// </summary>
		public static void WriteOptionalInteger(this int? nullable, Stream ms)
		{
			if (nullable.HasValue)
			{
				WriteBoolean(true, ms);
				WriteInteger((int)nullable, ms);
				return;
			}
			WriteBoolean(false, ms);
		}

		public static void WriteOptionalFloat(float? nullable, Stream ms)
		{
			if (nullable.HasValue)
			{
				WriteBoolean(true, ms);
				WriteFloat((float)nullable, ms);
				return;
			}
			WriteBoolean(false, ms);
		}

		public static void WriteOptionalDouble(double? nullable, Stream ms)
		{
			if (nullable.HasValue)
			{
				WriteBoolean(true, ms);
				WriteDouble((double)nullable, ms);
				return;
			}
			WriteBoolean(false, ms);
		}

		/// <summary>
		/// The long follows the presence byte in flex form, while float and double use their fixed
		/// widths.
		/// </summary>
		public static void WriteOptionalLong(long? nullable, Stream ms)
		{
			if (nullable.HasValue)
			{
				WriteBoolean(true, ms);
				WriteLong((long)nullable, ms);
				return;
			}
			WriteBoolean(false, ms);
		}

		/// <summary>
		/// A presence byte, then 16 raw bytes: 17 bytes when present, one when absent.
		/// </summary>
		public static void WriteOptionalGuid(Guid? guid, Stream ms)
		{
			if (guid.HasValue)
			{
				WriteBoolean(true, ms);
				WriteGuid(guid.Value, ms);
				return;
			}
			WriteBoolean(false, ms);
		}

		/// <summary>
		/// Reads the presence byte, then the 16 Guid bytes only when that byte is nonzero.
		/// </summary>
		public static Guid? ReadOptionalGuid(byte[] r, ref int pos)
		{
			bool present = ReadBoolean(r, ref pos);
			Guid? result = null;
			if (!present)
			{
				return result;
			}
			return ReadGuid(r, ref pos);
		}

		/// <summary>
		/// Any negative length reads as absent, pairing with the -1 that WriteOptionalSooid writes.
		/// </summary>
		public static Sooid? ReadOptionalSooid(byte[] arr, ref int pos)
		{
			int len = ReadInteger(arr, ref pos);
			if (len < 0)
			{
				return null;
			}
			EnsureAvailable(arr, pos, len);
			Sooid so = new Sooid(arr, pos, len);
			pos = pos + len;
			return so;
		}

		public static long? ReadOptionalLong(byte[] arr, ref int pos)
		{
			if (ReadBoolean(arr, ref pos))
			{
				return ReadLong(arr, ref pos);
			}
			return null;
		}

		public static int? ReadOptionalInteger(this byte[] arr, ref int pos)
		{
			if (ReadBoolean(arr, ref pos))
			{
				return ReadInteger(arr, ref pos);
			}
			return null;
		}

		/// <summary>
		/// Maps 0 and 1 to their values and every other byte, including the 2 that
		/// WriteOptionalBoolean writes, to null.
		/// </summary>
		public static bool? ReadOptionalBoolean(byte[] arr, ref int pos)
		{
			switch (arr[pos++])
			{
				case 0:
					{
						return false;
					}
				case 1:
					{
						return true;
					}
			}
			return null;
		}

		/// <summary>
		/// Strings already carry -1 for null, so this reads the same form as ReadString.
		/// </summary>
		public static string ReadOptionalString(byte[] arr, ref int pos)
		{
			return ReadString(arr, ref pos);
		}

		public static double? ReadOptionalDouble(byte[] arr, ref int pos)
		{
			if (ReadBoolean(arr, ref pos))
			{
				return ReadDouble(arr, ref pos);
			}
			return null;
		}

		public static float? ReadOptionalFloat(byte[] arr, ref int pos)
		{
			if (ReadBoolean(arr, ref pos))
			{
				return ReadFloat(arr, ref pos);
			}
			return null;
		}

		/// <summary>
		/// A char is its UTF-16 code unit as a flex int: 'A' (65) takes one byte, and code units
		/// above 0x3FFF take three.
		/// </summary>
		public static void WriteChar(char c, Stream ms)
		{
			WriteInteger(c, ms);
		}

		/// <summary>
		/// The cast keeps the low 16 bits of the decoded int.
		/// </summary>
		public static char ReadChar(byte[] arr, ref int pos)
		{
			return (char)ReadInteger(arr, ref pos);
		}

		public static char? ReadOptionalChar(byte[] arr, ref int pos)
		{
			if (ReadBoolean(arr, ref pos))
			{
				return ReadChar(arr, ref pos);
			}
			return null;
		}

		public static void WriteOptionalChar(char? nullable, Stream ms)
		{
			if (nullable.HasValue)
			{
				WriteBoolean(true, ms);
				WriteChar((char)nullable, ms);
				return;
			}
			WriteBoolean(false, ms);
		}

		/// <summary>
		/// Null is a zero length rather than -1; otherwise the bytes from PELRAVIAMessageHelper
		/// follow their length.
		/// </summary>
		public static void WriteMessage(IMessage m, Stream ms)
		{
			if (m == null)
			{
				WriteInteger(0, ms);
				return;
			}
			byte[] buf = global::Messaging.PELRAVIAMessageHelper.EncodeBinaryMessage(m);
			WriteInteger(buf.Length, ms);
			ms.Write(buf, 0, buf.Length);
		}

		/// <summary>
		/// A zero length reads as null. Otherwise the bytes are copied to a new array, pos moves
		/// past them, and the helper decodes the copy.
		/// </summary>
		public static IMessage ReadMessage(byte[] r, ref int pos)
		{
			int len = ReadInteger(r, ref pos);
			if (len == 0)
			{
				return null;
			}
			EnsureAvailable(r, pos, len);
			byte[] buf = new byte[len];
			Buffer.BlockCopy(r, pos, buf, 0, len);
			pos = pos + len;
			return global::Messaging.PELRAVIAMessageHelper.DecodeBinaryMessage(buf);
		}

		/// <summary>
		/// A null array is -1, and an empty one is 0 followed by nothing, so ReadByteArray can tell
		/// the two apart.
		/// </summary>
		public static void WriteByteArray(byte[] p, Stream ms)
		{
			if (p == null)
			{
				WriteInteger(-1, ms);
				return;
			}
			WriteInteger(p.Length, ms);
			ms.Write(p, 0, p.Length);
		}

		/// <summary>
		/// The ByteArray form for a buffer: its length, then its bytes; null as length -1.
		/// </summary>
		public static void WriteByteBuffer(Base.ByteBuffer p, Stream ms)
		{
			if (p == null)
			{
				WriteInteger(-1, ms);
				return;
			}
			// Only the first Length bytes of Data are written.
			WriteInteger(p.Length, ms);
			ms.Write(p.Data, 0, p.Length);
		}

		/// <summary>
		/// Reads the ByteArray form and hands the copied array to Base.ByteBuffer.Get; -1 gives
		/// null.
		/// </summary>
		public static Base.ByteBuffer ReadByteBuffer(byte[] r, ref int pos)
		{
			byte[] b = ReadByteArray(r, ref pos);
			return b == null ? null : Base.ByteBuffer.Get(b);
		}

		/// <summary>
		/// The bytes are copied out of r, so the result is not tied to r's later contents.
		/// </summary>
		public static byte[] ReadByteArray(byte[] r, ref int pos)
		{
			int len = ReadInteger(r, ref pos);
			if (len < 0)
			{
				return null;
			}
			EnsureAvailable(r, pos, len);
			byte[] b = new byte[len];
			Array.Copy(r, pos, b, 0, len);
			pos = pos + len;
			return b;
		}

		/// <summary>
		/// The same form as WriteByteArray, which already writes a null array as length -1.
		/// </summary>
		public static void WriteOptionalByteArray(byte[] p, Stream ms)
		{
			WriteByteArray(p, ms);
		}

		/// <summary>
		/// Same form as ReadByteArray; -1 gives null.
		/// </summary>
		public static byte[] ReadOptionalByteArray(byte[] r, ref int pos)
		{
			return ReadByteArray(r, ref pos);
		}

		/// <summary>
		/// An Int32 count, then each id as WriteSooid writes it.
		/// </summary>
		public static void WriteSooidList(System.Collections.Generic.ICollection<Sooid> list, Stream ms)
		{
			// The count goes through WriteInteger as a flex int, so three ids start with the
			// single byte 0x03. A null list throws NullReferenceException, because lists have no
			// null marker.
			WriteInteger(list.Count, ms);
			foreach (Sooid s in list)
				WriteSooid(s, ms);
		}

		/// <summary>
		/// The count sizes the list's capacity before any id is read.
		/// </summary>
		public static System.Collections.Generic.List<Sooid> ReadSooidList(byte[] r, ref int pos)
		{
			int n = ReadInteger(r, ref pos);
			var ret = new System.Collections.Generic.List<Sooid>(n);
			for (int i = 0; i < n; i++)
				ret.Add(ReadSooid(r, ref pos));
			return ret;
		}

		/// <summary>
		/// Lists of plain values: an Int32 count, then each item as its single Write writes it;
		/// the Reads give arrays back.
		/// </summary>
		public static void WriteStringList(System.Collections.Generic.ICollection<string> list, Stream ms)
		{
			// Items go out in the collection's enumeration order and come back in that order; null
			// strings inside the list keep their -1.
			WriteInteger(list.Count, ms);
			foreach (string x in list)
				WriteString(x, ms);
		}

		/// <summary>
		/// The count sizes the array before any item is read.
		/// </summary>
		public static string[] ReadStringList(byte[] r, ref int pos)
		{
			var ret = new string[ReadInteger(r, ref pos)];
			for (int i = 0; i < ret.Length; i++)
				ret[i] = ReadString(r, ref pos);
			return ret;
		}

		public static void WriteLongList(System.Collections.Generic.ICollection<long> list, Stream ms)
		{
			WriteInteger(list.Count, ms);
			foreach (long x in list)
				WriteLong(x, ms);
		}

		public static long[] ReadLongList(byte[] r, ref int pos)
		{
			var ret = new long[ReadInteger(r, ref pos)];
			for (int i = 0; i < ret.Length; i++)
				ret[i] = ReadLong(r, ref pos);
			return ret;
		}

		public static void WriteDoubleList(System.Collections.Generic.ICollection<double> list, Stream ms)
		{
			WriteInteger(list.Count, ms);
			foreach (double x in list)
				WriteDouble(x, ms);
		}

		/// <summary>
		/// Each double takes eight bytes after the flex count.
		/// </summary>
		public static double[] ReadDoubleList(byte[] r, ref int pos)
		{
			var ret = new double[ReadInteger(r, ref pos)];
			for (int i = 0; i < ret.Length; i++)
				ret[i] = ReadDouble(r, ref pos);
			return ret;
		}

		public static void WriteDateTimeList(System.Collections.Generic.ICollection<DateTime> list, Stream ms)
		{
			WriteInteger(list.Count, ms);
			foreach (DateTime x in list)
				WriteDateTime(x, ms);
		}

		public static DateTime[] ReadDateTimeList(byte[] r, ref int pos)
		{
			var ret = new DateTime[ReadInteger(r, ref pos)];
			for (int i = 0; i < ret.Length; i++)
				ret[i] = ReadDateTime(r, ref pos);
			return ret;
		}

		public static void WriteBooleanList(System.Collections.Generic.ICollection<bool> list, Stream ms)
		{
			WriteInteger(list.Count, ms);
			foreach (bool x in list)
				WriteBoolean(x, ms);
		}

		public static bool[] ReadBooleanList(byte[] r, ref int pos)
		{
			var ret = new bool[ReadInteger(r, ref pos)];
			for (int i = 0; i < ret.Length; i++)
				ret[i] = ReadBoolean(r, ref pos);
			return ret;
		}

		/// <summary>
		/// FromBinary restores the Kind that ToBinary packed into the long, so the value comes back
		/// with the Kind it was written with.
		/// </summary>
		public static DateTime ReadDateTime(this byte[] arr, ref int pos)
		{
			return DateTime.FromBinary(ReadLong(arr, ref pos));
		}

		/// <summary>
		/// The ToBinary value is flex-encoded like any other long.
		/// </summary>
		public static void WriteDateTime(this DateTime dt, Stream s)
		{
			WriteLong(dt.ToBinary(), s);
		}

		/// <summary>
		/// Always eight bytes from BitConverter, in the machine's byte order.
		/// </summary>
		public static void WriteFixedLong(long p, Stream ms)
		{
			byte[] buf = BitConverter.GetBytes(p);
			ms.Write(buf, 0, buf.Length);
		}

		/// <summary>
		/// Builds the value from eight bytes, least significant first; the unchecked cast keeps bit
		/// 63 as the sign. Example: 01 00 00 00 00 00 00 00 gives 1, and pos moves by 8.
		/// </summary>
		public static long ReadFixedLong(byte[] arr, ref int pos)
		{
			ulong res = (ulong)arr[pos + 0]
				| ((ulong)arr[pos + 1] << 8)
				| ((ulong)arr[pos + 2] << 16)
				| ((ulong)arr[pos + 3] << 24)
				| ((ulong)arr[pos + 4] << 32)
				| ((ulong)arr[pos + 5] << 40)
				| ((ulong)arr[pos + 6] << 48)
				| ((ulong)arr[pos + 7] << 56);
			pos = pos + 8;
			return unchecked((long)res);
		}

		/// <summary>
		/// A presence byte, then the ToBinary long; absent gives null.
		/// </summary>
		public static DateTime? ReadOptionalDateTime(this byte[] arr, ref int pos)
		{
			long? ms = ReadOptionalLong(arr, ref pos);
			if (ms == null)
			{
				return null;
			}
			return DateTime.FromBinary(ms.Value);
		}

		/// <summary>
		/// Null is the single 0 presence byte; a value is the presence byte plus its ToBinary long.
		/// </summary>
		public static void WriteOptionalDateTime(DateTime? dt, Stream s)
		{
			WriteOptionalLong(dt == null ? null : (long?)dt.Value.ToBinary(), s);
		}

		public static byte ReadByte(byte[] arr, ref int pos)
		{
			return arr[pos++];
		}

		public static void WriteByte(byte b, Stream s)
		{
			s.WriteByte(b);
		}

		// Readers of a reply stream (the Library proxy reads its replies this way): each reads one
		// value from the stream's position and leaves the stream just past it.
		public static int ReadInteger(Stream s)
		{
			// The method group binds to ReadInteger(byte[], ref int), the overload that matches
			// Reader<int>.
			return _Read<int>(s, ReadInteger);
		}

		public static double ReadDouble(Stream s)
		{
			return _Read<double>(s, ReadDouble);
		}

		/// <summary>
		/// Reads one object, or a list as the adapters write one (a length prefix, a count and each
		/// item). inline is accepted like PutObject's.
		/// </summary>
		public static T GetObject<T>(this IRemotingContext cx, Stream s, bool inline)
		{
			// Only a T that is exactly IList<X> takes the list path. Any other T, including
			// List<X>, is read as one object by cx.GetObject and cast, which throws
			// InvalidCastException on a mismatch.
			return _Read(s, (byte[] r, ref int pos) =>
			{
				if (!typeof(T).IsGenericType || typeof(T).GetGenericTypeDefinition() != typeof(System.Collections.Generic.IList<>))
					return (T)cx.GetObject(r, ref pos);
				// The list's length prefix is read and discarded; the count that follows drives
				// the loop.
				ReadInteger(r, ref pos);
				// Builds a List<X> through reflection, because X is known only at run time; items
				// are added untyped through IList.
				var list = (System.Collections.IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(typeof(T).GetGenericArguments()));
				// A count of zero or less gives an empty list.
				for (int c = ReadInteger(r, ref pos); c > 0; c--)
					list.Add(cx.GetObject(r, ref pos));
				return (T)list;
			});
		}

		/// <summary>
		/// Matches the shape of the array readers, so their method groups, such as ReadInteger or
		/// ReadDouble, can be passed directly.
		/// </summary>
		public delegate T Reader<T>(byte[] r, ref int pos);

		/// <summary>
		/// A list as the generated Library proxy and adapter send one: a length prefix, an Int32
		/// count, then each item as put writes it.
		/// </summary>
		public static void WriteList<T>(System.Collections.Generic.IEnumerable<T> list, Stream s, Action<T, Stream> put)
		{
			// The prefix covers the count and every item. Example: three one-byte items make a
			// four-byte block, which is patched in place as 0x04.
			int p = BeginLengthPrefix(s);
			WriteInteger(list.Count(), s);
			foreach (var x in list)
				put(x, s);
			// put must close any length prefix it opens before returning, or this patch would land
			// in the wrong place.
			EndLengthPrefix(s, p);
		}

		/// <summary>
		/// Pairs with WriteList: discards the length prefix, reads the count, then calls read once
		/// per item.
		/// </summary>
		public static System.Collections.Generic.IList<T> ReadList<T>(byte[] r, ref int pos, Reader<T> read)
		{
			ReadInteger(r, ref pos);
			int n = ReadInteger(r, ref pos);
			var ret = new System.Collections.Generic.List<T>(n);
			for (int i = 0; i < n; i++)
				ret.Add(read(r, ref pos));
			return ret;
		}

		/// <summary>
		/// Copies everything from the stream's position to its end, runs the array reader from 0,
		/// then moves the position back by the bytes not consumed. Example: length 20 at position 5
		/// copies 15 bytes; a reader that consumes 3 leaves pos at 3, and 20 - (15 - 3) puts the
		/// stream at 8. The stream must be seekable, and each call copies the whole remainder.
		/// </summary>
		static T _Read<T>(Stream s, Reader<T> read)
		{
			var r = new byte[s.Length - s.Position];
			// ReadExactly throws EndOfStreamException if the stream gives fewer bytes than Length
			// promised.
			s.ReadExactly(r);
			int pos = 0;
			var v = read(r, ref pos);
			s.Position -= r.Length - pos;
			return v;
		}
	}
}
