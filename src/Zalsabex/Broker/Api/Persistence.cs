using System;
using System.Collections.Generic;
using System.IO;
using Base;
using Zalsabex.Broker.Remoting;
using BinaryHelper = Zalsabex.Broker.Remoting.RemotingUtils;

namespace Zalsabex.Broker.Api
{
	/// <summary>
	/// Persistent representation of a track identifier.  Unpersisting will prefer the library track. If this is not available, the external track will
	/// be used.
	/// </summary>
	[ByVal]
	public sealed class PersistentTrackId
	{
		/// <summary>
		/// Format version; must match between writer and reader, or reading fails.
		/// </summary>
		const byte Version = 1;

		public PersistentTrackId ()
		{
			this.ExternalTrackIds = new List<Sooid> ();
		}

		/// <summary>
		/// Gets or sets the broker id.
		/// </summary>
		public Guid? BrokerId { get; set; }

		/// <summary>
		/// Gets or sets the library track id.
		/// </summary>
		public Sooid? LibraryTrackId { get; set; }

		/// <summary>
		/// Gets or sets the service track id.
		/// </summary>
		public Sooid? ServiceTrackId { get; set; }

		/// <summary>
		/// An identifying signature for the track based on its content.
		/// </summary>
		public byte[] Signature { get; set; }

		/// <summary>
		/// Gets or sets the external track ids.
		/// </summary>
		public IList<Sooid> ExternalTrackIds { get; set; }

		/// <summary>
		/// Serialize to a stream
		/// </summary>
		public void WriteTo (Stream s)
		{
			// Layout: type byte, version byte, then fields. The reader checks both header bytes
			// first, so the order must stay the same on both sides.
			BinaryHelper.WriteByte ((byte)PersistentIdType.Track, s);
			BinaryHelper.WriteByte (Version, s);

			// Each field is read back in this exact order; adding or reordering fields means
			// changing Version.
			BinaryHelper.WriteOptionalGuid (this.BrokerId, s);
			BinaryHelper.WriteOptionalSooid (this.LibraryTrackId, s);
			BinaryHelper.WriteOptionalSooid (this.ServiceTrackId, s);
			BinaryHelper.WriteOptionalByteArray (this.Signature, s);
			BinaryHelper.WriteSooidList (this.ExternalTrackIds, s);
		}

		/// <summary>
		/// Deserialize from a byte array
		/// </summary>
		public PersistentTrackId (byte[] r, ref int pos)
		{
			// Advances pos past everything it reads, so a caller can read several ids from one
			// buffer in a row.
			byte type = BinaryHelper.ReadByte (r, ref pos);
			// Rejects data written by another id type before reading any fields.
			if (type != (byte)PersistentIdType.Track) {
				throw new FormatException(string.Format("Unepxected type {0} for PersistentTrackId", (PersistentIdType)type));
			}

			byte version = BinaryHelper.ReadByte (r, ref pos);
			// Only the single known version is accepted; there is no older-format path.
			if (version != Version) {
				throw new FormatException(string.Format("Unsupported verion {0} for PersistentTrackId", version));
			}

			this.BrokerId = BinaryHelper.ReadOptionalGuid (r, ref pos);
			this.LibraryTrackId = BinaryHelper.ReadOptionalSooid (r, ref pos);
			this.ServiceTrackId = BinaryHelper.ReadOptionalSooid (r, ref pos);
			this.Signature = BinaryHelper.ReadOptionalByteArray (r, ref pos);
			this.ExternalTrackIds = BinaryHelper.ReadSooidList (r, ref pos);
		}

		/// <summary>
		/// Serialize to a byte array
		/// </summary>
		public byte[] ToBinary ()
		{
			// Same bytes as WriteTo, returned as a new array.
			using (var s = new MemoryStream ()) {
				WriteTo (s);
				return s.ToArray ();
			}
		}

		/// <summary>
		/// Deserialize from a byte array
		/// </summary>
		public static PersistentTrackId FromBinary (byte [] bs)
		{
			// Reads from the buffer start; extra bytes after the id are ignored.
			int pos = 0;
			return new PersistentTrackId (bs, ref pos);
		}
	}

	/// <summary>
	/// Persistent representation of an album identifier.  Unpersisting will prefer the library album. If this is not available, the external album will
	/// be used.
	/// </summary>
	[ByVal]
	public sealed class PersistentAlbumId
	{
		/// <summary>
		/// Album format version; bump it when the field layout changes.
		/// </summary>
		const byte Version = 1;

		public PersistentAlbumId ()
		{
			this.ExternalAlbumIds = new List<Sooid> ();
		}

