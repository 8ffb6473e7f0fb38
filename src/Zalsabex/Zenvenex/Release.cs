/*
 * Converts loosely typed JSON objects from the catalog service into Release and PopularRelease,
 * which both implement IZenvenexRelease. Release has two entry points. Parse accepts alternative
 * key spellings for the id, type and image. ParseCatalogContainer reads a flatter shape and builds
 * its Artist and Venue from top-level keys. Nested objects go to the Image, Artist, Venue and
 * Track parsers, and a null input yields null instead of a release.
 */
using System;
using System.Linq;

namespace Zalsabex.Zenvenex;

using JSONExtensions;
using Base;
using Zalsabex.JSONExtensions;

public class Release : IZenvenexRelease
{
	public int ReleaseId { get; set; }
	public string? Status { get; set; }
	public string? Type { get; set; }
	public string? Title { get; set; }
	public string? AlbumTitle { get; set; }
	public bool HasVideoOnDemand { get; set; }
	public bool IsInSubscriptionCatalog { get; set; }
	public string? CoverImage { get; set; }
	public Image? Image { get; set; }
	public Artist? Artist { get; set; }
	public Venue? Venue { get; set; }
	public DateTime? AlbumReleaseDate { get; set; }
	public DateTime? PerformanceDate { get; set; }
	public string? ContainerInfo { get; set; }
	public string? VenueName { get; set; }
	public string? VenueCity { get; set; }
	public string? VenueState { get; set; }
	public string? LicensorName { get; set; }
	public Track[]? Songs { get; set; }
	public int ContainerId { get; set; }

	/// <summary>
	/// Tries "id" first and falls back to "containerID" only when the first lookup gives null. The
	/// chosen string goes through int.Parse, so a value such as "1234" becomes 1234, while a
	/// non-numeric value throws FormatException.
	/// </summary>
	public static Release? Parse(object? o)
	{
		if (o == null)
			return null;

		// Handle different response formats from catalog.containers.all vs catalog.popular.containers
		var releaseIdStr = o.GetOptString("id")
				?? o.GetString("containerID");

		// ContainerId is read from "containerID" on its own, with 0 when absent. An object that
		// carries only "id":"77" therefore ends up with ReleaseId 77 and ContainerId 0.
		// PerformanceDate goes through ParseZenvenexDateTime, which tries the fixed month/day/year
		// pattern before culture parsing. Songs stays null when no "songs" list is present.
		return new Release
		{
			ReleaseId = int.Parse(releaseIdStr),
			Status = o.GetOptString("status"),
			Type = o.GetOptString("containerTypeStr") ?? o.GetOptString("type"),
			Title = o.GetOptString("title"),
			HasVideoOnDemand = o.GetBool("hasVideoOnDemand"),
			IsInSubscriptionCatalog = o.GetBool("isInSubscriptionCatalog"),
			CoverImage = o.GetOptString("coverImage"),
			Image = Image.Parse(o.GetOptObject("img") ?? o.GetOptObject("image")),
			Artist = Artist.Parse(o.GetOptObject("artist")),
			Venue = Venue.Parse(o.GetOptObject("venue")),
			AlbumTitle = o.GetOptString("albumTitle"),
			AlbumReleaseDate = o.GetOptDateTime("albumReleaseDate"),
			PerformanceDate = ZenvenexExtensions.ParseZenvenexDateTime(o.GetOptString("performanceDate")),
			ContainerInfo = o.GetOptString("containerInfo"),
			VenueName = o.GetOptString("venueName"),
			VenueCity = o.GetOptString("venueCity"),
			VenueState = o.GetOptString("venueState"),
			LicensorName = o.GetOptString("licensorName"),
			Songs = o.GetOptList("songs")?.Select(Track.Parse).ToArray(),
			ContainerId = o.GetOptInt("containerID") ?? 0
		};
	}

	/// <summary>
	/// Parses a release from catalog.containers.all response
	/// </summary>
	public static Release? ParseCatalogContainer(object? o)
	{
		// Unlike Parse, Artist and Venue are always non-null here. They are filled from top-level
		// "artistID", "artistName" and "venue*" keys. AlbumReleaseDate, ContainerInfo,
		// LicensorName, Songs and ContainerId keep their defaults.
		if (o == null)
			return null;

		// Title and AlbumTitle both come from "containerInfo". The performance date uses plain
		// culture-dependent TryParse rather than ParseZenvenexDateTime, and an unparseable value
		// becomes null without logging.
		return new Release
		{
			ReleaseId = o.GetInt("containerID"),
			Status = o.GetOptString("activeState"),
			Type = o.GetOptString("containerTypeStr"),
			Title = o.GetOptString("containerInfo"), // Use containerInfo as title
			HasVideoOnDemand = false, // Not available in this endpoint
			IsInSubscriptionCatalog = false, // Not available in this endpoint
			CoverImage = o.GetOptString("coverImage"),
			Image = Image.Parse(o.GetOptObject("img")),
			Artist = new Artist
			{
				ArtistId = o.GetInt("artistID"),
				Name = o.GetString("artistName"),
				AvatarImage = null, // Not available
				CoverImage = null, // Not available
				NumShows = 0,
				NumAlbums = 0
			},
			Venue = new Venue
			{
				Name = o.GetOptString("venueName"),
				City = o.GetOptString("venueCity"),
				State = o.GetOptString("venueState"),
				Country = null // Not available
			},
			AlbumTitle = o.GetOptString("containerInfo"),
			PerformanceDate = DateTime.TryParse(o.GetOptString("performanceDate"), out var perfDate) ? perfDate : null
			// No Songs in this response
		};
	}
}

/// <summary>
/// Release shape used for popular listings. Album and performance details sit in nested objects
/// instead of at the top level.
/// </summary>
public class PopularRelease : IZenvenexRelease
{
	public int ReleaseId { get; set; }
	public string? AvailabilityType { get; set; }
	public string? ReleaseType { get; set; }
	public string? AlbumTitle { get; set; }
	public bool HasVideoContent { get; set; }
	public bool IsInSubscriptionProgram { get; set; }
	public Image? CoverImage { get; set; }
	public Image? Image { get; set; }
	public Artist? Artist { get; set; }
	public Venue? Venue { get; set; }
	public DateTime? AlbumReleaseDate { get; set; }
	public DateTime? PerformanceDate { get; set; }
	public static PopularRelease? Parse(object? o)
	{
		if (o == null)
			return null;

		// "albumDetails" and "showDetails" are read with null-conditional access. When either
		// nested object is missing, its dependent fields become null instead of failing. The id is
		// a string converted with int.Parse, so a non-numeric id throws.
		return new PopularRelease
		{
			ReleaseId = int.Parse(o.GetString("id")),
			AvailabilityType = o.GetOptString("availabilityType"),
			ReleaseType = o.GetOptString("releaseType"),
			HasVideoContent = o.GetBool("hasVideoContent"),
			IsInSubscriptionProgram = o.GetBool("isInSubscriptionProgram"),
			CoverImage = Image.Parse(o.GetOptObject("coverImage")),
			Image = Image.Parse(o.GetOptObject("image")),
			Artist = Artist.Parse(o.GetOptObject("artist")),
			Venue = Venue.Parse(o.GetOptObject("showDetails")?.GetOptObject("venue")),
			AlbumTitle = o.GetOptObject("albumDetails")?.GetOptString("albumTitle"),
			AlbumReleaseDate = o.GetOptObject("albumDetails")?.GetOptDateTime("releaseDate"),
			PerformanceDate = o.GetOptObject("showDetails")?.GetOptDateTime("performanceDate")
		};
	}
}
