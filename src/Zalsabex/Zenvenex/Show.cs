/*
 * Model classes for catalog entities, each with a static Parse that returns null for a null input
 * and otherwise reads named keys through the JSON extension helpers. Show, Release and Artist hand
 * nested objects and lists to the smaller parsers such as Track, Image, ImageLite and Note.
 * PartialList<T> wraps a page of items and takes the item parser as a delegate. SubscriptionPlan
 * is the only type here that also writes itself back to a JSON dictionary.
 */
using System;
using System.Linq;

namespace Zalsabex.Zenvenex;

using JSONExtensions;
using Base;
using Zalsabex.JSONExtensions;

public class Venue
{
	public string? VenueId { get; set; }
	public string? Title { get; set; }
	public string? Name { get; set; }
	public string? City { get; set; }
	public string? State { get; set; }
	public string? Country { get; set; }

	/// <summary>
	/// Title and Name are stored from separate keys. Neither is derived from the other.
	/// </summary>
	public static Venue? Parse(object? o)
	{
		if (o == null)
			return null;

		return new Venue
		{
			VenueId = o.GetString("id"),
			Title = o.GetOptString("title"),
			Name = o.GetOptString("name"),
			City = o.GetOptString("city"),
			State = o.GetOptString("state"),
			Country = o.GetOptString("country")
		};
	}
}
/// <summary>
/// Flat show record whose dates stay as raw strings, unlike the DateTime fields on Release.
/// </summary>
public class Show
{
	public int ShowId { get; set; }
	public Track[]? Tracks { get; set; }
	public int? TotalDuration { get; set; }
	public Image[]? Images { get; set; }
	public int? ArtistId { get; set; }
	public Note[]? Notes { get; set; }
	public string? ArtistName { get; set; }
	public string? LicensorName { get; set; }
	public string? ContainerInfo { get; set; }
	public string? PerformanceDate { get; set; }
	public string? ReleaseDate { get; set; }
	public string? DateCreated { get; set; }
	public string? VenueName { get; set; }
	public string? VenueCity { get; set; }
	public string? VenueState { get; set; }
	public string? VenueFull { get; set; }
	public bool IsInSubscriptionProgram { get; set; }
	public int? AvailabilityType { get; set; }
	public ContainerType? ContainerType { get; set; }

	public static Show? Parse(object? o)
	{
		if (o == null)
			return null;

		// Tracks uses GetList, while Images and Notes use GetOptList with ?. and become null when
		// their key is absent. ContainerType casts the optional int straight to the enum: null
		// stays null, and any integer, including one the enum does not declare, becomes an enum
		// value.
		return new Show
		{
			ShowId = o.GetInt("containerID"),
			Tracks = o.GetList("tracks").Select(Track.Parse).ToArray(),
			TotalDuration = o.GetOptInt("totalContainerRunningTime"),
			Images = o.GetOptList("pics")?.Select(Image.Parse)?.ToArray(),
			IsInSubscriptionProgram = o.GetBool("isInSubscriptionProgram"),
			LicensorName = o.GetOptString("licensorName"),
			VenueName = o.GetOptString("venueName"),
			VenueCity = o.GetOptString("venueCity"),
			VenueState = o.GetOptString("venueState"),
			VenueFull = o.GetOptString("venue"),
			ArtistName = o.GetOptString("artistName"),
			ContainerInfo = o.GetOptString("containerInfo"),
			AvailabilityType = o.GetOptInt("availabilityType"),
			PerformanceDate = o.GetOptString("performanceDate"),
			ReleaseDate = o.GetOptString("releaseDate"),
			ContainerType = (ContainerType?)o.GetOptInt("containerType"),
			DateCreated = o.GetOptString("dateCreated"),
			ArtistId = o.GetOptInt("artistID"),
			Notes = o.GetOptList("notes")?.Select(Note.Parse)?.ToArray()
		};
	}
}
public class Track
{
	public int TrackId { get; set; }
	public string? Title { get; set; }
	public int? Duration { get; set; }
	public int? DiscNumber { get; set; }
	public int? TrackNumber { get; set; }
	public int? SetNumber { get; set; }
	public string? SkuIdExt { get; set; }

	/// <summary>
	/// Every field except TrackId is optional, so a track object with only "trackID" still parses.
	/// </summary>
	public static Track? Parse(object? o)
	{
		if (o == null)
			return null;

		return new Track
		{
			TrackId = o.GetInt("trackID"),
			Title = o.GetOptString("songTitle"),
			Duration = o.GetOptInt("totalRunningTime"),
			DiscNumber = o.GetOptInt("discNum"),
			TrackNumber = o.GetOptInt("trackNum"),
			SetNumber = o.GetOptInt("setNum"),
			SkuIdExt = o.GetOptString("skuIDExt")
		};
	}
}
public class Artist
{
	public int ArtistId { get; set; }
	public string? Name { get; set; }
	public ImageLite? AvatarImage { get; set; }
	public ImageLite? CoverImage { get; set; }
	public int NumShows { get; set; }
	public int NumAlbums { get; set; }

	/// <summary>
	/// Reads the nested artist shape, where the id is a string parsed with int.Parse. Missing
	/// "showCount" or "albumCount" becomes 0.
	/// </summary>
	public static Artist? Parse(object? o)
	{
		if (o == null)
			return null;

		return new Artist
		{
			ArtistId = int.Parse(o.GetString("id")),
			Name = o.GetOptString("name"),
			AvatarImage = ImageLite.Parse(o.GetOptObject("avatarImage")),
			CoverImage = ImageLite.Parse(o.GetOptObject("coverImage")),
			NumShows = o.GetOptInt("showCount") ?? 0,
			NumAlbums = o.GetOptInt("albumCount") ?? 0
		};
	}

