/*
 * Represents one recent-activity entry for a profile and serializes it to bytes. A new instance
 * gets a RecentId computed from RealTime.UtcNow ticks and a Time of now; the byte[] constructor
 * replaces both with the caller's id and the stored time. Which extra string follows the fixed
 * fields depends on DataType, and the reader and writer apply the same rule.
 */
using System;

using Base;

namespace Zalsabex.Broker.Music
{

	public class Recent
	{
		static long GenerateRecentId()
		{
			// Rebuilds the long from BitConverter's bytes with b[0] as the most significant byte.
			// On a little-endian machine this reverses the byte order, e.g. 0x0102030405060708
			// becomes 0x0807060504030201, and a b[0] of 0x80 or more gives a negative result.
			long ReverseBytes(long value)
			{
				var b = BitConverter.GetBytes(value);
				return ((long)b [0] << 56) |
				((long)b [1] << 48) |
				((long)b [2] << 40) |
				((long)b [3] << 32) |
				((long)b [4] << 24) |
				((long)b [5] << 16) |
				((long)b [6] << 8) |
				b [7];
			}

			// Subtracting from Int64.MaxValue makes later times give smaller values before the
			// bytes are reversed.
			return ReverseBytes(Int64.MaxValue - Zalsabex.RealTime.UtcNow.Ticks);	
		}

		public Guid ProfileId { get; set; }
		/// <summary>
		/// Initializers run before every constructor body, so the byte[] constructor also generates
		/// an id and reads the clock before overwriting both.
		/// </summary>
		public long RecentId { get; set; } = GenerateRecentId();
		public DateTime Time { get; set; } = RealTime.UtcNow;
		public string DataType { get; set; }
		public string Type { get; set; }
		public long?  MetadataId { get; set; }
		public long?  ContentId { get; set; }
		public long?  LibraryId { get; set; }
		public string Text { get; set; }
		public string Genre { get; set; }

		public override string ToString ()
		{
			return $"ProfileId={ProfileId} Time={Time} DataType={DataType} Type={Type} MetadataId={MetadataId} ContentId={ContentId} LibraryId={LibraryId} Text={Text} Genre={Genre}";
		}

		public Recent ()
		{
		}

		public Recent (Guid profile_id, long recent_id, byte[] r, int length)
		{
			int offset = 0;
			ProfileId = profile_id;
			RecentId = recent_id;
			Time = BinaryHelper.ReadDateTime (r, ref offset);
			DataType = BinaryHelper.ReadString (r, ref offset);
			Type = BinaryHelper.ReadString (r, ref offset);
			MetadataId = BinaryHelper.ReadOptionalLong (r, ref offset);
			ContentId = BinaryHelper.ReadOptionalLong (r, ref offset);
			LibraryId = BinaryHelper.ReadOptionalLong (r, ref offset);

			// Only a DataType of "string" or "genre" has a trailing value. For any other DataType,
			// Text and Genre are neither read nor written and stay null.
			if (DataType == "string")
				Text = BinaryHelper.ReadOptionalString (r, ref offset);
			else if (DataType == "genre")
				Genre = BinaryHelper.ReadOptionalString (r, ref offset);
		}

		public ByteBuffer ToByteBuffer()
		{
			using (var result = new ByteBufferStream ()) {
				BinaryHelper.WriteDateTime (Time, result);
				BinaryHelper.WriteString (DataType, result);
				BinaryHelper.WriteString (Type, result);
				BinaryHelper.WriteOptionalLong (MetadataId, result);
				BinaryHelper.WriteOptionalLong (ContentId, result);
				BinaryHelper.WriteOptionalLong (LibraryId, result);

				if (DataType == "string")
					BinaryHelper.WriteOptionalString (Text, result);
				else if (DataType == "genre")
					BinaryHelper.WriteOptionalString (Genre, result);

				return result.Buffer.Retain ();
			}
		}
	}

}