		/// <summary>
		/// Gets or sets the broker id.
		/// </summary>
		public Guid? BrokerId { get; set; }

		/// <summary>
		/// Gets or sets the library album id.
		/// </summary>
		public Sooid? LibraryAlbumId { get; set; }

		/// <summary>
		/// Gets or sets the external album ids.
		/// </summary>
		public IList<Sooid> ExternalAlbumIds { get; set; }

		/// <summary>
		/// Serialize to a stream
		/// </summary>
		public void WriteTo (Stream s)
		{
			// Type byte first so the reader can reject other id kinds.
			BinaryHelper.WriteByte ((byte)PersistentIdType.Album, s);
			BinaryHelper.WriteByte (Version, s);

			// Same order as the reading constructor below.
			BinaryHelper.WriteOptionalGuid (this.BrokerId, s);
			BinaryHelper.WriteOptionalSooid (this.LibraryAlbumId, s);
			BinaryHelper.WriteSooidList (this.ExternalAlbumIds, s);
		}

		/// <summary>
		/// Deserialize from a byte array
		/// </summary>
		public PersistentAlbumId (byte[] r, ref int pos)
		{
			// Fails when the type byte is not Album.
			byte type = BinaryHelper.ReadByte (r, ref pos);
			if (type != (byte)PersistentIdType.Album) {
				throw new FormatException(string.Format("Unepxected type {0} for PersistentAlbumId", (PersistentIdType)type));
			}

			byte version = BinaryHelper.ReadByte (r, ref pos);
			if (version != Version) {
				throw new FormatException(string.Format("Unsupported verion {0} for PersistentAlbumId", version));
			}

			this.BrokerId = BinaryHelper.ReadOptionalGuid (r, ref pos);
			this.LibraryAlbumId = BinaryHelper.ReadOptionalSooid (r, ref pos);
			this.ExternalAlbumIds = BinaryHelper.ReadSooidList (r, ref pos);
		}

		/// <summary>
		/// Serialize to a byte array
		/// </summary>
		public byte[] ToBinary ()
		{
			using (var s = new MemoryStream ()) {
				WriteTo (s);
				return s.ToArray ();
			}
		}

		/// <summary>
		/// Deserialize from a byte array
		/// </summary>
		public static PersistentAlbumId FromBinary (byte [] bs)
		{
			int pos = 0;
			return new PersistentAlbumId (bs, ref pos);
		}
	}

	/// <summary>
	/// Persistent representation of a performer identifier.  Unpersisting will prefer the library performer. If this is not available, the external performer will
	/// be used.
	/// </summary>
	[ByVal]
	public sealed class PersistentPerformerId
	{
		/// <summary>
		/// Performer format version; bump it when the field layout changes.
		/// </summary>
		const byte Version = 1;

		public PersistentPerformerId ()
		{
			this.ExternalPerformerIds = new List<Sooid> ();
		}

		/// <summary>
		/// Gets or sets the broker id.
		/// </summary>
		public Guid? BrokerId { get; set; }

		/// <summary>
		/// Gets or sets the library performer id.
		/// </summary>
		public Sooid? LibraryPerformerId { get; set; }

		/// <summary>
		/// Gets or sets the external performer ids.
		/// </summary>
		public IList<Sooid> ExternalPerformerIds { get; set; }

		/// <summary>
		/// Serialize to a stream
		/// </summary>
		public void WriteTo (Stream s)
		{
			// Type byte first, then version and fields, in reader order.
			BinaryHelper.WriteByte ((byte)PersistentIdType.Performer, s);
			BinaryHelper.WriteByte (Version, s);

			BinaryHelper.WriteOptionalGuid (this.BrokerId, s);
			BinaryHelper.WriteOptionalSooid (this.LibraryPerformerId, s);
			BinaryHelper.WriteSooidList (this.ExternalPerformerIds, s);
		}

		/// <summary>
		/// Deserialize from a byte array
		/// </summary>
		public PersistentPerformerId (byte[] r, ref int pos)
		{
			// Fails when the type byte is not Performer.
			byte type = BinaryHelper.ReadByte (r, ref pos);
			if (type != (byte)PersistentIdType.Performer) {
				throw new FormatException(string.Format("Unepxected type {0} for PersistentPerformerId", (PersistentIdType)type));
			}

			byte version = BinaryHelper.ReadByte (r, ref pos);
			if (version != Version) {
				throw new FormatException(string.Format("Unsupported verion {0} for PersistentPerformerId", version));
			}

			this.BrokerId = BinaryHelper.ReadOptionalGuid (r, ref pos);
			this.LibraryPerformerId = BinaryHelper.ReadOptionalSooid (r, ref pos);
			this.ExternalPerformerIds = BinaryHelper.ReadSooidList (r, ref pos);
		}