	/// <summary>
	/// Parses an artist from catalog.artists response
	/// </summary>
	public static Artist? ParseCatalogArtist(object? o)
	{
		if (o == null)
			return null;

		return new Artist
		{
			ArtistId = o.GetInt("artistID"),
			Name = o.GetString("artistName"),
			AvatarImage = ImageLite.Parse(o.GetOptObject("artistImage")),
			CoverImage = null, // Not available in catalog.artists
			NumShows = o.GetInt("numShows"),
			NumAlbums = o.GetInt("numAlbums")
		};
	}
}
public class ArtistPerformanceYears
{
	public int ArtistId { get; set; }
	public string? Name { get; set; }
	public int[]? ShowYears { get; set; }
	public static ArtistPerformanceYears? Parse(object? o)
	{
		if (o == null)
			return null;

		// Each entry of "showYears" goes through int.Parse. One non-numeric entry throws
		// FormatException and no object is returned.
		return new ArtistPerformanceYears
		{
			ArtistId = int.Parse(o.GetString("artistId")),
			Name = o.GetOptString("artistName"),
			ShowYears = o.GetStringList("showYears").Select(int.Parse).ToArray()
		};
	}
}
public class Note
{
	public int NoteId { get; set; }
	public string? Text { get; set; }

	public static Note? Parse(object? o)
	{
		if (o == null)
			return null;

		return new Note
		{
			NoteId = o.GetInt("noteID"),
			Text = o.GetString("note")
		};
	}
}
public class Image
{
	public string? Url { get; set; }
	public int? Width { get; set; }
	public int? Height { get; set; }
	public string? Caption { get; set; }

	public static Image? Parse(object? o)
	{
		if (o == null)
			return null;

		return new Image
		{
			Url = o.GetOptString("url"),
			Width = o.GetOptInt("width"),
			Height = o.GetOptInt("height"),
			Caption = o.GetOptString("caption")
		};
	}
}
public class ImageLite
{
	public string? Url { get; set; }
	public static ImageLite? Parse(object? o)
	{
		if (o == null)
			return null;

		return new ImageLite
		{
			Url = o.GetOptString("url")
		};
	}
}
public class PartialList<T>
{
	public System.Collections.Generic.IList<T>? Items { get; set; }
	public int Offset { get; set; }
	public int Limit { get; set; }
	public int Total { get; set; }

	/// <summary>
	/// Items keeps every result of parseItem in source order, including any null the delegate
	/// returns. The ! only silences the nullability check. Offset, Limit and Total are copied as
	/// given, with no check against the number of items.
	/// </summary>
	public static PartialList<T>? Parse(object? o, Func<object?, T?> parseItem)
	{
		if (o == null)
			return null;

		return new PartialList<T>
		{
			Items = o.GetList("items").Select(parseItem).ToList()!,
			Offset = o.GetInt("offset"),
			Limit = o.GetInt("limit"),
			Total = o.GetInt("total")
		};
	}
}

public class StreamUrlResponse
{
	public string? StreamLink { get; set; }
	public static StreamUrlResponse? Parse(object? o)
	{
		if (o == null)
			return null;

		return new StreamUrlResponse
		{
			StreamLink = o.GetOptString("streamLink")
		};
	}
}
public class SubscriptionPlan
{
	public string? Id { get; set; }
	public string? PlanId { get; set; }
	public string? Description { get; set; }
	public string? ServiceLevel { get; set; }
	public string? ServiceLevelName { get; set; }
	public bool IsHighQuality { get; set; }
	public bool IsVideoAvailable { get; set; }
	public int? Period { get; set; }
	public int? TrialPeriodDays { get; set; }
	public string? ClientId { get; set; }

	/// <summary>
	/// Both flags fall back to false when missing or null, so parsed plans never carry an unknown
	/// flag state.
	/// </summary>
	public static SubscriptionPlan? Parse(object? o)
	{
		if (o == null)
			return null;

		return new SubscriptionPlan
		{
			Id = o.GetOptString("id"),
			PlanId = o.GetOptString("planId"),
			Description = o.GetOptString("description"),
			ServiceLevel = o.GetOptString("serviceLevel"),
			ServiceLevelName = o.GetOptString("serviceLevelName"),
			IsHighQuality = o.GetOptBool("isHighQuality") ?? false,
			IsVideoAvailable = o.GetOptBool("isVideoAvailable") ?? false,
			Period = o.GetOptInt("period"),
			TrialPeriodDays = o.GetOptInt("trialPeriodDays"),
			ClientId = o.GetOptString("clientId")
		};
	}

	/// <summary>
	/// Optional text and number fields are written only when set, but the two flags are always
	/// written. A plan parsed from JSON without "isHighQuality" therefore serializes back with
	/// "isHighQuality": false.
	/// </summary>
	public object ToJson()
	{
		var dict = new Base.JDictionary();
		if (Id != null) dict["id"] = Id;
		if (PlanId != null) dict["planId"] = PlanId;
		if (Description != null) dict["description"] = Description;
		if (ServiceLevel != null) dict["serviceLevel"] = ServiceLevel;
		if (ServiceLevelName != null) dict["serviceLevelName"] = ServiceLevelName;
		dict["isHighQuality"] = IsHighQuality;
		dict["isVideoAvailable"] = IsVideoAvailable;
		if (Period.HasValue) dict["period"] = Period;
		if (TrialPeriodDays.HasValue) dict["trialPeriodDays"] = TrialPeriodDays;
		if (ClientId != null) dict["clientId"] = ClientId;
		return dict;
	}
}
