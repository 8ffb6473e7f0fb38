/*
 * Serializes an image record to and from a versioned binary layout. The constructor reads fields
 * in a fixed order from a byte array through a shared cursor. ToByteBuffer writes the same fields
 * in the same order and always tags them with the current Version. Fields added in later versions
 * are read only when the stored version byte is high enough, so older records load with those
 * fields left at their defaults.
 */
using System;

using Base;
using Meltelio;
using LevelDb;
using Zalsabex.Broker;

namespace Eldelin.Broker
{
	public class DatabaseImage {
		/// <summary>
		/// Raise this whenever a field is appended in ToByteBuffer, and give the constructor a
		/// matching version &gt;= N branch, because writes always emit the newest layout.
		/// </summary>
		private const int Version = 4;
		// V0 Original DatabaseImage format
		// V2 Added Features to DatabaseImage
		// V3 Added Etag
		// V4 Added LastUpdateTime and LastUpdateStatus
		private const string OldImageServerRoot = "http://images.vendor.example/im/1/";

		public int Sizes { get; set; }
		public int OriginalWidth { get; set; }
		public int OriginalHeight { get; set; }
		public string SourceUrl { get; set; }
		public DateTime? Expiration { get; set; }
		public string ETag { get; set; }
		public DateTime? LastUpdateTime{ get; set; }
		public UpdateStatus LastUpdateStatus { get; set; }
		public ImageFormat? OriginalFormat { get; set; }
		public long ImageId { get; set; }
		public int? ScaleVersion { get; set; }
		public ImageFeatures ImageFeatures { get; set; }

		public DatabaseImage () {}

		/// <summary>
		/// Reading starts at pos and leaves pos just past this record, so the caller can keep
		/// parsing later data from the same array.
		/// </summary>
		public DatabaseImage(byte[] r, ref int pos) {
			var version = BinaryHelper.ReadByte(r, ref pos);
			// A record from a newer writer may hold fields this reader cannot place, so it is
			// refused instead of half-read. For example, a stored byte of 5 against Version 4
			// throws.
			if (version > Version) {
				throw new InvalidOperationException( string.Format("Version {0} > {1}", version, Version ) );
			}
			ImageId = BinaryHelper.ReadLong(r, ref pos);
			Sizes = BinaryHelper.ReadInteger(r, ref pos);
			OriginalWidth = BinaryHelper.ReadInteger(r, ref pos);
			OriginalHeight = BinaryHelper.ReadInteger(r, ref pos);
			SourceUrl = BinaryHelper.ReadOptionalString(r, ref pos);
			Expiration = BinaryHelper.ReadOptionalDateTime(r, ref pos);
			// Rewrites the legacy image server prefix to the zalsabex scheme on every load; the
			// stored bytes keep the old prefix until the record is written again.
			if (SourceUrl != null) {
				SourceUrl = SourceUrl.Replace(OldImageServerRoot,"zalsabex://");
			}
			var format = BinaryHelper.ReadOptionalInteger(r, ref pos);

			OriginalFormat = ( format != null ) ? (ImageFormat?) format : null;
			ScaleVersion = BinaryHelper.ReadOptionalInteger(r, ref pos);
			// backwards compat - don't crash if version < [this_feature]
			if (version >= 2 && BinaryHelper.ReadBoolean(r, ref pos)) {
				ImageFeatures = new ImageFeatures(r, ref pos);
			}

			if (version >= 3) {
				ETag = BinaryHelper.ReadOptionalString(r, ref pos);
			}

			// Records below version 4 leave LastUpdateTime null and LastUpdateStatus at the enum's
			// zero value.
			if (version >= 4) {
				LastUpdateTime = BinaryHelper.ReadOptionalDateTime(r, ref pos);
				LastUpdateStatus = (UpdateStatus) BinaryHelper.ReadByte(r, ref pos);
			}
		}

		public ByteBuffer ToByteBuffer() {
			using (var stream = new ByteBufferStream()) {
				BinaryHelper.WriteByte((byte) Version, stream);
				BinaryHelper.WriteLong(ImageId, stream);
				BinaryHelper.WriteInteger(Sizes, stream);
				BinaryHelper.WriteInteger(OriginalWidth, stream);
				BinaryHelper.WriteInteger(OriginalHeight, stream);
				BinaryHelper.WriteOptionalString(SourceUrl, stream);
				BinaryHelper.WriteOptionalDateTime(Expiration, stream);

				// The enum is stored as its integer value, and null stays absent, to mirror the
				// constructor's read.
				var format = (OriginalFormat != null) ? (int?)((int)OriginalFormat.Value) : null;
				BinaryHelper.WriteOptionalInteger(format, stream);
				BinaryHelper.WriteOptionalInteger(ScaleVersion, stream);

				// This flag mirrors the version >= 2 read: false means no features bytes follow.
				if ( ImageFeatures != null) {
					BinaryHelper.WriteBoolean(true, stream); // signifies features object following
					ImageFeatures.WriteTo(stream);
				} else {
					BinaryHelper.WriteBoolean(false, stream);
				}

				BinaryHelper.WriteOptionalString(ETag, stream);
				BinaryHelper.WriteOptionalDateTime(LastUpdateTime, stream);
				BinaryHelper.WriteByte((byte) LastUpdateStatus, stream);

				// The buffer is retained inside the using block, before the stream is disposed.
				return stream.Buffer.Retain();
			}
		}

	}
}
