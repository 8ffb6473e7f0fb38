/*
 * Defines several per-profile records, each pairing identity values supplied by the caller with a
 * small payload that is serialized to bytes. In every class the byte[] constructor reads the
 * payload in the same order ToByteBuffer writes it, through one offset passed by reference to each
 * BinaryHelper call. Identity values such as ProfileId, MediaId, LocationId and RelativePath are
 * never written and must be passed back in when decoding. The value constructors of the rating,
 * favorite/ban, listen-later and discovery-strip records mark them as not yet synced.
 */
using System;

using Base;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music
{
	/// <summary>
	/// Per-profile rating of one media item. The value constructor leaves MetadataId, ContentId,
	/// LibraryId and FileSignature null, so only setters or the byte[] constructor fill them.
	/// </summary>
	public class ProfileRatingData
	{
		public Guid ProfileId { get; set; }
		public long MediaId { get; set; }
		public int?  Rating { get; set; }
		public DateTime RatingTimestamp { get; set; }

		public bool Synced { get; set; }
		public long?  MetadataId { get; set; }
		public long?  ContentId { get; set; }
		public long?  LibraryId { get; set; }
		public byte[] FileSignature { get; set; }

		public ProfileRatingData ()
		{
		}

		public ProfileRatingData (Guid profile_id, long media_id, int? rating, DateTime ratingtimestamp)
		{
			this.ProfileId = profile_id;
			this.MediaId = media_id;
			this.Rating = rating;
			this.RatingTimestamp = ratingtimestamp;
			this.Synced = false;
		}

		/// <summary>
		/// Payload order: Rating, RatingTimestamp, Synced, MetadataId, ContentId, LibraryId,
		/// FileSignature.
		/// </summary>
		public ProfileRatingData (Guid profile_id, long media_id, byte[] r)
		{
			int offset = 0;
			this.ProfileId = profile_id;
			this.MediaId = media_id;
			this.Rating = BinaryHelper.ReadOptionalInteger (r, ref offset);
			this.RatingTimestamp = BinaryHelper.ReadDateTime (r, ref offset);
			this.Synced = BinaryHelper.ReadBoolean (r, ref offset);
			this.MetadataId = BinaryHelper.ReadOptionalLong (r, ref offset);
			this.ContentId = BinaryHelper.ReadOptionalLong (r, ref offset);
			this.LibraryId = BinaryHelper.ReadOptionalLong (r, ref offset);
			this.FileSignature = BinaryHelper.ReadByteArray (r, ref offset);
		}

		/// <summary>
		/// Must write in the same order the byte[] constructor reads; FileSignature goes last,
		/// after the three optional ids.
		/// </summary>
		public ByteBuffer ToByteBuffer ()
		{
			using (var result = new ByteBufferStream ()) {
				BinaryHelper.WriteOptionalInteger (this.Rating, result);
				BinaryHelper.WriteDateTime (this.RatingTimestamp, result);
				BinaryHelper.WriteBoolean (this.Synced, result);
				BinaryHelper.WriteOptionalLong (this.MetadataId, result);
				BinaryHelper.WriteOptionalLong (this.ContentId, result);
				BinaryHelper.WriteOptionalLong (this.LibraryId, result);
				BinaryHelper.WriteByteArray (this.FileSignature, result);
				return result.Buffer.Retain ();
			}
		}
	}

	/// <summary>
	/// Same layout as ProfileRatingData, except that the first payload field is State stored as a
	/// single byte.
	/// </summary>
	public class ProfileFavoriteBanData
	{
		public Guid ProfileId { get; set; }
		public long MediaId { get; set; }
		public ProfileMediaState State { get; set; }
		public DateTime StateTimestamp { get; set; }

		public bool Synced { get; set; }
		public long?  MetadataId { get; set; }
		public long?  ContentId { get; set; }
		public long?  LibraryId { get; set; }
		public byte[] FileSignature { get; set; }

		public ProfileFavoriteBanData ()
		{
		}

		/// <summary>
		/// The optional ids and FileSignature remain null here.
		/// </summary>
		public ProfileFavoriteBanData (Guid profile_id, long media_id, ProfileMediaState state, DateTime statetimestamp)
		{
			this.ProfileId = profile_id;
			this.MediaId = media_id;
			this.State = state;
			this.StateTimestamp = statetimestamp;
			this.Synced = false;
		}

		public ProfileFavoriteBanData (Guid profile_id, long media_id, byte[] r)
		{
			int offset = 0;
			this.ProfileId = profile_id;
			this.MediaId = media_id;
			// The byte is cast straight to ProfileMediaState with no check, so an undefined byte
			// yields an enum value with no named member.
			this.State = (ProfileMediaState)BinaryHelper.ReadByte (r, ref offset);
			this.StateTimestamp = BinaryHelper.ReadDateTime (r, ref offset);
			this.Synced = BinaryHelper.ReadBoolean (r, ref offset);
			this.MetadataId = BinaryHelper.ReadOptionalLong (r, ref offset);
			this.ContentId = BinaryHelper.ReadOptionalLong (r, ref offset);
			this.LibraryId = BinaryHelper.ReadOptionalLong (r, ref offset);
			this.FileSignature = BinaryHelper.ReadByteArray (r, ref offset);
		}

		public ByteBuffer ToByteBuffer ()
		{
			using (var result = new ByteBufferStream ()) {
				// The unchecked cast keeps only the low 8 bits of State, so enum values above 255
				// do not round-trip.
				BinaryHelper.WriteByte ((byte)this.State, result);
				BinaryHelper.WriteDateTime (this.StateTimestamp, result);
				BinaryHelper.WriteBoolean (this.Synced, result);
				BinaryHelper.WriteOptionalLong (this.MetadataId, result);
				BinaryHelper.WriteOptionalLong (this.ContentId, result);
				BinaryHelper.WriteOptionalLong (this.LibraryId, result);
				BinaryHelper.WriteByteArray (this.FileSignature, result);
				return result.Buffer.Retain ();
			}
		}
	}

	/// <summary>
	/// ServerTime is part of the payload but not set by the (profile_id, when) constructor, so such
	/// instances write 0 unless it is assigned.
	/// </summary>
	public class ProfileData
	{
		public Guid ProfileId { get; set; }
		public DateTime LastSeen { get; set; }

		public long ServerTime { get; set; }

		public ProfileData (Guid profile_id, DateTime when)
		{
			this.ProfileId = profile_id;
			this.LastSeen = when;
		}

		public ProfileData (Guid profile_id, byte[] r)
		{
			int offset = 0;
			this.ProfileId = profile_id;
			this.LastSeen = BinaryHelper.ReadDateTime (r, ref offset);
			this.ServerTime = BinaryHelper.ReadLong (r, ref offset);
		}

		public ByteBuffer ToByteBuffer ()
		{
			using (var result = new ByteBufferStream ()) {
				BinaryHelper.WriteDateTime (this.LastSeen, result);
				BinaryHelper.WriteLong (this.ServerTime, result);
				return result.Buffer.Retain ();
			}
		}
	}

	/// <summary>
	/// Favorite/ban state for a folder rather than a media item, identified by location and
	/// relative path; it has no sync flag or extra ids.
	/// </summary>
	public class FolderFavoriteBanData
	{
		public Guid ProfileId { get; set; }
		public Guid LocationId  { get; set; }
		public string RelativePath { get; set; }
		public ProfileMediaState State { get; set; }
		public DateTime StateTimestamp { get; set; }

		public FolderFavoriteBanData ()
		{
		}

		/// <summary>
		/// Builds a new FolderKey on each access from LocationId and RelativePath; neither of them
		/// is stored in the payload.
		/// </summary>
		public FolderKey FolderKey => new FolderKey { LocationId = this.LocationId, RelativePath = this.RelativePath };

		public FolderFavoriteBanData (Guid profile_id, Guid locationid, string relativepath, ProfileMediaState state, DateTime statetimestamp)
		{
			this.ProfileId = profile_id;
			this.LocationId = locationid;
			this.RelativePath = relativepath;
			this.State = state;
			this.StateTimestamp = statetimestamp;
		}

		/// <summary>
		/// Only State and StateTimestamp come from r; the folder identity comes from the caller.
		/// </summary>
		public FolderFavoriteBanData (Guid profile_id, Guid locationid, string relativepath, byte[] r)
		{
			int offset = 0;
			this.ProfileId = profile_id;
			this.LocationId = locationid;
			this.RelativePath = relativepath;
			this.State = (ProfileMediaState)BinaryHelper.ReadByte (r, ref offset);
			this.StateTimestamp = BinaryHelper.ReadDateTime (r, ref offset);
		}

		public ByteBuffer ToByteBuffer()
		{
			using (var result = new ByteBufferStream ()) {
				BinaryHelper.WriteByte ((byte)this.State, result);
				BinaryHelper.WriteDateTime (this.StateTimestamp, result);
				return result.Buffer.Retain ();
			}
		}
	}

	public class ProfileListenLaterData
	{
		public Guid ProfileId { get; set; }
		public long MediaId { get; set; }
		public ProfileListenState State { get; set; }
		public DateTime StateTimestamp { get; set; }
		public long DurationPlayed { get; set; }

		public bool Synced { get; set; }
		public long?  MetadataId { get; set; }
		public long?  LibraryId { get; set; }
		public string DataType { get; set; }

		public ProfileListenLaterData ()
		{
		}

		/// <summary>
		/// Classifies the id by checking track, then album, then performer, and returns the first
		/// match or "unknown". The order matters only if an id passes more than one check.
		/// </summary>
		string GetDataType (long mediaid)
		{
			if (mediaid.IsTrackId ()) return "track";
			if (mediaid.IsAlbumId ()) return "album";
			if (mediaid.IsPerformerId ()) return "performer";
			return "unknown";
		}

		/// <summary>
		/// DurationPlayed, MetadataId and LibraryId are left at 0 or null here.
		/// </summary>
		public ProfileListenLaterData (Guid profile_id, long media_id, ProfileListenState state, DateTime statetimestamp)
		{
			this.ProfileId = profile_id;
			this.MediaId = media_id;
			this.State = state;
			this.StateTimestamp = statetimestamp;
			this.Synced = false;
			// DataType is derived from MediaId here and in the byte[] constructor but never
			// serialized, so on decode it is recomputed rather than restored.
			this.DataType = GetDataType (media_id);
		}

		public ProfileListenLaterData (Guid profile_id, long media_id, byte[] r)
		{
			int offset = 0;
			this.ProfileId = profile_id;
			this.MediaId = media_id;
			this.State = (ProfileListenState)BinaryHelper.ReadByte (r, ref offset);
			this.StateTimestamp = BinaryHelper.ReadDateTime (r, ref offset);
			this.DurationPlayed = BinaryHelper.ReadLong (r, ref offset);
			this.Synced = BinaryHelper.ReadBoolean (r, ref offset);
			this.MetadataId = BinaryHelper.ReadOptionalLong (r, ref offset);
			this.LibraryId = BinaryHelper.ReadOptionalLong (r, ref offset);
			this.DataType = GetDataType (media_id);
		}

		/// <summary>
		/// Payload order: State byte, StateTimestamp, DurationPlayed, Synced, MetadataId,
		/// LibraryId. Unlike the rating and favorite records, there is no ContentId or
		/// FileSignature.
		/// </summary>
		public ByteBuffer ToByteBuffer()
		{
			using (var result = new ByteBufferStream ()) {
				BinaryHelper.WriteByte ((byte)this.State, result);
				BinaryHelper.WriteDateTime (this.StateTimestamp, result);
				BinaryHelper.WriteLong (this.DurationPlayed, result);
				BinaryHelper.WriteBoolean (this.Synced, result);
				BinaryHelper.WriteOptionalLong (this.MetadataId, result);
				BinaryHelper.WriteOptionalLong (this.LibraryId, result);
				return result.Buffer.Retain ();
			}
		}
	}

	public class ProfileDiscoveryStripData
	{
		public Guid ProfileId { get; set; }
		public long MediaId { get; set; }
		public bool Hidden { get; set; }
		public DateTime StateTimestamp { get; set; }

		public bool Synced { get; set; }

		public ProfileDiscoveryStripData ()
		{
		}

		/// <summary>
		/// Starts unsynced; the byte[] constructor instead restores Synced from the payload.
		/// </summary>
		public ProfileDiscoveryStripData (Guid profile_id, long media_id, bool hidden, DateTime statetimestamp)
		{
			this.ProfileId = profile_id;
			this.MediaId = media_id;
			this.Hidden = hidden;
			this.StateTimestamp = statetimestamp;
			this.Synced = false;
		}

		public ProfileDiscoveryStripData (Guid profile_id, long media_id, byte[] r)
		{
			int offset = 0;
			this.ProfileId = profile_id;
			this.MediaId = media_id;
			this.Hidden = BinaryHelper.ReadBoolean (r, ref offset);
			this.StateTimestamp = BinaryHelper.ReadDateTime (r, ref offset);
			this.Synced = BinaryHelper.ReadBoolean (r, ref offset);
		}

		/// <summary>
		/// Payload is Hidden, StateTimestamp, Synced, in that order.
		/// </summary>
		public ByteBuffer ToByteBuffer()
		{
			using (var result = new ByteBufferStream ()) {
				BinaryHelper.WriteBoolean (this.Hidden, result);
				BinaryHelper.WriteDateTime (this.StateTimestamp, result);
				BinaryHelper.WriteBoolean (this.Synced, result);
				return result.Buffer.Retain ();
			}
		}
	}

	public class ProfileTotalPlaytimeData
	{
		public Guid ProfileId { get; set; }
		public long ListenLaterPlaybackSeconds { get; set; }
		public long TotalPlaybackSeconds { get; set; }

		public long DropsPlayCount { get; set; }

		public ProfileTotalPlaytimeData ()
		{
		}

		/// <summary>
		/// DropsPlayCount is not a parameter and starts at 0.
		/// </summary>
		public ProfileTotalPlaytimeData (Guid profile_id, long ll_playback_sec, long total_playback_sec)
		{
			this.ProfileId = profile_id;
			this.ListenLaterPlaybackSeconds = ll_playback_sec;
			this.TotalPlaybackSeconds = total_playback_sec;
		}

		/// <summary>
		/// Delegates, using the whole array as the record length.
		/// </summary>
		public ProfileTotalPlaytimeData (Guid profile_id, byte[] r) : this(profile_id,r,r.Length) {}

		public ProfileTotalPlaytimeData (Guid profile_id, byte[] r, int length)
		{
			int offset = 0;
			this.ProfileId = profile_id;
			this.ListenLaterPlaybackSeconds = BinaryHelper.ReadLong (r, ref offset);
			this.TotalPlaybackSeconds = BinaryHelper.ReadLong (r, ref offset);
			// DropsPlayCount is optional on read: when the record holds exactly two longs, offset
			// equals length and DropsPlayCount stays 0.
			if (offset < length)
				this.DropsPlayCount = BinaryHelper.ReadLong (r, ref offset);
		}

		public ByteBuffer ToByteBuffer()
		{
			using (var result = new ByteBufferStream ()) {
				BinaryHelper.WriteLong (this.ListenLaterPlaybackSeconds, result);
				BinaryHelper.WriteLong (this.TotalPlaybackSeconds, result);
				// Always written, so buffers produced here carry all three values.
				BinaryHelper.WriteLong (this.DropsPlayCount, result);
				return result.Buffer.Retain ();
			}
		}
	}

}