		/// <summary>
		/// Serialize to a byte array
		/// </summary>
		public byte[] ToBinary ()
		{
			using (var s = new MemoryStream ()) {
				WriteTo (s);
				return s.ToArray ();
			}
		}

		/// <summary>
		/// Deserialize from a byte array
		/// </summary>
		public static PersistentPerformerId FromBinary (byte [] bs)
		{
			int pos = 0;
			return new PersistentPerformerId (bs, ref pos);
		}
	}

	/// <summary>
	/// Persistent representation of a work identifier.  Unpersisting will prefer the library work. If this is not available, the external work will
	/// be used.
	/// </summary>
	[ByVal]
	public sealed class PersistentWorkId
	{
		/// <summary>
		/// Work format version; bump it when the field layout changes.
		/// </summary>
		const byte Version = 1;

		public PersistentWorkId ()
		{
			this.ExternalWorkIds = new List<Sooid> ();
		}

		/// <summary>
		/// Gets or sets the broker id.
		/// </summary>
		public Guid? BrokerId { get; set; }

		/// <summary>
		/// Gets or sets the library work id.
		/// </summary>
		public Sooid? LibraryWorkId { get; set; }

		/// <summary>
		/// Gets or sets the external work ids.
		/// </summary>
		public IList<Sooid> ExternalWorkIds { get; set; }

		/// <summary>
		/// Serialize to a stream
		/// </summary>
		public void WriteTo (Stream s)
		{
			// Type byte first, then version and fields, in reader order.
			BinaryHelper.WriteByte ((byte)PersistentIdType.Work, s);
			BinaryHelper.WriteByte (Version, s);

			BinaryHelper.WriteOptionalGuid (this.BrokerId, s);
			BinaryHelper.WriteOptionalSooid (this.LibraryWorkId, s);
			BinaryHelper.WriteSooidList (this.ExternalWorkIds, s);
		}

		/// <summary>
		/// Deserialize from a byte array
		/// </summary>
		public PersistentWorkId (byte[] r, ref int pos)
		{
			// Fails when the type byte is not Work.
			byte type = BinaryHelper.ReadByte (r, ref pos);
			if (type != (byte)PersistentIdType.Work) {
				throw new FormatException(string.Format("Unepxected type {0} for PersistentWorkId", (PersistentIdType)type));
			}

			byte version = BinaryHelper.ReadByte (r, ref pos);
			if (version != Version) {
				throw new FormatException(string.Format("Unsupported verion {0} for PersistentWorkId", version));
			}

			this.BrokerId = BinaryHelper.ReadOptionalGuid (r, ref pos);
			this.LibraryWorkId = BinaryHelper.ReadOptionalSooid (r, ref pos);
			this.ExternalWorkIds = BinaryHelper.ReadSooidList (r, ref pos);
		}

		/// <summary>
		/// Serialize to a byte array
		/// </summary>
		public byte[] ToBinary ()
		{
			using (var s = new MemoryStream ()) {
				WriteTo (s);
				return s.ToArray ();
			}
		}

		/// <summary>
		/// Deserialize from a byte array
		/// </summary>
		public static PersistentWorkId FromBinary (byte [] bs)
		{
			int pos = 0;
			return new PersistentWorkId (bs, ref pos);
		}
	}

	/// <summary>
	/// Persistent representation of a performance identifier.  Unpersisting will prefer the library performance. If this is not available, the external performance will
	/// be used.
	/// </summary>
	[ByVal]
	public sealed class PersistentPerformanceId
	{
		/// <summary>
		/// Performance format version; bump it when the field layout changes.
		/// </summary>
		const byte Version = 1;

		public PersistentPerformanceId ()
		{
			this.ExternalPerformanceIds = new List<Sooid> ();
		}

		/// <summary>
		/// Gets or sets the broker id.
		/// </summary>
		public Guid? BrokerId { get; set; }

		/// <summary>
		/// Gets or sets the library performance id.
		/// </summary>
		public Sooid? LibraryPerformanceId { get; set; }

		/// <summary>
		/// Gets or sets the external performance ids.
		/// </summary>
		public IList<Sooid> ExternalPerformanceIds { get; set; }

