/*
 * Converts between library objects and the compact values a saved music query stores. Albums,
 * tracks and performers become persistent-id byte arrays, tags become Sooid ids and locations
 * become Guids; dates, flags and enums become nullable numbers. The album, track, performer and
 * tag To methods look each item up in the Library first and drop any that are not found. The list
 * From methods resolve stored ids through the Library and also drop unresolved ones. Overloads
 * taking ref requires_missing_items set it to true when fewer items come back than were stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalsabex.Broker.Api;

namespace Zalsabex.Broker.Music.QueryExtensions
{
	public static class E
	{
		/// <summary>
		/// False becomes null and true stays true, so only set flags are stored; FromQueryBoolean
		/// turns null back into false.
		/// </summary>
		public static bool? ToQueryBoolean(this bool b)
		{
			if (!b)
				return null;

			return true;
		}
		/// <summary>
		/// Re-fetches each album by id, passing false for both flags, before taking its persistent
		/// id; albums the library no longer finds are dropped rather than serialized.
		/// </summary>
		public static IList<byte[]> ToQueryAlbumList(this IList<AlbumLite> albums, Library library)
		{
			return albums
				.Select(x => library.GetAlbumById(x.AlbumId, false, false))
				.Where(x => x != null)
				.Select(x => x.ToPersistentId().ToBinary())
				.ToList();
		}
		public static IList<AlbumLite> FromQueryAlbumList(this IList<byte[]> albums, Library library)
		{
			return albums
				.Select(x => library.GetAlbumByPersistentId(PersistentAlbumId.FromBinary(x)))
				.Where(x => x != null)
				.ToList<AlbumLite>();
		}
		/// <summary>
		/// Like the overload above, but reports a shortfall: for example, 5 stored ids that resolve
		/// to 4 albums set requires_missing_items.
		/// </summary>
		public static IList<AlbumLite> FromQueryAlbumList(this IList<byte[]> albums, Library library, ref bool requires_missing_items)
		{
			var result = albums
				.Select(x => library.GetAlbumByPersistentId(PersistentAlbumId.FromBinary(x)))
				.Where(x => x != null)
				.ToList<AlbumLite>();

			// The flag is only ever set here and never cleared, so a caller can share one flag
			// across several lists.
			if (result.Count != albums.Count)
				requires_missing_items = true;

			return result;
		}



		/// <summary>
		/// Tracks follow the same lookup, filter and serialize pattern as albums, using track ids
		/// and persistent track ids.
		/// </summary>
		public static IList<byte[]> ToQueryTrackList(this IList<TrackLite> tracks, Library library)
		{
			return tracks
				.Select(x => library.GetTrackById(x.TrackId, false, false))
				.Where(x => x != null)
				.Select(x => x.ToPersistentId().ToBinary())
				.ToList();
		}
		public static IList<TrackLite> FromQueryTrackList(this IList<byte[]> tracks, Library library)
		{
			return tracks
				.Select(x => library.GetTrackByPersistentId(PersistentTrackId.FromBinary(x)))
				.Where(x => x != null)
				.ToList<TrackLite>();
		}
		public static IList<TrackLite> FromQueryTrackList(this IList<byte[]> tracks, Library library, ref bool requires_missing_items)
		{
			var result = tracks
				.Select(x => library.GetTrackByPersistentId(PersistentTrackId.FromBinary(x)))
				.Where(x => x != null)
				.ToList<TrackLite>();

			if (result.Count != tracks.Count)
				requires_missing_items = true;

			return result;
		}

		public static IList<Sooid> ToQueryTagList(this IList<TagLite> tags, Library library)
		{
			return tags
				.Select(x => library.GetTag(x.TagId))
				.Where(x => x != null)
				.Select(x => x.TagId)
				.ToList();
		}
		/// <summary>
		/// Merges tags resolved from ids with those library.GetTags returns for old_tags, then
		/// removes duplicates and nulls.
		/// </summary>
		public static IList<TagLite> FromQueryTagList(this IList<Sooid> tags, Library library, IList<string> old_tags, ref bool requires_missing_items)
		{
			var result = tags
				.Select(x => library.GetTag(x))
				.Concat(library.GetTags(old_tags))
				.Distinct()
				.Where(x => x != null)
				.ToList<TagLite>();

			if (result.Count != tags.Count)
				requires_missing_items = true;

			return result;
		}


		/// <summary>
		/// Performers follow the same pattern, keyed by performer id.
		/// </summary>
		public static IList<byte[]> ToQueryPerformerList(this IList<PerformerLite> performers, Library library)
		{
			return performers
				.Select(x => library.GetPerformerById(x.PerformerId, false, false))
				.Where(x => x != null)
				.Select(x => x.ToPersistentId().ToBinary())
				.ToList();
		}
		public static IList<PerformerLite> FromQueryPerformerList(this IList<byte[]> performers, Library library)
		{
			return performers
				.Select(x => library.GetPerformerByPersistentId(PersistentPerformerId.FromBinary(x)))
				.Where(x => x != null)
				.ToList<PerformerLite>();
		}
		public static IList<PerformerLite> FromQueryPerformerList(this IList<byte[]> performers, Library library, ref bool requires_missing_items)
		{
			var result = performers
				.Select(x => library.GetPerformerByPersistentId(PersistentPerformerId.FromBinary(x)))
				.Where(x => x != null)
				.ToList<PerformerLite>();

			if (result.Count != performers.Count)
				requires_missing_items = true;

			return result;
		}


		/// <summary>
		/// Genres are stored as strings and resolved as one batch through GetGenreLites, with no
		/// missing-item flag.
		/// </summary>
		public static IList<GenreLite> FromQueryGenreList(this IList<string> genres, Library library)
		{
			return library.GetGenreLites(genres).ToList();
		}



		/// <summary>
		/// Stores only each location's Guid with no library lookup, so every location passed in is
		/// kept.
		/// </summary>
		public static IList<Guid> ToQueryLocationList(this IList<Location> locs)
		{
			return locs
				.Select(x => x.LocationId)
				.ToList();
		}
		public static IList<Location> FromQueryLocationList(this IList<Guid> locs, Library library)
		{
			return locs
				.Select(x => library.GetLocation(x))
				.Where(x => x != null)
				.ToList();
		}
		public static IList<Location> FromQueryLocationList(this IList<Guid> locs, Library library, ref bool requires_missing_items)
		{
			var result = locs
				.Select(x => library.GetLocation(x))
				.Where(x => x != null)
				.ToList();

			if (result.Count != locs.Count)
				requires_missing_items = true;

			return result;
		}

		/// <summary>
		/// TinySooid.Get converts each id between Sooid and long, keeping order and count in both
		/// directions.
		/// </summary>
		public static IList<long> FromQueryAlbumIdList(this IList<Sooid> albumIds)
		{
			return albumIds
				.Select(x => TinySooid.Get(x))
				.ToList();
		}
		public static IList<Sooid> ToQueryAlbumIdList(this IList<long> albumIds)
		{
			return albumIds
				.Select(x => TinySooid.Get(x))
				.ToList();
		}


		/// <summary>
		/// A null NullDate is stored as null; otherwise it is stored in its int binary form, which
		/// FromQueryDate reverses.
		/// </summary>
		public static int? ToQueryDate(this NullDate date)
		{
			if (date != null)
				return date.ToBinary();
			else
				return null;
		}
		public static NullDate FromQueryDate(this int? date)
		{
			if (date.HasValue)
				return NullDate.FromBinary(date.Value);
			else
				return null;
		}

		public static bool FromQueryBoolean(this bool? b)
		{
			return b.GetValueOrDefault();
		}
		/// <summary>
		/// Zero becomes null, so an enum's zero value is left out of the query; any nonzero value
		/// passes through unchanged.
		/// </summary>
		public static int? ToQueryEnum(this int i)
		{
			if (i == 0)
				return null;
			else
				return i;
		}
		/// <summary>
		/// DateTime.ToBinary packs ticks and Kind into one long, which DateTime.FromBinary in
		/// FromQueryDate reads back.
		/// </summary>
		public static long? ToQueryDate(this DateTime? date)
		{
			if (date.HasValue)
				return date.Value.ToBinary();
			else
				return null;
		}
		public static DateTime? FromQueryDate(this long? date)
		{
			if (date.HasValue)
				return DateTime.FromBinary(date.Value);
			else
				return null;
		}

		/// <summary>
		/// Only And and Or map across. Any other value throws, rather than being stored as
		/// null.
		/// </summary>
		public static MusicQuery.CriteriaMode? ToQuery(this CriteriaMode mode)
		{
			switch (mode)
			{
				case CriteriaMode.And:
					return MusicQuery.CriteriaMode.And;
				case CriteriaMode.Or:
					return MusicQuery.CriteriaMode.Or;
				default:
					throw new System.InvalidOperationException();
			}
		}
		/// <summary>
		/// Null passes through as null; any non-null value other than And or Or throws.
		/// </summary>
		public static CriteriaMode? FromQuery(this MusicQuery.CriteriaMode? mode)
		{
			if (mode == null)
				return null;

			switch (mode)
			{
				case MusicQuery.CriteriaMode.And:
					return CriteriaMode.And;
				case MusicQuery.CriteriaMode.Or:
					return CriteriaMode.Or;
				default:
					throw new System.InvalidOperationException();
			}
		}
	}
}
