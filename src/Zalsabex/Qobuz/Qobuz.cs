/*
 * Turns decoded Qobuz JSON objects into typed models. Each class has a static Parse(object) that
 * reads snake_case keys through the JSONExtensions getters and the QobuzUtils id and UTC date
 * helpers. Nested objects are built by calling the nested type's own Parse, so one top-level call
 * builds the whole object graph. Image, Genre, SalesArticle, Label, MagazineArticle, Biography and
 * TrackSyncData return null for a null input; the other Parse methods pass the input straight to
 * the getters. TrackSyncData can also write itself back out as a JDictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Base;
using Zalsabex.JSONExtensions;

namespace Zalsabex.Qobuz
{
	#region Playlists, Focus, Discover

	/// <summary>
	/// Model of one playlist; each field is filled only by Parse below.
	/// </summary>
	public class Playlist
	{
		public string PlaylistId { get; set; }
		public int TrackCount { get; set; }
		public IList<Genre> Genres { get; set; }
		public IList<PlaylistTag> Tags { get; set; }
		public IList<Artist> FeaturedArtists { get; set; }
		public IList<string> ImageUrls50 { get; set; }
		public IList<string> ImageUrls150 { get; set; }
		public IList<string> ImageUrls300 { get; set; }
		/// <summary>
		/// Nullable, unlike the other flags, because it is read with GetOptBool and stays null when
		/// "is_featured" is absent.
		/// </summary>
		public bool? IsFeatured { get; set; }
		public bool IsCollaborative { get; set; }
		public bool IsPublic { get; set; }
		public int UserCount { get; set; }
		public int Duration { get; set; } // seconds
		public string Description { get; set; }
		public string Name { get; set; }
		public User Owner { get; set; }
		public DateTime? UpdatedAt { get; set; }
		public DateTime? CreatedAt { get; set; }
		public DateTime? PublicAt { get; set; }
		public IList<string> ImageRectangleUrls { get; set; }
		public IList<string> ImageRectangleMiniUrls { get; set; }
		public IList<string> Stores { get; set; }
		/// <summary>
		/// The raw dictionary the playlist was parsed from, kept alongside the typed fields.
		/// </summary>
		public JDictionary OriginalJson { get; set; }

		/// <summary>
		/// Each property comes from one key; genres, tags and featured artists go element by
		/// element through their types' Parse methods, and image lists are stringified with
		/// ToString. The final cast to JDictionary throws InvalidCastException if o is some other
		/// non-null type.
		/// </summary>
		public static Playlist Parse(object o)
		{
			return new Playlist {
				PlaylistId              = QobuzUtils.GetId(o, "id"),
				TrackCount              = o.GetInt("tracks_count"),
				Genres                  = o.GetList<Genre>("genres", (x) => Genre.Parse(x)),
				Tags                    = o.GetList<PlaylistTag>("tags", (x) => PlaylistTag.Parse(x)),
				FeaturedArtists         = o.GetList<Artist>("featured_artists", (x) => Artist.Parse(x)),
				ImageUrls50             = o.GetList<string>("images", (x) => x.ToString()),
				ImageUrls150            = o.GetList<string>("images150", (x) => x.ToString()),
				ImageUrls300            = o.GetList<string>("images300", (x) => x.ToString()),
				IsFeatured              = o.GetOptBool("is_featured"),
				IsCollaborative         = o.GetBool("is_collaborative"),
				IsPublic                = o.GetBool("is_public"),
				UserCount               = o.GetInt("users_count"),
				Duration                = o.GetInt("duration"),
				Description             = o.GetOptString("description"),
				Name                    = o.GetOptString("name"),
				Owner                   = User.Parse(o.GetObject("owner")),
				UpdatedAt               = QobuzUtils.GetOptUtcDateTimeQobuz(o, "updated_at"),
				CreatedAt               = QobuzUtils.GetOptUtcDateTimeQobuz(o, "created_at"),
				PublicAt                = QobuzUtils.GetOptUtcDateTimeQobuz(o, "public_at"),
				ImageRectangleUrls      = o.GetList<string>("image_rectangle", (x) => x.ToString()),
				ImageRectangleMiniUrls  = o.GetList<string>("image_rectangle_mini", (x) => x.ToString()),
				Stores                  = o.GetList<string>("stores", (x) => x.ToString()),
				OriginalJson            = (JDictionary)o
			};
		}

		/// <summary>
		/// Returns true when the given user id differs from the owner's id. The string !=
		/// comparison is ordinal and case-sensitive, so "A1" and "a1" count as different users.
		/// Owner must already be set, or reading UserId throws.
		/// </summary>
		public bool GetIsReadOnly(string userid)
		{
			return Owner.UserId != userid;
		}
	}

	/// <summary>
	/// Reduced playlist model with only the id, update time and owner, read from the same keys
	/// Playlist.Parse uses.
	/// </summary>
	public class PlaylistLite
	{
		public string PlaylistId { get; set; }
		public DateTime? UpdatedAt { get; set; }
		public User Owner { get; set; }

		public static PlaylistLite Parse(object o)
		{
			return new PlaylistLite {
				PlaylistId   = QobuzUtils.GetId(o, "id"),
				UpdatedAt    = QobuzUtils.GetOptUtcDateTimeQobuz(o, "updated_at"),
				Owner        = User.Parse(o.GetObject("owner"))
			};
		}
	}

	public class PlaylistTag
	{
		public string TagId { get; set; }
		public string Color { get; set; }
		public string Slug { get; set; }
		public string GenreTag { get; set; }
		/// <summary>
		/// Kept as the raw optional string from "is_discover", not converted to a bool.
		/// </summary>
		public string IsDiscover { get; set; }
		/// <summary>
		/// Decoded from a JSON string, not read as a nested object.
		/// </summary>
		public JDictionary NameJson { get; set; }

		/// <summary>
		/// The id comes from "featured_tag_id" through GetString rather than the QobuzUtils id
		/// helper. "name_json" holds JSON text that JSON.JsonDecode parses a second time, and the
		/// as-cast leaves NameJson null when the decoded value is not a dictionary.
		/// </summary>
		public static PlaylistTag Parse(object o)
		{
			return new PlaylistTag {
				TagId     = o.GetString("featured_tag_id"),
				Color     = o.GetOptString("color"),
				Slug      = o.GetOptString("slug"),
				GenreTag  = o.GetOptString("genre_tag"),
				IsDiscover = o.GetOptString("is_discover"),
				NameJson  = JSON.JsonDecode(o.GetOptString("name_json")) as JDictionary
			};
		}
	}

	/// <summary>
	/// The image URLs of one item at several sizes, each of which may be missing.
	/// </summary>
	public class Image
	{
		public string MegaUrl   { get; set; }
		public string ExtraLargeUrl { get; set; }
		public string LargeUrl  { get; set; }
		public string MediumUrl { get; set; }
		public string SmallUrl  { get; set; }
		public string ThumbnailUrl { get; set; }
		public string BackUrl   { get; set; }
		public JDictionary OriginalJson { get; set; }

		/// <summary>
		/// Returns null for null input; otherwise each size key is optional, so absent sizes become
		/// null rather than failing the parse.
		/// </summary>
		public static Image Parse(object o)
		{
			if (o == null) return null;
			return new Image {
				MegaUrl        = o.GetOptString("mega"),
				ExtraLargeUrl  = o.GetOptString("extralarge"),
				LargeUrl       = o.GetOptString("large"),
				MediumUrl      = o.GetOptString("medium"),
				SmallUrl       = o.GetOptString("small"),
				ThumbnailUrl   = o.GetOptString("thumbnail"),
				BackUrl        = o.GetOptString("back"),
				OriginalJson   = (JDictionary)o
			};
		}
	}

	/// <summary>
	/// Summary of one focus entry; Includes and GenderIds hold the "accroche" and "gender_ids"
	/// values as read.
	/// </summary>
	public class FocusSummary
	{
		public string FocusId       { get; set; }
		public string Title         { get; set; }
		public string ImageUrl      { get; set; }
		public string NameSuperbloc  { get; set; }
		public string Includes      { get; set; }
		public IList<string> GenderIds { get; set; }

		/// <summary>
		/// Every string field uses the required getter, unlike the optional getters used elsewhere
		/// in this file.
		/// </summary>
		public static FocusSummary Parse(object o)
		{
			return new FocusSummary {
				FocusId       = QobuzUtils.GetId(o, "id"),
				Title         = o.GetString("title"),
				ImageUrl      = o.GetString("image"),
				NameSuperbloc = o.GetString("name_superbloc"),
				Includes      = o.GetString("accroche"),
				GenderIds     = o.GetList<string>("gender_ids", (x) => x.ToString())
			};
		}
	}

	#endregion

	#region Genre, Label, SalesArticle

	public class Genre
	{
		public string GenreId { get; set; }
		public string Color { get; set; }
		public string Name  { get; set; }
		public string Slug  { get; set; }
		/// <summary>
		/// The "path" array, with each element converted to a string.
		/// </summary>
		public IList<string> Path { get; set; }

		/// <summary>
		/// Returns null for null input. Only the name is read with the required getter; color and
		/// slug may be absent.
		/// </summary>
		public static Genre Parse(object o)
		{
			if (o == null) return null;
			return new Genre {
				GenreId = QobuzUtils.GetId(o, "id"),
				Color   = o.GetOptString("color"),
				Name    = o.GetString("name"),
				Slug    = o.GetOptString("slug"),
				Path    = o.GetList<string>("path", (x) => x.ToString())
			};
		}
	}

	public class SalesArticle
	{
		public string SalesArticleId { get; set; }
		/// <summary>
		/// Read with GetDouble; no currency rounding is applied, so it holds the value exactly as
		/// the JSON number decodes.
		/// </summary>
		public double Price { get; set; }
		public string Currency { get; set; }
		public string Description { get; set; }
		public string Label { get; set; }
		public string Type { get; set; }
		public string Url { get; set; }

		/// <summary>
		/// Returns null for null input; all fields other than the id and price are required
		/// strings.
		/// </summary>
		public static SalesArticle Parse(object o)
		{
			if (o == null) return null;
			return new SalesArticle {
				SalesArticleId = QobuzUtils.GetId(o, "id"),
				Price          = o.GetDouble("price"),
				Currency       = o.GetString("currency"),
				Description    = o.GetString("description"),
				Label          = o.GetString("label"),
				Type           = o.GetString("type"),
				Url            = o.GetString("url")
			};
		}
	}

	public class Label
	{
		public string LabelId { get; set; }
		public string SupplierId { get; set; }
		public int? AlbumCount { get; set; }
		public string Name { get; set; }
		public string Slug { get; set; }

		/// <summary>
		/// SupplierId uses the optional id helper and AlbumCount the optional int getter, so both
		/// stay null when their keys are absent, while the id and name are required.
		/// </summary>
		public static Label Parse(object o)
		{
			if (o == null) return null;
			return new Label {
				LabelId   = QobuzUtils.GetId(o, "id"),
				SupplierId = QobuzUtils.GetOptId(o, "supplier_id"),
				AlbumCount = o.GetOptInt("albums_count"),
				Name      = o.GetString("name"),
				Slug      = o.GetOptString("slug")
			};
		}
	}

	#endregion

	#region MagazineArticle, MagazineArticleRelatedContent, MagazineRubric

	public class MagazineArticle
	{
		public string MagazineArticleId { get; set; }
		public string Status { get; set; }
		public string ImageUrl { get; set; }
		public string Type { get; set; }
		public string ArticleUrl { get; set; }
		public DateTime? PublishedAt { get; set; }
		public string RootCategoryId { get; set; }
		public string Author { get; set; }
		public string Title { get; set; }
		public string CategoryName { get; set; }
		public string ThumbnailUrl { get; set; }
		public string Source { get; set; }
		public string SourceImageUrl { get; set; }

		/// <summary>
		/// Returns null for null input. Status, PublishedAt and RootCategoryId are optional;
		/// RootCategoryId is read through the id helper from "root_category", while CategoryName is
		/// the plain "category" string.
		/// </summary>
		public static MagazineArticle Parse(object o)
		{
			if (o == null) return null;
			return new MagazineArticle {
				MagazineArticleId = QobuzUtils.GetId(o, "id"),
				Status            = o.GetOptString("status"),
				ImageUrl          = o.GetString("image"),
				Type              = o.GetString("type"),
				ArticleUrl        = o.GetString("url"),
				PublishedAt       = QobuzUtils.GetOptUtcDateTimeQobuz(o, "published_at"),
				RootCategoryId    = QobuzUtils.GetOptId(o, "root_category"),
				Author            = o.GetString("author"),
				Title             = o.GetString("title"),
				CategoryName      = o.GetString("category"),
				ThumbnailUrl      = o.GetString("thumbnail"),
				Source            = o.GetString("source"),
				SourceImageUrl    = o.GetString("source_image")
			};
		}
	}

	public class MagazineArticleRelatedContent
	{
		public string MagazineArticleId { get; set; }
		public IList<Artist> Artists { get; set; }
		public IList<Track> Tracks { get; set; }
		public IList<Album> Albums { get; set; }

		/// <summary>
		/// Passes the Parse method groups straight to GetList, so each list element is built by
		/// Artist.Parse, Track.Parse or Album.Parse.
		/// </summary>
		public static MagazineArticleRelatedContent Parse(object o)
		{
			return new MagazineArticleRelatedContent {
				MagazineArticleId = QobuzUtils.GetId(o, "id"),
				Artists           = o.GetList<Artist>("artists", Artist.Parse),
				Tracks            = o.GetList<Track>("tracks", Track.Parse),
				Albums            = o.GetList<Album>("albums", Album.Parse)
			};
		}
	}

	public class MagazineRubric
	{
		public string RubricId { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public DateTime? UpdatedAt { get; set; }
		public string RssUrl { get; set; }
		public string Url { get; set; }

		/// <summary>
		/// Apart from the id, every field is optional, including the update time.
		/// </summary>
		public static MagazineRubric Parse(object o)
		{
			return new MagazineRubric {
				RubricId    = QobuzUtils.GetId(o, "id"),
				Title       = o.GetOptString("title"),
				Description = o.GetOptString("description"),
				UpdatedAt   = QobuzUtils.GetOptUtcDateTimeQobuz(o, "updated_at"),
				RssUrl      = o.GetOptString("rss_feed"),
				Url        = o.GetOptString("url")
			};
		}
	}

	#endregion

	#region Biography, Goody, Award

	public class Biography
	{
		public string Summary { get; set; }
		public string Content { get; set; }

		/// <summary>
		/// Returns null for null input; both text fields are required.
		/// </summary>
		public static Biography Parse(object o)
		{
			if (o == null) return null;
			return new Biography {
				Summary = o.GetString("summary"),
				Content = o.GetString("content")
			};
		}
	}

	public class Goody
	{
		public string GoodyId { get; set; }
		public string OriginalUrl { get; set; }
		public string Description { get; set; }
		public string Name { get; set; }
		public string FileFormatId { get; set; }
		public string Url { get; set; }

		/// <summary>
		/// "file_format_id" is read as an int and stored as its decimal string, so 5 becomes "5".
		/// </summary>
		public static Goody Parse(object o)
		{
			return new Goody {
				GoodyId      = QobuzUtils.GetId(o, "id"),
				OriginalUrl  = o.GetString("original_url"),
				Description  = o.GetString("description"),
				Name         = o.GetString("name"),
				FileFormatId = o.GetInt("file_format_id").ToString(),
				Url          = o.GetString("url")
			};
		}
	}

	public class Award
	{
		public string PublicationName { get; set; }
		public string AwardSlug { get; set; }
		public string PublicationId { get; set; }
		public string PublicationSlug { get; set; }
		public string Name { get; set; }
		public string Slug { get; set; }
		public string AwardId { get; set; }
		public DateTime? AwardedAt { get; set; }

		/// <summary>
		/// Every field is optional, and the award and publication ids are read as plain strings
		/// rather than through the QobuzUtils id helper.
		/// </summary>
		public static Award Parse(object o)
		{
			return new Award {
				PublicationName = o.GetOptString("publication_name"),
				AwardSlug       = o.GetOptString("award_slug"),
				PublicationId   = o.GetOptString("publication_id"),
				PublicationSlug = o.GetOptString("publication_slug"),
				Name            = o.GetOptString("name"),
				Slug            = o.GetOptString("slug"),
				AwardId         = o.GetOptString("award_id"),
				AwardedAt       = QobuzUtils.GetOptUtcDateTimeQobuz(o, "awarded_at")
			};
		}
	}

	#endregion

	#region BannerItem, BannerItemType, CatalogSearchCount, AutocompleteResult

	/// <summary>
	/// A banner entry whose ItemType and ItemId are not read from JSON but worked out from the link
	/// after parsing.
	/// </summary>
	public class BannerItem
	{
		public string ImageUrl { get; set; }
		public int Weight { get; set; }
		public bool DisplayOnHome { get; set; }
		public string Title { get; set; }
		public string Credit { get; set; }
		public IList<string> Description { get; set; }
		public IList<string> GenreIds { get; set; }
		/// <summary>
		/// Derived in Parse from the first segment of LinkString.
		/// </summary>
		public BannerItemType ItemType { get; set; }
		/// <summary>
		/// Null for external links and for the Other type.
		/// </summary>
		public string ItemId { get; set; }
		public string LinkString { get; set; }

		/// <summary>
		/// The object initializer fills the plain fields first, because the type detection that
		/// follows reads LinkString from the new object.
		/// </summary>
		public static BannerItem Parse(object o)
		{
			var b = new BannerItem {
				ImageUrl      = o.GetString("image"),
				Weight        = o.GetInt("weight"),
				DisplayOnHome = o.GetBool("display_on_home"),
				Title         = o.GetOptString("title"),
				Credit        = o.GetOptString("credit"),
				Description   = o.GetList<string>("description", (x) => x.ToString()),
				GenreIds      = o.GetList<string>("genre_ids", (x) => x.ToString()),
				LinkString    = o.GetString("link")
			};
			// The ordinal, case-sensitive prefix test treats any link starting with "http" as
			// external; such links keep ItemId null.
			if (b.LinkString.StartsWith("http", StringComparison.Ordinal))
				b.ItemType = BannerItemType.External;
			else {
				// A relative link is split on '/'; its first segment picks the type. For example,
				// "album/123" gives Album with ItemId "123", and "news/5" gives Other with no id.
				var p = b.LinkString.Split('/');
				if (p[0] == "focus") b.ItemType = BannerItemType.Focus;
				else if (p[0] == "album") b.ItemType = BannerItemType.Album;
				else if (p[0] == "artist") b.ItemType = BannerItemType.Artist;
				else if (p[0] == "playlist") b.ItemType = BannerItemType.Playlist;
				else if (p[0] == "label") b.ItemType = BannerItemType.Label;
				else if (p[0] == "article") b.ItemType = BannerItemType.MagazineArticle;
				else b.ItemType = BannerItemType.Other;
				// Only recognised types take an id, always from the second segment; a recognised
				// link needs at least one '/', because a bare "album" leaves p with one element
				// and p[1] throws IndexOutOfRangeException.
				if (b.ItemType != BannerItemType.Other)
					b.ItemId = p[1];
			}
			return b;
		}
	}

	/// <summary>
	/// Result counts of one catalog search for the query text it carries.
	/// </summary>
	public class CatalogSearchCount
	{
		public string Query { get; set; }
		public int TrackCount { get; set; }
		public int AlbumCount { get; set; }
		public int ArtistCount { get; set; }

		/// <summary>
		/// Each count is the "total" of the nested "tracks", "albums" and "artists" dictionaries,
		/// each reached through EnsureJDictionary.
		/// </summary>
		public static CatalogSearchCount Parse(object o)
		{
			return new CatalogSearchCount {
				Query       = o.GetString("query"),
				TrackCount  = o.EnsureJDictionary("tracks").GetInt("total"),
				AlbumCount  = o.EnsureJDictionary("albums").GetInt("total"),
				ArtistCount = o.EnsureJDictionary("artists").GetInt("total")
			};
		}
	}

	public class AutocompleteResult
	{
		public string ObjectId { get; set; }
		public string Type { get; set; }
		public string Label { get; set; }
		public string MatchOffset { get; set; }

		/// <summary>
		/// MatchOffset keeps the "offset" value as a string, with no conversion to a number.
		/// </summary>
		public static AutocompleteResult Parse(object o)
		{
			return new AutocompleteResult {
				ObjectId    = QobuzUtils.GetId(o, "id"),
				Type        = o.GetString("type"),
				Label       = o.GetString("label"),
				MatchOffset = o.GetString("offset")
			};
		}
	}

	#endregion

	#region Comment, PurchasedIds

	public class Comment
	{
		public string CommentId { get; set; }
		public string Content { get; set; }
		public string Flag { get; set; }
		public bool? IsFlagged { get; set; }
		public string Language { get; set; }
		public DateTime? CreatedAt { get; set; }
		/// <summary>
		/// Nullable because "user_rating" is read with GetOptDouble.
		/// </summary>
		public double? UserRating { get; set; }
		public User Author { get; set; }

		/// <summary>
		/// The author comes from the nested "author" object through User.Parse; IsFlagged,
		/// CreatedAt and UserRating stay null when their keys are absent.
		/// </summary>
		public static Comment Parse(object o)
		{
			return new Comment {
				CommentId  = QobuzUtils.GetId(o, "id"),
				Content    = o.GetString("content"),
				Flag       = o.GetString("flag"),
				IsFlagged  = o.GetOptBool("is_flagged"),
				Language   = o.GetString("language"),
				CreatedAt  = QobuzUtils.GetOptUtcDateTimeQobuz(o, "created_at"),
				UserRating = o.GetOptDouble("user_rating"),
				Author     = User.Parse(o.GetObject("author"))
			};
		}
	}

	/// <summary>
	/// The ids of purchased tracks and albums, together with the user they belong to.
	/// </summary>
	public class PurchasedIds
	{
		public IList<string> TrackIds { get; set; }
		public IList<string> AlbumIds { get; set; }
		public User User { get; set; }

		/// <summary>
		/// Reads the "items" arrays inside the "tracks" and "albums" objects and reduces each item
		/// to just its id, discarding the rest of the item.
		/// </summary>
		public static PurchasedIds Parse(object o)
		{
			return new PurchasedIds {
				TrackIds = o.GetObject("tracks").GetList<string>("items", (item) => QobuzUtils.GetId(item, "id")),
				AlbumIds = o.GetObject("albums").GetList<string>("items", (item) => QobuzUtils.GetId(item, "id")),
				User = User.Parse(o.GetObject("user"))
			};
		}
	}

	#endregion

	#region StreamUrl

	/// <summary>
	/// One stream link for a track, with the audio properties reported alongside it.
	/// </summary>
	public class StreamUrl
	{
		public string Url                  { get; set; }
		public string TrackId              { get; set; }
		public int    Duration             { get; set; } // in seconds
		/// <summary>
		/// Nullable because it is set only after the initializer, and only when "format_id" is
		/// present.
		/// </summary>
		public FormatId? FormatId          { get; set; }
		public int    SampleRate           { get; set; } // in Hz
		public int    BitDepth             { get; set; }
		public string FileType             { get; set; }
		public bool   IsSample             { get; set; }
		/// <summary>
		/// One entry per restriction object, each holding that object's optional "code"; an entry
		/// is null when its code is absent.
		/// </summary>
		public IList<string> RestrictionCodes { get; set; }
		public JDictionary OriginalJson    { get; set; }

		/// <summary>
		/// Missing numeric fields default to 0 and a missing "sample" flag to false, so callers
		/// never see null for those.
		/// </summary>
		public static StreamUrl Parse(object o)
		{
			// "sampling_rate" is multiplied by 1000 and truncated into whole Hz, so 96 gives 96000
			// and 192 gives 192000; an absent rate gives 0.
			var sampleRate = o.GetOptDouble("sampling_rate");
			var streamInfo = new StreamUrl {
				Url          = o.GetOptString("url"),
				TrackId      = o.GetString("track_id"),
				Duration     = o.GetOptInt("duration") ?? 0,
				SampleRate   = sampleRate == null ? 0 : (int)(1000 * sampleRate),
				BitDepth     = o.GetOptInt("bit_depth") ?? 0,
				FileType     = o.GetOptString("mime_type"),
				IsSample     = o.GetOptBool("sample") ?? false,
				RestrictionCodes = o.GetList<string>("restrictions", (x) => x.GetOptString("code")),
				OriginalJson = (JDictionary)o
			};
			// Any integer value is cast into the FormatId enum, whether or not it matches a
			// defined member; an absent value leaves FormatId null.
			var formatId = o.GetOptInt("format_id");
			if (formatId != null)
				streamInfo.FormatId = (FormatId)(int)formatId;
			return streamInfo;
		}
	}

	#endregion

	#region IncrementalChangeSet, TrackSyncData

	/// <summary>
	/// A batch of per-track changes together with the sync token that came with them.
	/// </summary>
	public class IncrementalChangeSet
	{
		public IList<TrackSyncData> Items { get; set; }
		/// <summary>
		/// Read with the required getter, unlike most fields in this file.
		/// </summary>
		public string SyncToken { get; set; }

		public static IncrementalChangeSet Parse(object o)
		{
			return new IncrementalChangeSet {
				Items     = o.GetList<TrackSyncData>("items", (x) => TrackSyncData.Parse(x)),
				SyncToken = o.GetString("sync_token")
			};
		}
	}

	/// <summary>
	/// Per-track state flags and timestamps, as reported in a change set.
	/// </summary>
	public class TrackSyncData
	{
		public string TrackId { get; set; }
		public IList<string> PlaylistIds { get; set; }
		public bool Favorite { get; set; }
		public bool AlbumFavorite { get; set; }
		public bool Playlist { get; set; }
		public bool Purchase { get; set; }
		public bool AlbumPurchase { get; set; }
		public bool HiresPurchase { get; set; }
		public bool AlbumHiresPurchase { get; set; }
		public bool Deleted { get; set; }
		public DateTime? FavoritedAt { get; set; }
		public DateTime? PurchasedAt { get; set; }

		/// <summary>
		/// Returns null for null input. The id is read with GetString rather than the QobuzUtils id
		/// helper, each absent flag defaults to false, and FavoritedAt comes from the "favorite_at"
		/// key.
		/// </summary>
		public static TrackSyncData Parse(object o)
		{
			if (o == null) return null;
			return new TrackSyncData {
				TrackId             = o.GetString("id"),
				PlaylistIds         = o.GetList<string>("playlists", (x) => x.ToString()),
				Favorite            = o.GetOptBool("favorite") ?? false,
				AlbumFavorite       = o.GetOptBool("album_favorite") ?? false,
				Playlist            = o.GetOptBool("playlist") ?? false,
				Purchase            = o.GetOptBool("purchase") ?? false,
				AlbumPurchase       = o.GetOptBool("album_purchase") ?? false,
				HiresPurchase       = o.GetOptBool("hires_purchase") ?? false,
				AlbumHiresPurchase  = o.GetOptBool("album_hires_purchase") ?? false,
				Deleted             = o.GetOptBool("deleted") ?? false,
				FavoritedAt         = QobuzUtils.GetOptUtcDateTimeQobuz(o, "favorite_at"),
				PurchasedAt         = QobuzUtils.GetOptUtcDateTimeQobuz(o, "purchased_at")
			};
		}

		/// <summary>
		/// Writes each property under its PascalCase property name, not the snake_case keys Parse
		/// reads, so this output and the API input use different key names. Timestamps are stored
		/// as DateTime? values rather than formatted strings, so a null date is kept as null.
		/// </summary>
		public JDictionary ToJson()
		{
			var ret = new JDictionary();
			ret["TrackId"]           = TrackId;
			// Wraps PlaylistIds in a new JList rather than storing the list itself.
			ret["PlaylistIds"]       = new JList(PlaylistIds);
			ret["Favorite"]          = Favorite;
			ret["AlbumFavorite"]     = AlbumFavorite;
			ret["Playlist"]          = Playlist;
			ret["Purchase"]          = Purchase;
			ret["AlbumPurchase"]     = AlbumPurchase;
			ret["HiresPurchase"]     = HiresPurchase;
			ret["AlbumHiresPurchase"] = AlbumHiresPurchase;
			ret["Deleted"]           = Deleted;
			ret["FavoritedAt"]       = FavoritedAt;
			ret["PurchasedAt"]       = PurchasedAt;
			return ret;
		}
	}

	#endregion
}