		/// <summary>
		/// Serialize to a stream
		/// </summary>
		public void WriteTo (Stream s)
		{
			// Type byte first, then version and fields, in reader order.
			BinaryHelper.WriteByte ((byte)PersistentIdType.Performance, s);
			BinaryHelper.WriteByte (Version, s);

			BinaryHelper.WriteOptionalGuid (this.BrokerId, s);
			BinaryHelper.WriteOptionalSooid (this.LibraryPerformanceId, s);
			BinaryHelper.WriteSooidList (this.ExternalPerformanceIds, s);
		}

		/// <summary>
		/// Deserialize from a byte array
		/// </summary>
		public PersistentPerformanceId (byte[] r, ref int pos)
		{
			// Fails when the type byte is not Performance.
			byte type = BinaryHelper.ReadByte (r, ref pos);
			if (type != (byte)PersistentIdType.Performance) {
				throw new FormatException(string.Format("Unepxected type {0} for PersistentPerformanceId", (PersistentIdType)type));
			}

			byte version = BinaryHelper.ReadByte (r, ref pos);
			if (version != Version) {
				throw new FormatException(string.Format("Unsupported verion {0} for PersistentPerformanceId", version));
			}

			this.BrokerId = BinaryHelper.ReadOptionalGuid (r, ref pos);
			this.LibraryPerformanceId = BinaryHelper.ReadOptionalSooid (r, ref pos);
			this.ExternalPerformanceIds = BinaryHelper.ReadSooidList (r, ref pos);
		}

		/// <summary>
		/// Serialize to a byte array
		/// </summary>
		public byte[] ToBinary ()
		{
			using (var s = new MemoryStream ()) {
				WriteTo (s);
				return s.ToArray ();
			}
		}

		/// <summary>
		/// Deserialize from a byte array
		/// </summary>
		public static PersistentPerformanceId FromBinary (byte [] bs)
		{
			int pos = 0;
			return new PersistentPerformanceId (bs, ref pos);
		}
	}

	/// <summary>
	/// Persistent representation of a lyrics identifier.  Unpersisting will prefer the library lyrics. If this is not available, the external lyrics will
	/// be used.
	/// </summary>
	[ByVal]
	public sealed class PersistentLyricsId
	{
		/// <summary>
		/// Lyrics format version; bump it when the field layout changes.
		/// </summary>
		const byte Version = 1;

		public PersistentLyricsId ()
		{
			this.ExternalLyricsIds = new List<Sooid> ();
		}

		/// <summary>
		/// Gets or sets the broker id.
		/// </summary>
		public Guid? BrokerId { get; set; }

		/// <summary>
		/// Gets or sets the library lyrics id.
		/// </summary>
		public Sooid? LibraryLyricsId { get; set; }

		/// <summary>
		/// Gets or sets the external lyrics ids.
		/// </summary>
		public IList<Sooid> ExternalLyricsIds { get; set; }

		/// <summary>
		/// Serialize to a stream
		/// </summary>
		public void WriteTo (Stream s)
		{
			// Type byte first, then version and fields, in reader order.
			BinaryHelper.WriteByte ((byte)PersistentIdType.Lyrics, s);
			BinaryHelper.WriteByte (Version, s);

			BinaryHelper.WriteOptionalGuid (this.BrokerId, s);
			BinaryHelper.WriteOptionalSooid (this.LibraryLyricsId, s);
			BinaryHelper.WriteSooidList (this.ExternalLyricsIds, s);
		}

		/// <summary>
		/// Deserialize from a byte array
		/// </summary>
		public PersistentLyricsId (byte[] r, ref int pos)
		{
			// Fails when the type byte is not Lyrics.
			byte type = BinaryHelper.ReadByte (r, ref pos);
			if (type != (byte)PersistentIdType.Lyrics) {
				throw new FormatException(string.Format("Unepxected type {0} for PersistentLyricsId", (PersistentIdType)type));
			}

			byte version = BinaryHelper.ReadByte (r, ref pos);
			if (version != Version) {
				throw new FormatException(string.Format("Unsupported verion {0} for PersistentLyricsId", version));
			}

			this.BrokerId = BinaryHelper.ReadOptionalGuid (r, ref pos);
			this.LibraryLyricsId = BinaryHelper.ReadOptionalSooid (r, ref pos);
			this.ExternalLyricsIds = BinaryHelper.ReadSooidList (r, ref pos);
		}

		/// <summary>
		/// Serialize to a byte array
		/// </summary>
		public byte[] ToBinary ()
		{
			using (var s = new MemoryStream ()) {
				WriteTo (s);
				return s.ToArray ();
			}
		}

		/// <summary>
		/// Deserialize from a byte array
		/// </summary>
		public static PersistentLyricsId FromBinary (byte [] bs)
		{
			int pos = 0;
			return new PersistentLyricsId (bs, ref pos);
		}
	}
}
