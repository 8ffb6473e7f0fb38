/*
 * Holds one playback record and converts it to and from a flat byte layout. The byte[] constructor
 * reads fields in exactly the order ToByteBuffer writes them, passing one offset by reference
 * through every BinaryHelper read. Any field added, removed or reordered in one method must change
 * the same way in the other. PlayId is not part of the bytes and is supplied by the caller. The
 * last three fields are read only while bytes remain, so shorter records still load, with defaults
 * for what is missing.
 */
using Base;
using System;

namespace Zalsabex.Broker.Music
{
	public class Play
	{
		public long PlayId { get; set; }
		public Guid ProfileId { get; set; }
		public int Seconds { get; set; }
		public DateTime Time { get; set; }
		public Guid BrokerId { get; set; }
		public bool Deleted { get; set; }
		/// <summary>
		/// Tri-state flags: null, true and false are stored as the bytes 0, 1 and 2.
		/// </summary>
		public bool? IsFromSwim { get; set; }
		public bool? IsFromMix { get; set; }
		public bool? IsFromMobile { get; set; }

		public bool Synced { get; set; }
		public long?  MediaId { get; set; }
		public long?  MetadataId { get; set; }
		public long?  ContentId { get; set; }
		public long?  LibraryId { get; set; }
		public byte[] FileSignature { get; set; }
		public DateTime UpdateTimestamp { get; set; }

		public Play ()
		{
		}

		/// <summary>
		/// length, not r.Length, bounds the optional tail, so r may be longer than the record
		/// itself.
		/// </summary>
		public Play (long play_id, byte[] r, int length)
		{
			int offset = 0;
			PlayId = play_id;
			ProfileId = BinaryHelper.ReadGuid (r, ref offset);
			MediaId = BinaryHelper.ReadOptionalLong (r, ref offset);
			MetadataId = BinaryHelper.ReadOptionalLong (r, ref offset);
			ContentId = BinaryHelper.ReadOptionalLong (r, ref offset);
			LibraryId = BinaryHelper.ReadOptionalLong (r, ref offset);
			Seconds = BinaryHelper.ReadInteger (r, ref offset);
			Time = BinaryHelper.ReadDateTime (r, ref offset);
			BrokerId = BinaryHelper.ReadGuid (r, ref offset);
			Synced = BinaryHelper.ReadBoolean (r, ref offset);
			FileSignature = BinaryHelper.ReadByteArray (r, ref offset);
			Deleted = BinaryHelper.ReadBoolean (r, ref offset);

			// A byte other than 0, 1 or 2 matches no case and leaves IsFromSwim at its default of
			// null.
			switch (BinaryHelper.ReadByte(r, ref offset))
			{
			case 0:
				IsFromSwim = null;
				break;
			case 1:
				IsFromSwim = true;
				break;
			case 2:
				IsFromSwim = false;
				break;
			}

			// A record that ends right after the IsFromSwim byte gives offset == length, so
			// UpdateTimestamp takes Time. A stored DateTime.MinValue falls back to Time the same
			// way.
			if (offset < length)
			{
				UpdateTimestamp = BinaryHelper.ReadDateTime(r, ref offset);
				if (UpdateTimestamp == DateTime.MinValue)
					UpdateTimestamp = Time;
			}
			else
				UpdateTimestamp = Time;

			// Same tri-state decoding as IsFromSwim. When the bytes end first, IsFromMix and
			// IsFromMobile stay null.
			if (offset < length)
			{
				switch (BinaryHelper.ReadByte(r, ref offset))
				{
					case 0:
						IsFromMix = null;
						break;
					case 1:
						IsFromMix = true;
						break;
					case 2:
						IsFromMix = false;
						break;
				}
			}

			if (offset < length)
			{
				switch (BinaryHelper.ReadByte(r, ref offset))
				{
					case 0:
						IsFromMobile = null;
						break;
					case 1:
						IsFromMobile = true;
						break;
					case 2:
						IsFromMobile = false;
						break;
				}
			}
		}

		public ByteBuffer ToByteBuffer ()
		{
			using (var result = new ByteBufferStream ()) {
				BinaryHelper.WriteGuid (ProfileId, result);
				BinaryHelper.WriteOptionalLong (MediaId, result);
				BinaryHelper.WriteOptionalLong (MetadataId, result);
				BinaryHelper.WriteOptionalLong (ContentId, result);
				BinaryHelper.WriteOptionalLong (LibraryId, result);
				BinaryHelper.WriteInteger (Seconds, result);
				BinaryHelper.WriteDateTime (Time, result);
				BinaryHelper.WriteGuid (BrokerId, result);
				BinaryHelper.WriteBoolean (Synced, result);
				BinaryHelper.WriteByteArray (FileSignature, result);
				BinaryHelper.WriteBoolean (Deleted, result);

				if (IsFromSwim == null)
					BinaryHelper.WriteByte (0, result);
				if (IsFromSwim == true)
					BinaryHelper.WriteByte (1, result);
				if (IsFromSwim == false)
					BinaryHelper.WriteByte (2, result);
					
				// The trailing fields are always written, so output from this method always
				// carries UpdateTimestamp and both later flags.
				BinaryHelper.WriteDateTime (UpdateTimestamp, result);

				if (IsFromMix == null)
					BinaryHelper.WriteByte (0, result);
				if (IsFromMix == true)
					BinaryHelper.WriteByte (1, result);
				if (IsFromMix == false)
					BinaryHelper.WriteByte (2, result);

				if (IsFromMobile == null)
					BinaryHelper.WriteByte (0, result);
				if (IsFromMobile == true)
					BinaryHelper.WriteByte (1, result);
				if (IsFromMobile == false)
					BinaryHelper.WriteByte (2, result);

				return result.Buffer.Retain ();
			}
		}
	}
}
